/*
 * Game mode whose server physics step only runs the shared base update.
 */
using UnityEngine;
using Mirror;

public class Teams_Soup : Game
{

    [ServerCallback]
    private void FixedUpdate()
    {
        BaseGameUpdate();
    }
}
