/*
 * Event data for a taco, holding the taco, the player number and the taco's status as read when
 * the event is built.
 */
using System;
using UnityEngine;
using Mirror;

public class TacoEvent
{
    public enum Type { STATUSCHAGE, CHEESEADD }

    public Type EventType;
    public Taco EventTaco;
    public Taco.Status TacoStatus;
    public int PlayerNumber;

    public TacoEvent(Type eventType, int playerNumber, Taco taco)
    {
        EventType = eventType;
        TacoStatus = taco.CurrentStatus;
        EventTaco = taco;
        PlayerNumber = playerNumber;
    }
}
