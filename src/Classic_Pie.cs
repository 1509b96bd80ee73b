/*
 * Runs the server side of the apple pie round. Each player forms their own team, and a dough
 * object is spawned at the central spawn point. UpdateGame turns gameplay events into score for
 * the acting player and moves currentState through DOUGH, APPLE, CINNAMON_CAN, HELDRAWPIE and
 * HELDPIE, spawning the next ingredient through spawnItemAtCenter and replacing defaultTopText at
 * each step. FixedUpdate drives the base update and a countdown that drops random extra items,
 * with the pool chosen by currentState. Hints come from GetTopTextBasedOnHeldItem, which
 * PlayerItemSwitched and UpdateGamePlayersTopText push to players, and handing in the cooked pie
 * ends the game.
 */
using Mirror;
using UnityEngine;

public class Classic_Pie : Game
{
    [Header("Classic Pie Specific")]
    [SerializeField] private Transform[] itemSpawnLocations;

    /// <summary>
    /// Instantiated once in StartGame at ultraSpawnLocation and spawned over the network as a whole
    /// GameObject.
    /// </summary>
    [SerializeField] private GameObject pieDoughPrefab;

    /// <summary>
    /// Seconds between extra item drops after the first one.
    /// </summary>
    private float defaultExtraItemTimer = 22f;

    /// <summary>
    /// Counts down in FixedUpdate; starting at 0.1 makes the first drop come within a handful of
    /// physics ticks, e.g. about five or six at a 0.02 s step, after which it resets to 22.
    /// </summary>
    private float extraItemTimer = 0.1f;
    private Lettuce lettuce;

    /// <summary>
    /// Player number of whoever put the raw pie in an oven, or -1 when nobody has; it picks who is
    /// paid for baking and who sees "Defend your oven!".
    /// </summary>
    private int playerWithPieInOven = -1;
    /// <summary>
    /// Drop pool while currentState is HELDRAWPIE; it adds GREASE_BOTTLE, which the hint text pairs
    /// with "Set an oven on fire!".
    /// </summary>
    private readonly Item.ItemID[] pieBake =
    {
        Item.ItemID.INSTANT_RISE_DOUGH, Item.ItemID.GREASE_BOTTLE, Item.ItemID.HOT_POTATO, Item.ItemID.ONION_GRENADE,
        Item.ItemID.BEER, Item.ItemID.PAN
    };

    /// <summary>
    /// Drop pool for every other state.
    /// </summary>
    private readonly Item.ItemID[] normal =
        { Item.ItemID.INSTANT_RISE_DOUGH, Item.ItemID.HOT_POTATO, Item.ItemID.ONION_GRENADE, Item.ItemID.BEER, Item.ItemID.PAN };

    //local variables
    private PieGameState currentState;

    [Server]
    public override void StartGame()
    {
        // Logs a warning and returns when no server is active, so clients never change the round.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Classic_Pie::StartGame()' called when server was not active");
            return;
        }

