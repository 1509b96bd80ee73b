/*
 * Dispenser that never runs out: interacting drops whatever the player holds onto the ground, then
 * hands them a fresh item of the configured ID.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InfiniteBox : InteractableItem
{
    [SerializeField] private Item.ItemID toSpawn;

    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        if (interactingPlayer.item.ID != Item.ItemID.EMPTY)
        {
            interactingPlayer.SrvThrowItemOnGround(false);
        }

        interactingPlayer.Networkitem = new Item(toSpawn);
    }
}
