/*
 * Networked apple pie that players build in steps on the server. A dough ball moves it from NONE
 * to DOUGH. Apple slices are added until every slice mesh is used, which moves it to APPLES.
 * Holding an item with ID CINCAN then adds fillament until it reaches MAXFILLAMENT, which moves it
 * to FILLAMENT. Status, apple count and fillament are SyncVars whose hooks and a ClientRpc show
 * the matching meshes on clients, and OnStartClient rebuilds the same visuals for a newly spawned
 * client. Steps report an ApplePieEvent to the Game's UpdateGame with the player number and the
 * pie's status at that moment.
 */
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

public class ApplePieEvent
{
    /// <summary>
    /// STATUSCHAGE events come from the status hook, APPLEADD from each slice added, and FILLING
    /// from each held fill step.
    /// </summary>
    public enum Type { STATUSCHAGE, APPLEADD, FILLING }
    
    public Type EventType;
    public ApplePie EventPie;
    /// <summary>
    /// Read from the pie when the event is built, so it keeps the status of that moment even if the
    /// pie changes later.
    /// </summary>
    public ApplePie.Status ApplePieStatus;
    public int PlayerNumber;
    /// <summary>
    /// Only set by the four-argument constructor; events built with the other constructor leave it
    /// at 0. FILLING events carry the fill added in one step, not the running total.
    /// </summary>
    public float FillAmount;
    public ApplePieEvent(Type eventType, int playerNumber, ApplePie applePie)
    {
        EventType = eventType;
        ApplePieStatus = applePie.CurrentStatus;
        EventPie = applePie;
        PlayerNumber = playerNumber;
    }

    public ApplePieEvent(Type eventType, int playerNumber, float fillAmount, ApplePie applePie)
    {
        EventType = eventType;
        ApplePieStatus = applePie.CurrentStatus;
        EventPie = applePie;
        PlayerNumber = playerNumber;
        FillAmount = fillAmount;
    }
}

public class ApplePie : InteractableItem
{
    /// <summary>
    /// Comparisons such as newStatus &gt;= DOUGH rely on this order, NONE &lt; DOUGH &lt; APPLES
    /// &lt; FILLAMENT.
    /// </summary>
    public enum Status { NONE, DOUGH, APPLES, FILLAMENT, }
    /// <summary>
    /// The status a finished pie has reached, the last step of the order.
    /// </summary>
    public const Status PieReady = Status.FILLAMENT;

    [SerializeField]
    private MeshRenderer[] doughMesh = default;

    [SerializeField]
    private MeshRenderer fillamentMesh = default;

    [SerializeField]
    private MeshRenderer[] appleSlices = default;

    [SerializeField]
    private Game game = default;

    [SerializeField]
    private float MAXFILLAMENT = 12;

    [SyncVar(hook = nameof(HandleFillamentChange))]
    private float fillament; // Synced among clients
    /// <summary>
    /// Assigning through this property rather than the field marks dirty bit 1 for syncing and runs
    /// HandleFillamentChange; the other SyncVars use bits 2 and 4.
    /// </summary>
    public float Networkfillament { get => fillament; set => GeneratedSyncVarSetter(value, ref fillament, 1UL, HandleFillamentChange); }

    [SyncVar(hook = nameof(HandleSlicesChange))]
    public int NumApples;
    public int NetworkNumApples { get => NumApples; set => GeneratedSyncVarSetter(value, ref NumApples, 2UL, HandleSlicesChange); }

    /// <summary>
    /// Player number of the latest Interact or HoldInteract caller, or -1 before any; the status
    /// hook reads it because the hook receives no player.
    /// </summary>
    private int lastPlayerToInteract = -1;

    /// <summary>
    /// Replaced in Awake by the filling mesh's authored Y scale, so a full pie restores the mesh to
    /// the height it was placed at.
    /// </summary>
    private float MaxFillamentMeshHeight = 1.0f;

    public bool CanPickUp;

    public void Awake()
    {
        MaxFillamentMeshHeight = fillamentMesh.gameObject.transform.localScale.y;
    }

    [SyncVar(hook = nameof(HandleStatusChangeServer))]
    public Status CurrentStatus;
    public Status NetworkCurrentStatus { get => CurrentStatus; set => GeneratedSyncVarSetter(value, ref CurrentStatus, 4UL, HandleStatusChangeServer); }

    /// <summary>
    /// Handles all calls dealing with the Status changing on the Server
    /// </summary>
    /// <param name="oldStatus"></param>
    /// <param name="newStatus"></param>
    [ServerCallback]
    private void HandleStatusChangeServer(Status oldStatus, Status newStatus)
    {
        // Interact and HoldInteract set lastPlayerToInteract before they assign
        // NetworkCurrentStatus, so the event names the player who caused the change.
        game.UpdateGame(new ApplePieEvent(ApplePieEvent.Type.STATUSCHAGE, lastPlayerToInteract, this));
        // The ClientRpc passes the new status on to clients so they can show the dough meshes.
        HandleStatusChangeClient(oldStatus, newStatus);
    }

    /// <summary>
    /// Handles all calls dealing with the Status changing on all Client 
    /// </summary>
    [ClientRpc]
    private void HandleStatusChangeClient(Status oldStatus, Status newStatus)
    {
        // Every status from DOUGH on shows the dough meshes; nothing here hides them again.
        if (newStatus >= Status.DOUGH)
        {
            for (int i = 0; i < doughMesh.Length; i++)
                doughMesh[i].enabled = true;
        }
    }

