using TMPro;
using UnityEngine;
using UnityEngine.UIElements;
using Mirror;
using static UnityEngine.EventSystems.EventTrigger;
using static UnityEngine.Rendering.DebugUI;

public class DebugPanel : NetworkBehaviour
{
    /// <summary>
    /// One DebugPlayer row per player, set in the Inspector.
    /// </summary>
    [SerializeField] private DebugPlayer[] players;

    NetworkManagerMK room;
    /// <summary>
    /// Cached cast of NetworkManager.singleton. It stays null and is fetched again while the
    /// manager is not a NetworkManagerMK.
    /// </summary>
    private NetworkManagerMK Room
    {
        get
        {
            if (room != null) { return room; }
            return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }

    private bool shown;

    /// <summary>
    /// Shows or hides all the rows together.
    /// </summary>
    public void ToggleDebugPanel()
    {
        shown = !shown;
        foreach (DebugPlayer row in players)
            row.gameObject.SetActive(shown);
    }

    /// <summary>
    /// While shown, each row keeps its player's name; a row whose player is not in the game is hidden.
    /// </summary>
    private void Update()
    {
        if (!shown) return;
        foreach (DebugPlayer row in players)
        {
            NetworkGamePlayer player = Room.FindPlayer(row.playerNumber);
            row.gameObject.SetActive(player != null);
            if (player != null) row.SetNameText(player.DisplayName);
        }
    }
}
