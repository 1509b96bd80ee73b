// The start's scenes and prefabs: what Unity's scene and prefab files would hold for the game's
// code. SceneManager.sceneLoaded builds the named scene's objects with their serialized fields and
// button wiring; no game rule lives here. Tests reuse it: Scenes.Install(), then LoadScene.
using System;
using System.Collections.Generic;
using System.Linq;
using EpicTransport;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds DevCard, MainMenu and the four kitchens when they load. Objects are built inactive, their
/// fields set (Engine.Set, as a scene file would), then activated, so Awake sees them set. Prefabs
/// are built once per Install and marked with Engine.Prefab.
/// </summary>
public static class Scenes
{
    public static readonly string[] Rounds = { "Classic_Taco", "Classic_Pie", "Grocery_Rush", "Teams_Soup" };
    public static GameObject GamePlayerPrefab, SpectrePrefab, GroundItemPrefab, LettucePrefab, DoughBallPrefab, CartPrefab, OnionPrefab;
    /// <summary>The game's one audio mixer asset (MusicVol, SoundVol).</summary>
    public static AudioMixer Mixer;

    /// <summary>Builds the prefabs and builds each scene's objects when it loads (call again after Engine.Reset).</summary>
    public static void Install()
    {
        SceneManager.sceneLoaded -= Build;
        SceneManager.sceneLoaded += Build;
        Mixer = new AudioMixer { name = "Mixer" };
        GroundItemPrefab = Prefab(NewGroundItem("GroundItem", Item.ItemID.EMPTY));
        LettucePrefab = Prefab(BuildLettuce());
        DoughBallPrefab = Prefab(BuildDoughBall());
        CartPrefab = Prefab(BuildCart());
        OnionPrefab = Prefab(BuildOnion());
        GamePlayerPrefab = Prefab(BuildGamePlayer());
        SpectrePrefab = Prefab(BuildSpectre());
    }

