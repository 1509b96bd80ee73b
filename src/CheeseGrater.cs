using Mirror;
using UnityEngine;

/// <summary>
/// A punch while holding a block of cheese grates it once: shredded cheese flies out and the game
/// is told how much was grated. After MAXTIMESGRATE grates the block is used up.
/// </summary>
public class CheeseGrater : InteractableItem
{
    [SerializeField] private GroundItem groundItemPrefab;
    [SerializeField] private Game game;

    [Server]
    public override void PunchInteract(NetworkGamePlayer interactingPlayer)
    {
        if (interactingPlayer.item.ID != Item.ItemID.BLOCK_CHEESE)
        {
            interactingPlayer.GetNetworkAnimator().SetTrigger("Punch");
            return;
        }

        ItemData data = interactingPlayer.item.GetData();
        // Each grate is an equal share of the block: with 300 and 3 grates, 100 a grate.
        int amountGrated = (int)(interactingPlayer.item.AmountGrated / data.MAXTIMESGRATE);
        // The count changes in place on the player's held item.
        interactingPlayer.item.NumTimesGrated++;
        SpawnItem(new Item(Item.ItemID.SHREDDED_CHEESE));

        if (GetGame() != null)
        {
            game.UpdateGame(new CheeseEvent(CheeseEvent.Type.GRATED, interactingPlayer.PlayerNumber, amountGrated));
        }

        if (interactingPlayer.item.NumTimesGrated >= data.MAXTIMESGRATE)
        {
            interactingPlayer.ClearItem();
        }
    }

    /// <summary>
    /// Launches itemToSpawn from the grater's right side, as the cutting board does.
    /// </summary>
    [Server]
    private void SpawnItem(Item itemToSpawn)
    {
        Vector3 side = this.transform.right.normalized;
        GroundItem groundItem = Instantiate(groundItemPrefab);
        groundItem.Networkitem = itemToSpawn;
        groundItem.transform.position = this.transform.position + side / 3;
        NetworkServer.Spawn(groundItem.gameObject);
        Rigidbody groundItemRb = groundItem.gameObject.GetComponent<Rigidbody>();
        groundItemRb.AddForce(((new Vector3(0, 3, 0) + side).normalized) * (1.0f / 3.0f), ForceMode.Impulse);
        groundItemRb.AddTorque(new Vector3(1, 1, 1), ForceMode.Impulse);
    }

    /// <summary>
    /// Finds the Game on first use and caches it. Returns null if the scene has none.
    /// </summary>
    public Game GetGame()
    {
        if (game == null)
        {
            game = FindObjectOfType<Game>();
        }

        return game;
    }

    public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
    {
        if (interactingPlayer.item.ID == Item.ItemID.BLOCK_CHEESE)
        {
            return "Press " + interactingPlayer.playerControls.Player.Fire.GetBindingDisplayString() + " to grate cheese";
        }
        return "";
    }
}
