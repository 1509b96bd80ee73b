/*
 * Represents a pickable item lying in the world. The server holds an Item in a synced field, and
 * changes run HandleItemChange, which shows or hides the placeholder box, passes the item to the
 * child ItemDisplay and starts or stops the spin-and-hop tweens. On the server, an object that
 * falls below a height of -25 is moved back to a spawn point. Interact hands the item to a player
 * and then despawns this object.
 */
using DG.Tweening;
using Mirror;
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class GroundItem : InteractableItem
{
    [SyncVar(hook = nameof(HandleItemChange))]
    public Item item;
    public Item Networkitem { get => item; set => GeneratedSyncVarSetter(value, ref item, 1UL, HandleItemChange); }

    [SerializeField] private ItemDisplay groundItemDisplay;
    [SerializeField] private MeshRenderer boxMesh;
    [SerializeField] private Item.ItemID initItemID;

    [SerializeField] private float spinDuration = 1f;
    [SerializeField] private float hopDuration = 0.5f;

    public void Awake()
    {
        Networkitem = new Item(initItemID);
        groundItemDisplay = this.gameObject.GetComponentInChildren<ItemDisplay>();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Draws the item that arrived with the spawn data, without waiting for a change hook.
        groundItemDisplay.UpdateVisuals(item);
    }
    public override void OnStartServer()
    {
        base.OnStartServer();
        // Skipped for EMPTY, so an item assigned between Instantiate and NetworkServer.Spawn (as
        // Lettuce does) is not overwritten by the scene default.
        if(initItemID != Item.ItemID.EMPTY)
        {
            Networkitem = new Item(initItemID);
        }
        groundItemDisplay.SetItem(item);
    }

    [ServerCallback]
    private void FixedUpdate()
    {
        if (!NetworkServer.active) { return; }
        // The object is moved to the ultraSpawnLocation of the root object named GameHandler, or
        // to the world origin when no such root object exists.
        if(this.transform.position.y <= -25f)
        {
            Game g = null;
            Scene activeScene = SceneManager.GetActiveScene();
            GameObject[] rootObjects = activeScene.GetRootGameObjects();
            foreach (GameObject gameObject in rootObjects)
            {
                if (gameObject.name == "GameHandler")
                {
                    g = gameObject.GetComponent<Game>();
                }
            }

            if(g != null)
            {
                transform.position = g.ultraSpawnLocation.position;
            }
            else
            {
                transform.position = new Vector3(0f, 0f, 0f);
            }

        }
    }

    [Server]
    public void SetItemID(Item.ItemID id)
    {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void GroundItem::SetItemID(Item/ItemID)' called when server was not active"); return;}
        Networkitem = new Item(id);
    }

    private void HandleItemChange(Item oldItem, Item newItem)
    {
        
        if(newItem.ID == Item.ItemID.EMPTY) { boxMesh.enabled = true; }
        else { boxMesh.enabled = false; }
        

        // ItemDisplay.SetItem acts only on the server, so on a pure client this call does nothing
        // and the display relies on its own synced value.
        groundItemDisplay.SetItem(newItem);

        if (newItem.GetData().Spins)
        {
            // With hopDuration 0.5, each rise and each fall takes 0.25 seconds. The hop is 0.25
            // units on a server or host and 0.06 units on a client-only instance.
            float hopDistance = 0.25f;
            if (isClientOnly)
            {
                hopDistance = 0.06f;
            }
            // Killing the running tweens first keeps repeated item changes from stacking extra
            // loops on the same transform.
            groundItemDisplay.transform.DOKill();
            groundItemDisplay.transform.DOLocalMoveY(groundItemDisplay.transform.localPosition.y + hopDistance, hopDuration / 2).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
            // The relative, incremental rotation adds 360 degrees about Y every spinDuration
            // seconds, with no end.
            groundItemDisplay.transform.DOLocalRotate(new Vector3(0f, 360f, 0f), spinDuration, RotateMode.Fast).SetRelative().SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
        }
        else
        {
            groundItemDisplay.transform.DOKill();
        }
    }

    [Server]
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void GroundItem::Interact(NetworkGamePlayer)' called when server was not active"); return; }

        // Any held item is thrown down first, because the assignment below overwrites the player's
        // item.
        if(interactingPlayer.item.ID != Item.ItemID.EMPTY)
        {
            interactingPlayer.SrvThrowItemOnGround(true);
        }

        interactingPlayer.Networkitem = item;

        NetworkServer.Destroy(gameObject);
    }

    public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
    {
        // Builds the prompt from the display string of the current Interact binding and the
        // DisplayName in this item's ItemData.
        return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to pick up " + item.GetData().DisplayName;
    }
}
