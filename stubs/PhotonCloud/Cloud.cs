// Stand-in for the Photon cloud that the game's PUN client connects to: a TCP server on 127.0.0.1
// keeping the lobby, rooms with their properties, players (actors) with theirs, the master client,
// RPCs with their targets and buffering, network instantiation, serialization and the clock that
// PhotonNetwork.time follows. A client sends one JSON object a line; the cloud answers each with
// {"op":"ack","time":...} once everything it caused has been sent, so what a client has been
// acknowledged has reached every other client's socket. Values stay as the client encoded them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

namespace PhotonCloud
{
    public class Cloud
    {
        class Client
        {
            public TcpClient Tcp;
            public StreamWriter Out;
            public string Nick = string.Empty;
            public JsonObject Props = new JsonObject();
            public Room Room;
            public int Actor;
            public bool InLobby;
        }

        class Room
        {
            public string Name;
            public int Max, NextActor = 1, Master;
            public bool Open = true, Visible = true;
            public JsonObject Props = new JsonObject();
            public string[] LobbyKeys = new string[0];
            public readonly List<Client> Players = new List<Client>();
            /// <summary>Buffered RPCs and instantiations, sent to each player who joins later.</summary>
            public readonly List<JsonObject> Cache = new List<JsonObject>();
        }

        readonly TcpListener listener;
        readonly object sync = new object();
        readonly List<Client> clients = new List<Client>();
        readonly List<Room> rooms = new List<Room>();
        readonly Stopwatch clock = Stopwatch.StartNew();

        public Cloud(int port) { listener = new TcpListener(IPAddress.Loopback, port); }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try { while (true) { TcpClient tcp = listener.AcceptTcpClient(); new Thread(() => Serve(tcp)) { IsBackground = true }.Start(); } }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (sync) foreach (Client c in clients.ToArray()) c.Tcp.Close();
        }

        double Time { get { return clock.Elapsed.TotalSeconds; } }

