/*
 * Event data for grated cheese, holding the grating player's number and the amount grated.
 */
using UnityEngine;
using Mirror;

public class CheeseEvent
{
    public enum Type { GRATED }
    public Type EventType;
    public int PlayerNumber;
    public int AmountGrated;

    public CheeseEvent(Type eventType, int playerNumber, int amountGrated) {
        EventType = eventType;
        PlayerNumber = playerNumber;
        AmountGrated = amountGrated;
    }
}
