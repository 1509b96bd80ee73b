/*
 * One-time pickup: interacting throws the player's current item onto the ground, gives them a new
 * item of toGive, then destroys this object on the server. The prompt loads the item's display
 * name from Resources at "Items/" plus the ID's name.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlaceableItem : InteractableItem
{
    [SerializeField] private Item.ItemID toGive;
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        if (interactingPlayer.item.ID != Item.ItemID.EMPTY)
        {
            interactingPlayer.SrvThrowItemOnGround(true);
        }

        interactingPlayer.Networkitem = new Item(toGive);
        Mirror.NetworkServer.Destroy(this.gameObject);
    }

    public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
    {
        return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to pick up " + Resources.Load<ItemData>("Items/" + toGive).DisplayName;
    }
}
