/*
 * Holds one synced item that players place, swap or take with Interact, and cuts it when a player
 * holding a kitchen knife punches the board. Each cut raises the item's cut count. Every
 * CutsToSpawn cuts it spawns an upgraded ground item beside the board. It reports a CUT event to
 * the Game when one exists, and empties the board once MAXCUTS is reached. Clients follow the item
 * through the sync hook, and get the cut sound and knife slash through RPCs.
 */
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

public class CuttingBoard : InteractableItem
{
    [SerializeField] private ItemDisplay itemDisplay;
    [SerializeField] private GroundItem groundItemPrefab;
    [SerializeField] private RandomSound randomSound;

    [SyncVar(hook = nameof(HandleItemChange))]
    private Item item;
    /// <summary>
    /// Writes go through Mirror's setter with dirty bit 1, so the new item reaches clients and
    /// HandleItemChange runs; assigning the item field directly skips both.
    /// </summary>
    public Item Networkitem { get => item; set => GeneratedSyncVarSetter(value, ref item, 1UL, HandleItemChange); }

    /// <summary>
    /// -1 means no fixed owner, and PunchInteract then credits each cut to whichever player
    /// punched.
    /// </summary>
    [SerializeField] public int PlayerOwnerNumber = -1;

    public Game game;

    /// <summary>
    /// Every board starts empty, and the display is set directly to match.
    /// </summary>
    private void Awake()
    {
        Networkitem = new Item(Item.ItemID.EMPTY);
        itemDisplay.SetItem(item);
    }

    [Server]
    public override void PunchInteract(NetworkGamePlayer interactingPlayer)
    {
        // Only a knife holder can cut; any other punch is ignored outright, without even the punch
        // animation.
        if (interactingPlayer.item.ID != Item.ItemID.KITCHEN_KNIFE) return;

        if (item.GetData().CanCut)
        {
            // A bread loaf becomes a sliced loaf before counting, carrying its cut count over, so
            // the steps below use the sliced loaf's data.
            if (item.ID == Item.ItemID.BREADLOAF)
            {
                UpdateItemID(Item.ItemID.SLICEDLOAF);
            }

            item.NumTimesCut++;
            // The count is changed on the held item rather than by assigning a new one through
            // Networkitem, so the display is refreshed by hand.
            itemDisplay.SetItem(item);

            // With CutsToSpawn 3, cuts 3, 6 and 9 each spawn one upgraded item.
            if (item.NumTimesCut % item.GetData().CutsToSpawn == 0)
            {
                SpawnItem(item.UpgradeToNextItem());
            }
            
            if (GetGame() != null)
            {
                // A fixed owner takes precedence over the punching player.
                int playerNumber = PlayerOwnerNumber > -1 ? PlayerOwnerNumber : interactingPlayer.PlayerNumber;
                game.UpdateGame(new CuttingBoardEvent(CuttingBoardEvent.Type.CUT, item, playerNumber));
            }
            
            // With CutsToSpawn 3 and MAXCUTS 6, the board spawns twice and then empties on the
            // sixth cut, after that cut's spawn and event.
            if (item.NumTimesCut >= item.GetData().MAXCUTS)
            {
                Networkitem = new Item(Item.ItemID.EMPTY);
            }

            playCutSound();
            playCutAnimation(interactingPlayer);
        }
        else
        {
            // A knife punch on something that can't be cut just plays the punch animation.
            interactingPlayer.GetNetworkAnimator().SetTrigger("Punch");
        }
    }

