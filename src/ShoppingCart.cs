/*
 * Tracks on the server which ground items sit inside a cart's trigger, and colors the cart by
 * player. The server sets a player number, which picks a material path synced to clients, and the
 * hook loads that material onto every listed renderer. Trigger enter and exit add and remove
 * items, and each fixed update prunes destroyed entries. ItemsInCart is created only in
 * OnStartServer, so the server-only callbacks depend on that running first.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class ShoppingCart : NetworkBehaviour
{


    [SerializeField]
    private MeshRenderer[] changeColorParts;

    [SyncVar(hook = nameof(HandleMaterialChange))]
    private string matName;
    /// <summary>
    /// Assigning through this property marks the value dirty and runs HandleMaterialChange; writing
    /// matName directly skips both.
    /// </summary>
    public string NetworkmatName { get => matName; set => GeneratedSyncVarSetter(value, ref matName, 1UL, HandleMaterialChange); }

    // The number of the player this cart belongs to
    [HideInInspector]
    private int playerNumber;



    public List<GroundItem> ItemsInCart { get; private set; }

    public override void OnStartServer()
    {
        ItemsInCart = new List<GroundItem>();
    }

    // Used to differentiate players on local client.
    [Server]
    public void SetPlayerNumber(int playerNumber)
    {
        this.playerNumber = playerNumber;
        // Any number outside 0 to 3 leaves the current material unchanged.
        switch (playerNumber)
        {
            // WE USE A MAX OF 4 PLAYERS PER ROOM
            case 0:
                NetworkmatName = "Materials/Player-Default";
                break;
            case 1:
                NetworkmatName = "Materials/Player2";
                break;
            case 2:
                NetworkmatName = "Materials/Player3";
                break;
            case 3:
                NetworkmatName = "Materials/Player4";
                break;
            default:
                break;
        }
    }

    private void HandleMaterialChange(string oldMat, string newMat)
    {
        foreach (MeshRenderer meshRenderer in changeColorParts)
        {
            meshRenderer.material = Resources.Load<Material>(newMat);
        }
    }

    [ServerCallback]
    private void FixedUpdate()
    {
        // Walking backwards keeps RemoveAt from shifting entries not yet visited; Unity's null
        // check also matches destroyed items.
        for (int i = ItemsInCart.Count - 1; i >= 0; i--)
        {
            if (ItemsInCart[i] == null)
            {
                ItemsInCart.RemoveAt(i);
                Debug.Log("Null Items Found In Cart");
            }
        }
    }

    [ServerCallback]
    private void OnTriggerEnter(Collider other)
    {
        // Check if it's a grounditem
        if (other.name.StartsWith("GroundItem"))
        {
            // The GroundItem may sit on the collider or on any ancestor of it.
            GroundItem groundItem = other.GetComponentInParent<GroundItem>();
            ItemsInCart.Add(groundItem);
        }

        string itemsInCart = $"Items in player {playerNumber} cart:\n";

        foreach (GroundItem item in ItemsInCart)
        {
            // Check if the element is not null
            if (item != null)
            {
                itemsInCart += item.item.ID + "\n";
            }
            else
            {
                itemsInCart += "null\n";
            }
        }

    }

    [ServerCallback]
    private void OnTriggerExit(Collider other)
    {
        

        // Check if it's a grounditem
        if (other.name.StartsWith("GroundItem"))
        {
            GroundItem item = other.GetComponentInParent<GroundItem>();
            // Remove drops only the first match, so an item added twice stays listed once.
            ItemsInCart.Remove(item);
        }
        
    }
}
