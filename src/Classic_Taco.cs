/*
 * Runs the server side of the taco round. Each player forms their own team, and raw beef is
 * spawned at the central spawn point. UpdateGame turns taco, lettuce, stove, cheese and turn-in
 * events into score and moves currentState from RAW_BEEF through LETTUCE_BOUNCING, LETTUCE_GROUND
 * and CHEESE to FINISHED. Along the way it spawns the knife, a launched lettuce ball and the
 * cheese block, and replaces defaultTopText each time. playerWithBeefInOven and beefNeedsFlip
 * track who owns the beef on a stove and whether it needs flipping, and both feed
 * GetTopTextBasedOnHeldItem. FixedUpdate runs the base update and drops random extra items picked
 * by the taco's live status, and handing in the taco ends the game.
 */
using Mirror;
using UnityEngine;

public class Classic_Taco : Game
{
    //special per game items
    [Header("Taco Game Specific")]
    [SerializeField] private Transform[] itemSpawnLocations;

    /// <summary>
    /// Launched with a random velocity once the beef is on the taco; its Lettuce component is kept
    /// in lettuce.
    /// </summary>
    [SerializeField] private GameObject lettuceBallPrefab;
    /// <summary>
    /// Seconds between extra item drops after the first one, which comes almost at once because the
    /// countdown starts at 0.1.
    /// </summary>
    private float defaultExtraItemTimer = 22f;

    //extra item spawn timer
    private float extraItemTimer = 0.1f;

    /// <summary>
    /// Flipped by each NEEDFLIP stove event, so a second NEEDFLIP sets it back to false; it only
    /// affects hints.
    /// </summary>
    private bool beefNeedsFlip;
    private Lettuce lettuce;
    /// <summary>
    /// Not assigned in this class, so it has to be set on the serialized object; spawnExtraItem
    /// reads its status on every drop.
    /// </summary>
    [SerializeField] private Taco taco;
    /// <summary>
    /// Player number of whoever put the raw beef on a stove, or -1 when nobody has; it picks who is
    /// paid for cooking and who gets the stove hints.
    /// </summary>
    private int playerWithBeefInOven = -1;
    /// <summary>
    /// Drop pool used while the taco status is NONE. It adds GREASE_BOTTLE, hinted as "Set a stove
    /// on fire!".
    /// </summary>
    private readonly Item.ItemID[] duringSteak =
    {
        Item.ItemID.INSTANT_RISE_DOUGH, Item.ItemID.GREASE_BOTTLE, Item.ItemID.HOT_POTATO, Item.ItemID.ONION_GRENADE,
        Item.ItemID.BEER, Item.ItemID.PAN
    };
    /// <summary>
    /// Pool once the taco has any status besides NONE; it has no grease bottle.
    /// </summary>
    private readonly Item.ItemID[] afterSteak =
        { Item.ItemID.INSTANT_RISE_DOUGH, Item.ItemID.HOT_POTATO, Item.ItemID.ONION_GRENADE, Item.ItemID.BEER, Item.ItemID.PAN};

    //local variables
    private TacoGameState currentState;

    [Server]
    public override void StartGame()
    {
        // Logs a warning and returns when no server is active, so clients never change the round.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Classic_Taco::StartGame()' called when server was not active");
            return;
        }

        // Team number equals player number, so every player scores alone.
        foreach (NetworkGamePlayer ngp in Room.GamePlayers) ngp.NetworkTeamNumber = ngp.PlayerNumber;
        // State and default hint are set before base.StartGame so they are in place when it runs.
        currentState = TacoGameState.RAW_BEEF;
        defaultTopText = "Grab the Raw Beef";
        base.StartGame();
        var beef = Instantiate(groundItemPrefab);
        // The raw beef is a generic ground item given the RAW_BEEF ID, then spawned so clients see
        // it.
        beef.Networkitem = new Item(Item.ItemID.RAW_BEEF);
        beef.transform.position = ultraSpawnLocation.position;
        NetworkServer.Spawn(beef.gameObject);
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