    // Syncs the apples
    private void HandleSlicesChange(int oldSlices, int newSlices)
    {
        // Shows the slice at the index of the previous count: going from 2 to 3 apples turns on
        // slice 2, the third slice.
        appleSlices[oldSlices].enabled = true;
    }

    // Syncs the fillment
    private void HandleFillamentChange(float oldFill, float newFill)
    {
        // Hidden at zero so an empty pie shows no filling.
        fillamentMesh.enabled = (newFill > 0.0f);
        // The Y scale is the fill fraction of the full height: with fillament 6, MAXFILLAMENT 12
        // and a full height of 1, it becomes 0.5. X and Z are kept.
        fillamentMesh.gameObject.transform.localScale = new Vector3(fillamentMesh.gameObject.transform.localScale.x,
                                                                     (fillament / MAXFILLAMENT) * MaxFillamentMeshHeight,
                                                                    fillamentMesh.gameObject.transform.localScale.z);
    }

    /// <summary>
    /// Things dealing with initilization on the client that the players need such as syncing
    /// </summary>
    public override void OnStartClient()
    {
        //Set fillment mesh height based on the synced fillament
        fillamentMesh.gameObject.transform.localScale = new Vector3(fillamentMesh.gameObject.transform.localScale.x, 0.0f,
                                                                    fillamentMesh.gameObject.transform.localScale.z);
        // A newly spawned client gets no earlier hook calls, so the meshes are rebuilt from the
        // synced values. For example, NumApples 2 shows slices 0 and 1 only.
        for (int i = 0; i < doughMesh.Length; i++)
            doughMesh[i].enabled = CurrentStatus >= Status.DOUGH;

        for (int i = 0; i < appleSlices.Length; i++)
            appleSlices[i].enabled = i < NumApples;

        fillamentMesh.enabled = CurrentStatus >= Status.APPLES && fillament > 0.0f;
        fillamentMesh.gameObject.transform.localScale = new Vector3(fillamentMesh.gameObject.transform.localScale.x, (fillament / MAXFILLAMENT) * MaxFillamentMeshHeight,
                                                                    fillamentMesh.gameObject.transform.localScale.z);
    }


    [Server]
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        //Put in dough ball at the start
        lastPlayerToInteract = interactingPlayer.PlayerNumber;
        // Each branch checks the status first; an item that does not fit the current step does
        // nothing here.
        if (CurrentStatus == Status.NONE)
        {
            if (interactingPlayer.item.ID == Item.ItemID.DOUGHBALL)
            {
                NetworkCurrentStatus = Status.DOUGH;
                interactingPlayer.ClearItem();
            }
        }
        else if (CurrentStatus == Status.DOUGH && interactingPlayer.item.ID == Item.ItemID.APPLE_SLICE)
        {
            // Going through the property sends the new count to clients and runs
            // HandleSlicesChange.
            NetworkNumApples = NumApples + 1;

            game.UpdateGame(new ApplePieEvent(ApplePieEvent.Type.APPLEADD, interactingPlayer.PlayerNumber, this));

            interactingPlayer.ClearItem();
            // When the count equals the number of slice meshes, for example 3 apples with 3
            // slices, the pie moves on to filling.
            if (NumApples == appleSlices.Length)
            {
                NetworkCurrentStatus = Status.APPLES;
            }
        }
        else if (CanPickUp) {
            // Reached when neither earlier branch applies. The player receives a RAWAPPLEPIE item
            // and the pie object is removed from the network.
            Item item = new Item(Item.ItemID.RAWAPPLEPIE);
            interactingPlayer.Networkitem = item;
            NetworkServer.Destroy(gameObject);
        }
    }

    [Server]
    public override void HoldInteract(NetworkGamePlayer interactingPlayer)
    {
        lastPlayerToInteract = interactingPlayer.PlayerNumber;
        if (CurrentStatus == Status.APPLES)
        {
            if (interactingPlayer.item.ID == Item.ItemID.CINCAN)
            {
                // Holds the fill amount to send with the event
                float fillAmount = fillament;

                // Adds one physics step of filling to the Pie
                Networkfillament = fillament + Time.fixedDeltaTime;
                // The can loses the same amount the pie gains, so each call moves one physics step
                // of fillament from can to pie.
                interactingPlayer.item.fillament -= Time.fixedDeltaTime;
                // Sends the amount just added. With fixedDeltaTime 0.02 that is 0.02 per call, so
                // filling up to MAXFILLAMENT 12 takes 600 calls.
                game.UpdateGame(new ApplePieEvent(ApplePieEvent.Type.FILLING, interactingPlayer.PlayerNumber, fillament - fillAmount, this));

                if (interactingPlayer.item.fillament <= 0) // Checks if Cincan is out of fillament
                {
                    interactingPlayer.ClearItem();
                }
                // Reaching MAXFILLAMENT sets the final status, and the can is cleared even if it
                // still holds fillament.
                if(fillament >= MAXFILLAMENT) // Checks if pie is ready
                {
                    NetworkCurrentStatus = Status.FILLAMENT;
                    interactingPlayer.ClearItem();
                }
            }
        }
        else
        {
            // Holding does nothing in any status other than APPLES.
            return;
        }
    }

    public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
    { 
        if (CanPickUp) {
            // The pick-up prompt takes precedence. Both prompts show the player's current Interact
            // binding.
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to pick up Pie";
        } else if (interactingPlayer.item.GetData().CanPutOnFood) {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString()
                + " to put on Pie";
        }
        // An empty string when neither prompt applies.
        return "";
    }
}
