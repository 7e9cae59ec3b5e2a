// Stand-in for Google Play Games (GooglePlayGames): a quick game joins two copies of the game over loopback TCP
// (settings PLAYGAMES_PORT, default 7780, and PLAYGAMES_NAME, the display name); events and leaderboards are kept in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames.BasicApi {
    public enum DataSource { ReadNetworkOnly }

    public enum ResponseStatus { Success }

    public class Event {
        public ulong CurrentCount;
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer {
    public class Participant {
        public string ParticipantId, DisplayName;
    }

    public interface RealTimeMultiplayerListener {
        void OnRoomConnected(bool success);
        void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
    }
}

namespace GooglePlayGames {
    public class PlayGamesPlatform : ISocialPlatform {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
        public RealTimeClient RealTime { get; } = new RealTimeClient();
        public EventsClient Events { get; } = new EventsClient();
        private Dictionary<string, long> scores = new Dictionary<string, long>();

        public static PlayGamesPlatform Activate() {
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>
        /// Keeps the last score reported for each board, lower or not, and answers true at once;
        /// the real service keeps each player's best score and answers after a server call.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback) {
            scores[board] = score;
            callback(true);
        }

        /// <summary>
        /// Prints the stored scores to the console in place of the leaderboard screen the library
        /// shows.
        /// </summary>
        public void ShowLeaderboardUI() {
            Console.WriteLine("Leaderboards:");
            foreach (var score in scores) Console.WriteLine("  " + score.Key + ": " + score.Value);
        }
    }

    public class EventsClient {
        private Dictionary<string, ulong> counts = new Dictionary<string, ulong>();

        public void IncrementEvent(string eventId, uint steps) {
            counts.TryGetValue(eventId, out ulong count);
            counts[eventId] = count + steps;
        }

        public void FetchEvent(DataSource source, string eventId, Action<ResponseStatus, Event> callback) {
            counts.TryGetValue(eventId, out ulong count);
            callback(ResponseStatus.Success, new Event { CurrentCount = count });
        }
    }

    public class RealTimeClient {
        private Participant self, opponent;
        private TcpListener server;
        private TcpClient peer;
        private BinaryWriter writer;
        private ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();

        // What arrives from the peer reaches the listener on the main thread, during frames.
        public RealTimeClient() {
            Application.onFrame += () => { while (inbox.TryDequeue(out Action received)) received(); };
        }

        // The first copy to ask waits on the port for the second; each side then sends its id and name,
        // and every message is framed by its length.
        public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener) {
            Participant me = self = new Participant {
                ParticipantId = Guid.NewGuid().ToString("N"),
                DisplayName = Environment.GetEnvironmentVariable("PLAYGAMES_NAME") ?? Environment.UserName
            };
            int port = int.Parse(Environment.GetEnvironmentVariable("PLAYGAMES_PORT") ?? "7780");
            ConcurrentQueue<Action> queue = inbox;
            TcpListener waiting = server = new TcpListener(IPAddress.Loopback, port);
            try { waiting.Start(); } catch (SocketException) { waiting = null; }
            Task.Run(() => {
                try {
                    TcpClient tcp = waiting != null ? waiting.AcceptTcpClient() : new TcpClient("localhost", port);
                    waiting?.Stop();
                    BinaryReader reader = new BinaryReader(tcp.GetStream());
                    BinaryWriter sender = new BinaryWriter(tcp.GetStream());
                    sender.Write(me.ParticipantId);
                    sender.Write(me.DisplayName);
                    Participant other = new Participant { ParticipantId = reader.ReadString(), DisplayName = reader.ReadString() };
                    queue.Enqueue(() => {
                        peer = tcp;
                        writer = sender;
                        opponent = other;
                        listener.OnRoomConnected(true);
                    });
                    while (true) {
                        byte[] data = reader.ReadBytes(reader.ReadInt32());
                        queue.Enqueue(() => listener.OnRealTimeMessageReceived(true, other.ParticipantId, data));
                    }
                } catch (Exception) { }
            });
        }

        /// <summary>
        /// The reliable flag is ignored: each message goes over the one TCP stream, and before a
        /// room connects it is dropped, whereas the library can also send unreliably.
        /// </summary>
        public void SendMessageToAll(bool reliable, byte[] data) {
            try {
                writer?.Write(data.Length);
                writer?.Write(data);
            } catch (IOException) { }
        }

        public Participant GetSelf() => self;

        public List<Participant> GetConnectedParticipants() => new List<Participant> { self, opponent };

        public void LeaveRoom() {
            peer?.Close();
            server?.Stop();
            writer = null;
            inbox = new ConcurrentQueue<Action>();
        }
    }
}