        // The timer is reset before the spawn, giving one drop every 22 seconds.
        extraItemTimer = defaultExtraItemTimer;
        spawnExtraItem();
    }

    [Server]
    public override void UpdateGame(object o)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Classic_Taco::UpdateGame(System.Object)' called when server was not active");
            return;
        }

        if (o is TacoEvent)
        {
            var tEvent = (TacoEvent)o;
            // CHEESEADD is tested by event type first; the branches below test TacoStatus only, so
            // any other event type carrying BEEF, LETTUCE or CHEESE status runs them.
            if (tEvent.EventType == TacoEvent.Type.CHEESEADD)
            {
                var cheesey = Room.FindPlayer(tEvent.PlayerNumber);
                cheesey.NetworkScore = cheesey.Score + 200;
            }
            else if (tEvent.TacoStatus == Taco.Status.BEEF)
            {
                // Beef on the taco: 500 points, then the knife and the lettuce ball appear at the
                // central spawn point.
                var beefer = Room.FindPlayer(tEvent.PlayerNumber);
                beefer.NetworkScore = beefer.Score + 500;
                //spawn the knife
                var knife = Instantiate(groundItemPrefab);
                knife.Networkitem = new Item(Item.ItemID.KITCHEN_KNIFE);

                knife.transform.position = ultraSpawnLocation.position;
                NetworkServer.Spawn(knife.gameObject);
                //spawn and shoot the lettuce
                var lettuceBall = Instantiate(lettuceBallPrefab);
                lettuceBall.transform.position = ultraSpawnLocation.position;
                // The Lettuce component is taken before Spawn and kept in lettuce.
                lettuce = lettuceBall.gameObject.GetComponent<Lettuce>();
                NetworkServer.Spawn(lettuceBall);

                // Int Random.Range excludes the top value, so x and z fall in -15 to 14 and y in
                // -10 to -6, which always points down, e.g. (7, -8, -3); VelocityChange adds this
                // straight to the velocity, ignoring mass.
                lettuceBall.GetComponent<Rigidbody>().AddForce(
                    new Vector3(Random.Range(-15, 15), Random.Range(-10, -5), Random.Range(-15, 15)),
                    ForceMode.VelocityChange);
                currentState = TacoGameState.LETTUCE_BOUNCING;
                defaultTopText = "Get the knife to cut the lettuce!";
            }
            else if (tEvent.TacoStatus == Taco.Status.LETTUCE)
            {
                // Lettuce on the taco: 500 points, and the cheese block spawns.
                var lettucer = Room.FindPlayer(tEvent.PlayerNumber);
                lettucer.NetworkScore = lettucer.Score + 500;
                var cheese = Instantiate(groundItemPrefab);
                cheese.Networkitem = new Item(Item.ItemID.BLOCK_CHEESE);
                cheese.transform.position = ultraSpawnLocation.position;
                NetworkServer.Spawn(cheese.gameObject);
                currentState = TacoGameState.CHEESE;
                defaultTopText = "Grab the Cheese!";
            }
            else if (tEvent.TacoStatus == Taco.Status.CHEESE)
            {
                // Cheese on the taco: only the hand-in remains.
                currentState = TacoGameState.FINISHED;
                defaultTopText = "Pick up the taco and give it to the customer!";
            }

            // Only a STATUSCHAGE to CHEESE makes the taco carryable, so the hand-in cannot
            // happen before the cheese step.
            if (tEvent.EventType == TacoEvent.Type.STATUSCHAGE && tEvent.TacoStatus == Taco.Status.CHEESE)
                tEvent.EventTaco.CanPickUp = true;
            // =======================LETTUCE SPECIFIC COOMMANDS===========================
        }
        else if (o is LettuceEvent)
        {
            var lEvent = (LettuceEvent)o;
            // Each cut pays 100 and returns, so the DESTROYED check below never runs for that
            // event.
            if (lEvent.EventType == LettuceEvent.Type.CUT)
            {
                Debug.Log("Cut lettuce Player: " + lEvent.PlayerNumber);
                var cuttenLettuce = Room.FindPlayer(lEvent.PlayerNumber);
                cuttenLettuce.NetworkScore = cuttenLettuce.Score + 100;
                return;
            }

            if (lEvent.EventType == LettuceEvent.Type.DESTROYED)
            {
                // Once the ball is destroyed, the state moves to LETTUCE_GROUND and the hint asks
                // players to grab the lettuce.
                currentState = TacoGameState.LETTUCE_GROUND;
                defaultTopText = "Grab the Lettuce!";
            }
            // =======================BEEF SPECIFIC COOMMANDS===========================
        }
        else if (o is StoveEvent)
        {
            var sEvent = (StoveEvent)o;
            // Cooked beef pays the owner recorded at Enter, so the owner is read before
            // playerWithBeefInOven goes back to -1.
            if (sEvent.item.ID == Item.ItemID.BEEF)
                if (sEvent.EventType == StoveEvent.Type.COOKED)
                {
                    currentState = TacoGameState.COOKED_BEEF;
                    defaultTopText = "Grab the cooked beef!";
                    var cooker = Room.FindPlayer(playerWithBeefInOven);
                    cooker.NetworkScore = cooker.Score + 300;
                    playerWithBeefInOven = -1;
                }

            if (sEvent.item.ID == Item.ItemID.RAW_BEEF)
            {
                // Each COOKING event pays the current stove owner 100, so points add up while the
                // beef stays on.
                if (sEvent.EventType == StoveEvent.Type.COOKING)
                {
                    var threateningThePlayer = Room.FindPlayer(playerWithBeefInOven);
                    threateningThePlayer.NetworkScore = threateningThePlayer.Score + 100;
                }

                // Enter, Exit and NEEDFLIP each return after refreshing the hints, because all of
                // them change the owner's "Defend" or "Flip" hint.
                if (sEvent.EventType == StoveEvent.Type.Enter)
                {
                    playerWithBeefInOven = sEvent.PlayerNumber;
                    UpdateGamePlayersTopText();
                    return;
                }

                if (sEvent.EventType == StoveEvent.Type.Exit)
                {
                    playerWithBeefInOven = -1;
                    UpdateGamePlayersTopText();
                    return;
                }

                if (sEvent.EventType == StoveEvent.Type.NEEDFLIP)
                {
                    beefNeedsFlip = !beefNeedsFlip;
                    UpdateGamePlayersTopText();
                    return;
                }
            }

            // =======================CHEESE SPECIFIC COOMMANDS===========================
        }
        else if (o is CheeseEvent)
        {
            var cEvent = (CheeseEvent)o;
            if (cEvent.EventType == CheeseEvent.Type.GRATED)
            {
                //give points
                var gator = Room.FindPlayer(cEvent.PlayerNumber);
                // Grating pays AmountGrated unchanged, e.g. 35 grated gives 35 points.
                gator.NetworkScore = gator.Score + cEvent.AmountGrated;
                return;
            }
        }
        else if (o is TurnInEvent)
        {
            var tEvent = (TurnInEvent)o;
            // Handing in the taco pays 1000, empties the player's hand and ends the game; the
            // score is added before EndGame runs.
            if (tEvent.item.ID == Item.ItemID.TACO)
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
        // Only the switching player's hint is refreshed; the flag tells whether they own the beef
        // on a stove.
        player.ChangeTopText(GetTopTextBasedOnHeldItem(item, player.PlayerNumber == playerWithBeefInOven));
    }

    [ServerCallback]
    public override void UpdateGamePlayersTopText()
    {
        if (!NetworkServer.active) return;
        // Recomputes every player's hint; used when the stove owner or the flip flag changes.
        foreach (NetworkGamePlayer ngp in Room.GamePlayers)
            ngp.ChangeTopText(GetTopTextBasedOnHeldItem(ngp.item, ngp.PlayerNumber == playerWithBeefInOven));
    }

    /// <summary>
    ///     Spawns a random extra item at one of the item spawn locations
    /// </summary>
    [Server]
    private void spawnExtraItem()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Classic_Taco::spawnExtraItem()' called when server was not active");
            return;
        }

        // The int overload of Random.Range excludes the upper bound, so 4 locations give an index
        // from 0 to 3.
        var randomIndexToSpawn = Random.Range(0, itemSpawnLocations.Length);
        int randomIndex;
        // Checks the taco's live status, not currentState. Until the beef is on the taco the drop
        // pool includes the grease bottle.
        if (taco.CurrentStatus == Taco.Status.NONE)
        {
            randomIndex = Random.Range(0, duringSteak.Length);
            var item = Instantiate(groundItemPrefab);
            item.Networkitem = new Item(duringSteak[randomIndex]);
            item.transform.position = itemSpawnLocations[randomIndexToSpawn].position;
            NetworkServer.Spawn(item.gameObject);
            return;
        }

        // Used once the beef is on the taco and the status leaves NONE.
        randomIndex = Random.Range(0, afterSteak.Length);
        var item1 = Instantiate(groundItemPrefab);
        // Each drop is a ground item given a new Item of the chosen ID.
        item1.Networkitem = new Item(afterSteak[randomIndex]);
        item1.transform.position = itemSpawnLocations[randomIndexToSpawn].position;
        NetworkServer.Spawn(item1.gameObject);
    }

    [Server]
    public override void AddNewPlayer(NetworkGamePlayer player)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Classic_Taco::AddNewPlayer(NetworkGamePlayer)' called when server was not active");
            return;
        }

        base.AddNewPlayer(player);
        // A player who joins late also gets their own team, matching what StartGame does.
        player.NetworkTeamNumber = player.PlayerNumber;
    }

    /// <summary>
    /// Picks a hint by currentState first and held item second, and an item's own line wins. Only
    /// RAW_BEEF uses playerHasBeef and beefNeedsFlip, giving the stove owner defend or flip
    /// prompts. In every other state an unlisted item falls back to defaultTopText.
    /// </summary>
    public string GetTopTextBasedOnHeldItem(Item item, bool playerHasBeef)
    {
        switch (currentState)
        {
            case TacoGameState.RAW_BEEF:
                if (item.ID == Item.ItemID.RAW_BEEF) return "Put the beef on your stove!";
                // The grease bottle gets its own prompt only here, matching the pool that drops it
                // while the taco status is NONE.
                if (item.ID == Item.ItemID.GREASE_BOTTLE) return "Set a stove on fire!";
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.HOT_POTATO) return item.GetData().TopText;
                if (item.ID == Item.ItemID.PAN) return item.GetData().TopText;
                if (item.ID == Item.ItemID.ONION_GRENADE) return item.GetData().TopText;
                if (item.ID == Item.ItemID.BEER) return item.GetData().TopText;
                // A spatula holder who owns the beef sees "Flip the meat!" when a flip is due and
                // "Defend your stove!" otherwise; a spatula held by anyone else gives the default.
                if (item.ID == Item.ItemID.SPATULA)
                {
                    if (playerHasBeef && beefNeedsFlip == true) return "Flip the meat!";
                    if (playerHasBeef) return "Defend your stove!";
                    return defaultTopText;
                }
                // The owner holding anything unlisted is told to defend, or to fetch a spatula
                // when a flip is due; e.g. after one NEEDFLIP an empty-handed owner sees "Grab a
                // Spatula and flip the beef!".
                if (playerHasBeef)
                {
                    if (beefNeedsFlip!=true) return "Defend your stove!";
                    return "Grab a Spatula and flip the beef!";
                }

                return defaultTopText;
            case TacoGameState.COOKED_BEEF:
                if (item.ID == Item.ItemID.BEEF) return "Put the beef on the Taco!";
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.HOT_POTATO) return item.GetData().TopText;
                if (item.ID == Item.ItemID.PAN) return item.GetData().TopText;
                if (item.ID == Item.ItemID.ONION_GRENADE) return item.GetData().TopText;
                if (item.ID == Item.ItemID.BEER) return item.GetData().TopText;
                return defaultTopText;

            case TacoGameState.LETTUCE_BOUNCING:
                if (item.ID == Item.ItemID.KITCHEN_KNIFE) return "Cut the Lettuce!";
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.HOT_POTATO) return item.GetData().TopText;
                if (item.ID == Item.ItemID.PAN) return item.GetData().TopText;
                if (item.ID == Item.ItemID.ONION_GRENADE) return item.GetData().TopText;
                if (item.ID == Item.ItemID.BEER) return item.GetData().TopText;
                return defaultTopText;
            case TacoGameState.LETTUCE_GROUND:
                if (item.ID == Item.ItemID.LETTUCE) return "Put the lettuce on a taco!";
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.HOT_POTATO) return item.GetData().TopText;
                if (item.ID == Item.ItemID.PAN) return item.GetData().TopText;
                if (item.ID == Item.ItemID.ONION_GRENADE) return item.GetData().TopText;
                if (item.ID == Item.ItemID.BEER) return item.GetData().TopText;
                return defaultTopText;
            case TacoGameState.CHEESE:
                // Block cheese uses the text from its item data; shredded cheese gets a fixed
                // line.
                if (item.ID == Item.ItemID.BLOCK_CHEESE) return item.GetData().TopText;
                if (item.ID == Item.ItemID.SHREDDED_CHEESE) return "Put the cheese on the taco!";
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.HOT_POTATO) return item.GetData().TopText;
                if (item.ID == Item.ItemID.PAN) return item.GetData().TopText;
                if (item.ID == Item.ItemID.ONION_GRENADE) return item.GetData().TopText;
                if (item.ID == Item.ItemID.BEER) return item.GetData().TopText;
                return defaultTopText;

            case TacoGameState.FINISHED:
                // In FINISHED the carried taco shows the text from its item data.
                if (item.ID == Item.ItemID.TACO) return item.GetData().TopText;
                if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH) return item.GetData().TopText;
                if (item.ID == Item.ItemID.HOT_POTATO) return item.GetData().TopText;
                if (item.ID == Item.ItemID.PAN) return item.GetData().TopText;
                if (item.ID == Item.ItemID.ONION_GRENADE) return item.GetData().TopText;
                if (item.ID == Item.ItemID.BEER) return item.GetData().TopText;
                return defaultTopText;
            default:
                return defaultTopText;
        }
    }

    /// <summary>
    /// Listed in the order in which UpdateGame moves the round, except that COOKED_BEEF is set by
    /// the stove event.
    /// </summary>
    public enum TacoGameState
    {
        RAW_BEEF,
        COOKED_BEEF,
        LETTUCE_BOUNCING,
        LETTUCE_GROUND,
        CHEESE,
        FINISHED
    }
}
