using Mirror;
using UnityEngine;

/// <summary>
/// Base for objects players act on. Every default does nothing on the server, so subclasses
/// override only the actions they support.
/// </summary>
public abstract class InteractableItem : NetworkBehaviour
{

    /**************************************
     *  INTERACTION METHODS
     *************************************/

    [Server]
    public virtual void Interact(NetworkGamePlayer interactingPlayer)
    {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void InteractableItem::Interact(NetworkGamePlayer)' called when server was not active"); return; }
        //This is the default action when the player attempts to interact with an interactable object
    }

    [Server]
    public virtual void HoldInteract(NetworkGamePlayer interactingPlayer)
    {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void InteractableItem::HoldInteract(NetworkGamePlayer)' called when server was not active"); return; }
        //This is the default action when the player attempts to hold interact with an interactable object
    }

    [Server]
    public virtual void PunchInteract(NetworkGamePlayer interactingPlayer)
    {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void InteractableItem::PunchInteract(NetworkGamePlayer)' called when server was not active"); return; }
        //This is the default action when the player attempts to punch an interactable object
    }

    [Server]
    public virtual string GetDisplayText(NetworkGamePlayer interactingPlayer)
    {
        // On a client this logs and returns null rather than the empty string; GroundItem
        // overrides it without the server guard.
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.String InteractableItem::GetDisplayText(NetworkGamePlayer)' called when server was not active"); return default; }
        return "";
    }
}
