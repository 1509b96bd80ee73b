/*
 * Carries an item, a player number and a stove event type, including a NEEDFLIP kind, as one plain
 * record.
 */
using UnityEngine;

public class StoveEvent
{
    public Item item;
    public Type EventType;
    public int PlayerNumber;
    public StoveEvent(Item item, int playerNumber, Type type)
    {
        this.item = item;
        EventType = type;
        PlayerNumber = playerNumber;
    }

    public enum Type
    {
        Enter, Exit, COOKED, COOKING, NEEDFLIP
    }
}
