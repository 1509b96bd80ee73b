using UnityEngine;

/// <summary>
/// Turn-in event for Game.UpdateGame: the item handed to the customer and the player who handed it.
/// </summary>
public class TurnInEvent
{
    public Item item;
    public int PlayerNumber;

    public TurnInEvent(Item item, int playerNumber)
    {
        this.item = item;
        PlayerNumber = playerNumber;
    }
}
