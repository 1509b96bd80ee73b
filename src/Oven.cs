/*
 * Holds one synced item and cooks it over time while its owning player can be found in the room; a
 * grease bottle sets it on fire. FixedUpdate counts down the item's cooking time and mirrors it to
 * clients. It sends a COOKING event to the Game for each second of cooking, and a COOKED event
 * after upgrading the item. Catching fire ejects the held item as a ground item and blocks placing
 * until the fire timer runs out. Otherwise Interact places, swaps or takes items, then reports
 * Enter and Exit events.
 */
using System;
using Mirror;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;

public class Oven : InteractableItem
{
    [SerializeField] private ItemDisplay itemDisplay;
    [SerializeField] private GameObject firePS;
    [SerializeField] private GroundItem groundItemPrefab;

    private Game game;

    [SyncVar(hook = nameof(HandleItemChange))] public Item item;
    public Item Networkitem { get => item; set => GeneratedSyncVarSetter(value, ref item, 1UL, HandleItemChange); }
    
    [SyncVar] [SerializeField] public int playerOwnerNumber;

    [SyncVar(hook = nameof(ServerHandleFireChange))] public bool IsOnFire;
    /// <summary>
    /// Fire changes go through this setter so ServerHandleFireChange runs for each new value.
    /// </summary>
    public bool NetworkIsOnFire { get => IsOnFire; set => GeneratedSyncVarSetter(value, ref IsOnFire, 4UL, ServerHandleFireChange); }

    /// <summary>
    /// Seconds a fire lasts; fireTime is the countdown reset to this on each ignition.
    /// </summary>
    private float baseFireTime = 10;
    private float fireTime = 10;

    /// <summary>
    /// Cooking seconds built up since the last COOKING event.
    /// </summary>
    private float ScoreToAdd = 0;

