using Mirror;
using UnityEngine;

public class Taco : InteractableItem
{
    public enum Status { NONE, BEEF, LETTUCE, CHEESE }

    [SerializeField]
    private MeshRenderer beefMesh = default;

    [SerializeField]
    private MeshRenderer lettuceMesh = default;

    [SerializeField]
    private MeshRenderer cheeseMesh = default;

    [SerializeField]
    private Game game = default;

    private int lastPlayerToInteract = -1;

    /// <summary>
    /// Set by the round once the taco is finished (CHEESE); then Interact hands it over.
    /// </summary>
    public bool CanPickUp;

    [SyncVar(hook = nameof(HandleStatusChangeServer))]
    public Status CurrentStatus;
    public Status NetworkCurrentStatus { get => CurrentStatus; set => GeneratedSyncVarSetter(value, ref CurrentStatus, 1UL, HandleStatusChangeServer); }

    /// <summary>
    /// Handles all calls dealing with the Status changing on the Server
    /// </summary>
    [ServerCallback]
    private void HandleStatusChangeServer(Status oldStatus, Status newStatus)
    {
        if (!NetworkServer.active) { return; }
        // The last player who touched the taco gets the points for this stage.
        game.UpdateGame(new TacoEvent(TacoEvent.Type.STATUSCHAGE, lastPlayerToInteract, this));
        HandleStatusChangeClient(oldStatus, newStatus);
    }

    /// <summary>
    /// Handles all calls dealing with the Status changing on all Client
    /// </summary>
    [ClientRpc]
    private void HandleStatusChangeClient(Status oldStatus, Status newStatus)
    {
        ShowStageMeshes(newStatus);
    }

    /// <summary>
    /// Late-joining clients build their visuals from the synced state.
    /// </summary>
    public override void OnStartClient()
    {
        ShowStageMeshes(CurrentStatus);
    }

    // Each stage shows from its status onwards; the ordering of the Status enum matters here.
    private void ShowStageMeshes(Status status)
    {
        beefMesh.enabled = status >= Status.BEEF;
        lettuceMesh.enabled = status >= Status.LETTUCE;
        cheeseMesh.enabled = status >= Status.CHEESE;
    }

    [Server]
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        lastPlayerToInteract = interactingPlayer.PlayerNumber;
        Item.ItemID held = interactingPlayer.item.ID;
        if (CurrentStatus == Status.NONE && held == Item.ItemID.BEEF)
        {
            NetworkCurrentStatus = Status.BEEF;
            interactingPlayer.ClearItem();
        }
        else if (CurrentStatus == Status.BEEF && held == Item.ItemID.LETTUCE)
        {
            NetworkCurrentStatus = Status.LETTUCE;
            interactingPlayer.ClearItem();
        }
        else if (CurrentStatus == Status.LETTUCE && held == Item.ItemID.SHREDDED_CHEESE)
        {
            game.UpdateGame(new TacoEvent(TacoEvent.Type.CHEESEADD, interactingPlayer.PlayerNumber, this));
            NetworkCurrentStatus = Status.CHEESE;
            interactingPlayer.ClearItem();
        }
        else if (CanPickUp)
        {
            interactingPlayer.Networkitem = new Item(Item.ItemID.TACO);
            NetworkServer.Destroy(gameObject);
        }
    }

    public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
    {
        // Pick-up text comes first; an empty string means there is nothing to show.
        if (CanPickUp) {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to pick up Taco";
        } else if (interactingPlayer.item.GetData().CanPutOnFood) {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString()
                + " to put on Taco";
        }
        return "";
    }
}
