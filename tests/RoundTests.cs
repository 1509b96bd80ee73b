/*
 * Tests for the session's seating and round flow. Each test starts a host with World.Host, adds
 * clients through NetworkServer.AddConnection, loads a round, then steps simulated time or input
 * and reads back scores, positions and the TopText hint. The fact tests replay whole rounds and
 * seating changes end to end. The theories below pin single rules: hint choice, tie-breaking,
 * per-second pay and stove or oven ownership.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The session's players and rounds, and the round rules they rest on.</summary>
public class RoundTests
{
    /// <summary>
    /// An expression-bodied property, so Scenes.Room is read again on every access and each test
    /// sees the manager of its own session.
    /// </summary>
    static NetworkManagerMK Room => Scenes.Room;
    /// <summary>
    /// The true argument includes inactive children, so a hidden TopText is still found; First
    /// throws if a player has no child named TopText.
    /// </summary>
    static string Top(NetworkGamePlayer p) => p.GetComponentsInChildren<TMP_Text>(true).First(t => t.name == "TopText").text;
    /// <summary>
    /// Looks up the scene object named "Spawn" plus the slot, so slot 2 reads Spawn2; tests compare
    /// player positions with it exactly.
    /// </summary>
    static Vector3 Spawn(int slot) => Scenes.Find("Spawn" + slot).transform.position;
    static NetworkGamePlayer Join(string name = "Guest")
    {
        // The default name "Guest" is the winner name the tie theory expects for the second
        // player.
        var player = NetworkServer.AddConnection().identity.GetComponent<NetworkGamePlayer>();
        player.CmdSetDisplayName(name); // what the joining client sends
        return player;
    }

    // ---- one test a job ----

    [Fact]
    public void FourPlayersThenSpectatorsAndALeaversSlotAndScoreGoToTheNextJoiner()
    {
        World.Host();
        // With the host there are six connections: the host and conns[0] to conns[2] fill slots 0
        // to 3, so conns[1] is player 2, and conns[3] and conns[4] become the two spectators.
        NetworkConnectionToClient[] conns = Enumerable.Range(0, 5).Select(_ => NetworkServer.AddConnection()).ToArray();
        Assert.Equal(new[] { 0, 1, 2, 3 }, Room.GamePlayers.Select(p => p.PlayerNumber));
        Assert.Equal(2, Room.GameSpectres.Count);
        Assert.Same(conns[1].identity.gameObject, Scenes.Player(2).gameObject);
        World.Round<Classic_Taco>("Classic_Taco");
        Scenes.Player(2).NetworkScore = 700;
        Spectre onLast = Room.GameSpectres[0], onLeaver = Room.GameSpectres[1];
        // activeCameraNum indexes the player list: 3 is the last player and 2 is the player about
        // to leave.
        onLast.activeCameraNum = 3;
        onLeaver.activeCameraNum = 2;
        // Removing index 2 from four players leaves three, so index 3 runs past the end and index
        // 2 now holds the former player 3.
        conns[1].Disconnect();
        Assert.Null(Scenes.Player(2));
        // both now watch player 3, who moved to the leaver's place in the list
        Assert.Equal(new[] { 2, 2 }, new[] { onLast.activeCameraNum, onLeaver.activeCameraNum });
        // That camera is expected on, because both spectators now watch that player.
        Assert.True(Scenes.Player(3).playerCamera.gameObject.activeSelf);
        // The next joiner takes the freed slot 2 and inherits the 700 set before the leave, at
        // Spawn2. It may move at once although it joins mid-round.
        NetworkGamePlayer back = Join();
        Assert.Equal(2, back.PlayerNumber);
        Assert.Equal(700, back.Score);
        Assert.Equal(Spawn(2), back.transform.position);
        Assert.True(back.CanMove);
    }

    [Fact]
    public void ARoundSceneStartsItsGameAndItsEndGoesBackToTheMainMenuForTheNextRound()
    {
        NetworkGamePlayer me = World.Host();
        Classic_Pie pie = World.Round<Classic_Pie>("Classic_Pie");
        Assert.NotNull(Scenes.Find("DoughBall"));
        // EndGame starts a ten-second return. At 9.9 s the round scene is still active, and by
        // 10.1 s MainMenu has loaded.
        pie.EndGame();
        Engine.RunSeconds(9.9f);
        Assert.Equal("Classic_Pie", SceneManager.GetActiveScene().name);
        Engine.RunSeconds(0.2f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // The same player object survives both scene changes and stays the local player, but is
        // frozen in the menu.
        Assert.Same(me, Scenes.LocalPlayer());
        Assert.False(me.CanMove);
        // The player is moved away first, so the next check proves that loading a round puts slot
        // 0 back on Spawn0.
        me.transform.position = new Vector3(9, 0, 9);
        Room.ServerChangeScene("Classic_Taco");
        Assert.Equal(Spawn(0), me.transform.position);
        Assert.Equal("Game Starts In: <br>5", Top(me));
        Assert.NotNull(Scenes.Find("RAW_BEEF"));
    }

    [Fact]
    public void TheCountdownReachesEveryPlayerThenInputMovesAndTheHintShows()
    {
        NetworkGamePlayer me = World.Host(), guest = Join();
        // ServerChangeScene is used directly so the countdown can be watched from its first text.
        Room.ServerChangeScene("Classic_Taco");
        // W is held from the start, so any movement allowed during the countdown would show in the
        // tick-240 check.
        InputSystem.Press("w");
        NetworkGamePlayer[] both = { me, guest };
        // Each list starts with the current text and grows only when the text changes, so it
        // records distinct texts in order.
        var seen = both.Select(p => new List<string> { Top(p) }).ToArray();
        for (int i = 1; i <= 260; i++)
        {
            Engine.Tick();
            if (i == 240) Assert.Equal(Spawn(0), me.transform.position); // no moves in the countdown
            for (int p = 0; p < 2; p++)
                if (seen[p].Last() != Top(both[p])) seen[p].Add(Top(both[p]));
        }
        InputSystem.Release("w");
        // Six countdown texts then the first hint. Assert.All makes the guest's sequence match the
        // host's exactly.
        var want = new[] { 5, 4, 3, 2, 1, 0 }.Select(n => "Game Starts In: <br>" + n).Append("Grab the Raw Beef");
        Assert.All(seen, texts => Assert.Equal(want, texts));
        // After releasing W the host must have moved more than half a unit forward along z.
        Assert.True(me.transform.position.z > Spawn(0).z + 0.5f);
        Object.FindObjectOfType<Classic_Taco>().RespawnPlayer(0);
        Assert.Equal(Spawn(0), me.transform.position);
    }

    [Fact] // As example/taco.txt plays it
    public void TheTacoRoundPlayedByInputEndsWhenTheTacoIsHandedIn()
    {
        // A fixed seed makes random events in the round, such as the grease bottle drop, repeat on
        // every run.
        UnityEngine.Random.InitState(5);
        NetworkGamePlayer me = World.Host();
        World.Round<Classic_Taco>("Classic_Taco");
        Assert.NotNull(Scenes.Find<GroundItem>("GREASE_BOTTLE")); // the drop while the beef is raw
        World.Use("RAW_BEEF");
        World.Use("Stove0");
        // The waits of 10.5 s and then 5.5 s after the flip match the cooking times checked in the
        // stove test.
        Engine.RunSeconds(10.5f);
        World.Use("Spatula0");
        World.Use("Stove0");
        Engine.RunSeconds(5.5f);
        World.Tap("e");
        // The baseline is taken after cooking, so the checks below count only what follows: 500
        // for the beef on the taco.
        int score = me.Score;
        World.Use("Taco");
        Assert.Equal(score + 500, me.Score);
        Engine.RunSeconds(0.12f);
        World.Use("CentreSpawn"); // the knife while it still falls above the lettuce
        Scenes.Aim(me, "Lettuce");
        for (int i = 0; i < 20; i++) World.Tap("leftButton");
        // 2000 more over picking up the knife and the twenty cuts on the lettuce.
        Assert.Equal(score + 2500, me.Score);
        World.Use("ItemSpawn1", "q");
        World.Use("LETTUCE");
        World.Use("Taco");
        World.Use("BLOCK_CHEESE");
        Scenes.Aim(me, "CheeseGrater");
        for (int i = 0; i < 3; i++) World.Tap("leftButton");
        World.Use("SHREDDED_CHEESE");
        World.Use("Taco");
        // Grating and adding the cheese brings another 1000, for +3500 in all.
        Assert.Equal(score + 3500, me.Score);
        World.Use("Taco");
        World.Use("Customer");
        // Handing the taco to the customer pays 1000 and ends the round. The host's name is Chef,
        // as in the tie theory.
        Assert.Equal(score + 4500, me.Score);
        Assert.Equal("Winner <br>Chef<br> Return to menu in: 10", Top(me));
    }

    [Fact] // As example/pie.txt plays it
    public void ThePieRoundPlayedByInputEndsWhenThePieIsHandedIn()
    {
        UnityEngine.Random.InitState(1);
        NetworkGamePlayer me = World.Host();
        World.Round<Classic_Pie>("Classic_Pie");
        Scenes.Aim(me, "DoughBall");
        // A short walk forward before the first punch.
        World.Hold("w", 0.3f);
        for (int i = 0; i < 20; i++)
        {
            // Ten punches leave the dough mesh at 0.6 of its x scale, within three decimal places.
            if (i == 10) Assert.Equal(0.6f, Scenes.Find("DoughMesh").transform.localScale.x, 3); // shrunk with each punch
            Scenes.Aim(me, "DoughBall"); World.Hold("leftButton", 0.04f); Engine.RunSeconds(1);
        }
        Assert.Equal(1000, me.Score); // 50 a punch, each after the dough ball has landed
        World.Use("DOUGHBALL");
        World.Use("ApplePie");
        // Putting the dough ball into the pie pays 500.
        Assert.Equal(1500, me.Score);
        World.Use("KITCHEN_KNIFE");
        World.Use("Oven0", "q"); // the knife is put down on (or at) the oven
        World.Use("APPLE");
        World.Use("CuttingBoard0");
        World.Use("KITCHEN_KNIFE");
        Scenes.Aim(me, "CuttingBoard0");
        for (int i = 0; i < 16; i++) World.Tap("leftButton");
        // Sixteen cuts on the cutting board pay 800 in all, 50 a cut.
        Assert.Equal(2300, me.Score);
        World.Use("ItemSpawn0", "q");
        for (int i = 0; i < 8; i++) { World.Use("APPLE_SLICE"); World.Use("ApplePie"); }
        // Eight slices, each carried into the pie, pay 100 each: 2300 + 800 = 3100.
        Assert.Equal(3100, me.Score);
        World.Use("CINCAN");
        Scenes.Aim(me, "ApplePie");
        // Holding E on the pie for 12.5 s with the cinnamon can in hand.
        World.Hold("e", 12.5f);
        World.Use("ApplePie");
        World.Use("Oven0");
        // 20.5 s of baking, the same time the oven test waits for a baked pie.
        Engine.RunSeconds(20.5f);
        World.Tap("e");
        int score = me.Score;
        Scenes.Aim(me, "Customer");
        World.Hold("w", 0.2f);
        World.Use("Customer");
        Assert.Equal(score + 1000, me.Score);
        Assert.Equal("Winner <br>Chef<br> Return to menu in: 10", Top(me));
    }

    [Fact]
    public void EachGroceryPlayerGetsACartInItsColourThatKeepsTheItemsInside()
    {
        World.Host();
        Join();
        World.Round<Grocery_Rush>("Grocery_Rush");
        ShoppingCart[] carts = Object.FindObjectsOfType<ShoppingCart>();
        Assert.Equal(2, carts.Length);
        string[] colours = { "Player-Default", "Player2" };
        // Each cart sits 4 units along -x from its player's spawn, which is how a cart is matched
        // to its slot.
        ShoppingCart Cart(int slot) => carts.Single(c => c.transform.position == Spawn(slot) + new Vector3(-4, 0, 0));
        for (int slot = 0; slot < 2; slot++)
            Assert.All(Cart(slot).GetComponentsInChildren<MeshRenderer>(), r => Assert.Equal(colours[slot], r.material.name));
        GroundItem item = Object.Instantiate(Scenes.GroundItemPrefab).GetComponent<GroundItem>();
        // Spawned half a unit above cart 1. After one tick it must be listed by that cart only.
        item.transform.position = Cart(1).transform.position + new Vector3(0, 0.5f, 0);
        NetworkServer.Spawn(item.gameObject);
        Engine.Tick();
        Assert.Equal(new[] { item }, Cart(1).ItemsInCart);
        Assert.Empty(Cart(0).ItemsInCart);
        // Moving the item to the origin must drop it from the cart's list on the next tick.
        item.transform.position = Vector3.zero;
        Engine.Tick();
        Assert.Empty(Cart(1).ItemsInCart);
    }

    [Fact]
    public void TheSoupRoundCountsDownThenSendsAFallenPlayerBackToItsSpawn()
    {
        NetworkGamePlayer me = World.Host();
        Room.ServerChangeScene("Teams_Soup");
        // At 4.9 s the countdown still shows 1 and the player is frozen. By 5.2 s movement is
        // allowed.
        Engine.RunSeconds(4.9f);
        Assert.Equal("Game Starts In: <br>1", Top(me));
        Assert.False(me.CanMove);
        Engine.RunSeconds(0.3f);
        Assert.True(me.CanMove);
        World.Hold("w", 4); // walks off the floor
        Assert.True(me.transform.position.y < -0.5f);
        // Two seconds after falling below the floor, the player is back on its own spawn.
        Engine.RunSeconds(2);
        Assert.Equal(Spawn(0), me.transform.position);
    }

    // ---- the rules they rest on ----

    [Theory]
    [InlineData(0f, true)]
    [InlineData(-3f, false)]
    public void APlayerStuckHighUpGoesBackToItsOwnSpawn(float fall, bool back)
    {
        World.Host();
        NetworkGamePlayer guest = Join();
        World.Round<Teams_Soup>("Teams_Soup");
        // Slot 1 is placed high above the floor. With no vertical speed it counts as stuck and
        // goes back to Spawn1; while falling at 3 units a second it is left alone.
        guest.transform.position = new Vector3(2, 41, 2);
        guest.GetComponent<Rigidbody>().velocity = new Vector3(0, fall, 0);
        Engine.Tick();
        Assert.Equal(back, guest.transform.position == Spawn(1));
    }

    [Theory]
    [InlineData(100, 300, "Guest")]
    [InlineData(300, 300, "Chef")]
    [InlineData(0, 0, "")]
    public void EndGameNamesTheBestScoreTheFirstListedOnATie(int mine, int theirs, string winner)
    {
        NetworkGamePlayer me = World.Host(), guest = Join();
        Teams_Soup soup = World.Round<Teams_Soup>("Teams_Soup");
        // A tie at 300 names Chef, the host and first in the list. Both at zero names nobody,
        // giving an empty winner name.
        me.NetworkScore = mine;
        guest.NetworkScore = theirs;
        soup.EndGame();
        Assert.All(new[] { me, guest }, p => Assert.Equal("Winner <br>" + winner + "<br> Return to menu in: 10", Top(p)));
    }

    [Fact]
    public void TheBeefWaitsForAFlipAndItsStovesOwnerIsPaidAndHinted()
    {
        NetworkGamePlayer me = World.Host(), guest = Join();
        World.Round<Classic_Taco>("Classic_Taco");
        StoveTop stove = Scenes.Find<StoveTop>("Stove1");
        me.Networkitem = new Item(Item.ItemID.RAW_BEEF);
        // Stove1 belongs to slot 1, so the guest, not the host, gets the defend hint and the pay.
        stove.Interact(me); // the host's command, on the guest's stove
        Assert.Equal("Defend your stove!", Top(guest));
        Engine.RunSeconds(10.5f);
        Assert.Equal("Grab a Spatula and flip the beef!", Top(guest));
        Engine.RunSeconds(2f);
        // 12.5 s have passed but only 900 is paid, because the beef stops paying once it waits for
        // the flip.
        Assert.Equal(900, guest.Score); // 100 a cooking second, none while it waits
        guest.Networkitem = new Item(Item.ItemID.SPATULA);
        Assert.Equal("Flip the meat!", Top(guest));
        stove.Interact(guest);
        Assert.Equal("Defend your stove!", Top(guest));
        Engine.RunSeconds(5.5f);
        Assert.Equal(Item.ItemID.BEEF, stove.item.ID);
        // 5.5 s more of cooking adds 500 to reach 1400, plus 300 when the beef is done. The host
        // who placed it gets nothing.
        Assert.Equal(1400 + 300, guest.Score);
        Assert.Equal(0, me.Score);
        Assert.Equal("Grab the cooked beef!", Top(guest));
    }

    [Fact]
    public void TheOvensOwnerIsPaidForThePieWhoeverPutsItInOnceInTheGame()
    {
        NetworkGamePlayer me = World.Host();
        World.Round<Classic_Pie>("Classic_Pie");
        var oven = Scenes.Find<Oven>("Oven1");
        me.Networkitem = new Item(Item.ItemID.RAWAPPLEPIE);
        // Slot 1 has no player yet, so the oven has no owner.
        oven.Interact(me); // the host's command, on the oven of slot 1, still empty
        float left = oven.item.TimeToCook;
        Engine.RunSeconds(2);
        // The pie's TimeToCook must not drop while the oven has no owner.
        Assert.Equal(left, oven.item.TimeToCook);
        NetworkGamePlayer guest = Join();
        Engine.RunSeconds(20.5f);
        // The guest joins into slot 1 and takes the oven. The 20.5 s wait pays 19 baking seconds
        // plus 300 when baked, as 1900 + 300 shows.
        Assert.Equal((0, 1900 + 300), (me.Score, guest.Score)); // 100 a baking second, 300 when baked
        Assert.Equal("Grab the cooked pie!", Top(guest));
    }

    [Theory]
    [InlineData("Stove0", "Defend your stove!", "Grab the Raw Beef")]
    [InlineData("Oven0", "Defend your oven!", "Knead the Dough!")]
    public void AGreaseFireTakesTheDefendHintFromTheOwnerOfWhatItThrowsOut(string station, string before, string after)
    {
        NetworkGamePlayer me = World.Host(), guest = Join();
        bool oven = station.StartsWith("Oven");
        Game game = oven ? World.Round<Classic_Pie>("Classic_Pie") : World.Round<Classic_Taco>("Classic_Taco");
        // Engine.Set writes the round's currentState by name, putting the pie round where a raw
        // pie can go into the oven.
        if (oven) Engine.Set(game, "currentState", Classic_Pie.PieGameState.HELDRAWPIE);
        var target = Scenes.Find<InteractableItem>(station);
        me.Networkitem = new Item(oven ? Item.ItemID.RAWAPPLEPIE : Item.ItemID.RAW_BEEF);
        target.Interact(me);
        Assert.Equal(before, Top(me));
        guest.Networkitem = new Item(Item.ItemID.GREASE_BOTTLE);
        // The guest's grease bottle throws out the host's dish, so the host's hint falls back to
        // the round's opening hint.
        target.Interact(guest);
        Assert.Equal(after, Top(me));
    }

    [Theory]
    [InlineData(Classic_Taco.TacoGameState.RAW_BEEF, Item.ItemID.RAW_BEEF, false, "Put the beef on your stove!")]
    [InlineData(Classic_Taco.TacoGameState.RAW_BEEF, Item.ItemID.GREASE_BOTTLE, false, "Set a stove on fire!")]
    [InlineData(Classic_Taco.TacoGameState.RAW_BEEF, Item.ItemID.SPATULA, false, "Grab the Raw Beef")]
    [InlineData(Classic_Taco.TacoGameState.COOKED_BEEF, Item.ItemID.BEEF, false, "Put the beef on the Taco!")]
    [InlineData(Classic_Taco.TacoGameState.LETTUCE_BOUNCING, Item.ItemID.KITCHEN_KNIFE, false, "Cut the Lettuce!")]
    [InlineData(Classic_Taco.TacoGameState.LETTUCE_GROUND, Item.ItemID.LETTUCE, false, "Put the lettuce on a taco!")]
    [InlineData(Classic_Taco.TacoGameState.CHEESE, Item.ItemID.BLOCK_CHEESE, false, "Grate the cheese!")]
    [InlineData(Classic_Taco.TacoGameState.CHEESE, Item.ItemID.SHREDDED_CHEESE, false, "Put the cheese on the taco!")]
    [InlineData(Classic_Taco.TacoGameState.FINISHED, Item.ItemID.TACO, false, "Give the taco to the customer!")]
    [InlineData(Classic_Taco.TacoGameState.FINISHED, Item.ItemID.BEER, false, "Throw the beer at someone!")]
    [InlineData(Classic_Pie.PieGameState.APPLE, Item.ItemID.APPLE, false, "Get the apple to your Cutting Board!")]
    [InlineData(Classic_Pie.PieGameState.APPLE, Item.ItemID.KITCHEN_KNIFE, false, "Cut the apple!")]
    [InlineData(Classic_Pie.PieGameState.HELDRAWPIE, Item.ItemID.RAWAPPLEPIE, false, "Get the pie to your oven!")]
    [InlineData(Classic_Pie.PieGameState.HELDRAWPIE, Item.ItemID.GREASE_BOTTLE, false, "Set an oven on fire!")]
    [InlineData(Classic_Pie.PieGameState.HELDRAWPIE, Item.ItemID.CARROT, true, "Defend your oven!")]
    [InlineData(Classic_Pie.PieGameState.HELDRAWPIE, Item.ItemID.PAN, true, "Throw the pan at someone!")]
    [InlineData(Classic_Pie.PieGameState.HELDPIE, Item.ItemID.COOKEDAPPLEPIE, false, "Give the pie to the customer!")]
    public void TheHintFollowsTheRoundStateAndTheHeldItem(object state, Item.ItemID held, bool cooksIt, string hint)
    {
        NetworkGamePlayer me = World.Host();
        // The boxed state's enum type picks which round to load.
        bool taco = state is Classic_Taco.TacoGameState;
        Game game = taco ? World.Round<Classic_Taco>("Classic_Taco") : World.Round<Classic_Pie>("Classic_Pie");
        Engine.Set(game, "currentState", state);
        // 0 marks the host as the one cooking and -1 means no one. In the CARROT case cooking
        // turns the hint to defend, while the PAN case still gets the throw hint.
        Engine.Set(game, taco ? "playerWithBeefInOven" : "playerWithPieInOven", cooksIt ? 0 : -1);
        me.Networkitem = new Item(held);
        Assert.Equal(hint, Top(me));
    }

    [Theory]
    [InlineData("Classic_Taco", Item.ItemID.BEEF)]
    [InlineData("Classic_Pie", Item.ItemID.RAWAPPLEPIE)]
    public void TheCustomerTakesOnlyTheFinishedDish(string round, Item.ItemID wrong)
    {
        NetworkGamePlayer me = World.Host();
        World.Round<Game>(round);
        me.Networkitem = new Item(wrong);
        World.Use("Customer");
        // The wrong dish stays in hand and no points are paid.
        Assert.Equal((0, wrong), (me.Score, me.item.ID));
        Assert.DoesNotContain("Winner", Top(me));
    }

    [Fact]
    public void APunchOnTheDoughInTheAirScoresHundred()
    {
        NetworkGamePlayer me = World.Host();
        World.Round<Classic_Pie>("Classic_Pie");
        // Placed 3 units up, so the punch lands in the air and scores 100, against 50 a punch
        // after landing in the pie round.
        Scenes.Find("DoughBall").transform.position = new Vector3(0, 3, 0);
        Scenes.Aim(me, "DoughBall");
        World.Tap("leftButton");
        Assert.Equal(100, me.Score);
    }
}
