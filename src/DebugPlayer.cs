/*
 * Backs one row of the debug panel: DebugPanel reads playerNumber to find the row's player and
 * sets the row's label through SetNameText, and the Give methods add an effect to that player's
 * EffectManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;
using Mirror;

public class DebugPlayer : NetworkBehaviour
{
    NetworkManagerMK room;
    private NetworkManagerMK Room
    {
        get
        {
            if (room != null) { return room; }
            return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }

    [SerializeField] public int playerNumber;
    [SerializeField] private TMP_Text playerName;

    #region Networking

    /// <summary>
    /// Acts only where this object runs on the server; on a pure client the call returns at once,
    /// and Room.FindPlayer looks up the target by this row's playerNumber.
    /// </summary>
    public void GiveTearEffect()
    {
        if (!isServer) { return; }
        EffectManager eM = Room.FindPlayer(playerNumber).gameObject.GetComponent<EffectManager>();
        eM.AddEffect(new TearEffect(eM, 10));
    }

    public void GiveDrunkEffect()
    {
        if (!isServer) { return; }
        EffectManager eM = Room.FindPlayer(playerNumber).gameObject.GetComponent<EffectManager>();
        eM.AddEffect(new DrunkEffect(eM, 10));
    }

    public void GiveStunEffect()
    {
        if (!isServer) { return; }
        EffectManager eM = Room.FindPlayer(playerNumber).gameObject.GetComponent<EffectManager>();
        eM.AddEffect(new StunEffect(eM, 5));
    }

    #endregion

    public void SetNameText(string name)
    {
        playerName.text = name;
    }
}
