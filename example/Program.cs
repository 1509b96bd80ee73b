// The start: does Unity's part for the game's code. Builds the scenes (Scenes), loads DevCard, runs
// frames at real time (50 a second), takes the user's input line by line from standard input and
// prints what the screen shows as it changes. Ends when the game quits (Application.quitting) or
// standard input ends. With --fast, frames run as fast as they can (for replaying scripts).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    const string Help = "commands: press KEY | release KEY | hold KEY SECONDS | look DX DY | aim NAME | click NAME | type NAME TEXT | " +
        "wait SECONDS | round NAME | join NAME | leave NAME | spectate | repeat N COMMAND | quit; 'a; b' runs a then b; KEY is a control path (<Keyboard>/e) or a short name (e, tab, space, leftButton)";
    static readonly BlockingCollection<string> input = new BlockingCollection<string>();
    static readonly List<string> todo = new List<string>();
    static Dictionary<object, string> shown = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
    /// <summary>The connections of the copies that joined by name (join NAME), as the host sees them.</summary>
    static readonly Dictionary<string, NetworkConnectionToClient> joined = new Dictionary<string, NetworkConnectionToClient>();
    static int frames, waitUntil;
    static bool quit;

    public static void Main(string[] args)
    {
        bool fast = args.Contains("--fast");
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Application.quitting += () => quit = true;
        // DevCard logs its alpha every step: lines that are just a number are left out.
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (!float.TryParse(message, out _)) Console.WriteLine("log: " + (type == LogType.Log ? "" : type + ": ") + Plain(message));
        };
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene " + scene.name);
        Scenes.Install();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) input.Add(line);
            input.CompleteAdding();
        }) { IsBackground = true }.Start();
        Console.WriteLine(Help);
        SceneManager.LoadScene("DevCard");
        var clock = Stopwatch.StartNew();
        int lastReport = 0;
        while (!quit)
        {
            bool ran = frames >= waitUntil && Next();
            if (quit) break;
            try { Engine.Tick(); }
            catch (Exception e) { Console.WriteLine("exception: " + e); }
            frames++;
            if (ran || frames - lastReport >= 50) { Report(); lastReport = frames; }
            long ahead = frames * 20L - clock.ElapsedMilliseconds;
            if (!fast && ahead > 0) Thread.Sleep((int)ahead);
        }
        Console.WriteLine("bye");
    }

    /// <summary>Runs the next command: one queued by an earlier command, else the next input line. At the end of input the game quits.</summary>
    static bool Next()
    {
        string line;
        if (todo.Count > 0) { line = todo[0]; todo.RemoveAt(0); }
        else if (input.TryTake(out line)) { Report(); Console.WriteLine("> " + line); }
        else { if (input.IsCompleted) Application.Quit(); return false; }
        try { Run(line.Trim()); }
        catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        return true;
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return;
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(w[0].Length).Trim();
        if (w[0] == "repeat") { todo.InsertRange(0, Enumerable.Repeat(rest.Substring(w[1].Length).Trim(), int.Parse(w[1]))); return; }
        if (line.Contains(';')) { todo.InsertRange(0, line.Split(';')); return; }
        NetworkGamePlayer me = Scenes.LocalPlayer();
        GameObject target = w.Length > 1 ? Scenes.Find(w[1]) : null;
        switch (w[0])
        {
            case "press": InputSystem.Press(w[1]); break;
            case "release": InputSystem.Release(w[1]); break;
            case "hold": InputSystem.Press(w[1]); todo.InsertRange(0, new[] { "wait " + w[2], "release " + w[1] }); break;
            case "look": InputSystem.MoveMouse(new Vector2(F(w[1]), F(w[2]))); break;
            case "wait": waitUntil = frames + (int)Math.Round(F(w[1]) / Time.deltaTime); break;
            case "quit": Application.Quit(); break;
            case "aim":
                if (me == null) Console.WriteLine("no player of yours to turn");
                else if (target == null) Console.WriteLine("nothing named " + rest);
                else Scenes.Aim(me, Scenes.Centre(target));
                break;
            case "click":
                Button button = target != null ? target.GetComponent<Button>() : null;
                if (button == null) Console.WriteLine("no button " + rest);
                else if (!button.interactable || !button.isActiveAndEnabled) Console.WriteLine("button " + rest + " cannot be pressed now");
                else button.Press();
                break;
            case "type":
                string text = rest.Substring(w[1].Length).Trim();
                TMP_InputField field = target != null ? target.GetComponent<TMP_InputField>() : null;
                Slider slider = target != null ? target.GetComponent<Slider>() : null;
                if (field != null && field.isActiveAndEnabled) field.Type(text);
                else if (slider != null && slider.isActiveAndEnabled) slider.value = F(text);
                else Console.WriteLine("no field " + w[1] + " on screen");
                break;
            case "round":
                if (!NetworkServer.active) Console.WriteLine("only the host starts a round");
                else if (!Scenes.Rounds.Contains(rest) && rest != "MainMenu") Console.WriteLine("rounds: " + string.Join(", ", Scenes.Rounds));
                else NetworkManager.singleton.ServerChangeScene(rest);
                break;
            case "join":
                if (!NetworkServer.active) { Console.WriteLine("only the host lets others join"); break; }
                NetworkIdentity joiner = (joined[rest] = NetworkServer.AddConnection()).identity;
                // The name that the joining copy's player or spectator sends when it starts.
                if (joiner.GetComponent<NetworkGamePlayer>() is NetworkGamePlayer player) player.CmdSetDisplayName(rest);
                else joiner.GetComponent<Spectre>().CmdSetDisplayName(rest);
                break;
            case "leave":
                if (joined.Remove(rest, out NetworkConnectionToClient leaving)) leaving.Disconnect();
                else Console.WriteLine("no one joined as " + rest);
                break;
            case "spectate":
                if (!NetworkServer.active) { Console.WriteLine("only the host spectates here"); break; }
                NetworkServer.Spawn(GameObject.Instantiate(Scenes.SpectrePrefab), NetworkServer.localConnection);
                // The console's input now drives the spectator: the own player's input and camera go off.
                if (me != null) { me.playerControls.Disable(); me.playerCamera.gameObject.SetActive(false); }
                break;
            default: Console.WriteLine(Help); break;
        }
    }

    /// <summary>Rich text made plain: line breaks as " / ", colour and style tags left out.</summary>
    static string Plain(string text) => Regex.Replace(Regex.Replace(text, @"\s*(<br>|\n)\s*", " / "), @"</?(color|b|i|u|size)(=[^>]*)?>", "");

    /// <summary>
    /// Prints what changed on screen: panels opened or closed, texts, input fields, buttons that
    /// turned enabled or disabled, effects, the player list (number, name, score, running effects),
    /// the spectators, the local player's held item and its icon, whose camera shows and where the
    /// console's spectator (else player) is.
    /// </summary>
    static void Report()
    {
        var now = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        foreach (GameObject g in Scenes.All().Where(g => g.activeInHierarchy))
        {
            if (g.tag == "Panel") now[g] = "panel " + g.name + " opened";
            if (g.tag == "Effect") now[g] = g.name + " on";
            foreach (TMP_Text t in g.GetComponents<TMP_Text>()) now[t] = g.name + ": " + Plain(t.text);
            foreach (TMP_InputField f in g.GetComponents<TMP_InputField>()) now[f] = "field " + g.name + ": " + f.text;
            foreach (Button b in g.GetComponents<Button>()) now[b] = "button " + g.name + (b.interactable ? " enabled" : " disabled");
        }
        NetworkManagerMK room = Scenes.Room;
        if (room != null && room.GamePlayers.Count > 0)
            now[room] = "players: " + string.Join(", ", room.GamePlayers.Where(p => p != null).Select(p => $"#{p.PlayerNumber} {p.DisplayName ?? "?"} {p.Score}" +
                string.Concat(Enum.GetValues<Effect.EffectType>().Where(p.EM.HasEffectOfType).Select(t => " " + t.ToString().ToLower()))));
        if (room != null) now[room.GameSpectres] = "spectators: " + string.Join(", ", room.GameSpectres.Select(s => s.DisplayName ?? "?"));
        NetworkGamePlayer me = Scenes.LocalPlayer();
        if (me != null) now[me] = "hand: " + (me.item.GetData()?.DisplayName ?? me.item.ID.ToString()) +
            ", icon " + (me.GetComponentsInChildren<ItemDisplay>(true)[0].GetComponent<Image>().sprite?.name ?? "none");
        Spectre spectre = room?.GameSpectres.FirstOrDefault(s => s.isOwned);
        NetworkGamePlayer watched = room?.GamePlayers.FirstOrDefault(p => p != null && p.playerCamera.gameObject.activeSelf);
        if (room != null) now["camera"] = "camera: " + (watched != null ? watched.DisplayName : spectre != null ? "spectator" : "");
        Transform driven = spectre != null ? spectre.transform : me?.transform;
        if (driven != null) now["at"] = "at: " + string.Join(" ", new[] { driven.position.x, driven.position.y, driven.position.z }.Select(c => c.ToString("0.0;-0.0;0.0")));
        foreach (var (key, line) in shown)
            if (!now.ContainsKey(key) && key is GameObject g && g != null && (g.tag == "Panel" || g.tag == "Effect"))
                Console.WriteLine(g.tag == "Panel" ? "panel " + g.name + " closed" : g.name + " off");
        foreach (var (key, line) in now)
        {
            bool seen = shown.TryGetValue(key, out string old);
            if (seen ? old != line : !line.EndsWith(": ") && !line.EndsWith(" enabled")) Console.WriteLine(line);
        }
        shown = now;
    }
}
