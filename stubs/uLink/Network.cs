// Stand-in for uLink: two copies of the game play one match over TCP on this machine. Sockets are read
// off the main thread; what arrives is queued and handled on the frame loop, so scripts only run there.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace uLink {
    /// <summary>
    /// Only these two modes exist here; uLink's RPCMode has more, such as All.
    /// </summary>
    public enum RPCMode { Server, Others }

    public enum NetworkPeerType { Disconnected, Server, Client }

    public enum NetworkConnectionError { NoError, ConnectionFailed, TooManyConnectedPlayers, CreateSocketOrThreadFailure }

    public class NetworkPlayer {
        internal readonly int id;
        public string ipAddress { get; private set; }
        public int port { get; private set; }

        internal NetworkPlayer(int id, IPEndPoint end_point) {
            this.id = id;
            ipAddress = end_point.Address.ToString();
            port = end_point.Port;
        }

        public override bool Equals(object o) { return o is NetworkPlayer && ((NetworkPlayer)o).id == id; }
        public override int GetHashCode() { return id; }
    }

    class Connection {
        internal TcpClient client;
        internal NetworkPlayer player;
        internal bool closed_here;

        internal void Send(byte[] payload) {
            try {
                lock (this) {
                    var stream = client.GetStream();
                    stream.Write(BitConverter.GetBytes(payload.Length), 0, 4);
                    stream.Write(payload, 0, payload.Length);
                }
            } catch (Exception) {
                // the reader notices a broken connection
            }
        }

        internal void StartReading() {
            new Thread(() => {
                try {
                    var reader = new BinaryReader(client.GetStream());
                    while (true) Network.incoming.Enqueue(new Network.Message { from = this, data = reader.ReadBytes(reader.ReadInt32()) });
                } catch (Exception) {
                    Network.incoming.Enqueue(new Network.Message { from = this, kind = Network.CLOSED });
                }
            }) { IsBackground = true }.Start();
        }
    }

    public static class Network {
        internal const byte WELCOME = 1, REFUSE = 2, RPC = 3, INSTANTIATE = 4, DESTROY = 5, STATE = 6;
        internal const byte CLOSED = 100, ACCEPTED = 101, FAILED = 102, INITIALIZED = 103;

        internal class Message {
            internal Connection from;
            internal byte kind;
            internal byte[] data;
            internal BinaryReader reader;
            internal NetworkConnectionError error;
        }

        internal static ConcurrentQueue<Message> incoming = new ConcurrentQueue<Message>();
        static List<Message> waiting = new List<Message>();
        static List<Connection> connections = new List<Connection>();
        static TcpListener listener;
        static int next_player, next_view;

        public static NetworkPeerType peerType { get; private set; }
        public static NetworkPlayer player { get; private set; }

        static Network() {
            Engine.BeforeFrame += Poll;
            Engine.AfterFrame += SendStates;
        }

        public static NetworkConnectionError InitializeServer(int maxConnections, int port) {
            try {
                // The server listens on the loopback address only, so only peers on this machine
                // can join, unlike uLink, which accepts connections from other machines.
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
            } catch (SocketException e) {
                Debug.LogError("Failed to initialize server: " + e.Message);
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            TcpListener own = listener;
            peerType = NetworkPeerType.Server;
            player = new NetworkPlayer(0, (IPEndPoint)own.LocalEndpoint);
            next_player = 0;
            incoming.Enqueue(new Message { kind = INITIALIZED });
            new Thread(() => {
                try {
                    while (true) {
                        var connection = new Connection { client = own.AcceptTcpClient() };
                        lock (connections) {
                            if (connections.Count >= maxConnections) {
                                connection.Send(new[] { REFUSE });
                                connection.client.Close();
                                continue;
                            }
                            connection.player = new NetworkPlayer(++next_player, (IPEndPoint)connection.client.Client.RemoteEndPoint);
                            connections.Add(connection);
                        }
                        connection.Send(Pack(WELCOME, w => w.Write(connection.player.id)));
                        incoming.Enqueue(new Message { from = connection, kind = ACCEPTED });
                        connection.StartReading();
                    }
                } catch (Exception) {
                    // the listener was stopped
                }
            }) { IsBackground = true }.Start();
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(string host, int port) {
            peerType = NetworkPeerType.Client;
            new Thread(() => {
                try {
                    var connection = new Connection { client = new TcpClient(host, port) };
                    connection.player = new NetworkPlayer(0, (IPEndPoint)connection.client.Client.RemoteEndPoint);
                    lock (connections) connections.Add(connection);
                    connection.StartReading();
                } catch (Exception) {
                    incoming.Enqueue(new Message { kind = FAILED, error = NetworkConnectionError.ConnectionFailed });
                }
            }) { IsBackground = true }.Start();
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect() {
            if (listener != null) listener.Stop();
            listener = null;
            lock (connections) {
                foreach (Connection c in connections) {
                    // Connections closed here are marked so that their reader's closing message
                    // raises no callback, while uLink still calls uLink_OnDisconnectedFromServer
                    // after a local disconnect.
                    c.closed_here = true;
                    c.client.Close();
                }
                connections.Clear();
            }
            waiting.Clear();
            peerType = NetworkPeerType.Disconnected;
        }

        public static UnityEngine.Object Instantiate(UnityEngine.Object prefab, Vector3 position, Quaternion rotation) {
            UnityEngine.Object clone = UnityEngine.Object.Instantiate(prefab, position, rotation);
            int view_id = (player.id + 1) * 100000 + ++next_view;
            SetView(GameObjectOf(clone), view_id, player);
            string name = prefab.name;
            SendTo(Others(), Pack(INSTANTIATE, w => {
                w.Write(name); w.Write(view_id); w.Write(player.id);
                new BitStream(w).Write(position); new BitStream(w).Write(rotation);
            }));
            return clone;
        }

        public static void Destroy(GameObject gameObject) {
            uLinkNetworkView view = gameObject.GetComponent<uLinkNetworkView>();
            if (view != null) SendTo(Others(), Pack(DESTROY, w => w.Write(view.viewID)));
            UnityEngine.Object.Destroy(gameObject);
        }

        /// <summary>
        /// Objects are destroyed on this peer only and nothing is sent to the others, whereas uLink
        /// removes them on every peer.
        /// </summary>
        public static void DestroyPlayerObjects(NetworkPlayer owner) {
            foreach (uLinkNetworkView view in Views().Where(v => owner.Equals(v.owner)))
                UnityEngine.Object.Destroy(view.gameObject);
        }

        public static void RemoveRPCs(NetworkPlayer sender) {
            // Only RPCs from that player that are still waiting in this peer's queue are dropped;
            // uLink removes the player's buffered RPCs, which this stub never keeps.
            waiting.RemoveAll(m => m.kind == RPC && m.from != null && sender.Equals(m.from.player));
        }

        static GameObject GameObjectOf(UnityEngine.Object o) {
            return o is Component ? ((Component)o).gameObject : (GameObject)o;
        }

        static void SetView(GameObject g, int view_id, NetworkPlayer owner) {
            uLinkNetworkView view = g.GetComponent<uLinkNetworkView>();
            if (view == null) return;
            view.viewID = view_id;
            view.owner = owner;
        }

        static IEnumerable<uLinkNetworkView> Views() {
            return Engine.SceneObjects().SelectMany(g => g.components).OfType<uLinkNetworkView>();
        }

        static uLinkNetworkView FindView(int view_id) {
            return Views().FirstOrDefault(v => v.viewID == view_id);
        }

        static List<Connection> Others() {
            lock (connections) return connections.ToList();
        }

        static void SendTo(IEnumerable<Connection> targets, byte[] payload) {
            foreach (Connection c in targets) c.Send(payload);
        }

        static byte[] Pack(byte kind, Action<BinaryWriter> write) {
            var memory = new MemoryStream();
            var writer = new BinaryWriter(memory);
            writer.Write(kind);
            write(writer);
            writer.Flush();
            return memory.ToArray();
        }

        internal static void SendRPC(NetworkView view, string name, RPCMode? mode, NetworkPlayer target, object[] args) {
            bool here = mode == RPCMode.Server ? peerType == NetworkPeerType.Server : target != null && target.Equals(player);
            if (here) {
                Call(view, name, args);
                return;
            }
            List<Connection> targets = Others();
            if (target != null) targets = targets.Where(c => target.Equals(c.player)).ToList();
            byte[] payload = Pack(RPC, w => {
                w.Write(view.viewID); w.Write(name);
                var stream = new BitStream(w);
                foreach (object arg in args) stream.WriteObject(arg != null ? arg.GetType() : typeof(string), arg);
            });
            SendTo(targets, payload);
        }

        static bool Call(NetworkView view, string name, object[] args) {
            foreach (UnityEngine.MonoBehaviour script in view.GetComponents<UnityEngine.MonoBehaviour>())
                if (Engine.Send(script, name, args)) return true;
            Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to " + view.gameObject.name);
            return false;
        }

        // Handles what has arrived, in order; while a scene load is pending the rest waits for the new scene.
        static void Poll() {
            Message message;
            while (incoming.TryDequeue(out message)) {
                if (message.data != null) {
                    message.reader = new BinaryReader(new MemoryStream(message.data));
                    message.kind = message.reader.ReadByte();
                }
                waiting.Add(message);
            }
            foreach (Message m in waiting.ToList()) {
                // Handling pauses by itself while a scene load is pending, where uLink leaves this
                // to Network.isMessageQueueRunning.
                if (Engine.LoadPending) return;
                if (Handle(m)) waiting.Remove(m);
            }
        }

        static bool Handle(Message m) {
            BinaryReader r = m.reader;
            switch (m.kind) {
                case INITIALIZED:
                    Engine.Broadcast("uLink_OnServerInitialized");
                    break;
                case ACCEPTED:
                    Engine.Broadcast("uLink_OnPlayerConnected", m.from.player);
                    break;
                case WELCOME:
                    player = new NetworkPlayer(r.ReadInt32(), (IPEndPoint)m.from.client.Client.LocalEndPoint);
                    Engine.Broadcast("uLink_OnConnectedToServer");
                    break;
                case REFUSE:
                case FAILED:
                    Disconnect();
                    Engine.Broadcast("uLink_OnFailedToConnect", m.kind == REFUSE ? NetworkConnectionError.TooManyConnectedPlayers : m.error);
                    break;
                case CLOSED:
                    if (m.from.closed_here) break;
                    lock (connections) connections.Remove(m.from);
                    if (peerType == NetworkPeerType.Server) {
                        Engine.Broadcast("uLink_OnPlayerDisconnected", m.from.player);
                    } else {
                        peerType = NetworkPeerType.Disconnected;
                        Engine.Broadcast("uLink_OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
                    }
                    break;
                case INSTANTIATE: {
                    string prefab_name = r.ReadString();
                    int view_id = r.ReadInt32(), owner = r.ReadInt32();
                    var stream = new BitStream(r);
                    Vector3 position = stream.Read<Vector3>();
                    Quaternion rotation = stream.Read<Quaternion>();
                    GameObject prefab = Engine.FindPrefab(prefab_name);
                    if (prefab == null) {
                        Debug.LogError("Network.Instantiate: no prefab " + prefab_name);
                        break;
                    }
                    var clone = (Transform)UnityEngine.Object.Instantiate(prefab.transform, position, rotation);
                    SetView(clone.gameObject, view_id, owner == m.from.player.id ? m.from.player : new NetworkPlayer(owner, new IPEndPoint(IPAddress.Loopback, 0)));
                    break;
                }
                case DESTROY: {
                    uLinkNetworkView view = FindView(r.ReadInt32());
                    if (view != null) UnityEngine.Object.Destroy(view.gameObject);
                    break;
                }
                case STATE: {
                    uLinkNetworkView view = FindView(r.ReadInt32());
                    var stream = new BitStream(r);
                    Rigidbody body = view != null ? view.observed as Rigidbody : null;
                    if (body == null) break;
                    body.transform.position = stream.Read<Vector3>();
                    body.transform.rotation = stream.Read<Quaternion>();
                    body.velocity = stream.Read<Vector3>();
                    break;
                }
                case RPC: {
                    long start = r.BaseStream.Position;
                    uLinkNetworkView view = FindView(r.ReadInt32());
                    if (view == null) {
                        // the view is not there yet: the other peer may still be loading its scene
                        r.BaseStream.Position = start;
                        return false;
                    }
                    string name = r.ReadString();
                    var stream = new BitStream(r);
                    foreach (UnityEngine.MonoBehaviour script in view.GetComponents<UnityEngine.MonoBehaviour>()) {
                        var method = Engine.FindMethod(script.GetType(), name, -1);
                        if (method == null) continue;
                        object[] args = method.GetParameters().Select(p => stream.ReadObject(p.ParameterType)).ToArray();
                        Engine.Send(script, name, args);
                        return true;
                    }
                    Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to " + view.gameObject.name);
                    break;
                }
            }
            return true;
        }

        // The owner of a view whose observed body moves freely sends its state each frame.
        static void SendStates() {
            List<Connection> targets = Others();
            if (targets.Count == 0) return;
            foreach (uLinkNetworkView view in Views()) {
                Rigidbody body = view.observed as Rigidbody;
                if (body == null || body.isKinematic || !player.Equals(view.owner)) continue;
                SendTo(targets, Pack(STATE, w => {
                    w.Write(view.viewID);
                    var stream = new BitStream(w);
                    stream.Write(body.transform.position); stream.Write(body.transform.rotation); stream.Write(body.velocity);
                }));
            }
        }
    }
}