    /// <summary>
    /// NetworkManager.singleton is cast and cached on first use; if it isn't a NetworkManagerMK the
    /// result is null and the cast repeats each call.
    /// </summary>
    private NetworkManagerMK Room
    {
        get {
            if (room != null) { return room; }
            return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }
    private NetworkManagerMK room;

    void Awake()
    {
        Networkitem = new Item(Item.ItemID.EMPTY);
        itemDisplay.SetItem(item);
        game = FindObjectOfType<Game>();
    }

    [ServerCallback]
    private void FixedUpdate()
    {
        if(!NetworkServer.active){ return; }

        if(IsOnFire)
        {
            // The fire counts down by the fixed step; setting it false at zero runs the hook,
            // which hides the fire effect on clients.
            if(fireTime > 0)
            {
                fireTime -= Time.fixedDeltaTime;
            }
            else
            {
                NetworkIsOnFire = false;
            }
        }
        
        // Cooking pauses, keeping its remaining time, whenever the owner can't be found in the
        // room.
        if(item.GetData().IsCookableFromOven && Room.FindPlayer(playerOwnerNumber) != null)
        {
            item.TimeToCook -= Time.fixedDeltaTime;
            // TimeToCook is changed in place rather than through the setter, so this RPC pushes
            // the value to clients every fixed step.
            updateTime(item.TimeToCook);

            ScoreToAdd += Time.fixedDeltaTime;
            // With a fixed step of 0.02 s, ScoreToAdd reaches 1 after 50 steps, sends one COOKING
            // event and resets to 0, dropping any leftover fraction.
            if (ScoreToAdd >= 1)
            {
                game.UpdateGame(new OvenEvent(item, playerOwnerNumber, OvenEvent.Type.COOKING));
                ScoreToAdd = 0;
            }

            if (item.TimeToCook <= 0)
            {
                // The COOKED event is built after the upgrade, so it carries the cooked item; if
                // that item is also cookable, cooking goes on in later steps.
                Networkitem = item.UpgradeToNextItem();
                game.UpdateGame(new OvenEvent(item, playerOwnerNumber, OvenEvent.Type.COOKED));
            }
        }
    }

    [ClientRpc] void updateTime(float time)
    {
        item.TimeToCook = time;
    }

    [Server]
    public void SetItem(Item newItem)
    {
        Networkitem = newItem;
    }

    void HandleItemChange(Item oldItem, Item newItem)
    {
        itemDisplay.SetItem(newItem);
    }

    /// <summary>
    /// The item is spawned one unit in front of the oven and cleared from the oven before spawning.
    /// It is launched along a random unit direction plus twice the forward vector, then reported
    /// with an Exit event.
    /// </summary>
    void throwOutItem()
    {
        if(item.ID != Item.ItemID.EMPTY)
        {
            GroundItem gItem = Instantiate(groundItemPrefab);
            gItem.Networkitem = item;

            gItem.transform.position = this.transform.position + this.transform.forward * 1.0f;

            Networkitem = new Item(Item.ItemID.EMPTY);

            NetworkServer.Spawn(gItem.gameObject);

            Rigidbody gItemRb = gItem.gameObject.GetComponent<Rigidbody>();

            gItemRb.AddForce(new Vector3(UnityEngine.Random.Range(-15, 15), UnityEngine.Random.Range(-15, 15), UnityEngine.Random.Range(-15, 15)).normalized
                + this.transform.forward * 2, ForceMode.Impulse);

            gItemRb.AddTorque(new Vector3(1, 1, 1), ForceMode.Impulse);
            game.UpdateGame(new OvenEvent(gItem.item, playerOwnerNumber, OvenEvent.Type.Exit));
        }
    }

    [ServerCallback]
    void ServerHandleFireChange(bool oldOnFire, bool newOnFire)
    {
        if(!NetworkServer.active){ return; }

        // Putting the fire out only hides the effect; catching fire resets the timer, ejects the
        // item and shows the effect.
        if(newOnFire == false) { ClientHandleFireChange(newOnFire); return; }

        fireTime = baseFireTime;

        throwOutItem();

        ClientHandleFireChange(newOnFire);
    }

    [ClientRpc]
    void ClientHandleFireChange(bool onFire)
    {
        if (onFire == false)
        {
            firePS.SetActive(false);
            return;
        }

        firePS.SetActive(true);
    }

    [Server]
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        Item startingItem = new Item(Item.ItemID.EMPTY);
        Item endingItem = new Item(Item.ItemID.EMPTY);
        // A grease bottle lights the oven even while it is already burning, and is used up.
        if (interactingPlayer.item.ID == Item.ItemID.GREASE_BOTTLE)
        {
            NetworkIsOnFire = true;
            fireTime = baseFireTime;

            interactingPlayer.ClearItem();
        } else
        {
            // While burning, every other interaction returns here, before the events below are
            // sent.
            if (IsOnFire) { return;}

            if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID == Item.ItemID.EMPTY)
            {
                SetItem(interactingPlayer.item);
                startingItem = interactingPlayer.item;
                
                interactingPlayer.ClearItem();
            } else if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID != Item.ItemID.EMPTY)
            {
                Item playerItem = interactingPlayer.item;
                interactingPlayer.Networkitem = item;
                Networkitem = playerItem;

                endingItem = interactingPlayer.item;
                startingItem = playerItem;
            } else if (interactingPlayer.item.ID == Item.ItemID.EMPTY)
            {
                interactingPlayer.Networkitem = item;
                endingItem = item;

                Networkitem = new Item(Item.ItemID.EMPTY);
            }
        }
        // Both events are sent after every interaction that gets this far, with EMPTY for the side
        // that didn't change: placing sends Enter with the placed item and Exit with EMPTY, and
        // lighting a fire sends both as EMPTY.
        game.UpdateGame(new OvenEvent(startingItem, playerOwnerNumber, OvenEvent.Type.Enter));
        game.UpdateGame(new OvenEvent(endingItem, playerOwnerNumber, OvenEvent.Type.Exit));
    }

    public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
    {
        // The grease prompt comes first so it still shows during a fire; the fire message then
        // hides every other prompt.
        if (interactingPlayer.item.ID == Item.ItemID.GREASE_BOTTLE){ return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to start grease fire"; }
        
        if(IsOnFire){ return "The oven is on fire! You can't put anything in there!"; }

        if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID == Item.ItemID.EMPTY)
        {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to put " +
                   interactingPlayer.item.GetData().DisplayName + " in the oven";
        }
        if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID != Item.ItemID.EMPTY)
        {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to put " +
                   interactingPlayer.item.GetData().DisplayName + " in the oven";
        }
        if (interactingPlayer.item.ID == Item.ItemID.EMPTY && item.ID != Item.ItemID.EMPTY)
        {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to take " +
                   item.GetData().DisplayName + " out of the oven";
        }
        return "";
    }
}
