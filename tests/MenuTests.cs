using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EpicTransport;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The menus, music and small screen parts, then the rules they rest on.</summary>
public class MenuTests
{
    static void Press(string button) => Scenes.Find<Button>(button).Press();
    static void Type(string field, string text) => Scenes.Find<TMP_InputField>(field).Type(text);
    static bool Open(string name) => Scenes.Find(name).activeInHierarchy;
    static string Text(string name) => Scenes.Find<TMP_Text>(name).text;

    /// <summary>The main menu, its name typed and Continue pressed: the landing page.</summary>
    static void Named(string name = "Chef")
    {
        World.Load();
        Type("PlayerName", name);
        Press("Continue");
    }

    /// <summary>Opens the options from the landing page and runs a frame (their Start).</summary>
    static void Options()
    {
        Press("Options");
        Engine.Tick();
    }

    /// <summary>The next start of the program: the main menu again, with what was saved.</summary>
    static void Restart()
    {
        SceneManager.LoadScene("MainMenu");
        Engine.Tick();
    }

    /// <summary>Runs frames until done, for up to 5 s of real time.</summary>
    static bool Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < 5000) { Engine.Tick(); Thread.Sleep(1); }
        return done();
    }

    /// <summary>stubs/LobbyService knowing these codes on a free port, WEB_HOST_MAP to it until disposed (null: nothing listens).</summary>
    sealed class Lobby : IDisposable
    {
        readonly Process process;
        readonly string file = Path.GetTempFileName();

        public Lobby(Dictionary<string, string> lobbies)
        {
            int port = World.FreePort();
            Environment.SetEnvironmentVariable("WEB_HOST_MAP", "lobby-service.example=127.0.0.1:" + port);
            if (lobbies == null) return;
            var bin = new DirectoryInfo(AppContext.BaseDirectory); // tests/bin/<Config>/net10.0/
            var root = bin;
            while (!File.Exists(Path.Combine(root.FullName, "Kitchen.slnx"))) root = root.Parent;
            string dll = Path.Combine(root.FullName, "stubs", "LobbyService", "bin", bin.Parent.Name, "net10.0", "LobbyService.dll");
            File.WriteAllText(file, Newtonsoft.Json.JsonConvert.SerializeObject(lobbies));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string a in new[] { dll, port.ToString(), file }) start.ArgumentList.Add(a);
            process = Process.Start(start);
            var line = process.StandardOutput.ReadLineAsync();
            if (!line.Wait(15000) || line.Result?.StartsWith("listening") != true) { Dispose(); throw new Exception("LobbyService did not start"); }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WEB_HOST_MAP", null);
            if (process != null) { try { process.Kill(); } catch (InvalidOperationException) { } process.WaitForExit(); process.Dispose(); }
            File.Delete(file);
        }
    }

    // ---- one test a job ----

    [Fact] // The intro card fades in, holds 3 s, fades out, then the main menu opens
    public void IntroCardFadesInHoldsThreeSecondsFadesOutThenOpensTheMainMenu()
    {
        World.Load("DevCard");
        Image card = Scenes.Find<Image>("DevImage");
        Engine.RunSeconds(1.1f);
        Assert.True(card.color.a >= 1f);
        Engine.RunSeconds(2.8f);
        Assert.True(card.color.a >= 1f);
        Engine.RunSeconds(0.6f);
        Assert.InRange(card.color.a, 0.05f, 0.95f);
        Assert.Equal("DevCard", SceneManager.GetActiveScene().name);
        Engine.RunSeconds(0.7f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact] // Version, panel moves, the mute icon flips and follows the saved mute
    public void MainMenuShowsTheVersionMovesPanelsAndItsMuteIconFollowsTheSavedMute()
    {
        Named();
        Assert.Equal("Version " + Application.version, Text("VersionText"));
        Assert.True(Open("LandingPage") && !Open("ChooseNamePage"));
        Press("Options");
        Assert.True(Open("OptionsPage") && !Open("LandingPage"));
        MainMenu menu = Scenes.Find<MainMenu>("Canvas");
        menu.OptionsToMainMenu();
        Assert.True(Open("LandingPage") && !Open("OptionsPage"));
        Press("JoinLobby");
        Assert.True(Open("JoinLobbyPage") && !Open("LandingPage") && !Open("ChooseNamePage"));
        menu.EnableMenuStuff();
        Assert.Equal("unmute", Scenes.Find<Image>("Mute").sprite.name);
        Press("Mute");
        Assert.Equal("mute", Scenes.Find<Image>("Mute").sprite.name);
        Restart();
        Assert.Equal("mute", Scenes.Find<Image>("Mute").sprite.name);
    }

    [Fact] // The name is saved, signs in to EOS and is loaded at the next start
    public void PlayerNameIsSavedSignsInToEosAndComesBackOnTheNextStart()
    {
        World.Load();
        Type("PlayerName", "Nadia");
        Assert.Equal("Nadia", NetworkManagerMK.DisplayName);
        Assert.False(EOSManager.Initialized);
        Press("Continue");
        Engine.RunSeconds(1);
        Assert.True(EOSManager.Initialized);
        Assert.Equal("Nadia", EOSManager.DisplayName);
        Restart();
        Assert.Equal("Nadia", Scenes.Find<TMP_InputField>("PlayerName").text);
        Assert.True(Scenes.Find<Button>("Continue").interactable);
    }

    [Fact] // A second copy joining by TCP (a plain client) is listed by the host; leaving removes it
    public void HostingALanLobbyListsAPlayerJoiningFromASecondCopy()
    {
        World.Host("Chef");
        Assert.IsType<TelepathyTransport>(Scenes.Room.transport);
        Assert.False(Open("LandingPage"));
        using (var guest = new TcpClient())
        {
            guest.Connect(IPAddress.Loopback, Scenes.Room.GetComponent<TelepathyTransport>().port);
            Assert.True(Until(() => Scenes.Room.GamePlayers.Count == 2));
            Assert.NotNull(Scenes.Player(1));
            InputSystem.Press("tab");
            Engine.Tick();
            string[] list = Text("PlayerListText").Split('\n');
            InputSystem.Release("tab");
            Assert.Equal(2, list.Length);
            Assert.Contains("Chef: 0", list);
        }
        Assert.True(Until(() => Scenes.Room.GamePlayers.Count == 1));
    }

    [Fact] // Refused while the sign-in still runs (a second after Continue), hosts after
    public void EosHostingIsRefusedBeforeSignInAndWorksAfter()
    {
        Named();
        var log = new List<string>();
        Application.logMessageReceived += (message, stack, type) => log.Add(message);
        Press("HostEOS");
        Assert.Contains("Please wait for the EOSManager to initialize", log);
        Assert.False(NetworkServer.active);
        Engine.RunSeconds(1);
        Press("HostEOS");
        Engine.Tick();
        Assert.True(NetworkServer.active);
        Assert.IsType<MultiplexTransport>(Scenes.Room.transport);
        Assert.False(Scenes.Room.LANHost);
        Assert.NotNull(Scenes.LocalPlayer());
        Assert.False(Open("LandingPage"));
    }

    [Fact] // A code the lobby does not know is an address: "localhost" reaches a second copy (a plain listener)
    public void JoiningByLocalhostGoesTheDirectWayAndClosesTheMenuOnConnect()
    {
        using var lobby = new Lobby(new Dictionary<string, string>());
        Named();
        var peer = new TcpListener(IPAddress.Loopback, Scenes.Room.GetComponent<TelepathyTransport>().port);
        peer.Start();
        try
        {
            Press("JoinLobby");
            Assert.Equal("localhost", Scenes.Find<TMP_InputField>("IpAddress").text);
            Press("Join");
            Assert.False(Scenes.Find<Button>("Join").interactable || Scenes.Find<Button>("Back").interactable);
            Assert.True(Until(() => !Open("JoinLobbyPage")));
            Assert.IsType<TelepathyTransport>(Scenes.Room.transport);
            Assert.False(Open("LandingPage"));
            Assert.True(Scenes.Find<Button>("Join").interactable);
            Assert.Equal("", PlayerPrefs.GetString("ipAddress"));
        }
        finally { peer.Stop(); }
    }

    [Fact] // An address that cannot be reached (here an empty one) fails the connect and gives the buttons back
    public void AFailedDirectJoinGivesTheButtonsBack()
    {
        using var lobby = new Lobby(new Dictionary<string, string>());
        Named();
        Press("JoinLobby");
        Type("IpAddress", "");
        Press("Join");
        Assert.True(Until(() => Scenes.Find<Button>("Back").interactable));
        Press("Back");
        Assert.True(Open("LandingPage") && !Open("JoinLobbyPage"));
    }

    const string Puid = "0123456789abcdef0123456789ABCDEF";

    [Fact] // A code the lobby knows goes the EOS way and is kept; no relay here, so the buttons come back
    public void JoiningAKnownLobbyCodeGoesTheEosWayAndKeepsTheCode()
    {
        using var lobby = new Lobby(new Dictionary<string, string> { ["KITCHEN"] = Puid });
        Named();
        Press("JoinLobby");
        Type("IpAddress", "KITCHEN");
        Press("Join");
        Assert.False(Scenes.Find<Button>("Back").interactable);
        Assert.True(Until(() => Scenes.Find<Button>("Back").interactable));
        Assert.IsType<EosTransport>(Scenes.Room.transport);
        Assert.Equal(Puid, Scenes.Room.networkAddress);
        Assert.True(Open("JoinLobbyPage") && Scenes.Find<Button>("Join").interactable);
        Press("Back");
        Press("JoinLobby");
        Assert.Equal("KITCHEN", Scenes.Find<TMP_InputField>("IpAddress").text);
    }

    [Fact] // The bindings shown, a rebinding and sensitivity saved and loaded, then reset and saved
    public void OptionsShowRebindSaveAndReset()
    {
        Named();
        Options();
        string[] keys = { "MoveUp", "MoveDown", "MoveLeft", "MoveRight", "Interact", "Fire", "Drop", "Pause", "PlayerList" };
        Assert.Equal(new[] { "W", "S", "A", "D", "E", "Left Button", "Q", "Escape", "Tab" }, keys.Select(k => Text(k + "Key")));
        Assert.Equal("Sensitivity: 3", Text("SensText"));
        Press("RebindInteract");
        Assert.Equal("", Text("InteractKey"));
        World.Tap("f");
        Assert.Equal("F", Text("InteractKey"));
        Scenes.Find<Slider>("Sensitivity").value = 4.567f;
        Press("Save");
        Restart();
        Press("Continue");
        Options();
        Assert.Equal("F", Text("InteractKey"));
        Assert.Equal("Sensitivity: 4.57", Text("SensText"));
        Press("ResetBindings");
        Assert.Equal("E", Text("InteractKey"));
        Assert.Equal("Sensitivity: 3", Text("SensText"));
        Press("Save");
        Assert.DoesNotContain("<Keyboard>/f", PlayerPrefs.GetString("Rebinds"));
        Assert.Equal(3f, PlayerPrefs.GetFloat("Sensitivity"));
    }

    [Fact] // Menu music plays then loops, mutes, honours saved mute and volume; battle songs chain; random sounds
    public void MenuMusicLoopsAndMutesBattleSongsChainAndRandomSoundsPlay()
    {
        Named();
        AudioSource menu = Scenes.Find<AudioSource>("MenuMusic");
        Assert.Equal("battle1", menu.clip.name);
        Assert.True(menu.isPlaying && !menu.loop);
        Engine.RunSeconds(menu.clip.length);
        Assert.Equal("battle2", menu.clip.name);
        Assert.True(menu.isPlaying && menu.loop);
        Press("Mute");
        Assert.True(menu.mute);
        Assert.Equal(1, PlayerPrefs.GetInt("Menu Muted"));
        PlayerPrefs.SetFloat("MusicVol", 0.1f);
        Restart();
        menu = Scenes.Find<AudioSource>("MenuMusic");
        Assert.True(menu.mute);
        Assert.True(Scenes.Mixer.GetFloat("MusicVol", out float dB));
        Assert.Equal(-20f, dB, 3);
        Press("Continue");
        Press("Mute");
        Assert.False(menu.mute);
        Assert.Equal(0, PlayerPrefs.GetInt("Menu Muted"));

        World.Host();
        Scenes.Room.ServerChangeScene("Classic_Taco");
        Engine.Tick();
        AudioSource battle = Scenes.Find<AudioSource>("Music");
        Assert.True(battle.isPlaying);
        Engine.RunSeconds(battle.clip.length + 0.1f);
        Assert.True(battle.isPlaying);
        AudioSource sound = UnityEngine.Object.Instantiate(Scenes.LettucePrefab).GetComponent<AudioSource>();
        sound.GetComponent<RandomSound>().PlaySound();
        Assert.True(sound.isPlaying);
        Assert.StartsWith("battle", sound.clip.name);
    }

    [Fact] // Menu camera turns, the version's background fits it, screenshot written, quit and leave
    public void MenuCameraTurnsTheVersionBackgroundFitsItsTextScreenshotsAreWrittenAndQuitLeaves()
    {
        Named();
        Transform camera = Scenes.Find("MainMenuCamera").transform;
        float start = camera.eulerAngles.y;
        Engine.RunSeconds(2);
        Assert.Equal(start + 10, camera.eulerAngles.y, 1);

        var background = (RectTransform)Scenes.Find("VersionBackground").transform;
        Assert.Equal((Scenes.Find<TMP_Text>("VersionText").textBounds.size.x + 12, 100f), (background.sizeDelta.x, background.sizeDelta.y));

        var shot = camera.gameObject.AddComponent<UIScreenshot>();
        shot.uiCamera = camera.GetComponent<Camera>();
        shot.width = 64;
        shot.height = 32;
        string file = Path.Combine(Application.dataPath, "UIScreenshot.png");
        File.Delete(file);
        shot.CaptureTransparentUI();
        byte[] png = File.ReadAllBytes(file);
        File.Delete(file);
        Assert.Equal(new byte[] { 137, 80, 78, 71, 0, 0, 0, 64, 0, 0, 0, 32 }, png.Take(4).Concat(png.Skip(16).Take(8)));

        bool quit = false;
        Application.quitting += () => quit = true;
        Press("QuitGame");
        Assert.True(quit);

        World.Host();
        Scenes.Room.ServerChangeScene("Teams_Soup");
        Engine.Tick();
        World.Tap("escape");
        Press("Leave");
        Engine.Tick();
        Assert.False(NetworkServer.active || NetworkClient.active);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Empty(Scenes.Room.GamePlayers);
    }

    // ---- the rules they rest on ----

    [Theory] // Continue takes names of 1-15 characters, as typed and as loaded at the next start
    [InlineData(0, false)]
    [InlineData(1, true)]
    [InlineData(16, false)]
    public void ContinueTakesNamesOfOneToFifteenCharacters(int length, bool allowed)
    {
        World.Load();
        Type("PlayerName", "x");
        Type("PlayerName", new string('n', length));
        Assert.Equal(allowed, Scenes.Find<Button>("Continue").interactable);
        Restart();
        Assert.Equal(allowed, Scenes.Find<Button>("Continue").interactable);
    }

    [Theory] // Only exactly 32 hex digits are a PUID; any other answer, or a failed look-up (null), joins the code as an address
    [InlineData("0123456789abcdef0123456789abcde")]
    [InlineData("0123456789abcdef0123456789abcdeg")]
    [InlineData(null)]
    public void OnlyThirtyTwoHexDigitsGoTheEosWay(string puid)
    {
        using var lobby = new Lobby(puid == null ? null : new Dictionary<string, string> { ["ROOM"] = puid });
        Named();
        Press("JoinLobby");
        Type("IpAddress", "ROOM");
        Press("Join");
        Assert.True(Until(() => Scenes.Room.networkAddress != "localhost"));
        Assert.Equal("ROOM", Scenes.Room.networkAddress);
        Assert.IsType<TelepathyTransport>(Scenes.Room.transport);
    }

    [Fact] // A volume slider sets its mixer level in dB (20 log10 v) and is saved at once
    public void VolumeSlidersSetDecibelsAndAreSavedAtOnce()
    {
        Named();
        Options();
        foreach (string kind in new[] { "Music", "Sound" })
        {
            Scenes.Find<Slider>(kind + "Volume").value = 0.1f;
            Assert.True(Scenes.Mixer.GetFloat(kind + "Vol", out float level));
            Assert.Equal(-20f, level, 3);
            Assert.Equal(0.1f, PlayerPrefs.GetFloat(kind + "Vol"));
            Assert.Equal(kind + " Volume: 10", Text(kind + "Text"));
        }
    }

    [Fact] // Back asks only with unsaved changes (a rebinding); Discard brings back what was saved
    public void BackAsksAboutUnsavedChangesOnly()
    {
        Named();
        Options();
        Press("OptionsBack");
        Assert.True(Open("LandingPage") && !Open("OptionsPage") && !Open("AreYouSure"));
        Assert.Equal("Sensitivity: 3", Text("SensText"));
        Options();
        Press("RebindInteract");
        World.Tap("f");
        Press("OptionsBack");
        Assert.True(Open("AreYouSure"));
        Press("KeepEditing");
        Press("Save");
        Press("OptionsBack");
        Assert.False(Open("OptionsPage") || Open("AreYouSure"));
        // A reset is not an unsaved change: Back closes at once and the saved binding stays.
        Options();
        Press("ResetBindings");
        Press("OptionsBack");
        Assert.True(Open("LandingPage") && !Open("AreYouSure"));
        Assert.Equal("F", Text("InteractKey"));
        Options();
        Press("RebindInteract");
        World.Tap("g");
        Press("OptionsBack");
        Press("Discard");
        Assert.True(Open("LandingPage") && !Open("OptionsPage") && !Open("AreYouSure"));
        Assert.Equal("F", Text("InteractKey"));
    }
}
