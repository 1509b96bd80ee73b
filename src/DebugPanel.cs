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

    public void ToggleDebugPanel()
    {
        
    }
    private void Update()
    {
        
    }
}
