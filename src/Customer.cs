/*
 * Lets a player hand a non-empty held item to the customer on the server, where it becomes a
 * TurnInEvent for the Game, found in the scene when not set.
 */
using Mirror;
using UnityEngine;

/// <summary>
/// Takes turn-ins: the held item is reported to the game, which decides whether it ends the round.
/// </summary>
public class Customer : InteractableItem
{
    [SerializeField] private Game game;

    [Server]
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        // An empty hand does nothing, matching the empty prompt from GetDisplayText.
        if (interactingPlayer.item.ID == Item.ItemID.EMPTY) return;
        if (GetGame() != null)
        {
            game.UpdateGame(new TurnInEvent(interactingPlayer.item, interactingPlayer.PlayerNumber));
        }
    }

    public Game GetGame()
    {
        // Searched once when unset, then kept; with no Game in the scene it stays null and the
        // turn-in is skipped.
        if (game == null)
        {
            game = FindObjectOfType<Game>();
        }

        return game;
    }

    public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
    {
        if (interactingPlayer.item.ID == Item.ItemID.EMPTY) return "";
        return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to give " +
               interactingPlayer.item.GetData().DisplayName + " to the customer";
    }
}
