/*
 * Drives the kitchen game end to end in one process: each test starts a host, usually loads a
 * round scene, then moves the local player with simulated input (World.Use, Tap, Hold, mouse
 * moves) and advances time with Engine.RunSeconds or Engine.Tick before asserting on items,
 * scores, effects and UI. The helpers below share one route to the host's player and read private
 * state by reflection where components keep it private. Extra players come from
 * NetworkServer.AddConnection and are reached by index through Scenes.Player, with the host at 0.
 * Durations are checked from both sides (still running just before, over just after), which pins
 * each timer to a narrow window.
 */
using System.Linq;
using System.Reflection;
using DG.Tweening;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Item.ItemID;

/// <summary>Kitchen things, the player, effects, debug panel, spectator and item display.</summary>
public class KitchenTests
{
    /// <summary>
    /// Looked up again on every access, so it never holds a player from an earlier round or test.
    /// </summary>
    static NetworkGamePlayer Me => Scenes.LocalPlayer();
    /// <summary>
    /// Hosting must come first; the round type and its scene name are passed separately so a test
    /// can load a round through the base Game type.
    /// </summary>
    static NetworkGamePlayer Play<T>(string round) where T : Game { World.Host(); World.Round<T>(round); return Me; }
    /// <summary>Puts the item in the host player's hands, as the server does.</summary>
    static void Give(Item.ItemID id) => Me.Networkitem = new Item(id);
    /// <summary>
    /// Counts only items lying in the world. Held items and items on a station don't count, so
    /// picking up, placing or dropping shows up as a change of one.
    /// </summary>
    static int Count(Item.ItemID id) => Object.FindObjectsOfType<GroundItem>().Count(g => g.item.ID == id);
    /// <summary>
    /// Passing true also searches hidden children, so a part that is switched off is still found.
    /// First throws when no part has that name, which fails the test.
    /// </summary>
    static T Part<T>(Component root, string name) where T : Component => root.GetComponentsInChildren<T>(true).First(c => c.name == name);
    /// <summary>
    /// Only fields declared on the runtime type itself are found. For an unknown name GetField
    /// returns null, and GetValue then throws.
    /// </summary>
    static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    /// <summary>
    /// Water reads the _Intensity float of the water controller's private material; Vignette reads
    /// _Radius from the vignette controller's. Both controllers sit on the player camera.
    /// </summary>
    static float Water(NetworkGamePlayer p) => ((Material)Field(p.playerCamera.GetComponent<ScreenWaterController>(), "waterMaterial")).GetFloat("_Intensity");
    static float Vignette(NetworkGamePlayer p) => ((Material)Field(p.playerCamera.GetComponent<ScreenVignetteController>(), "vignMaterial")).GetFloat("_Radius");

    // ---- ground items ----

    [Fact]
    public void GroundItemsArePickedUpAfterTheHeldOneIsThrownAndFallBackAndSpin()
    {
        NetworkGamePlayer me = Play<Classic_Taco>("Classic_Taco");
        // Using the beef picks it up, so none of it is left lying.
        World.Use("RAW_BEEF");
        Assert.Equal(RAW_BEEF, me.item.ID);
        Assert.Equal(0, Count(RAW_BEEF));
        // Using the spatula while holding beef swaps the two: the beef goes to the ground, so its
        // count rises to 1.
        World.Use("Spatula0");
        Assert.Equal(SPATULA, me.item.ID);
        Assert.Equal(1, Count(RAW_BEEF));
        // Snapshot of lying items, so the thrown one can be found by set difference afterwards.
        GroundItem[] before = Object.FindObjectsOfType<GroundItem>();
        // Aims one unit along world +z, so the throw lands ahead along z.
        Scenes.Aim(me, me.playerCamera.transform.position + Vector3.forward);
        World.Tap("q");
        Engine.RunSeconds(1);
        GroundItem thrown = Object.FindObjectsOfType<GroundItem>().Except(before).Single();
        Assert.InRange(thrown.transform.position.z - me.transform.position.z, 3, 4.5f); // landed a few units ahead
        World.Use("RAW_BEEF");
        Scenes.Aim(me, me.playerCamera.transform.position + Vector3.forward);
        // Walks forward for 3.3 seconds before throwing, so the beef is thrown from where it can
        // fall off. The following 3 seconds give it time to drop and be put back.
        World.Hold("w", 3.3f);
        World.Tap("q");
        Engine.RunSeconds(3);
        GroundItem beef = Scenes.Find<GroundItem>("RAW_BEEF");
        Assert.True(Vector3.Distance(Scenes.Find("CentreSpawn").transform.position, beef.transform.position) < 0.3f); // fell off and was put back
        // An item whose Spins flag is set is expected to have a running DOTween tween on its
        // display; the respawned beef must not.
        GroundItem extra = Object.FindObjectsOfType<GroundItem>().First(g => g.item.Spins);
        Assert.True(DOTween.IsTweening(extra.GetComponentInChildren<ItemDisplay>().transform));
        Assert.False(DOTween.IsTweening(beef.GetComponentInChildren<ItemDisplay>().transform));
    }