    [Server]
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        Item startingItem = new Item(Item.ItemID.EMPTY);
        Item endingItem = new Item(Item.ItemID.EMPTY);
        // Three cases in order: place when the board is empty, swap when both hold something, take
        // when the player's hands are empty.
        if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID == Item.ItemID.EMPTY)
        {
            SetItem(interactingPlayer.item);
            startingItem = interactingPlayer.item;
            
            interactingPlayer.ClearItem();
        } 
        else if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID != Item.ItemID.EMPTY)
        {
            // The player's item is saved first because the next line overwrites it with the
            // board's item.
            Item playerItem = interactingPlayer.item;
            interactingPlayer.Networkitem = item;
            Networkitem = playerItem;
            endingItem = interactingPlayer.item;
            startingItem = playerItem;
        } 
        else if (interactingPlayer.item.ID == Item.ItemID.EMPTY)
        {
            interactingPlayer.Networkitem = item;
            endingItem = item;
            SetItem(new Item(Item.ItemID.EMPTY));
        }
        
    }

    [Server]
    public void SpawnItem(Item itemToSpawn)
    {
        Vector3 rightDirection = this.transform.right.normalized;
        // This checks the board's own item, not itemToSpawn; PunchInteract calls it before
        // clearing the board, so the final spawn still happens.
        if (item.ID != Item.ItemID.EMPTY)
        {
            GroundItem groundItem = Instantiate(groundItemPrefab);
            groundItem.Networkitem = itemToSpawn;
            groundItem.transform.position = this.transform.position + rightDirection / 3;
            NetworkServer.Spawn(groundItem.gameObject);
            Rigidbody groundItemRb = groundItem.gameObject.GetComponent<Rigidbody>();
            // Direction is (right + 3 up) normalized, scaled to a one-third impulse, so the item
            // pops mostly upward and a little to the right, starting a third of a unit right of
            // the board.
            groundItemRb.AddForce(((new Vector3(0, 3, 0) + rightDirection).normalized) * (1.0f/3.0f),
                ForceMode.Impulse);
            groundItemRb.AddTorque(new Vector3(1, 1, 1), ForceMode.Impulse);
        }
    }

    public void HandleItemChange(Item oldItem, Item newItem)
    {
        itemDisplay.SetItem(newItem);
    }
    
    public void SetItem(Item newItem)
    {
        Networkitem = newItem;
    }

    /// <summary>
    /// The Game is found lazily and cached; if the scene has none this returns null and
    /// PunchInteract skips the event.
    /// </summary>
    public Game GetGame()
    {
        if (game == null)
        {
            game = FindObjectOfType<Game>();
        }

        return game;
    }
    
    [ClientRpc]
    private void playCutSound()
    {
        randomSound.PlaySound();
    }
    
    [ClientRpc]
    private void playCutAnimation(NetworkGamePlayer interactingPlayer)
    {
        interactingPlayer.GetComponent<EffectControl>().PlayKnifeSlash(gameObject.transform.position);
    }

    /// <summary>
    /// A new item of the given ID keeps the old cut count, so progress toward spawns and MAXCUTS
    /// survives the swap.
    /// </summary>
    [Server]
    private void UpdateItemID(Item.ItemID id)
    {
        Item itemToSpawn = new Item(id);
        itemToSpawn.NumTimesCut = item.NumTimesCut;
        Networkitem = itemToSpawn;
    }

    public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
    {
        // The cut prompt is checked first, so it wins over the place, swap and take prompts; the
        // swap case reuses the place wording, and an empty board with empty hands yields an empty
        // string.
        if ((item.GetData().CanCut) && (interactingPlayer.item.ID == Item.ItemID.KITCHEN_KNIFE))
        {
            return "Press " + interactingPlayer.playerControls.Player.Fire.GetBindingDisplayString() + " to cut " +
                   item.GetData().DisplayName;
        }
        
        if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID == Item.ItemID.EMPTY)
        {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to put " +
                   interactingPlayer.item.GetData().DisplayName + " on the cutting board";
        }
        if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID != Item.ItemID.EMPTY)
        {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to put " +
                   interactingPlayer.item.GetData().DisplayName + " on the cutting board";
        }
        if (interactingPlayer.item.ID == Item.ItemID.EMPTY && item.ID != Item.ItemID.EMPTY)
        {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to take " +
                   item.GetData().DisplayName + " off the cutting board";
        }
        return "";
    }
}