        void Serve(TcpClient tcp)
        {
            tcp.NoDelay = true;
            Client me = new Client { Tcp = tcp, Out = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\n" } };
            lock (sync) clients.Add(me);
            try
            {
                StreamReader input = new StreamReader(tcp.GetStream());
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    JsonObject m = (JsonObject)JsonNode.Parse(line);
                    lock (sync)
                    {
                        Handle(me, m);
                        Send(me, new JsonObject { ["op"] = "ack", ["time"] = Time });
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (sync)
            {
                Leave(me);
                clients.Remove(me);
                UpdateLobby();
            }
            tcp.Close();
        }

        static void Send(Client c, JsonObject m)
        {
            try { c.Out.WriteLine(m.ToJsonString()); }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        static void SendOthers(Client me, JsonObject m)
        {
            foreach (Client c in me.Room.Players) if (c != me) Send(c, (JsonObject)m.DeepClone());
        }

        static JsonObject PlayerInfo(Client c) { return new JsonObject { ["id"] = c.Actor, ["nick"] = c.Nick, ["props"] = c.Props.DeepClone() }; }

        static void Merge(JsonObject into, JsonNode delta)
        {
            foreach (KeyValuePair<string, JsonNode> kv in (JsonObject)delta)
            {
                if (kv.Value == null) into.Remove(kv.Key);
                else into[kv.Key] = kv.Value.DeepClone();
            }
        }

        void Handle(Client me, JsonObject m)
        {
            string op = (string)m["op"];
            Room room = me.Room;
            switch (op)
            {
                case "connect":
                    me.Nick = (string)m["nick"];
                    Merge(me.Props, m["props"]);
                    Send(me, new JsonObject { ["op"] = "connected" });
                    break;
                case "lobby":
                    me.InLobby = true;
                    Send(me, new JsonObject { ["op"] = "inLobby" });
                    Send(me, RoomList());
                    break;
                case "props":
                    me.Nick = (string)m["nick"];
                    Merge(me.Props, m["props"]);
                    if (room != null) SendOthers(me, new JsonObject { ["op"] = "props", ["id"] = me.Actor, ["nick"] = me.Nick, ["props"] = m["props"].DeepClone() });
                    break;
                case "create":
                    string name = (string)m["name"];
                    if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString("N").Substring(0, 8);
                    Room existing = rooms.Find(r => r.Name == name);
                    if (existing != null && (bool)m["orJoin"]) { Join(me, existing); break; }
                    if (existing != null) { Failed(me, "create", 32766, "A game with the specified id already exist."); break; }
                    room = new Room { Name = name, Max = (int)m["max"], Open = (bool)m["open"], Visible = (bool)m["visible"] };
                    Merge(room.Props, m["props"]);
                    room.LobbyKeys = ((JsonArray)m["lobbyKeys"]).Select(k => (string)k).ToArray();
                    rooms.Add(room);
                    Enter(me, room, true);
                    break;
                case "join":
                    Join(me, rooms.Find(r => r.Name == (string)m["name"]));
                    break;
                case "leave":
                    Leave(me);
                    UpdateLobby();
                    break;
                case "roomProps":
                    if (room == null) break;
                    Merge(room.Props, m["props"]);
                    SendOthers(me, new JsonObject { ["op"] = "roomProps", ["props"] = m["props"].DeepClone() });
                    UpdateLobby();
                    break;
                case "flags":
                    if (room == null) break;
                    if (m["open"] != null) room.Open = (bool)m["open"];
                    if (m["visible"] != null) room.Visible = (bool)m["visible"];
                    SendOthers(me, new JsonObject { ["op"] = "flags", ["open"] = room.Open, ["visible"] = room.Visible });
                    UpdateLobby();
                    break;
                case "rpc":
                case "inst":
                case "ser":
                    if (room == null) break;
                    m["sender"] = me.Actor;
                    string target = (string)m["target"] ?? "Others";
                    if (m["to"] != null)
                    {
                        Client to = room.Players.Find(c => c.Actor == (int)m["to"]);
                        if (to != null && to != me) Send(to, m);
                        break;
                    }
                    if (target == "MasterClient")
                    {
                        Client master = room.Players.Find(c => c.Actor == room.Master);
                        if (master != me) Send(master, m);
                        break;
                    }
                    if (op == "inst" || target.EndsWith("Buffered")) room.Cache.Add((JsonObject)m.DeepClone());
                    SendOthers(me, m);
                    break;
            }
        }

        void Failed(Client me, string kind, int code, string message)
        {
            Send(me, new JsonObject { ["op"] = "failed", ["kind"] = kind, ["code"] = code, ["message"] = message });
        }

        void Join(Client me, Room room)
        {
            if (room == null) Failed(me, "join", 32758, "Game does not exist");
            else if (!room.Open) Failed(me, "join", 32764, "Game closed");
            else if (room.Max > 0 && room.Players.Count >= room.Max) Failed(me, "join", 32765, "Game full");
            else Enter(me, room, false);
        }

        void Enter(Client me, Room room, bool created)
        {
            me.Room = room;
            me.Actor = room.NextActor++;
            me.InLobby = false;
            room.Players.Add(me);
            if (room.Master == 0) room.Master = me.Actor;
            Send(me, new JsonObject
            {
                ["op"] = "joined", ["created"] = created, ["actor"] = me.Actor, ["master"] = room.Master,
                ["name"] = room.Name, ["max"] = room.Max, ["open"] = room.Open, ["visible"] = room.Visible,
                ["props"] = room.Props.DeepClone(), ["players"] = new JsonArray(room.Players.Select(p => (JsonNode)PlayerInfo(p)).ToArray()),
            });
            foreach (JsonObject cached in room.Cache) Send(me, (JsonObject)cached.DeepClone());
            SendOthers(me, new JsonObject { ["op"] = "entered", ["player"] = PlayerInfo(me) });
            UpdateLobby();
        }

        void Leave(Client me)
        {
            Room room = me.Room;
            if (room == null) return;
            room.Players.Remove(me);
            me.Room = null;
            // Past this point only rpc entries of the leaving actor are taken out of the cache, so
            // its cached instantiations stay whichever player sent them; PUN with its default
            // cleanup also removes a leaving player's own instantiations and keeps only scene
            // objects.
            if (room.Players.Count == 0) { rooms.Remove(room); return; }
            // As PUN cleans up after a player: its buffered RPCs go; scene objects stay.
            room.Cache.RemoveAll(c => (string)c["op"] == "rpc" && (int)c["sender"] == me.Actor);
            if (room.Master == me.Actor) room.Master = room.Players.Min(p => p.Actor);
            foreach (Client c in room.Players) Send(c, new JsonObject { ["op"] = "left", ["id"] = me.Actor, ["master"] = room.Master });
        }

        JsonObject RoomList()
        {
            JsonArray list = new JsonArray();
            foreach (Room r in rooms.Where(r => r.Visible))
            {
                JsonObject props = new JsonObject();
                foreach (string k in r.LobbyKeys) if (r.Props[k] != null) props[k] = r.Props[k].DeepClone();
                list.Add(new JsonObject { ["name"] = r.Name, ["max"] = r.Max, ["count"] = r.Players.Count, ["open"] = r.Open, ["props"] = props });
            }
            return new JsonObject { ["op"] = "rooms", ["rooms"] = list, ["players"] = clients.Count, ["inRooms"] = rooms.Sum(r => r.Players.Count), ["count"] = rooms.Count };
        }

        void UpdateLobby()
        {
            foreach (Client c in clients) if (c.InLobby && c.Room == null) Send(c, RoomList());
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            Cloud cloud = new Cloud(args.Length > 0 ? int.Parse(args[0]) : 5055);
            cloud.Start();
            Console.WriteLine("Photon cloud stand-in on 127.0.0.1:" + cloud.Port + " (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