    static void Build(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "DevCard") DevCard();
        else if (scene.name == "MainMenu") MainMenu();
        else if (Rounds.Contains(scene.name)) Kitchen(scene.name);
    }

    // ---- finding things (for the start and for tests) ----

    /// <summary>Every live object of the active scene and of DontDestroyOnLoad, inactive children included.</summary>
    public static IEnumerable<GameObject> All() =>
        new[] { SceneManager.GetActiveScene().name, "DontDestroyOnLoad" }.Distinct()
            .SelectMany(s => new Scene(s).GetRootGameObjects()).SelectMany(Tree);

    static IEnumerable<GameObject> Tree(GameObject g) => new[] { g }.Concat(g.transform.Cast<Transform>().SelectMany(c => Tree(c.gameObject)));

    /// <summary>
    /// The object with that name (or its clone), an active one first; else the ground item holding
    /// the item of that ItemID name (e.g. "RAW_BEEF"), the nearest to the local player first.
    /// </summary>
    public static GameObject Find(string name)
    {
        var named = All().Where(g => g.name == name || g.name == name + "(Clone)").ToList();
        GameObject hit = named.FirstOrDefault(g => g.activeInHierarchy) ?? named.FirstOrDefault();
        if (hit != null) return hit;
        string id = Enum.GetNames(typeof(Item.ItemID)).FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
        Vector3 me = LocalPlayer() != null ? LocalPlayer().transform.position : Vector3.zero;
        return id == null ? null : All().Select(g => g.GetComponent<GroundItem>()).Where(g => g != null && g.item.ID.ToString() == id)
            .OrderBy(g => Vector3.Distance(g.transform.position, me)).FirstOrDefault()?.gameObject;
    }

    public static T Find<T>(string name) where T : Component { GameObject g = Find(name); return g != null ? g.GetComponent<T>() : null; }

    public static NetworkManagerMK Room => NetworkManager.singleton as NetworkManagerMK;
    public static NetworkGamePlayer Player(int number) => Room != null ? Room.FindPlayer(number) : null;
    /// <summary>The host's own player (the one this program's input drives), or null.</summary>
    public static NetworkGamePlayer LocalPlayer() => Room?.GamePlayers.FirstOrDefault(p => p != null && p.isLocalPlayer);

    /// <summary>Where an object is aimed at: its collider's centre, else its position.</summary>
    public static Vector3 Centre(GameObject g)
    {
        Collider c = g.GetComponentInChildren<Collider>(true);
        return c is BoxCollider b ? b.transform.TransformPoint(b.center) : c is SphereCollider s ? s.transform.TransformPoint(s.center) : g.transform.position;
    }

    /// <summary>Turns the player (yaw) and its camera (pitch) so the camera looks at the point.</summary>
    public static void Aim(NetworkGamePlayer player, Vector3 point)
    {
        Vector3 d = (point - player.playerCamera.transform.position).normalized;
        player.transform.rotation = Quaternion.Euler(0, (float)(Math.Atan2(d.x, d.z) * Mathf.Rad2Deg), 0);
        player.playerCamera.transform.localRotation = Quaternion.Euler((float)(-Math.Asin(d.y) * Mathf.Rad2Deg), 0, 0);
    }

    public static void Aim(NetworkGamePlayer player, string name) => Aim(player, Centre(Find(name)));

    // ---- building blocks ----

    /// <summary>A new object: a root starts inactive; a child is parented before its components are added.</summary>
    static GameObject Obj(string name, GameObject parent, params Type[] types)
    {
        var go = new GameObject(name);
        if (parent == null) go.SetActive(false); else go.transform.SetParent(parent.transform, false);
        foreach (Type t in types) go.AddComponent(t);
        return go;
    }

    static GameObject At(this GameObject g, float x, float y, float z, float yaw = 0)
    {
        g.transform.localPosition = new Vector3(x, y, z);
        g.transform.localRotation = Quaternion.Euler(0, yaw, 0);
        return g;
    }

    /// <summary>Sets serialized fields: name, value, name, value, ...</summary>
    static void Set(object target, params object[] pairs)
    {
        for (int i = 0; i < pairs.Length; i += 2) Engine.Set(target, (string)pairs[i], pairs[i + 1]);
    }

    static GameObject Prefab(GameObject g) { Engine.Prefab(g); g.SetActive(true); return g; }
    static T Add<T>(GameObject g) where T : Component => g.AddComponent<T>();
    /// <summary>A UI panel (the start reports it opening and closing).</summary>
    static GameObject Panel(string name, GameObject parent, bool active) { GameObject p = Obj(name, parent); p.tag = "Panel"; p.SetActive(active); return p; }
    static TMP_Text Text(string name, GameObject parent) => Add<TextMeshProUGUI>(Obj(name, parent));
    static TMP_InputField Field(string name, GameObject parent) => Add<TMP_InputField>(Obj(name, parent));
    static MeshRenderer Mesh(string name, GameObject parent) => Add<MeshRenderer>(Obj(name, parent));
    static AudioClip Clip(string name) => Resources.Load<AudioClip>("Music/Battle/" + name);
    static AudioSource Source(GameObject g, AudioClip clip) { var s = g.AddComponent<AudioSource>(); s.clip = clip; return s; }
    static ScriptableRendererFeature Feature() => ScriptableObject.CreateInstance<ScriptableRendererFeature>();

    /// <summary>A scene button wired to a call.</summary>
    static Button Btn(string name, GameObject parent, UnityAction onClick) { var b = Add<Button>(Obj(name, parent)); b.onClick.AddListener(onClick); return b; }

    /// <summary>A prefab button: its call is kept as a PersistentCall, so each clone wires its own.</summary>
    static Button Btn(string name, GameObject parent, Component target, string method)
    {
        GameObject g = Obj(name, parent, typeof(Button), typeof(PersistentCall));
        Set(g.GetComponent<PersistentCall>(), "button", g.GetComponent<Button>(), "target", target, "method", method);
        return g.GetComponent<Button>();
    }

    static Slider NewSlider(string name, GameObject parent, float min, float max)
    {
        var s = Add<Slider>(Obj(name, parent));
        s.maxValue = max; s.minValue = min;
        return s;
    }

    /// <summary>An ItemDisplay with its Image.</summary>
    static ItemDisplay Display(string name, GameObject parent)
    {
        GameObject g = Obj(name, parent, typeof(Image), typeof(ItemDisplay));
        Set(g.GetComponent<ItemDisplay>(), "itemImage", g.GetComponent<Image>());
        return g.GetComponent<ItemDisplay>();
    }

    /// <summary>A box collider of that size, its centre lifted by lift.</summary>
    static BoxCollider Box(GameObject g, float x, float y, float z, float lift = 0)
    {
        var b = g.AddComponent<BoxCollider>();
        b.size = new Vector3(x, y, z); b.center = new Vector3(0, lift, 0);
        return b;
    }

    // ---- prefabs ----

    /// <summary>A ground item (inactive root): box collider, body, box mesh, child ItemDisplay.</summary>
    static GameObject NewGroundItem(string name, Item.ItemID id)
    {
        GameObject g = Obj(name, null, typeof(Rigidbody), typeof(MeshRenderer), typeof(GroundItem));
        Box(g, 0.5f, 0.5f, 0.5f);
        Set(g.GetComponent<GroundItem>(), "groundItemDisplay", Display("ItemDisplay", g), "boxMesh", g.GetComponent<MeshRenderer>(), "initItemID", id);
        return g;
    }

    static GameObject BuildLettuce()
    {
        GameObject g = Obj("Lettuce", null, typeof(Rigidbody), typeof(Animator), typeof(ParticleSystem), typeof(AudioSource), typeof(RandomSound), typeof(Lettuce));
        Add<SphereCollider>(g).radius = 0.25f;
        Set(g.GetComponent<RandomSound>(), "soundList", Resources.LoadAll<AudioClip>("Music/Battle"), "soundSource", g.GetComponent<AudioSource>());
        Set(g.GetComponent<Lettuce>(), "groundItemPrefab", GroundItemPrefab.GetComponent<GroundItem>(), "randomSound", g.GetComponent<RandomSound>(),
            "lettuceAnimator", g.GetComponent<Animator>(), "hitPartilces", g.GetComponent<ParticleSystem>(), "lettuceBody", g.GetComponent<Rigidbody>());
        return g;
    }

    static GameObject BuildDoughBall()
    {
        GameObject g = Obj("DoughBall", null, typeof(Rigidbody), typeof(DoughBall));
        Add<SphereCollider>(g).radius = 0.3f;
        Set(g.GetComponent<DoughBall>(), "rb", g.GetComponent<Rigidbody>(), "UpForce", 3f, "maxOffset", 0.3f, "groundItemPrefab", GroundItemPrefab.GetComponent<GroundItem>(),
            "doughMesh", Mesh("DoughMesh", g).gameObject, "checkRadius", 0.3f, "groundLayer", (LayerMask)(1 << 6));
        return g;
    }

    static GameObject BuildCart()
    {
        GameObject g = Obj("ShoppingCart", null, typeof(ShoppingCart));
        Box(g, 1.5f, 1, 2, 0.5f).isTrigger = true;
        Set(g.GetComponent<ShoppingCart>(), "changeColorParts", new[] { Mesh("Basket", g), Mesh("Handle", g) });
        return g;
    }

    static GameObject BuildOnion()
    {
        GameObject g = Obj("OnionGrenade", null, typeof(Rigidbody), typeof(OnionGrenade));
        GameObject grenade = Obj("grenade", g, typeof(SphereCollider), typeof(ParticleSystem), typeof(OnionParticleCollisionForwarder));
        grenade.GetComponent<SphereCollider>().radius = 0.2f;
        grenade.GetComponent<ParticleSystem>().collisionRadius = 3f;
        Set(g.GetComponent<OnionGrenade>(), "grenade", grenade, "onionParticles", grenade.GetComponent<ParticleSystem>());
        Set(grenade.GetComponent<OnionParticleCollisionForwarder>(), "mainGrenadeScript", g.GetComponent<OnionGrenade>());
        return g;
    }

    /// <summary>
    /// "GamePlayer": collider 1x2x1 on the root, camera at eye height (inactive until owned) with the
    /// screen effects and the HUD (top and display texts, pause menu, player list, held item, debug panel).
    /// </summary>
    static GameObject BuildGamePlayer()
    {
        GameObject p = Obj("GamePlayer", null, typeof(Rigidbody), typeof(NetworkGamePlayer), typeof(EffectManager), typeof(EffectControl), typeof(NetworkAnimator));
        var player = p.GetComponent<NetworkGamePlayer>();
        BoxCollider body = Box(p, 1, 2, 1, 1);
        GameObject cam = Obj("PlayerCamera", p, typeof(Camera), typeof(ScreenVignetteController), typeof(ScreenWaterController)).At(0, 1.6f, 0);
        cam.SetActive(false);
        Set(cam.GetComponent<ScreenVignetteController>(), "vignFeature", Feature(), "vignMaterial", new Material("Vignette"));
        Set(cam.GetComponent<ScreenWaterController>(), "waterFeature", Feature(), "waterMaterial", new Material("Water"));
        GameObject hud = Obj("HUD", cam), menu = Panel("GameMenu", hud, false), list = Panel("PlayerListPanel", hud, false);
        var quit = Add<Quit>(menu);
        menu.AddComponent<GameMenu>();
        Btn("Resume", menu, player, "UnpauseGame");
        Btn("Leave", menu, quit, "QuitActiveGame");
        Btn("QuitGame", menu, quit, "QuitGame");
        GameObject model = Obj("ThirdPersonModel", p, typeof(MeshRenderer), typeof(Animator));
        p.GetComponent<NetworkAnimator>().animator = model.GetComponent<Animator>();
        ItemDisplay held = Display("HeldItem", hud);
        Set(held, "useInitValue", true);
        Set(player, "playerCamera", cam.GetComponent<Camera>(), "topText", Text("TopText", hud), "displayText", Text("DisplayText", hud),
            "gameMenu", menu, "playerListPanel", list, "playerListText", Text("PlayerListText", list), "heldItemDisplay", held,
            "thirdPersonModel", model, "playerCollider", body, "networkAnimator", p.GetComponent<NetworkAnimator>(),
            "groundItemPrefab", GroundItemPrefab.GetComponent<GroundItem>(), "onionGrenadePrefab", OnionPrefab.GetComponent<OnionGrenade>());
        Set(p.GetComponent<EffectManager>(), "vignetteController", cam.GetComponent<ScreenVignetteController>(),
            "waterController", cam.GetComponent<ScreenWaterController>(), "stunSound", Source(p, Clip("battle1")));
        Set(p.GetComponent<EffectControl>(), "knifeSlash", Add<ParticleSystem>(Obj("KnifeSlash", p)));
        GameObject debug = Obj("DebugPanel", hud, typeof(DebugPanel));
        var rows = new DebugPlayer[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject row = Panel("DebugPlayer" + i, debug, false);
            rows[i] = Add<DebugPlayer>(row);
            Set(rows[i], "playerNumber", i, "playerName", Text("DebugName" + i, row));
            Btn("GiveTears" + i, row, rows[i], "GiveTearEffect");
            Btn("GiveDrunk" + i, row, rows[i], "GiveDrunkEffect");
            Btn("GiveStun" + i, row, rows[i], "GiveStunEffect");
        }
        Set(debug.GetComponent<DebugPanel>(), "players", rows);
        Btn("DebugToggle", debug, debug.GetComponent<DebugPanel>(), "ToggleDebugPanel");
        return p;
    }

    /// <summary>"Spectre": camera (inactive until owned); its pause menu and version panel sit beside it, so they show whichever camera is on.</summary>
    static GameObject BuildSpectre()
    {
        GameObject s = Obj("Spectre", null, typeof(Spectre));
        GameObject cam = Obj("SpectreCamera", s, typeof(Camera)).At(0, 1.6f, 0);
        cam.SetActive(false);
        GameObject hud = Obj("HUD", s), menu = Panel("SpectreMenu", hud, false), version = Panel("VersionPanel", hud, true);
        var quit = Add<Quit>(menu);
        Btn("Resume", menu, s.GetComponent<Spectre>(), "UnpauseGame");
        Btn("Leave", menu, quit, "QuitActiveGame");
        Btn("QuitGame", menu, quit, "QuitGame");
        Set(s.GetComponent<Spectre>(), "playerCamera", cam.GetComponent<Camera>(), "gameMenu", menu, "versionPanel", version, "versionText", Text("VersionText", version));
        return s;
    }

    // ---- scenes ----

    static void DevCard()
    {
        GameObject card = Obj("DevCard", null, typeof(DevCard));
        card.tag = "Panel";
        var image = Add<Image>(Obj("DevImage", card));
        image.color = new Color(1, 1, 1, 0);
        Set(card.GetComponent<DevCard>(), "devImage", image);
        card.SetActive(true);
    }

    /// <summary>The session object, kept across scenes: transports and the two player prefabs.</summary>
    static void Manager()
    {
        GameObject g = Obj("NetworkManager", null, typeof(TelepathyTransport), typeof(MultiplexTransport), typeof(EosTransport), typeof(NetworkManagerMK));
        var tcp = g.GetComponent<TelepathyTransport>();
        var mux = g.GetComponent<MultiplexTransport>();
        var eos = g.GetComponent<EosTransport>();
        var room = g.GetComponent<NetworkManagerMK>();
        mux.transports = new Transport[] { tcp, eos };
        room.transport = tcp;
        room.offlineScene = "MainMenu";
        Set(room, "gamePlayerPrefab", GamePlayerPrefab.GetComponent<NetworkGamePlayer>(), "spectatorPrefab", SpectrePrefab.GetComponent<Spectre>(),
            "telepathyTransport", tcp, "multiplexTransport", mux, "eosTransport", eos);
        g.SetActive(true);
    }

    /// <summary>
    /// Floor; Canvas with MainMenu: ChooseNamePage (PlayerName, Continue), LandingPage (HostLAN, HostEOS,
    /// JoinLobby, Options, Mute, QuitGame), JoinLobbyPage (IpAddress, Join, Back), OptionsPage;
    /// VersionBackground behind VersionText, sized to it by NameTextHandler.
    /// </summary>
    static void MainMenu()
    {
        if (NetworkManager.singleton == null) Manager();
        Floor();
        Obj("MainMenuCamera", null, typeof(Camera), typeof(MainMenuCamera)).SetActive(true);
        GameObject music = Obj("MenuMusic", null, typeof(AudioSource), typeof(MenuMusicHandler));
        var musicHandler = music.GetComponent<MenuMusicHandler>();
        Set(musicHandler, "firstClip", Clip("battle1"), "secondClip", Clip("battle2"), "musicMixer", Mixer);
        music.SetActive(true);

        GameObject canvas = Obj("Canvas", null, typeof(MainMenu), typeof(Quit));
        var menu = canvas.GetComponent<MainMenu>();
        GameObject naming = Panel("ChooseNamePage", canvas, true), landing = Panel("LandingPage", canvas, false);
        GameObject join = Panel("JoinLobbyPage", canvas, false), options = Panel("OptionsPage", canvas, false);
        var nameInput = Add<PlayerNameInput>(naming);
        TMP_InputField nameField = Field("PlayerName", naming);
        nameField.onValueChanged.AddListener(nameInput.SetPlayerName);
        Set(nameInput, "nameInput", nameField, "continueButton", Btn("Continue", naming, () => { nameInput.InitializeManager(); menu.EnableMenuStuff(); }));

        Btn("HostLAN", landing, menu.HostLANLobby);
        Btn("HostEOS", landing, menu.HostEOSLobby);
        Btn("JoinLobby", landing, () => { menu.DisableStuffForNewGame(); join.SetActive(true); });
        Btn("Options", landing, menu.MainToOptionsMenu);
        Image mute = Add<Image>(Btn("Mute", landing, () => { musicHandler.muteMusic(); menu.SetMuteImage(); }).gameObject);
        Btn("QuitGame", landing, canvas.GetComponent<Quit>().QuitGame);
        var versionBackground = new GameObject("VersionBackground", typeof(RectTransform), typeof(Image));
        versionBackground.transform.SetParent(canvas.transform, false);
        TMP_Text version = Text("VersionText", canvas);
        Set(Add<NameTextHandler>(version.gameObject), "nameText", version, "backgroundImage", versionBackground.transform);
        Set(menu, "landingPagePanel", landing, "chooseNamePagePanel", naming, "optionsMenuPanel", options, "versionText", version, "muteButtonImage", mute);

        var joinMenu = Add<JoinLobbyMenu>(join);
        Set(joinMenu, "landingPagePanel", landing, "ipAddressField", Field("IpAddress", join), "joinButton", Btn("Join", join, joinMenu.JoinLobby),
            "backButton", Btn("Back", join, () => { join.SetActive(false); landing.SetActive(true); }));
        Options(options, landing);
        canvas.SetActive(true);
    }

    /// <summary>OptionsPage: key texts with Rebind buttons, three sliders with their texts, Save, ResetBindings, OptionsBack, AreYouSure (Discard, KeepEditing).</summary>
    static void Options(GameObject page, GameObject back)
    {
        var o = Add<OptionsMenu>(page);
        string[] keys = { "MoveUp", "MoveDown", "MoveLeft", "MoveRight", "Interact", "Fire", "Drop", "Pause", "PlayerList" };
        TMP_Text[] texts = keys.Select(k => Text(k + "Key", page)).ToArray();
        for (int i = 0; i < keys.Length; i++) { int n = i; Btn("Rebind" + keys[i], page, () => o.StartRebinding(n)); }
        Slider sens = NewSlider("Sensitivity", page, 0.1f, 10), music = NewSlider("MusicVolume", page, 0.0001f, 1), sound = NewSlider("SoundVolume", page, 0.0001f, 1);
        sens.onValueChanged.AddListener(o.ChangeSensText);
        music.onValueChanged.AddListener(o.ChangeMusicValue);
        sound.onValueChanged.AddListener(o.ChangeSoundValue);
        GameObject sure = Panel("AreYouSure", page, false);
        Btn("Discard", sure, o.ClearUnsavedBindings);
        Btn("KeepEditing", sure, () => sure.SetActive(false));
        Btn("Save", page, o.SaveSettings);
        Btn("ResetBindings", page, o.ResetBindings);
        Btn("OptionsBack", page, o.BackButtonPressed);
        Set(o, "movementKeys", texts.Take(4).ToArray(), "interactKey", texts[4], "fireKey", texts[5], "dropKey", texts[6], "pauseKey", texts[7],
            "playerListKey", texts[8], "sensText", Text("SensText", page), "musicText", Text("MusicText", page), "soundText", Text("SoundText", page),
            "senSlider", sens, "musicSlider", music, "soundSlider", sound, "musicMixer", Mixer, "optionsPanel", page, "toReturnPanel", back, "areYouSurePanel", sure);
    }

    /// <summary>A point of player slot's side of the kitchen: (x, z) as seen from slot 0 (spawn at z -2.5 facing +z), turned 90° a slot.</summary>
    static GameObject Place(GameObject g, int slot, float x, float y, float z)
    {
        g.transform.localPosition = Quaternion.Euler(0, 90 * slot, 0) * new Vector3(x, y, z);
        g.transform.localRotation = Quaternion.Euler(0, 90 * slot, 0);
        return g;
    }

    /// <summary>The floor of the lobby and of each kitchen, its top at y 0.</summary>
    static void Floor()
    {
        GameObject floor = Obj("Floor", null);
        Box(floor, 30, 1, 30, -0.5f);
        floor.layer = 6; // "Ground", the layer the dough ball checks (not its own)
        floor.SetActive(true);
    }

    /// <summary>
    /// A kitchen: Floor, GameHandler (the round's Game with Spawn0-3, CentreSpawn, ItemSpawn0-3),
    /// Music, Customer, BeerBox (InfiniteBox: BEER), BreadLoaf (PlaceableItem: BREADLOAF), and the round's
    /// stations: taco round Stove0-3 (with Spatula0-3), CuttingBoard, Taco, CheeseGrater; pie round
    /// Oven0-3, CuttingBoard0-3, ApplePie.
    /// Seen from slot 0: centre items at (0, 0.5, 0), stove/oven at left (-1.5, -2.7), cutting board
    /// at right (1.5, -2.7), taco/pie at (-0.9, -0.9), grater at (0.9, -0.9), customer behind (0, -4.3)
    /// with the beer box at its left (-1.2, -4.3) and the bread loaf at its right (1.2, -4.3).
    /// </summary>
    static void Kitchen(string round)
    {
        Floor();
        GameObject h = Obj("GameHandler", null, typeof(Game).Assembly.GetType(round));
        var game = h.GetComponent<Game>();
        Transform[] spawns = Enumerable.Range(0, 4).Select(i => Place(Obj("Spawn" + i, h), i, 0, 0, -2.5f).transform).ToArray();
        Transform[] itemSpawns = Enumerable.Range(0, 4).Select(i => Place(Obj("ItemSpawn" + i, h), i, 3.5f, 1, 3.5f).transform).ToArray();
        Set(game, "spawnLocations", spawns, "ultraSpawnLocation", Obj("CentreSpawn", h).At(0, 0.5f, 0).transform,
            "groundItemPrefab", GroundItemPrefab.GetComponent<GroundItem>(), "mainMenu", "MainMenu");
        h.SetActive(true);
        GameObject music = Obj("Music", null, typeof(BattleMusicHandler));
        Set(music.GetComponent<BattleMusicHandler>(), "soundSource", Source(music, null));
        music.SetActive(true);
        GameObject customer = Place(Obj("Customer", null, typeof(Customer)), 0, 0, 0, -4.3f);
        Box(customer, 0.8f, 2, 0.8f, 1);
        Set(customer.GetComponent<Customer>(), "game", game);
        customer.SetActive(true);
        GameObject beerBox = Place(Obj("BeerBox", null, typeof(InfiniteBox)), 0, -1.2f, 0.5f, -4.3f), loaf = Place(Obj("BreadLoaf", null, typeof(PlaceableItem)), 0, 1.2f, 0.5f, -4.3f);
        Box(beerBox, 0.8f, 0.8f, 0.8f);
        Box(loaf, 0.6f, 0.4f, 0.4f);
        Set(beerBox.GetComponent<InfiniteBox>(), "toSpawn", Item.ItemID.BEER);
        Set(loaf.GetComponent<PlaceableItem>(), "toGive", Item.ItemID.BREADLOAF);
        var roots = new List<GameObject> { beerBox, loaf };
        if (round == "Classic_Taco")
        {
            for (int i = 0; i < 4; i++) roots.Add(Stove(i, game));
            roots.Add(Board("CuttingBoard", 0, -1, game));
            GameObject taco = Place(Obj("Taco", null, typeof(Taco)), 0, -0.9f, 0.5f, -0.9f);
            Box(taco, 0.8f, 0.8f, 0.8f);
            Set(taco.GetComponent<Taco>(), "beefMesh", Mesh("Beef", taco), "lettuceMesh", Mesh("LettuceLeaves", taco), "cheeseMesh", Mesh("Cheese", taco), "game", game);
            GameObject grater = Place(Obj("CheeseGrater", null, typeof(CheeseGrater)), 0, 0.9f, 0.5f, -0.9f);
            Box(grater, 0.4f, 0.4f, 0.4f);
            Set(grater.GetComponent<CheeseGrater>(), "groundItemPrefab", GroundItemPrefab.GetComponent<GroundItem>(), "game", game);
            Set(game, "itemSpawnLocations", itemSpawns, "lettuceBallPrefab", LettucePrefab, "taco", taco.GetComponent<Taco>());
            roots.AddRange(new[] { taco, grater });
        }
        else if (round == "Classic_Pie")
        {
            for (int i = 0; i < 4; i++) { roots.Add(Oven(i, game)); roots.Add(Board("CuttingBoard" + i, i, i, game)); }
            GameObject pie = Place(Obj("ApplePie", null, typeof(ApplePie)), 0, -0.9f, 0.15f, -0.9f);
            Box(pie, 0.8f, 0.3f, 0.8f); // a flat dish: looking at the dough ball beside it, one sees over it
            Set(pie.GetComponent<ApplePie>(), "doughMesh", new[] { Mesh("Crust", pie) }, "fillamentMesh", Mesh("Filling", pie),
                "appleSlices", Enumerable.Range(0, 8).Select(i => Mesh("AppleSlice" + i, pie)).ToArray(), "game", game);
            Set(game, "itemSpawnLocations", itemSpawns, "pieDoughPrefab", DoughBallPrefab);
            roots.Add(pie);
        }
        else if (round == "Grocery_Rush") Set(game, "ShoppingCartPrefab", CartPrefab);
        foreach (GameObject r in roots) r.SetActive(true);
    }

    /// <summary>StoveN owned by slot N, with its display, fire, flip sign, sizzle sounds, and SpatulaN beside it.</summary>
    static GameObject Stove(int slot, Game game)
    {
        GameObject g = Place(Obj("Stove" + slot, null, typeof(StoveTop)), slot, -1.5f, 0.5f, -2.7f);
        Box(g, 0.8f, 0.8f, 0.8f);
        GameObject fire = Obj("Stove" + slot + "Fire", g), flip = Panel("Stove" + slot + "FlipSign", g, false);
        fire.tag = "Effect";
        fire.SetActive(false);
        Set(g.GetComponent<StoveTop>(), "itemDisplay", Display("ItemDisplay", g), "firePS", fire, "groundItemPrefab", GroundItemPrefab.GetComponent<GroundItem>(),
            "flipText", flip, "startSizzle", Source(g, Clip("battle1")), "continueSizzle", Source(g, Clip("battle2")), "sizzleFail", Source(g, Clip("battle1")),
            "playerOwnerNumber", slot);
        Text("FlipText", flip).text = "Flip!";
        Place(NewGroundItem("Spatula" + slot, Item.ItemID.SPATULA), slot, -1.5f, 0.5f, -1.9f).SetActive(true);
        return g;
    }

    static GameObject Oven(int slot, Game game)
    {
        GameObject g = Place(Obj("Oven" + slot, null, typeof(Oven)), slot, -1.5f, 0.5f, -2.7f);
        Box(g, 0.8f, 0.8f, 0.8f);
        GameObject fire = Obj("Oven" + slot + "Fire", g);
        fire.tag = "Effect";
        fire.SetActive(false);
        Set(g.GetComponent<Oven>(), "itemDisplay", Display("ItemDisplay", g), "firePS", fire, "groundItemPrefab", GroundItemPrefab.GetComponent<GroundItem>(),
            "playerOwnerNumber", slot);
        return g;
    }

    /// <summary>A flat cutting board on the slot's right with its cut sounds; cut pieces fly out on its far side (its right).</summary>
    static GameObject Board(string name, int slot, int owner, Game game)
    {
        GameObject g = Place(Obj(name, null, typeof(AudioSource), typeof(RandomSound), typeof(CuttingBoard)), slot, 1.5f, 0.25f, -2.7f);
        Box(g, 0.8f, 0.1f, 0.8f);
        var board = g.GetComponent<CuttingBoard>();
        Set(g.GetComponent<RandomSound>(), "soundList", Resources.LoadAll<AudioClip>("Music/Battle"), "soundSource", g.GetComponent<AudioSource>());
        Set(board, "itemDisplay", Display("ItemDisplay", g), "groundItemPrefab", GroundItemPrefab.GetComponent<GroundItem>(), "PlayerOwnerNumber", owner, "game", game,
            "randomSound", g.GetComponent<RandomSound>());
        return g;
    }
}

/// <summary>
/// A button's saved onClick call, as Unity keeps it in a prefab file (the stand-in Button holds
/// runtime listeners only, which Instantiate does not copy): each clone adds its own when it wakes.
/// </summary>
public class PersistentCall : MonoBehaviour
{
    [SerializeField] private Button button = null;
    [SerializeField] private Component target = null;
    [SerializeField] private string method = null;

    private void Awake() => button.onClick.AddListener(() => target.GetType().GetMethod(method).Invoke(target, null));
}
