/*
 * Event data for lettuce, holding the event type (created, destroyed or cut), the player number
 * and a cut count.
 */
using Mirror;
using UnityEngine;

public class LettuceEvent
{
    public enum Type { CREATED, DESTROYED, CUT }

    public int Cuts;
    public Type EventType;
    public int PlayerNumber; 

    public LettuceEvent(Type eventType, int playerNumber, int cuts)
    {
        EventType = eventType;
        Cuts = cuts;
        PlayerNumber = playerNumber;
    }
}
