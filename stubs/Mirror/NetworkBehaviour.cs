// Stand-in for Mirror (attributes, NetworkIdentity, NetworkConnectionToClient, NetworkBehaviour,
// NetworkAnimator), written for this project from what its code calls. Not the package's code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    // Markers only: the methods are plain calls (the project's code holds its own server guards).
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)] public class ServerCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SceneAttribute : Attribute { }

    /// <summary>
    /// Marks an object as networked. NetworkServer.Spawn adds one when the object has none; the
    /// NetworkBehaviours on the object and its children (up to a nested identity) belong to it.
    /// </summary>
    public class NetworkIdentity : MonoBehaviour
    {
        /// <summary>0 until spawned.</summary>
        public uint netId { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }
        /// <summary>Owned by the host's own (local) connection.</summary>
        public bool isOwned { get; internal set; }
        /// <summary>The host's own player object.</summary>
        public bool isLocalPlayer { get; internal set; }
        internal bool sceneObject;
        internal NetworkBehaviour[] behaviours; // its behaviours, found at spawn

        // As in Mirror: a spawned object destroyed without NetworkServer.Destroy is still unspawned.
        void OnDestroy() { if (netId != 0) NetworkServer.Unspawn(this); }
    }

    /// <summary>A connection on the server: the host's own (connectionId 0) or a remote one (1, 2, ...).</summary>
    public class NetworkConnectionToClient
    {
        public readonly int connectionId;
        /// <summary>Its player object (set by NetworkServer.AddPlayerForConnection).</summary>
        public NetworkIdentity identity { get; internal set; }
        internal Action close;
        public NetworkConnectionToClient(int connectionId) { this.connectionId = connectionId; }

        /// <summary>Closes the connection (its socket, if any) and raises OnServerDisconnect.</summary>
        public void Disconnect()
        {
            if (!NetworkServer.connections.Remove(connectionId)) return;
            close?.Invoke(); close = null;
            if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerDisconnect(this);
        }

        public override string ToString() => $"connection({connectionId})";
    }

    /// <summary>
    /// In this one-process stand-in, isServer / isClient follow NetworkServer.active / NetworkClient.active;
    /// isOwned / isLocalPlayer / netId / connectionToClient come from the object's NetworkIdentity.
    /// </summary>
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        ulong hookGuard;

        public NetworkIdentity netIdentity => GetComponentInParent<NetworkIdentity>();
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool isClientOnly => isClient && !isServer;
        public bool isOwned { get { NetworkIdentity id = netIdentity; return id != null && id.isOwned; } }
        public bool isLocalPlayer { get { NetworkIdentity id = netIdentity; return id != null && id.isLocalPlayer; } }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartAuthority() { }

        /// <summary>
        /// What the weaver's SyncVar setter does on a host: stores the value and, when it changed and
        /// the server is active, calls the hook (old, new), but not again when re-entered from that hook.
        /// </summary>
        protected void GeneratedSyncVarSetter<T>(T value, ref T field, ulong dirtyBit, Action<T, T> onChanged)
        {
            if (EqualityComparer<T>.Default.Equals(value, field)) return;
            T old = field;
            field = value;
            if (onChanged == null || !NetworkServer.active || (hookGuard & dirtyBit) != 0) return;
            hookGuard |= dirtyBit;
            try { onChanged(old, value); }
            finally { hookGuard &= ~dirtyBit; }
        }
    }

    /// <summary>Passes triggers to its animator (nothing crosses the wire).</summary>
    public class NetworkAnimator : NetworkBehaviour
    {
        public Animator animator;
        public void SetTrigger(string triggerName) { if (animator != null) animator.SetTrigger(triggerName); }
    }
}
