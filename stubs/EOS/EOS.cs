// Stand-in for the EOS transport (EpicTransport) and the EOS SDK enums it takes, written for this
// project. Not the package's code: sign-in takes a second, and there is no relay to connect through.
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

    /// <summary>Signs in a second (engine time) after the first Initialize; the display name is kept at once.</summary>
    public static class EOSManager
    {
        static float signInAt = float.PositiveInfinity;
        public static bool Initialized => Time.time + 1e-4f >= signInAt;
        public static string DisplayName { get; private set; }

        public static void Initialize(TransportInitializeOptions options)
        {
            DisplayName = options.DisplayName;
            signInAt = System.Math.Min(signInAt, Time.time + 1);
        }

        internal static void EngineReset() { signInAt = float.PositiveInfinity; DisplayName = null; }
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
