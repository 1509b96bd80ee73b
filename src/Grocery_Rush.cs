using UnityEngine;
using Mirror;
using static Item;

public class Grocery_Rush : Game
{
    [Header("Grocery Game Specific")]
    [SerializeField]
    private GameObject ShoppingCartPrefab = default;

    [ServerCallback]
    private void FixedUpdate()
    {
        // Runs only on the server; it keeps the base bounds checks and timers running.
        BaseGameUpdate();
    }

    /// <summary>
    /// Starts the game on the Server
    /// </summary>
    [Server]
    public override void StartGame()
    {
        // Spawn all Shopping Carts for the players at there initial spawning position
        base.StartGame();
        foreach (NetworkGamePlayer player in Room.GamePlayers) {
            //Adds the shopping carts for the player
            GameObject playerCart = Instantiate(ShoppingCartPrefab);
            // Each cart appears 4 units along -x from its player's spawn point, which
            // base.StartGame has just set.
            Vector3 spawnLocation = player.transform.position + new Vector3(-4, 0, 0);
            playerCart.transform.position = spawnLocation;
            // The player number is set before Spawn so the cart is tied to its owner when clients
            // receive it.
            playerCart.GetComponent<ShoppingCart>().SetPlayerNumber(player.PlayerNumber);

            NetworkServer.Spawn(playerCart.gameObject);
        }
    }
}
