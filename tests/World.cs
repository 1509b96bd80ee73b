using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// A fresh world for each test, built by the start's own scenes (example/Scenes.cs), and input as a
/// user gives it.
/// </summary>
static class World
{
    /// <summary>Engine reset, the start's scenes installed, then the named scene loaded and one frame run; Telepathy takes a free port.</summary>
    public static void Load(string scene = "MainMenu")
    {
        Engine.Reset();
        Scenes.Install();
        SceneManager.LoadScene(scene);
        Engine.Tick();
        if (Scenes.Room != null) Scenes.Room.GetComponent<Mirror.TelepathyTransport>().port = (ushort)FreePort();
    }

    /// <summary>A TCP port that nothing listens on now, so a test passes while another program holds 7777.</summary>
    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>The main menu, named, hosting a LAN lobby: the host's own player.</summary>
    public static NetworkGamePlayer Host(string name = "Chef")
    {
        Load();
        Scenes.Find<TMPro.TMP_InputField>("PlayerName").Type(name);
        Scenes.Find<UnityEngine.UI.Button>("Continue").Press();
        Scenes.Find<UnityEngine.UI.Button>("HostLAN").Press();
        Engine.Tick();
        return Scenes.LocalPlayer();
    }

    /// <summary>The host starts a round and its 5 s countdown runs out.</summary>
    public static T Round<T>(string scene) where T : Game
    {
        Scenes.Room.ServerChangeScene(scene);
        Engine.RunSeconds(5.5f);
        return Object.FindObjectOfType<T>();
    }

    /// <summary>A key or button pressed and released, with a frame between.</summary>
    public static void Tap(string control)
    {
        InputSystem.Press(control);
        Engine.Tick();
        InputSystem.Release(control);
        Engine.Tick();
    }

    /// <summary>A key or button held for that long, then released.</summary>
    public static void Hold(string key, float seconds) { InputSystem.Press(key); Engine.RunSeconds(seconds); InputSystem.Release(key); Engine.Tick(); }

    /// <summary>The local player turns to the named object and taps a control at it.</summary>
    public static void Use(string target, string control = "e")
    {
        Scenes.Aim(Scenes.LocalPlayer(), target);
        Engine.Tick();
        Tap(control);
    }
}
