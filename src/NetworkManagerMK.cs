using System;
using System.Collections.Generic;
using System.Linq;
using EpicTransport;
using Mirror;
using UnityEngine;

/// <summary>
/// The session: picks the transport, keeps the game players (numbers 0-3) and the spectators,
/// starts a round's Game when its scene loads and keeps a leaving player's score for its slot.
/// </summary>
public class NetworkManagerMK : NetworkManager
{
    [Header("Prefabs")]
    [SerializeField] private NetworkGamePlayer gamePlayerPrefab;
    [SerializeField] private Spectre spectatorPrefab;

    [Header("Transports")]
    [SerializeField] private TelepathyTransport telepathyTransport;
    [SerializeField] private MultiplexTransport multiplexTransport;
    [SerializeField] private EosTransport eosTransport;

    /// <summary>
    /// The local player's name, sent to the server by its player or spectator when it starts.
    /// </summary>
    public static string DisplayName;

    public static event Action OnClientConnected;
    public static event Action OnClientDisconnected;

    public bool LANHost;

    public List<NetworkGamePlayer> GamePlayers { get; } = new List<NetworkGamePlayer>();
    public List<Spectre> GameSpectres { get; } = new List<Spectre>();

    public string VersionText => "Version " + Application.version;

    public void UseTelepathyTransport() => transport = telepathyTransport;
    public void UseMultiplexTransport() => transport = multiplexTransport;
    public void UseEOSTransport() => transport = eosTransport;

    public void AddToSpectrePlayers(Spectre spectre)
    {
        GameSpectres.Add(spectre);
    }

    /// <summary>
    /// The game player with that number, or null when no one holds the slot.
    /// </summary>
    public NetworkGamePlayer FindPlayer(int playerNumber)
    {
        return GamePlayers.FirstOrDefault(player => player != null && player.PlayerNumber == playerNumber);
    }

    public override void OnClientConnect()
    {
        base.OnClientConnect();
        OnClientConnected?.Invoke();
    }

    public override void OnClientDisconnect()
    {
        base.OnClientDisconnect();
        OnClientDisconnected?.Invoke();
    }

    /// <summary>
    /// The first four connections get a game player with the lowest free number; later ones
    /// spectate. A player added while a round runs enters that round.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        int playerNumber = Enumerable.Range(0, 4).FirstOrDefault(n => FindPlayer(n) == null, -1);
        if (playerNumber < 0)
        {
            Spectre spectre = Instantiate(spectatorPrefab);
            NetworkServer.AddPlayerForConnection(conn, spectre.gameObject);
            return;
        }

        NetworkGamePlayer player = Instantiate(gamePlayerPrefab);
        player.NetworkPlayerNumber = playerNumber;
        NetworkServer.AddPlayerForConnection(conn, player.gameObject);

        Game game = FindObjectOfType<Game>();
        if (game != null)
        {
            game.AddNewPlayer(player);
        }
    }

    /// <summary>
    /// Players stand still in a new scene; a round's Game lets them move after its countdown.
    /// </summary>
    public override void OnServerSceneChanged(string sceneName)
    {
        base.OnServerSceneChanged(sceneName);
        foreach (NetworkGamePlayer player in GamePlayers)
        {
            player.NetworkCanMove = false;
        }
        Game game = FindObjectOfType<Game>();
        if (game != null)
        {
            game.StartGame();
        }
    }

    /// <summary>
    /// A leaving player's score stays with its slot, then the spectators' cameras move past it.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        NetworkGamePlayer player = conn.identity != null ? conn.identity.GetComponent<NetworkGamePlayer>() : null;
        if (player != null)
        {
            int index = GamePlayers.IndexOf(player);
            Game game = FindObjectOfType<Game>();
            if (game != null)
            {
                game.SaveScore(player.PlayerNumber, player.Score);
            }
            GamePlayers.Remove(player);
            foreach (Spectre spectre in GameSpectres.ToList())
            {
                spectre.ForceNextCamera(index);
            }
        }
        base.OnServerDisconnect(conn);
    }
}
