// Stand-in for the EOS transport (EpicTransport) and the EOS SDK enums it takes, written for this
// project. Not the package's code: sign-in succeeds at once, and there is no relay to connect through.
using UnityEngine;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;

namespace Epic.OnlineServices
{
    public enum ExternalCredentialType { DeviceidAccessToken }
}

namespace Epic.OnlineServices.Auth
{
    public enum LoginCredentialType { ExternalAuth }
}

namespace EpicTransport
{
    public class TransportInitializeOptions
    {
        public string ProductName { get; set; }
        public string ProductId { get; set; }
        public string SandboxId { get; set; }
        public string DeploymentId { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string EncryptionKey { get; set; }
        public LoginCredentialType AuthInterfaceCredentialType { get; set; }
        public ExternalCredentialType ConnectInterfaceCredentialType { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>Signs in at once: Initialized becomes true and the display name is kept.</summary>
    public static class EOSManager
    {
        public static bool Initialized { get; private set; }
        public static string DisplayName { get; private set; }

        public static void Initialize(TransportInitializeOptions options)
        {
            DisplayName = options.DisplayName;
            Initialized = true;
        }

        internal static void EngineReset() { Initialized = false; DisplayName = null; }
    }

    /// <summary>Can host (no one reaches it here); a client connect fails on the next frame, which disconnects.</summary>
    public class EosTransport : Mirror.Transport
    {
        bool failed;
        public override void ServerStart() { }
        public override void ServerStop() { }
        public override void ClientConnect(string address) { failed = true; }
        public override void ClientDisconnect() { failed = false; }

        internal override void Poll()
        {
            if (!failed) return;
            failed = false;
            Debug.Log("EOS: no relay to connect through");
            Mirror.NetworkClient.Stop();
        }
    }
}
