// Stand-in for Mirror's NetworkManager (host mode in one process; real TCP through Telepathy),
// written for this project from what its code calls. Not the package's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    /// <summary>
    /// StartHost: the server and the host's own client become active, the transport listens, the
    /// scene's network behaviours start, and the host's connection (0) is added (OnServerConnect,
    /// OnServerAddPlayer, OnClientConnect). StartClient: the transport connects to networkAddress;
    /// OnClientConnect or OnClientDisconnect follows on a later frame. Stopping the host or a client loads offlineScene.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }

        public string networkAddress = "localhost";
        public Transport transport;
        /// <summary>Loaded when the host stops or the client stops, unless it is the active scene already.</summary>
        [Scene] public string offlineScene;

        /// <summary>Sets singleton and keeps the object across scenes; a second manager destroys itself. Call base.Awake() when overriding.</summary>
        public virtual void Awake()
        {
            if (singleton != null && singleton != this) { Destroy(gameObject); return; }
            singleton = this;
            DontDestroyOnLoad(gameObject);
            if (transport == null) transport = GetComponent<Transport>();
        }

        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active) { Debug.LogWarning("Server or Client already started."); return; }
            NetworkServer.Listen(transport);
            NetworkClient.active = true;
            NetworkServer.SpawnSceneObjects();
            NetworkServer.AddLocalConnection();
            NetworkClient.Connected();
        }

        public void StopHost()
        {
            bool server = NetworkServer.active;
            NetworkClient.Stop();
            if (!server) return;
            NetworkServer.Shutdown();
            LoadOfflineScene();
        }

        internal void LoadOfflineScene()
        {
            if (!string.IsNullOrEmpty(offlineScene) && SceneManager.GetActiveScene().name != offlineScene) SceneManager.LoadScene(offlineScene);
        }

        public void StartClient()
        {
            if (NetworkClient.active) { Debug.LogWarning("Client already started."); return; }
            if (transport == null) throw new InvalidOperationException("NetworkManager.StartClient needs a transport");
            NetworkClient.active = true;
            NetworkClient.transport = transport;
            transport.ClientConnect(networkAddress);
        }

        public void StopClient() => NetworkClient.Stop();

        /// <summary>Loads the scene (objects kept by DontDestroyOnLoad survive), starts its network behaviours, then OnServerSceneChanged.</summary>
        public virtual void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrWhiteSpace(newSceneName)) { Debug.LogError("ServerChangeScene empty scene name"); return; }
            if (!NetworkServer.active) { Debug.LogError("ServerChangeScene can only be called on an active server."); return; }
            SceneManager.LoadScene(newSceneName);
            NetworkServer.SpawnSceneObjects();
            OnServerSceneChanged(newSceneName);
        }

        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn) { }

        /// <summary>Destroys the connection's player (and what else it owns).</summary>
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn) => NetworkServer.DestroyPlayerForConnection(conn);
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnClientConnect() { }
        public virtual void OnClientDisconnect() { }

        /// <summary>Each frame (main thread): the running transports accept, connect and notice closed connections.</summary>
        internal static void EngineFrame()
        {
            foreach (Transport t in new[] { NetworkServer.transport, NetworkClient.transport }.Where(t => t is object).Distinct().ToList())
                t.Poll();
        }

        internal static void EngineReset()
        {
            NetworkClient.Reset();
            NetworkServer.Reset();
            singleton = null;
        }
    }
}
