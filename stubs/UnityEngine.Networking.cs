// Stand-in for UNet (UnityEngine.Networking): a host listens and a client connects over loopback TCP.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
    public static class MsgType {
        public const short Connect = 32, Disconnect = 33;
    }

    public class NetworkMessage { }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkClient {
        public static List<NetworkClient> allClients = new List<NetworkClient>();
        private Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private TcpClient tcp = new TcpClient();
        private Task connecting;

        internal NetworkClient(string address, int port) {
            connecting = tcp.ConnectAsync(address, port);
            allClients.Add(this);
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;

        // Delivers Connect or Disconnect on the first frame after the attempt ends.
        internal void Poll() {
            if (connecting == null || !connecting.IsCompleted) return;
            short type = connecting.IsCompletedSuccessfully ? MsgType.Connect : MsgType.Disconnect;
            connecting = null;
            if (handlers.TryGetValue(type, out NetworkMessageDelegate handler)) handler(new NetworkMessage());
        }
    }

    public class NetworkManager : MonoBehaviour {
        public static NetworkManager singleton;
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        private List<TcpClient> connections = new List<TcpClient>();

        private void Awake() => singleton = this;

        private void Update() => NetworkClient.allClients.ToList().ForEach(c => c.Poll());

        public NetworkClient StartClient() => new NetworkClient(networkAddress, networkPort);

        /// <summary>
        /// Only opens the listening port; UNet's StartHost also starts a local client and the
        /// server's message handling.
        /// </summary>
        public void StartHost() {
            TcpListener listener = new TcpListener(IPAddress.Loopback, networkPort);
            listener.Start();
            Task.Run(async () => {
                while (true) connections.Add(await listener.AcceptTcpClientAsync());
            });
        }
    }
}