    /// <summary>
    /// Each case gives the object's name, the item it gives and whether it is infinite. A finite
    /// source is destroyed after one take, and the stub's == makes a destroyed object equal null.
    /// An infinite box stays and still lies in the world, so the count stays 1.
    /// </summary>
    [Theory]
    [InlineData("BreadLoaf", BREADLOAF, false)]
    [InlineData("BeerBox", BEER, true)]
    public void APlaceableItemGivesOnceAndAnInfiniteBoxEveryTime(string name, Item.ItemID id, bool infinite)
    {
        NetworkGamePlayer me = Play<Teams_Soup>("Teams_Soup");
        GameObject box = Scenes.Find(name);
        World.Use(name);
        World.Tap("e");
        Assert.Equal(id, me.item.ID);
        Assert.Equal(infinite ? 1 : 0, Count(id));
        Assert.Equal(infinite, box != null);
    }

    // ---- cutting board ----

    [Fact]
    public void ACuttingBoardTakesSwapsAndCutsWithAKnife()
    {
        NetworkGamePlayer me = Play<Classic_Pie>("Classic_Pie");
        var board = Scenes.Find<CuttingBoard>("CuttingBoard0");
        Give(APPLE);
        // The first use places the apple on the board; the second takes it back, leaving the board
        // EMPTY.
        World.Use("CuttingBoard0");
        World.Use("CuttingBoard0");
        Assert.Equal(APPLE, me.item.ID);
        Assert.Equal(EMPTY, board.Networkitem.ID);
        World.Use("CuttingBoard0");
        Give(KITCHEN_KNIFE);
        // The first cut only plays the board's sound. The second drops one APPLE_SLICE, and the
        // score reaches 100: two cuts at 50 each, as in the owned-board test.
        World.Use("CuttingBoard0", "leftButton");
        Assert.True(board.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(0, Count(APPLE_SLICE));
        World.Use("CuttingBoard0", "leftButton");
        Assert.Equal(1, Count(APPLE_SLICE));
        Assert.Equal(100, me.Score);
        // Using the board with the knife in hand swaps them: the twice-cut apple comes back and
        // the knife stays on the board.
        World.Use("CuttingBoard0");
        Assert.Equal(APPLE, me.item.ID);
        Assert.Equal(2, me.item.NumTimesCut);
        Assert.Equal(KITCHEN_KNIFE, board.Networkitem.ID);
    }

    [Fact]
    public void ALoafIsSlicedEverySecondCutUntilItsLastCutEmptiesTheBoard()
    {
        NetworkGamePlayer me = Play<Classic_Taco>("Classic_Taco");
        var board = Scenes.Find<CuttingBoard>("CuttingBoard");
        World.Use("BreadLoaf");
        World.Use("CuttingBoard");
        // Tapping with an empty hand doesn't cut, so the loaf stays whole.
        World.Tap("leftButton");
        Assert.Equal(BREADLOAF, board.Networkitem.ID);
        Give(KITCHEN_KNIFE);
        // The first knife cut turns the loaf into SLICEDLOAF without dropping a slice.
        World.Tap("leftButton");
        Assert.Equal(SLICEDLOAF, board.Networkitem.ID);
        // From cut 2 on, every even cut drops one BREADSLICE: cut 2 gives 1, cut 3 still 1, cut 12
        // gives 6 and leaves the board EMPTY.
        for (int cut = 2; cut <= 12; cut++)
        {
            World.Tap("leftButton");
            Assert.Equal(cut / 2, Count(BREADSLICE));
            Assert.Equal(cut < 12 ? SLICEDLOAF : EMPTY, board.Networkitem.ID);
        }
    }

    [Fact]
    public void AnOwnedBoardCreditsItsOwnerNotTheCutter()
    {
        NetworkGamePlayer me = Play<Classic_Pie>("Classic_Pie");
        // The added connection becomes Scenes.Player(1), which the test expects to own
        // CuttingBoard1.
        NetworkServer.AddConnection();
        var board = Scenes.Find<CuttingBoard>("CuttingBoard1");
        Give(APPLE);
        // Calls the board directly instead of using simulated input, so no aiming is needed. The
        // host cuts, but the 50 points go to the owner.
        board.Interact(me);
        Give(KITCHEN_KNIFE);
        board.PunchInteract(me);
        Assert.Equal(1, board.Networkitem.NumTimesCut);
        Assert.Equal(50, Scenes.Player(1).Score);
        Assert.Equal(0, me.Score);
    }

    // ---- stove, oven ----

    [Fact]
    public void AStoveCooksTheOwnersBeefOnceFlippedWithASpatula()
    {
        NetworkGamePlayer me = Play<Classic_Taco>("Classic_Taco");
        var stove = Scenes.Find<StoveTop>("Stove0");
        World.Use("RAW_BEEF");
        // Place, take back, then place again, as with the cutting board.
        World.Use("Stove0");
        World.Use("Stove0");
        Assert.Equal(RAW_BEEF, me.item.ID);
        World.Use("Stove0");
        Assert.Equal(EMPTY, me.item.ID);
        // After 16 seconds the beef is still raw and the flip sign shows. Cooking goes on only
        // after a spatula flip.
        Engine.RunSeconds(16);
        Assert.Equal(RAW_BEEF, stove.item.ID);
        Assert.True(Scenes.Find("Stove0FlipSign").activeSelf);
        World.Use("Spatula0");
        World.Use("Stove0");
        Assert.False(Scenes.Find("Stove0FlipSign").activeSelf);
        Engine.RunSeconds(5.5f);
        Assert.Equal(BEEF, stove.item.ID);
        // Pressing e with the spatula swaps it for the cooked beef. The asserted score range spans
        // the points earned while cooking.
        World.Tap("e");
        Assert.Equal(BEEF, me.item.ID);
        Assert.Equal(SPATULA, stove.item.ID);
        Assert.InRange(me.Score, 1700, 1800);
    }

    [Fact]
    public void AnOvenBakesTheOwnersPie()
    {
        NetworkGamePlayer me = Play<Classic_Pie>("Classic_Pie");
        var oven = Scenes.Find<Oven>("Oven0");
        Give(RAWAPPLEPIE);
        World.Use("Oven0");
        World.Use("Oven0");
        Assert.Equal(RAWAPPLEPIE, me.item.ID);
        World.Use("Oven0");
        // Baking is over between 19.5 and 20.5 seconds.
        Engine.RunSeconds(19.5f);
        Assert.Equal(RAWAPPLEPIE, oven.item.ID);
        Engine.RunSeconds(1);
        Assert.Equal(COOKEDAPPLEPIE, oven.item.ID);
        Give(SPATULA);
        World.Tap("e");
        Assert.Equal(COOKEDAPPLEPIE, me.item.ID);
        Assert.Equal(SPATULA, oven.item.ID);
        Assert.InRange(me.Score, 2200, 2300);
    }

    /// <summary>
    /// Any InteractableItem that isn't a StoveTop is cast to Oven, which throws for other stations.
    /// </summary>
    static Item Cooking(InteractableItem station) => station is StoveTop stove ? stove.item : ((Oven)station).item;

    [Fact]
    public void AStoveCooksOnlyWhileItsOwnerIsInTheGame()
    {
        World.Host();
        World.Round<Classic_Taco>("Classic_Taco");
        // Stove1 belongs to the second player, who hasn't joined yet.
        var stove = Scenes.Find<StoveTop>("Stove1");
        Give(RAW_BEEF);
        stove.Interact(Me);
        // With its owner absent the stove must not cook, so the time left stays the same.
        float left = stove.item.TimeToCook;
        Engine.RunSeconds(2);
        Assert.Equal(left, stove.item.TimeToCook);
        // Once the owner joins, 2 seconds take 2 off the time left (compared to two decimal
        // places) and the owner gains points.
        NetworkConnectionToClient owner = NetworkServer.AddConnection();
        Engine.RunSeconds(2);
        Assert.Equal(left - 2, stove.item.TimeToCook, 2);
        Assert.True(Scenes.Player(1).Score > 0);
        // After the owner leaves, cooking stops again at the same time left.
        owner.Disconnect();
        Engine.RunSeconds(2);
        Assert.Equal(left - 2, stove.item.TimeToCook, 2);
    }

    [Theory]
    [InlineData("Classic_Taco", "Stove0", RAW_BEEF)]
    [InlineData("Classic_Pie", "Oven0", RAWAPPLEPIE)]
    public void AGreaseFireThrowsTheItemOutAndBlocksTheStationForTenSeconds(string round, string name, Item.ItemID raw)
    {
        NetworkGamePlayer me = World.Host();
        // Loading through the base Game type lets one test body serve both round types.
        World.Round<Game>(round);
        var station = Scenes.Find<InteractableItem>(name);
        GameObject fire = Scenes.Find(name + "Fire");
        // Counts raw items already lying around first, since the scene may hold some.
        int lying = Count(raw);
        Give(raw);
        World.Use(name);
        // Grease on a loaded station lights the fire, empties both hand and station, and throws
        // the raw item onto the ground.
        Give(GREASE_BOTTLE);
        World.Use(name);
        Assert.True(fire.activeSelf);
        Assert.Equal(EMPTY, me.item.ID);
        Assert.Equal(EMPTY, Cooking(station).ID);
        Assert.Equal(lying + 1, Count(raw));
        // While the station burns it refuses the item, which stays in hand.
        Give(raw);
        World.Use(name);
        Assert.Equal(raw, me.item.ID);
        // The fire lasts about ten seconds: still on at 9.8 seconds, off by 10.1.
        Engine.RunSeconds(9.8f);
        Assert.True(fire.activeSelf);
        Engine.RunSeconds(0.3f);
        Assert.False(fire.activeSelf);
        World.Use(name);
        Assert.Equal(raw, Cooking(station).ID);
    }

    // ---- lettuce, dough ball, apple pie, taco, customer, cheese grater ----

    [Fact]
    public void ATacoTakesOnlyItsNextIngredient()
    {
        NetworkGamePlayer me = Play<Classic_Taco>("Classic_Taco");
        var taco = Scenes.Find<Taco>("Taco");
        // Each pair is an ingredient given too early and the one that fits next. The order that
        // fits is BEEF, LETTUCE, then SHREDDED_CHEESE, and the taco ends at CHEESE.
        foreach (var (wrong, right) in new[] { (LETTUCE, BEEF), (SHREDDED_CHEESE, LETTUCE), (BEEF, SHREDDED_CHEESE) })
        {
            Taco.Status status = taco.CurrentStatus;
            Give(wrong);
            World.Use("Taco");
            // A wrong ingredient leaves both the taco's status and the hand as they were.
            Assert.Equal((status, wrong), (taco.CurrentStatus, me.item.ID));
            Give(right);
            World.Use("Taco");
            Assert.Equal(EMPTY, me.item.ID);
        }
        Assert.Equal(Taco.Status.CHEESE, taco.CurrentStatus);
    }

    [Fact]
    public void CinnamonPouredForTwelveSecondsMakesARawPie()
    {
        NetworkGamePlayer me = Play<Classic_Pie>("Classic_Pie");
        var pie = Scenes.Find<ApplePie>("ApplePie");
        // Sets the status directly, so pouring starts from the apple stage.
        pie.NetworkCurrentStatus = ApplePie.Status.APPLES;
        Scenes.Aim(me, "ApplePie");
        Give(CINCAN);
        // 11.5 seconds of pouring isn't enough and 12.1 is, so the threshold lies between them.
        World.Hold("e", 11.5f);
        Assert.Equal(ApplePie.Status.APPLES, pie.CurrentStatus);
        World.Hold("e", 0.6f);
        Assert.Equal(ApplePie.Status.FILLAMENT, pie.CurrentStatus);
        Assert.Equal(EMPTY, me.item.ID);
        World.Use("ApplePie");
        Assert.Equal(RAWAPPLEPIE, me.item.ID);
    }

    // ---- onion grenade ----

    [Fact]
    public void AnOnionGrenadeBurstsOnAPlayerAndTearsUpOthersNearButNotTheThrower()
    {
        NetworkGamePlayer me = World.Host();
        NetworkServer.AddConnection();
        NetworkServer.AddConnection();
        NetworkGamePlayer hit = Scenes.Player(1), far = Scenes.Player(2);
        // One player is placed close along z and another far off, so only the close one is in
        // reach of the burst.
        hit.transform.position = new Vector3(0, 0, 1.2f);
        far.transform.position = new Vector3(0, 0, 6);
        Give(ONION_GRENADE);
        World.Tap("q");
        var onion = Object.FindObjectOfType<OnionGrenade>();
        Assert.Equal(EMPTY, me.item.ID);
        // ThrownPlayerNumber 0 is the host's index. The thrower is spared even though it stands
        // near the burst.
        Assert.Equal(0, onion.ThrownPlayerNumber);
        Assert.True(hit.EM.HasEffectOfType(Effect.EffectType.TEARS));
        Assert.False(me.EM.HasEffectOfType(Effect.EffectType.TEARS));
        Assert.False(far.EM.HasEffectOfType(Effect.EffectType.TEARS));
        // The grenade is still there at 2.9 seconds and gone by 3.1.
        Engine.RunSeconds(2.9f);
        Assert.NotNull(Object.FindObjectOfType<OnionGrenade>());
        Engine.RunSeconds(0.2f);
        Assert.Null(Object.FindObjectOfType<OnionGrenade>());
    }

    [Fact]
    public void AnOnionGrenadeInTheAirWaitsForContact()
    {
        NetworkGamePlayer me = Play<Teams_Soup>("Teams_Soup");
        Scenes.Aim(me, me.playerCamera.transform.position + Vector3.forward);
        Give(ONION_GRENADE);
        World.Tap("q");
        var burst = Object.FindObjectOfType<OnionGrenade>().GetComponentInChildren<ParticleSystem>();
        // Thrown into open air, it hasn't burst at 0.3 seconds. By 0.8 seconds it has landed more
        // than 2 units ahead and burst.
        Engine.RunSeconds(0.3f);
        Assert.False(burst.isPlaying);
        Engine.RunSeconds(0.5f);
        Assert.True(burst.isPlaying);
        Assert.True(burst.transform.position.z > me.transform.position.z + 2);
    }

    // ---- player ----

    [Fact]
    public void APlayerLooksAimsPunchesPoursThrowsPausesListsAndMoves()
    {
        NetworkGamePlayer me = Play<Classic_Pie>("Classic_Pie");
        // 100 mouse units turn the player 2 degrees; the spectator test turns 90 degrees for 4500,
        // the same 0.02 degrees per unit.
        InputSystem.MoveMouse(new Vector2(100, 0));
        Engine.Tick();
        Assert.Equal(2, me.transform.eulerAngles.y, 2);
        Scenes.Aim(me, "DoughBall");
        Engine.Tick();
        Assert.Equal("Press Left Button to knead dough", Scenes.Find<TMPro.TMP_Text>("DisplayText").text);
        World.Tap("leftButton");
        Assert.True(me.Score > 0);
        // Punching while aiming upward at nothing still fires the Punch trigger.
        Scenes.Aim(me, me.playerCamera.transform.position + Vector3.up);
        World.Tap("leftButton");
        Assert.Contains("Punch", me.GetNetworkAnimator().animator.triggers);
        var pie = Scenes.Find<ApplePie>("ApplePie");
        pie.NetworkCurrentStatus = ApplePie.Status.APPLES;
        Give(CINCAN);
        Scenes.Aim(me, "ApplePie");
        // One second of pouring adds 1 to Networkfillament, compared to one decimal place.
        World.Hold("e", 1);
        Assert.Equal(1, pie.Networkfillament, 1);
        Give(SPATULA);
        World.Tap("q");
        Assert.Equal(EMPTY, me.item.ID);
        // The thrown spatula's x velocity is expected to be five times the camera's forward x.
        Assert.Equal(me.playerCamera.transform.forward.x * 5, Scenes.Find<Rigidbody>("SPATULA").velocity.x, 3);
        World.Tap("escape");
        Assert.True(Scenes.Find("GameMenu").activeSelf);
        Vector3 at = me.transform.position;
        // While the game menu is open, holding w doesn't move the player.
        World.Hold("w", 0.5f);
        Assert.Equal(at, me.transform.position);
        Scenes.Find<Button>("Resume").Press();
        Assert.False(Scenes.Find("GameMenu").activeSelf);
        InputSystem.Press("tab");
        Engine.Tick();
        Assert.Equal("Chef: " + me.Score, Scenes.Find<TMPro.TMP_Text>("PlayerListText").text);
        InputSystem.Release("tab");
        Assert.False(Scenes.Find("PlayerListPanel").activeSelf);
        // Walking 0.5 seconds covers 2.5 units, so 5 units a second. The drunk walk below uses the
        // same figure backward.
        World.Hold("w", 0.5f);
        Assert.Equal(2.5f, Vector3.Distance(at, me.transform.position), 2);
    }

    // ---- effects ----

    [Fact]
    public void TearsDrunkAndStunChangeScreenAndMovesUntilTheirTimeRunsOut()
    {
        NetworkGamePlayer me = Play<Classic_Taco>("Classic_Taco");
        EffectManager em = me.EM;
        // Tears last 2.5 seconds; at 2.1 seconds the water intensity reads 0.25.
        em.AddEffect(new TearEffect(em, 2.5f));
        Engine.RunSeconds(2.1f);
        Assert.Equal(0.25f, Water(me));
        // Timeline: drunk runs from 2.1 to 7.1 seconds and stun from 2.6 to 3.6. Walking forward
        // while drunk moves the player 2.5 units toward -z.
        em.AddEffect(new DrunkEffect(em, 5));
        Vector3 at = me.transform.position;
        World.Hold("w", 0.5f);
        Assert.Equal(at.z - 2.5f, me.transform.position.z, 2);
        // Stun blocks both moving and punching, plays the player's sound and sets the vignette
        // radius to 0.568.
        em.AddEffect(new StunEffect(em, 1));
        Assert.True(me.GetComponent<AudioSource>().isPlaying);
        at = me.transform.position;
        World.Hold("w", 0.5f);
        World.Tap("leftButton");
        Assert.Equal(at, me.transform.position);
        Assert.Empty(me.GetNetworkAnimator().animator.triggers);
        Assert.Equal(0.568f, Vignette(me), 3);
        // At about 5.1 seconds the stun is over (vignette back to 1), but drunk still reverses
        // walking.
        Engine.RunSeconds(2);
        Assert.Equal(1, Vignette(me));
        Assert.Equal(-1, me.MoveDirection);
        Assert.Equal(0.5f, Water(me));
        // At about 9.1 seconds drunk and tears are both over: normal direction, no water, no TEARS
        // effect.
        Engine.RunSeconds(4);
        Assert.Equal(1, me.MoveDirection);
        Assert.Equal(0, Water(me));
        Assert.Null(em.FindEffectOfType(Effect.EffectType.TEARS));
    }

    /// <summary>
    /// Each token is S (stun) or D (drunk), then a one-digit duration in seconds. With both
    /// running, stun's 0 wins over drunk's -1. For "S1 D2", drunk's -1 is left after the stun ends.
    /// For "D1 S2", the stun's 0 outlasts drunk. Both cases are over by 2.5 seconds.
    /// </summary>
    [Theory]
    [InlineData("S1 D2", 0, -1)]
    [InlineData("D1 S2", 0, 0)]
    public void EndingEffectsLeaveTheDirectionOfThoseStillRunning(string effects, int atStart, int afterTheFirstEnds)
    {
        NetworkGamePlayer me = World.Host();
        foreach (string e in effects.Split(' '))
            me.EM.AddEffect(e[0] == 'S' ? new StunEffect(me.EM, e[1] - '0') : new DrunkEffect(me.EM, e[1] - '0'));
        Assert.Equal(atStart, me.MoveDirection);
        Engine.RunSeconds(1.5f);
        Assert.Equal(afterTheFirstEnds, me.MoveDirection);
        // Punching is blocked exactly while the direction left is 0, that is, while stunned.
        Assert.Equal(afterTheFirstEnds != 0, me.CanPunch);
        Engine.RunSeconds(1);
        Assert.Equal(1, me.MoveDirection);
        Assert.True(me.CanPunch);
    }

    // ---- debug panel ----

    [Fact]
    public void TheDebugPanelListsThePlayersAndGivesThemEffects()
    {
        NetworkGamePlayer me = World.Host("Chef");
        NetworkServer.AddConnection();
        Scenes.Player(1).CmdSetDisplayName("Bea");
        // Taken with inactive rows included, before the panel opens. There are four rows, and only
        // those with a player show.
        DebugPlayer[] rows = me.GetComponentsInChildren<DebugPlayer>(true);
        Scenes.Find<Button>("DebugToggle").Press();
        Engine.Tick();
        Assert.Equal(new[] { true, true, false, false }, rows.Select(r => r.gameObject.activeSelf));
        Assert.Equal("Chef", Part<TMPro.TMP_Text>(rows[0], "DebugName0").text);
        Assert.Equal("Bea", Part<TMPro.TMP_Text>(rows[1], "DebugName1").text);
        // Row 1 acts on player 1 and row 0 on the host: tears and stun go to Bea, drunk goes to
        // the host.
        Part<Button>(rows[1], "GiveTears1").Press();
        Part<Button>(rows[0], "GiveDrunk0").Press();
        Part<Button>(rows[1], "GiveStun1").Press();
        Assert.True(Scenes.Player(1).EM.HasEffectOfType(Effect.EffectType.TEARS));
        Assert.Equal(-1, me.MoveDirection);
        Assert.False(Scenes.Player(1).CanPunch);
        Scenes.Find<Button>("DebugToggle").Press();
        Engine.Tick();
        Assert.DoesNotContain(rows, r => r.gameObject.activeSelf);
    }

    // ---- spectator ----

    /// <summary>A spectator owned by the host's own connection (Spawn with an owner), so its input is live in this one process.</summary>
    static Spectre Spectate()
    {
        GameObject s = Object.Instantiate(Scenes.SpectrePrefab);
        NetworkServer.Spawn(s, NetworkServer.localConnection);
        return s.GetComponent<Spectre>();
    }

    /// <summary>
    /// Uses activeInHierarchy, so a part under a hidden parent counts as not shown.
    /// </summary>
    static bool Shown(Component root, string part) => Part<Transform>(root, part).gameObject.activeInHierarchy;

    [Fact]
    public void ASpectatorWatchesEachPlayerInTurnFliesLooksAndPauses()
    {
        NetworkGamePlayer me = World.Host();
        NetworkServer.AddConnection();
        NetworkGamePlayer other = Scenes.Player(1);
        Spectre s = Spectate();
        // activeCameraNum -1 is the spectator's own camera. Left steps forward through the players
        // and wraps back to -1; right steps backward: from -1 to 1, then 0, then -1.
        World.Tap("leftButton");
        Assert.Equal(0, s.activeCameraNum);
        Assert.True(Shown(me, "PlayerCamera"));
        Assert.False(Shown(s, "SpectreCamera"));
        Assert.False(Shown(s, "VersionPanel"));
        World.Tap("leftButton");
        Assert.True(Shown(other, "PlayerCamera"));
        // The watched player's third-person model is hidden, and all others are shown.
        Assert.False(Shown(other, "ThirdPersonModel"));
        Assert.True(Shown(me, "ThirdPersonModel"));
        World.Tap("leftButton");
        Assert.Equal(-1, s.activeCameraNum);
        Assert.True(Shown(s, "SpectreCamera"));
        Assert.True(Shown(other, "ThirdPersonModel"));
        World.Tap("rightButton");
        Assert.Equal(1, s.activeCameraNum);
        World.Tap("rightButton");
        World.Tap("rightButton");
        Assert.Equal(-1, s.activeCameraNum);
        Vector3 at = s.transform.position;
        // Space lifts and leftCtrl lowers at 5 units a second: 1 second up minus 0.4 down leaves
        // 3. One second of w then moves 5 along +x, since the view was turned 90 degrees.
        World.Hold("space", 1);
        World.Hold("leftCtrl", 0.4f);
        InputSystem.MoveMouse(new Vector2(4500, 0)); // a quarter turn to the right
        Engine.Tick();
        Assert.Equal(90, s.transform.eulerAngles.y, 2);
        World.Hold("w", 1);
        Assert.Equal(at + new Vector3(5, 3, 0), s.transform.position); // along where the camera looks
        World.Tap("h");
        Assert.True(Shown(s, "VersionPanel"));
        World.Tap("h");
        Assert.False(Shown(s, "VersionPanel"));
        // Left moves to player 0 before the menu opens. The click made while the menu is open is
        // ignored, so the view stays at 0. After Resume, left moves on to 1.
        World.Tap("leftButton");
        World.Tap("escape");
        Assert.True(Shown(s, "SpectreMenu")); // over the watched player's camera too
        World.Tap("leftButton");
        Assert.Equal(0, s.activeCameraNum);
        Part<Button>(s, "Resume").Press();
        Assert.False(Shown(s, "SpectreMenu"));
        World.Tap("leftButton");
        Assert.Equal(1, s.activeCameraNum);
    }

    /// <summary>
    /// watched is the player index reached by watched+1 left taps from -1. leaving picks which
    /// joined connection drops, which is also its player number. watchedAfter is the expected
    /// player by the numbering before the leave, or -1 for the own camera. If the watched player 2
    /// leaves, the view moves on to 3. If the last player leaves, it falls back to the own camera.
    /// If another player leaves, it stays on the same player.
    /// </summary>
    [Theory]
    [InlineData(2, 2, 3)]
    [InlineData(3, 3, -1)]
    [InlineData(3, 1, 3)]
    public void ASpectatorFollowsOnWhenAPlayerLeaves(int watched, int leaving, int watchedAfter)
    {
        World.Host();
        NetworkConnectionToClient[] joined = { NetworkServer.AddConnection(), NetworkServer.AddConnection(), NetworkServer.AddConnection() };
        Spectre s = Spectate();
        for (int tap = 0; tap <= watched; tap++) World.Tap("leftButton");
        // The player is looked up before the disconnect, since the list changes after it. Its
        // index is taken again afterward.
        NetworkGamePlayer next = watchedAfter < 0 ? null : Scenes.Player(watchedAfter);
        joined[leaving - 1].Disconnect();
        Engine.Tick();
        Assert.Equal(Scenes.Room.GamePlayers.IndexOf(next), s.activeCameraNum);
        Assert.True(next != null ? Shown(next, "PlayerCamera") : Shown(s, "SpectreCamera"));
        if (next != null) Assert.False(Shown(next, "ThirdPersonModel"));
    }

    // ---- item display ----

    [Fact]
    public void AnItemDisplayShowsTheItemsIconOrTheEmptyOne()
    {
        NetworkGamePlayer me = Play<Classic_Taco>("Classic_Taco");
        Image held = Part<Image>(me, "HeldItem");
        // Icons are identified by sprite name; "empty" is shown for an empty hand.
        Assert.Equal("empty", held.sprite.name);
        World.Use("RAW_BEEF");
        Assert.Equal(RAW_BEEF, held.GetComponent<ItemDisplay>().currentItem.ID);
        Assert.Equal("raw_beef", held.sprite.name);
        // Placing the beef on the stove clears the held icon and shows the beef on the stove's own
        // display.
        World.Use("Stove0");
        Assert.Equal("empty", held.sprite.name);
        Assert.Equal("raw_beef", Part<Image>(Scenes.Find<StoveTop>("Stove0"), "ItemDisplay").sprite.name);
    }

    [Fact]
    public void AnItemMeshHidesThePartsCutOffAndShowsTheThirdPersonMesh()
    {
        World.Load();
        var g = new GameObject("Mesh");
        GameObject tp = new GameObject("TP"), fp = new GameObject("FP");
        GameObject[] parts = Enumerable.Range(0, 4).Select(i => new GameObject("Part" + i)).ToArray();
        var mesh = g.AddComponent<ItemMesh>();
        // Engine.Set fills the mesh component's private fields with the four level objects and the
        // two meshes.
        Engine.Set(mesh, "displayLevels", parts);
        Engine.Set(mesh, "tpMesh", tp);
        Engine.Set(mesh, "fpMesh", fp);
        // With 5 cuts and four levels, the first two levels are expected hidden and the last two
        // shown.
        mesh.UpdateItemMeshes(new Item(APPLE) { NumTimesCut = 5 });
        Assert.Equal(new[] { false, false, true, true }, parts.Select(p => p.activeSelf));
        // Switching to the third-person mesh shows it and hides the first-person one.
        mesh.SetTPMesh(true);
        Assert.True(tp.activeSelf);
        Assert.False(fp.activeSelf);
    }
}
