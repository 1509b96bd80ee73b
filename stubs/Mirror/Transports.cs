// Stand-in for Mirror's transports (Transport, TelepathyTransport over real TCP, MultiplexTransport),
// written for this project. Not the package's code. Nothing but connects and disconnects crosses the wire.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// A transport listens (server) or connects (client). Its state is polled on the main thread each
    /// frame; it reports to NetworkServer.AddConnection / conn.Disconnect() and NetworkClient.
    /// </summary>
    public abstract class Transport : MonoBehaviour
    {
        public abstract void ServerStart();
        public abstract void ServerStop();
        public abstract void ClientConnect(string address);
        public abstract void ClientDisconnect();
        internal abstract void Poll();
    }

    /// <summary>Real TCP on port 7777: the host listens on every address, a client connects to networkAddress.</summary>
    public class TelepathyTransport : Transport
    {
        public ushort port = 7777;
        TcpListener listener;
        readonly Dictionary<TcpClient, NetworkConnectionToClient> clients = new Dictionary<TcpClient, NetworkConnectionToClient>();
        TcpClient client;
        Task connecting;
        bool connected;

        public override void ServerStart()
        {
            try
            {
                listener = TcpListener.Create(port);
                listener.Start();
            }
            catch (SocketException e) { Debug.LogError($"Telepathy: cannot listen on port {port}: {e.Message}"); listener = null; }
        }

        public override void ServerStop()
        {
            listener?.Stop();
            listener = null;
            foreach (TcpClient c in clients.Keys.ToList()) c.Close();
            clients.Clear();
        }

        public override void ClientConnect(string address)
        {
            client = new TcpClient();
            connected = false;
            try { connecting = client.ConnectAsync(address, port); }
            catch (Exception e) { connecting = Task.FromException(e); } // e.g. an empty host: fails on the next poll like an unreachable one
        }

        public override void ClientDisconnect()
        {
            client?.Close();
            client = null;
            connecting = null;
            connected = false;
        }

        internal override void Poll()
        {
            while (listener != null && listener.Pending())
            {
                TcpClient c = listener.AcceptTcpClient();
                clients[c] = null;
                clients[c] = NetworkServer.AddConnection(() => { clients.Remove(c); c.Close(); });
            }
            foreach (var pair in clients.ToList())
                if (Closed(pair.Key)) { if (pair.Value != null) pair.Value.Disconnect(); else { clients.Remove(pair.Key); pair.Key.Close(); } }

            if (connecting == null || !connecting.IsCompleted) return;
            if (connecting.IsCompletedSuccessfully && !Closed(client))
            {
                if (!connected) { connected = true; NetworkClient.Connected(); }
                return;
            }
            if (connecting.Exception != null) Debug.Log("Telepathy: connect failed: " + connecting.Exception.InnerException?.Message);
            ClientDisconnect();
            NetworkClient.Stop();
        }

        static bool Closed(TcpClient c)
        {
            try { Socket s = c.Client; return s == null || !s.Connected || (s.Poll(0, SelectMode.SelectRead) && s.Available == 0); }
            catch (Exception) { return true; }
        }
    }

    /// <summary>Hosts on each of its transports; a client connects through the first.</summary>
    public class MultiplexTransport : Transport
    {
        public Transport[] transports = new Transport[0];
        IEnumerable<Transport> All => transports.Where(t => t is object);

        public override void ServerStart() { foreach (Transport t in All) t.ServerStart(); }
        public override void ServerStop() { foreach (Transport t in All) t.ServerStop(); }
        public override void ClientConnect(string address) => All.First().ClientConnect(address);
        public override void ClientDisconnect() { foreach (Transport t in All) t.ClientDisconnect(); }
        internal override void Poll() { foreach (Transport t in All) t.Poll(); }
    }
}
