// Stand-in for Mirror's NetworkServer and NetworkClient (host mode in one process), written for
// this project from what its code calls. Not the package's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Mirror
{
    public static class NetworkServer
    {
        public static bool active { get; private set; }
        /// <summary>Every connection, the host's own (0) included.</summary>
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static NetworkConnectionToClient localConnection { get; private set; }
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        internal static Transport transport;
        static int nextConnectionId = 1;
        static uint nextNetId = 1;

        internal static void Listen(Transport t)
        {
            active = true;
            nextConnectionId = 1;
            transport = t;
            if (t != null) t.ServerStart();
        }

        /// <summary>
        /// A new remote connection: OnServerConnect, then OnServerAddPlayer. The transport calls this
        /// for each accepted TCP connection; a test, or the start's `join`, may call it to stand for a
        /// joining client (conn.Disconnect() then stands for it leaving). Null when the server is not active.
        /// </summary>
        public static NetworkConnectionToClient AddConnection() => AddConnection(null);

        internal static NetworkConnectionToClient AddConnection(Action close)
        {
            if (!active) return null;
            var conn = new NetworkConnectionToClient(nextConnectionId++) { close = close };
            Connect(conn);
            return conn;
        }

        internal static void AddLocalConnection()
        {
            localConnection = new NetworkConnectionToClient(0);
            Connect(localConnection);
        }

        static void Connect(NetworkConnectionToClient conn)
        {
            connections[conn.connectionId] = conn;
            NetworkManager m = NetworkManager.singleton;
            if (m == null) return;
            m.OnServerConnect(conn);
            if (connections.ContainsKey(conn.connectionId)) m.OnServerAddPlayer(conn);
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity id = IdentityOf(player);
            conn.identity = id;
            if (id.netId == 0) SpawnObject(player, conn, false);
            return true;
        }

        /// <summary>Starts the object: OnStartServer, OnStartClient, and for the host's own OnStartAuthority.</summary>
        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            if (!active) { Debug.LogError($"SpawnObject for {obj}, NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            SpawnObject(obj, ownerConnection, false);
        }

        static NetworkIdentity IdentityOf(GameObject obj) => obj.GetComponent<NetworkIdentity>() ?? obj.AddComponent<NetworkIdentity>();

        static void SpawnObject(GameObject obj, NetworkConnectionToClient owner, bool sceneObject)
        {
            NetworkIdentity id = IdentityOf(obj);
            if (id.netId != 0) return;
            id.netId = nextNetId++;
            spawned[id.netId] = id;
            id.sceneObject = sceneObject;
            id.connectionToClient = owner;
            id.isOwned = owner != null && owner == localConnection;
            id.isLocalPlayer = id.isOwned && owner.identity == id;
            NetworkBehaviour[] behaviours = id.behaviours = id.GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.netIdentity == id).ToArray();
            foreach (NetworkBehaviour b in behaviours) b.OnStartServer();
            if (NetworkClient.active) foreach (NetworkBehaviour b in behaviours) b.OnStartClient();
            if (id.isOwned) foreach (NetworkBehaviour b in behaviours) b.OnStartAuthority();
        }

        /// <summary>Starts the network behaviours of the scene's (active) objects not spawned yet.</summary>
        internal static void SpawnSceneObjects()
        {
            foreach (NetworkBehaviour b in Object.FindObjectsOfType<NetworkBehaviour>())
            {
                if (b == null) continue;
                NetworkIdentity id = b.netIdentity;
                if (id == null || id.netId == 0) SpawnObject(id != null ? id.gameObject : b.gameObject, null, true);
            }
        }

        /// <summary>OnStopClient on its network behaviours, then Object.Destroy.</summary>
        public static void Destroy(GameObject obj)
        {
            if (obj == null) return;
            NetworkIdentity id = obj.GetComponent<NetworkIdentity>();
            if (id != null && id.netId != 0) Unspawn(id);
            Object.Destroy(obj);
        }

        internal static void Unspawn(NetworkIdentity id)
        {
            spawned.Remove(id.netId);
            id.netId = 0;
            NetworkBehaviour[] behaviours = id.behaviours;
            foreach (NetworkBehaviour b in behaviours) b.OnStopClient();
            id.connectionToClient = null;
            id.isOwned = id.isLocalPlayer = false;
        }

        /// <summary>Destroys the objects that the connection owns (what Mirror's base OnServerDisconnect does).</summary>
        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            foreach (NetworkIdentity id in spawned.Values.ToList())
                if (id != null && id.connectionToClient == conn) Destroy(id.gameObject);
            conn.identity = null;
        }

        /// <summary>Unspawns everything (scene objects stay, others are destroyed), closes connections, stops the transport.</summary>
        internal static void Shutdown()
        {
            foreach (NetworkIdentity id in spawned.Values.ToList())
            {
                if (id == null || id.netId == 0) continue;
                bool scene = id.sceneObject;
                Unspawn(id);
                if (!scene) Object.Destroy(id.gameObject);
            }
            Reset();
        }

        internal static void Reset()
        {
            foreach (NetworkConnectionToClient c in connections.Values.ToList()) { c.close?.Invoke(); c.close = null; }
            connections.Clear();
            spawned.Clear();
            localConnection = null;
            transport?.ServerStop();
            transport = null;
            active = false;
            nextNetId = 1;
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static bool isConnected { get; private set; }
        /// <summary>The transport of a remote client; null for the host's own client (in-process).</summary>
        internal static Transport transport;

        /// <summary>Closes the client's connection: the client stops (as NetworkManager.StopClient).</summary>
        public static void Disconnect() => Stop();

        internal static void Connected()
        {
            if (!active || isConnected) return;
            isConnected = true;
            if (NetworkManager.singleton != null) NetworkManager.singleton.OnClientConnect();
        }

        /// <summary>The connection failed, ended or was closed: OnClientDisconnect (remote client only), then the offline scene.</summary>
        internal static void Stop()
        {
            if (!active) return;
            Transport t = transport;
            Reset();
            NetworkManager m = NetworkManager.singleton;
            if (m == null) return;
            if (t is object) m.OnClientDisconnect();
            if (!NetworkServer.active) m.LoadOfflineScene();
        }

        internal static void Reset()
        {
            transport?.ClientDisconnect();
            transport = null;
            active = isConnected = false;
        }
    }
}