        // Team number equals player number, so every player scores alone.
        foreach (NetworkGamePlayer ngp in Room.GamePlayers) ngp.NetworkTeamNumber = ngp.PlayerNumber;
        // State and default hint are set before base.StartGame so they are already in place when
        // it runs.
        currentState = PieGameState.DOUGH;
        defaultTopText = "Knead the Dough!";
        base.StartGame();
        var spawnedPieDough = Instantiate(pieDoughPrefab);
        spawnedPieDough.transform.position = ultraSpawnLocation.position;
        // Instantiate alone only creates the dough on the server; NetworkServer.Spawn makes it
        // exist on clients too.
        NetworkServer.Spawn(spawnedPieDough.gameObject);
    }

    [ServerCallback]
    private void FixedUpdate()
    {
        if (!NetworkServer.active) return;
        // The base per-tick update runs on every tick, before the item timer can return early.
        BaseGameUpdate();
        if (extraItemTimer > 0)
        {
            extraItemTimer -= Time.fixedDeltaTime;
            return;
        }

        // The timer is reset before the spawn, so drops keep coming every 22 seconds whatever the
        // state.
        extraItemTimer = defaultExtraItemTimer;
        spawnExtraItem();
    }

    /// <summary>
    ///     We need to apply points here
    /// </summary>
    /// <param name="o"></param>
    [Server]
    public override void UpdateGame(object o)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Classic_Pie::UpdateGame(System.Object)' called when server was not active");
            return;
        }

        if (o is DoughEvent)
        {
            var dEvent = (DoughEvent)o;
            // Dough punches pay per punch: 100 each, or 50 while the dough is on the ground, e.g.
            // 3 punches on the ground give 150.
            var extraPunchPoints = dEvent.OnGround ? 50 : 100;
            var doughHitter = Room.FindPlayer(dEvent.PlayerNumber);
            doughHitter.NetworkScore = doughHitter.Score + dEvent.Punches * extraPunchPoints;
            return;
        }

        if (o is CuttingBoardEvent)
        {
            var cEvent = (CuttingBoardEvent)o;
            // Only cutting an apple scores; other cutting board events and items are ignored.
            if (cEvent.EventType == CuttingBoardEvent.Type.CUT && cEvent.item.ID == Item.ItemID.APPLE)
            {
                var choppycho = Room.FindPlayer(cEvent.PlayerNumber);
                choppycho.NetworkScore = choppycho.Score + 50;
            }
        }

        if (o is ApplePieEvent)
        {
            var aEvent = (ApplePieEvent)o;
            if (aEvent.EventType == ApplePieEvent.Type.STATUSCHAGE)
            {
                // Dough done: the kneader gets 500, the apple and knife appear and the round moves
                // to the apple step.
                if (aEvent.ApplePieStatus == ApplePie.Status.DOUGH)
                {
                    var kneader = Room.FindPlayer(aEvent.PlayerNumber);
                    kneader.NetworkScore = kneader.Score + 500;
                    spawnItemAtCenter(Item.ItemID.APPLE);
                    spawnItemAtCenter(Item.ItemID.KITCHEN_KNIFE);
                    currentState = PieGameState.APPLE;
                    defaultTopText = "Get the apple to your cutting board and cut!";
                }

                // Apples done: the cinnamon can appears for the filling step.
                if (aEvent.ApplePieStatus == ApplePie.Status.APPLES)
                {
                    currentState = PieGameState.CINNAMON_CAN;
                    spawnItemAtCenter(Item.ItemID.CINCAN);
                    defaultTopText = "Pour the Cinnamon Macerate on the pie!";
                }

                if (aEvent.ApplePieStatus == ApplePie.Status.FILLAMENT)
                {
                    currentState = PieGameState.HELDRAWPIE;
                    defaultTopText = "Grab the uncooked pie!";
                }

                // Only once the filling is done can the pie be picked up, so it cannot reach an
                // oven earlier.
                if (aEvent.ApplePieStatus == ApplePie.Status.FILLAMENT) aEvent.EventPie.CanPickUp = true;
            }
            else if (aEvent.EventType == ApplePieEvent.Type.APPLEADD)
            {
                var appleMaster = Room.FindPlayer(aEvent.PlayerNumber);
                appleMaster.NetworkScore = appleMaster.Score + 100;
            }
            else if (aEvent.EventType == ApplePieEvent.Type.FILLING)
            {
                var cinnamonFlex = Room.FindPlayer(aEvent.PlayerNumber);
                // Filling points scale with FillAmount and the int cast truncates, e.g. 0.5 gives
                // 150 and 0.333 gives 99.
                cinnamonFlex.NetworkScore = cinnamonFlex.Score + (int)(300 * aEvent.FillAmount);
            }
        }

        if (o is OvenEvent)
        {
            var oEvent = (OvenEvent)o;
            // A cooked pie pays the owner recorded at Enter, so the owner is read before
            // playerWithPieInOven goes back to -1.
            if (oEvent.item.ID == Item.ItemID.COOKEDAPPLEPIE)
                if (oEvent.EventType == OvenEvent.Type.COOKED)
                {
                    currentState = PieGameState.HELDPIE;
                    defaultTopText = "Grab the cooked pie!";
                    var cooker = Room.FindPlayer(playerWithPieInOven);
                    cooker.NetworkScore = cooker.Score + 300;
                    playerWithPieInOven = -1;
                }

            if (oEvent.item.ID == Item.ItemID.RAWAPPLEPIE)
            {
                // Each COOKING event pays the current oven owner 100, so points add up while the
                // pie stays in.
                if (oEvent.EventType == OvenEvent.Type.COOKING)
                {
                    var threateningThePlayer = Room.FindPlayer(playerWithPieInOven);
                    threateningThePlayer.NetworkScore = threateningThePlayer.Score + 100;
                }

                // Enter and Exit change who gets the "Defend your oven!" hint, so every player's
                // hint is refreshed.
                if (oEvent.EventType == OvenEvent.Type.Enter)
                {
                    playerWithPieInOven = oEvent.PlayerNumber;
                    UpdateGamePlayersTopText();
                }
                else if (oEvent.EventType == OvenEvent.Type.Exit)
                {
                    playerWithPieInOven = -1;
                    UpdateGamePlayersTopText();
                }
                else if (oEvent.EventType == OvenEvent.Type.COOKED)
                {
                    UpdateGamePlayersTopText();
                }
            }
        }

        if (o is TurnInEvent)
        {
            var tEvent = (TurnInEvent)o;
            // Handing in the cooked pie pays 1000, empties the player's hand and ends the game;
            // the score is added before EndGame runs.
            if (tEvent.item.ID == Item.ItemID.COOKEDAPPLEPIE)
            {
                var ender = Room.FindPlayer(tEvent.PlayerNumber);
                ender.NetworkScore = ender.Score + 1000;
                Room.FindPlayer(tEvent.PlayerNumber).ClearItem();
                EndGame();
            }
        }
    }

    [ServerCallback]
    public override void PlayerItemSwitched(NetworkGamePlayer player, Item item)
    {
        // Returns silently on clients, where the [Server] methods log a warning instead.
        if (!NetworkServer.active) return;
        base.PlayerItemSwitched(player, item);
        // Only the switching player's hint is refreshed; the flag tells whether they own the pie
        // in the oven.
        player.ChangeTopText(GetTopTextBasedOnHeldItem(item, player.PlayerNumber == playerWithPieInOven));
    }

    [ServerCallback]
    public override void UpdateGamePlayersTopText()
    {
        if (!NetworkServer.active) return;
        // Recomputes every player's hint from what they currently hold; used whenever the oven
        // owner changes.
        foreach (NetworkGamePlayer ngp in Room.GamePlayers)
            ngp.ChangeTopText(GetTopTextBasedOnHeldItem(ngp.item, ngp.PlayerNumber == playerWithPieInOven));
    }

    [Server]
    private void spawnExtraItem()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Classic_Pie::spawnExtraItem()' called when server was not active");
            return;
        }

        // The int overload of Random.Range excludes the upper bound, so 4 locations give an index
        // from 0 to 3.
        var randomIndexToSpawn = Random.Range(0, itemSpawnLocations.Length);
        int randomIndex;
        if (currentState == PieGameState.HELDRAWPIE)
        {
            randomIndex = Random.Range(0, pieBake.Length);
            var item = Instantiate(groundItemPrefab);
            // Each drop is a ground item given a new Item of the chosen ID.
            item.Networkitem = new Item(pieBake[randomIndex]);
            item.transform.position = itemSpawnLocations[randomIndexToSpawn].position;
            NetworkServer.Spawn(item.gameObject);
            return;
        }

        randomIndex = Random.Range(0, normal.Length);
        var item1 = Instantiate(groundItemPrefab);
        item1.Networkitem = new Item(normal[randomIndex]);
        item1.transform.position = itemSpawnLocations[randomIndexToSpawn].position;
        NetworkServer.Spawn(item1.gameObject);
    }

    [Server]
    public override void AddNewPlayer(NetworkGamePlayer player)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Classic_Pie::AddNewPlayer(NetworkGamePlayer)' called when server was not active");
            return;
        }

        base.AddNewPlayer(player);
        // A player who joins late also gets their own team, matching what StartGame does.
        player.NetworkTeamNumber = player.PlayerNumber;
    }

    /// <summary>
    /// Picks a hint by currentState first and held item second: an item's own line wins; then, only
    /// in HELDRAWPIE, the oven owner sees "Defend your oven!"; otherwise defaultTopText. An oven
    /// owner holding a grease bottle therefore sees "Set an oven on fire!".
    /// </summary>
    public string GetTopTextBasedOnHeldItem(Item item, bool playerHasPie)
    {
        switch (currentState)
        {
            case PieGameState.DOUGH:
                // Gag and throwable items show the TopText from their item data in every state.
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.HOT_POTATO) return item.GetData().TopText;
                if (item.ID == Item.ItemID.PAN) return item.GetData().TopText;
                if (item.ID == Item.ItemID.ONION_GRENADE) return item.GetData().TopText;
                if (item.ID == Item.ItemID.BEER) return item.GetData().TopText;
                return defaultTopText;
            case PieGameState.APPLE:
                if (item.ID == Item.ItemID.KITCHEN_KNIFE) return "Cut the apple!";
                if (item.ID == Item.ItemID.APPLE) return "Get the apple to your Cutting Board!";
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.HOT_POTATO) return item.GetData().TopText;
                if (item.ID == Item.ItemID.PAN) return item.GetData().TopText;
                if (item.ID == Item.ItemID.ONION_GRENADE) return item.GetData().TopText;
                if (item.ID == Item.ItemID.BEER) return item.GetData().TopText;
                return defaultTopText;
            case PieGameState.CINNAMON_CAN:
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.HOT_POTATO) return item.GetData().TopText;
                if (item.ID == Item.ItemID.PAN) return item.GetData().TopText;
                if (item.ID == Item.ItemID.ONION_GRENADE) return item.GetData().TopText;
                if (item.ID == Item.ItemID.BEER) return item.GetData().TopText;
                return defaultTopText;
            case PieGameState.HELDRAWPIE:
                if (item.ID == Item.ItemID.RAWAPPLEPIE) return "Get the pie to your oven!";
                if (item.ID == Item.ItemID.GREASE_BOTTLE) return "Set an oven on fire!";
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.HOT_POTATO) return item.GetData().TopText;
                if (item.ID == Item.ItemID.PAN) return item.GetData().TopText;
                if (item.ID == Item.ItemID.ONION_GRENADE) return item.GetData().TopText;
                if (item.ID == Item.ItemID.BEER) return item.GetData().TopText;
                // Reached only when the held item has no line of its own.
                if (playerHasPie) return "Defend your oven!";
                return defaultTopText;
            case PieGameState.HELDPIE:
                if (item.ID == Item.ItemID.COOKEDAPPLEPIE) return "Give the pie to the customer!";
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.HOT_POTATO) return item.GetData().TopText;
                if (item.ID == Item.ItemID.PAN) return item.GetData().TopText;
                if (item.ID == Item.ItemID.ONION_GRENADE) return item.GetData().TopText;
                if (item.ID == Item.ItemID.BEER) return item.GetData().TopText;
                return defaultTopText;
            case PieGameState.FINISHED:
                return defaultTopText;
            default:
                return defaultTopText;
        }
    }

    /// <summary>
    /// DOUGH to HELDPIE follow the order in which UpdateGame moves the round.
    /// </summary>
    public enum PieGameState
    {
        DOUGH,
        APPLE,
        CINNAMON_CAN,
        HELDRAWPIE,
        HELDPIE,
        FINISHED
    }
}
