/*
 * Records an oven's item, owning player number and event type for the Game's update.
 */
using UnityEngine;

public class OvenEvent
{
    public Item item;
    public Type EventType;
    public int PlayerNumber;
    public OvenEvent(Item item, int playerNumber, Type type)
    {
        this.item = item;
        EventType = type;
        PlayerNumber = playerNumber;
    }

    public enum Type
    {
        Enter, Exit, COOKED, COOKING
    }
}
