/*
 * Plain record of a cutting board event type, the item involved and the player credited, passed to
 * the Game's update.
 */
using UnityEngine;

public class CuttingBoardEvent
{
    public Type EventType;
    public int PlayerNumber;
    public Item item;
    public CuttingBoardEvent(Type eventType, Item item, int playerNumber)
    {
        EventType = eventType;
        this.item = item;
        PlayerNumber = playerNumber;
    }

    public enum Type
    {
        ENTER, EXIT, CUT
    }
}
