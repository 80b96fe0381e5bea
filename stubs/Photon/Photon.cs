// Stand-in for Photon PUN classic 1.x (PhotonNetwork, PhotonView, PhotonPlayer, Room, RoomInfo,
// Photon.MonoBehaviour, ExitGames.Client.Photon.Hashtable): the client side. It connects over TCP to
// the Photon cloud stand-in (stubs/PhotonCloud) at the address in PhotonServerSettings.txt beside
// the build. A request returns once the cloud has acknowledged it; what arrives is dispatched in the
// frame while isMessageQueueRunning, as PUN's message queue is. PUN's callbacks and RPCs reach
// MonoBehaviours by method name. ScriptedPeer is a remote player over the same protocol, with no
// game behind it, for tests and the host's `peer` command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; return key != null && TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public ExitGames.Client.Photon.Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

/// <summary>Where the Photon cloud is: "host:port" from PhotonServerSettings.txt beside the build; tests set another.</summary>
public static class PhotonServerSettings
{
    /// <summary>
    /// Read once, when the class is first used, as host:port from a text file beside the build.
    /// PUN's PhotonServerSettings is an asset holding the app id and region instead. If the file is
    /// missing, that first use throws a TypeInitializationException.
    /// </summary>
    public static string Address = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PhotonServerSettings.txt")).Trim();
}

public class PhotonPlayer
{
    public PhotonPlayer(int id, string nick) { ID = id; name = nick; CustomProperties = new ExitGames.Client.Photon.Hashtable(); }
    public int ID { get; internal set; }
    string name;
    public string NickName
    {
        get { return name; }
        set { name = value; if (this == PhotonNetwork.player && PhotonNetwork.connected) PhotonClient.Request(new JsonObject { ["op"] = "props", ["nick"] = value, ["props"] = new JsonObject() }); }
    }
    internal void NickNameFromCloud(string nick) { name = nick; }
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; internal set; }
    public static PhotonPlayer Find(int ID)
    {
        if (PhotonNetwork.room == null) return PhotonNetwork.player.ID == ID ? PhotonNetwork.player : null;
        return PhotonNetwork.room.players.Find(p => p.ID == ID);
    }
    /// <summary>
    /// expectedValues and webForward are ignored here, so there is no check-and-swap. In PUN, a
    /// value in expectedValues that no longer matches on the server makes the server refuse the
    /// whole change.
    /// </summary>
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet, ExitGames.Client.Photon.Hashtable expectedValues = null, bool webForward = false)
    {
        JsonObject delta = Wire.Table(propertiesToSet);
        Wire.Merge(CustomProperties, propertiesToSet);
        if (this != PhotonNetwork.player) return;
        if (PhotonNetwork.connected) PhotonClient.Request(new JsonObject { ["op"] = "props", ["nick"] = name, ["props"] = delta });
        if (PhotonNetwork.inRoom) PhotonClient.Send("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { this, propertiesToSet } });
    }
    public override string ToString() { return "#" + ID + " '" + NickName + "'"; }
}

public class RoomInfo
{
    public string Name { get; internal set; }
    public byte MaxPlayers { get; internal set; }
    internal int count;
    public virtual int PlayerCount { get { return count; } }
    internal bool open = true, visible = true;
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; internal set; } = new ExitGames.Client.Photon.Hashtable();
}

public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterId;
    public new string Name { get { return base.Name; } internal set { base.Name = value; } }
    public override int PlayerCount { get { return players.Count; } }
    public int MasterClientId { get { return masterId; } }
    /// <summary>Set by the players in the room; the cloud refuses joins to a closed room.</summary>
    public bool IsOpen { get { return open; } set { open = value; Flags(); } }
    /// <summary>An invisible room is left out of the lobby's list.</summary>
    public bool IsVisible { get { return visible; } set { visible = value; Flags(); } }
    void Flags() { if (PhotonNetwork.room == this) PhotonClient.Request(new JsonObject { ["op"] = "flags", ["open"] = open, ["visible"] = visible }); }
    /// <summary>
    /// As for players, expectedValues and webForward are ignored here. The change is never refused,
    /// as PUN's check-and-swap can refuse it.
    /// </summary>
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet, ExitGames.Client.Photon.Hashtable expectedValues = null, bool webForward = false)
    {
        JsonObject delta = Wire.Table(propertiesToSet);
        Wire.Merge(CustomProperties, propertiesToSet);
        if (PhotonNetwork.room != this) return;
        PhotonClient.Request(new JsonObject { ["op"] = "roomProps", ["props"] = delta });
        PhotonClient.Send("OnPhotonCustomRoomPropertiesChanged", new object[] { propertiesToSet });
    }
}

public struct PhotonMessageInfo
{
    public double timestamp { get; internal set; }
    public PhotonPlayer sender { get; internal set; }
}

public class PhotonStream
{
    readonly List<object> data;
    int read;
    internal PhotonStream(bool writing, List<object> data) { isWriting = writing; this.data = data; }
    public bool isWriting { get; private set; }
    public bool isReading { get { return !isWriting; } }
    internal List<object> Data { get { return data; } }
    /// <summary>
    /// Only the float overload exists here. PUN's PhotonStream also has overloads for the other
    /// serializable types, as well as SendNext and ReceiveNext.
    /// </summary>
    public void Serialize(ref float obj)
    {
        if (isWriting) data.Add(obj);
        else if (read < data.Count) obj = Convert.ToSingle(data[read++]);
    }
}

public class PhotonView : UnityEngine.MonoBehaviour
{
    internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    int id;
    internal int ownerId;
    public int viewID
    {
        get { return id; }
        set { if (id != 0) views.Remove(id); id = value; if (value != 0) views[value] = this; }
    }
    public object[] instantiationData { get; set; }
    /// <summary>As in PUN, the owner's actor number is the view id divided by 1000; 0 is a scene object, owned by the master.</summary>
    int Actor { get { return ownerId != 0 ? ownerId : id / 1000; } }
    public PhotonPlayer owner { get { return Actor == 0 ? null : PhotonPlayer.Find(Actor); } }
    public bool isMine { get { return Actor == 0 ? PhotonNetwork.isMasterClient || !PhotonNetwork.inRoom : Actor == PhotonNetwork.player.ID; } }
    public static PhotonView Find(int viewID) { PhotonView v; return views.TryGetValue(viewID, out v) && v ? v : null; }

    void OnDestroy() { if (id != 0 && views.ContainsKey(id) && views[id] == this) views.Remove(id); }

    /// <summary>As PUN: the local player's part runs at once, the rest goes through the cloud.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        // AllViaServer and AllBufferedViaServer run locally at once here, just as All does. In PUN
        // they run on this client only when the server echoes them back, in the same order as on
        // the other clients.
        bool all = target == PhotonTargets.All || target == PhotonTargets.AllBuffered || target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer;
        bool masterHere = target == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient;
        if (all || masterHere) PhotonClient.Invoke(this, methodName, parameters, PhotonNetwork.player, PhotonNetwork.time);
        if (PhotonNetwork.inRoom && !masterHere)
            PhotonClient.Request(Wire.RpcMessage(id, methodName, target, parameters));
    }
    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer == PhotonNetwork.player) PhotonClient.Invoke(this, methodName, parameters, PhotonNetwork.player, PhotonNetwork.time);
        else if (PhotonNetwork.inRoom && targetPlayer != null)
            PhotonClient.Request(new JsonObject { ["op"] = "rpc", ["view"] = id, ["method"] = methodName, ["to"] = targetPlayer.ID, ["args"] = Wire.Value(parameters), ["ts"] = PhotonNetwork.time });
    }
}

public static class PhotonNetwork
{
    public static bool connected { get; internal set; }
    public static bool insideLobby { get; internal set; }
    public static Room room { get; internal set; }
    public static bool inRoom { get { return room != null; } }
    public static PhotonPlayer player { get; internal set; } = new PhotonPlayer(-1, string.Empty);
    public static bool isMasterClient { get { return room == null || room.masterId == player.ID; } }
    public static bool isMessageQueueRunning { get; set; } = true;
    /// <summary>The cloud's clock, as PUN keeps it: the offset taken at connecting plus the local clock.</summary>
    public static double time { get { return PhotonClient.timeOffset + Time.realtimeSinceStartup; } }
    /// <summary>
    /// This stub also paces OnPhotonSerializeView by sendRate, 20 times a second by default. PUN
    /// paces serialization by the separate sendRateOnSerialize instead.
    /// </summary>
    public static int sendRate = 20;
    public static PhotonPlayer[] playerList { get { return room == null ? new[] { player } : room.players.ToArray(); } }
    public static PhotonPlayer[] otherPlayers { get { return room == null ? new PhotonPlayer[0] : room.players.FindAll(p => p != player).ToArray(); } }
    public static int countOfRooms { get; internal set; }
    public static int countOfPlayersInRooms { get; internal set; }
    public static int countOfPlayers { get; internal set; }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (PhotonClient.connection != null) { Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected."); return false; }
        try
        {
            PhotonClient.connection = new CloudConnection(PhotonServerSettings.Address, PhotonClient.inbox);
            JsonObject ack = PhotonClient.Request(new JsonObject { ["op"] = "connect", ["nick"] = player.NickName, ["props"] = Wire.Table(player.CustomProperties) });
            PhotonClient.timeOffset = (double)ack["time"] - Time.realtimeSinceStartup;
        }
        catch (SocketException e)
        {
            PhotonClient.connection = null;
            Debug.LogWarning("Photon: cannot reach the cloud at " + PhotonServerSettings.Address + ": " + e.Message);
            PhotonClient.inbox.Enqueue(new JsonObject { ["op"] = "connectFailed" });
        }
        return true;
    }
    public static bool JoinLobby()
    {
        if (!connected) return false;
        PhotonClient.Request(new JsonObject { ["op"] = "lobby" });
        return true;
    }
    public static RoomInfo[] GetRoomList() { return PhotonClient.roomList.ToArray(); }

    /// <summary>
    /// typedLobby is ignored by both methods: the cloud here has a single lobby.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) { return Create(roomName, roomOptions, false); }
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) { return Create(roomName, roomOptions, true); }
    static bool Create(string roomName, RoomOptions o, bool orJoin)
    {
        if (!connected || inRoom) return false;
        PhotonClient.Request(CreateRequest(roomName, o, orJoin));
        return true;
    }
    internal static JsonObject CreateRequest(string roomName, RoomOptions o, bool orJoin)
    {
        JsonArray keys = new JsonArray();
        foreach (string k in o.CustomRoomPropertiesForLobby ?? new string[0]) keys.Add(k);
        return new JsonObject
        {
            ["op"] = "create", ["name"] = roomName, ["max"] = (int)o.MaxPlayers, ["open"] = o.IsOpen, ["visible"] = o.IsVisible,
            ["props"] = Wire.Table(o.CustomRoomProperties ?? new ExitGames.Client.Photon.Hashtable()), ["lobbyKeys"] = keys, ["orJoin"] = orJoin,
        };
    }
    public static bool JoinRoom(string roomName)
    {
        if (!connected || inRoom) return false;
        PhotonClient.Request(new JsonObject { ["op"] = "join", ["name"] = roomName });
        return true;
    }
    public static bool LeaveRoom()
    {
        if (room == null) return false;
        PhotonClient.Request(new JsonObject { ["op"] = "leave" });
        room = null;
        player.ID = -1;
        insideLobby = false;
        PhotonClient.inbox.Enqueue(new JsonObject { ["op"] = "leftRoom" });
        return true;
    }

    public static int AllocateViewID() { return player.ID * 1000 + (++PhotonClient.lastView % 1000); }

    /// <summary>
    /// group is ignored here, while PUN uses it for interest groups.
    /// </summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!isMasterClient) return null;
        GameObject prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        if (prefab == null) { Debug.LogError("PhotonNetwork: no prefab '" + prefabName + "' in Resources"); return null; }
        int view = 100 + ++PhotonClient.lastSceneView;
        GameObject go = PhotonClient.Spawn(prefab, position, rotation, data, view);
        if (inRoom)
            PhotonClient.Request(new JsonObject
            {
                ["op"] = "inst", ["prefab"] = prefabName, ["view"] = view, ["data"] = Wire.Value(data),
                ["pos"] = new JsonArray(position.x, position.y, position.z), ["rot"] = new JsonArray(rotation.x, rotation.y, rotation.z, rotation.w),
            });
        return go;
    }
}

/// <summary>The game's connection to the cloud and the dispatch of what it sends.</summary>
internal static class PhotonClient
{
    internal static CloudConnection connection;
    internal static readonly Queue<JsonObject> inbox = new Queue<JsonObject>();
    internal static readonly List<RoomInfo> roomList = new List<RoomInfo>();
    internal static double timeOffset;
    internal static int lastView, lastSceneView;
    static float lastSend;

    static PhotonClient()
    {
        PlayerLoop.FrameHook += Frame;
        PlayerLoop.ResetHook += Reset;
    }

    /// <summary>A new process: the connection closes (the cloud lets the player go) and every state is new.</summary>
    internal static void Reset()
    {
        if (connection != null) connection.Close();
        connection = null;
        inbox.Clear(); roomList.Clear(); PhotonView.views.Clear();
        timeOffset = 0; lastView = 0; lastSceneView = 0; lastSend = 0;
        PhotonNetwork.connected = false; PhotonNetwork.insideLobby = false; PhotonNetwork.room = null;
        PhotonNetwork.player = new PhotonPlayer(-1, string.Empty);
        PhotonNetwork.isMessageQueueRunning = true;
        PhotonNetwork.countOfRooms = PhotonNetwork.countOfPlayers = PhotonNetwork.countOfPlayersInRooms = 0;
    }

    internal static JsonObject Request(JsonObject m)
    {
        try { return connection.Request(m); }
        catch (IOException) { Lost(); return new JsonObject(); }
    }

    static void Lost()
    {
        Debug.LogWarning("Photon: the connection to the cloud was lost");
        connection = null;
        PhotonNetwork.connected = false; PhotonNetwork.insideLobby = false; PhotonNetwork.room = null;
        // The callback is broadcast with no DisconnectCause, though PUN's OnConnectionFail takes
        // one.
        Send("OnConnectionFail", null);
    }

    internal static void Send(string msg, object[] args) { PlayerLoop.Broadcast(msg, args ?? new object[0]); }

    static void Frame()
    {
        if (connection != null)
        {
            try { connection.Poll(); }
            catch (IOException) { Lost(); }
        }
        while (PhotonNetwork.isMessageQueueRunning && inbox.Count > 0) Dispatch(inbox.Dequeue());
        if (PhotonNetwork.inRoom && Time.time - lastSend >= 1f / PhotonNetwork.sendRate)
        {
            lastSend = Time.time;
            Serialize();
        }
    }

    static void Dispatch(JsonObject m)
    {
        Room r = PhotonNetwork.room;
        switch ((string)m["op"])
        {
            case "connectFailed":
                // The callback is broadcast with no DisconnectCause, though PUN's
                // OnFailedToConnectToPhoton takes one.
                Send("OnFailedToConnectToPhoton", null);
                break;
            case "connected":
                PhotonNetwork.connected = true;
                Send("OnConnectedToPhoton", null);
                // Here both callbacks always come and the lobby is always joined. PUN calls
                // OnConnectedToMaster only when autoJoinLobby is false; otherwise it joins the
                // lobby itself and calls OnJoinedLobby.
                Send("OnConnectedToMaster", null);
                PhotonNetwork.JoinLobby();
                break;
            case "inLobby":
                PhotonNetwork.insideLobby = true;
                Send("OnJoinedLobby", null);
                break;
            case "rooms":
                roomList.Clear();
                foreach (JsonNode n in (JsonArray)m["rooms"])
                    roomList.Add(new RoomInfo { Name = (string)n["name"], MaxPlayers = (byte)(int)n["max"], count = (int)n["count"], open = (bool)n["open"], CustomProperties = Wire.ReadTable(n["props"]) });
                PhotonNetwork.countOfRooms = (int)m["count"];
                PhotonNetwork.countOfPlayers = (int)m["players"];
                PhotonNetwork.countOfPlayersInRooms = (int)m["inRooms"];
                Send("OnReceivedRoomListUpdate", null);
                break;
            case "leftRoom":
                Send("OnLeftRoom", null);
                // The lobby is joined again whatever autoJoinLobby would say. PUN returns to the
                // master server after leaving and calls OnConnectedToMaster instead of joining
                // when autoJoinLobby is false.
                PhotonNetwork.JoinLobby();
                break;
            case "failed":
                Send((string)m["kind"] == "create" ? "OnPhotonCreateRoomFailed" : "OnPhotonJoinRoomFailed", new object[] { new object[] { (short)(int)m["code"], (string)m["message"] } });
                break;
            case "joined":
                r = new Room { Name = (string)m["name"], MaxPlayers = (byte)(int)m["max"], CustomProperties = Wire.ReadTable(m["props"]) };
                r.open = (bool)m["open"]; r.visible = (bool)m["visible"]; r.masterId = (int)m["master"];
                PhotonNetwork.player.ID = (int)m["actor"];
                foreach (JsonNode n in (JsonArray)m["players"])
                    r.players.Add((int)n["id"] == PhotonNetwork.player.ID ? PhotonNetwork.player : Player(n));
                PhotonNetwork.room = r;
                PhotonNetwork.insideLobby = false;
                if ((bool)m["created"]) Send("OnCreatedRoom", null);
                Send("OnJoinedRoom", null);
                break;
        }
        if (r == null) return;
        switch ((string)m["op"])
        {
            case "entered":
                PhotonPlayer p = Player(m["player"]);
                r.players.Add(p);
                Send("OnPhotonPlayerConnected", new object[] { p });
                break;
            case "left":
                p = PhotonPlayer.Find((int)m["id"]);
                r.players.Remove(p);
                int master = r.masterId;
                r.masterId = (int)m["master"];
                if (master != r.masterId) Send("OnMasterClientSwitched", new object[] { PhotonPlayer.Find(r.masterId) });
                Send("OnPhotonPlayerDisconnected", new object[] { p });
                break;
            case "props":
                p = PhotonPlayer.Find((int)m["id"]);
                if (p == null) break;
                ExitGames.Client.Photon.Hashtable changed = Wire.ReadTable(m["props"]);
                p.NickNameFromCloud((string)m["nick"]);
                Wire.Merge(p.CustomProperties, changed);
                Send("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { p, changed } });
                break;
            case "roomProps":
                changed = Wire.ReadTable(m["props"]);
                Wire.Merge(r.CustomProperties, changed);
                Send("OnPhotonCustomRoomPropertiesChanged", new object[] { changed });
                break;
            case "flags":
                r.open = (bool)m["open"]; r.visible = (bool)m["visible"];
                break;
            case "rpc":
                PhotonView view = PhotonView.Find((int)m["view"]);
                if (view == null) { Debug.LogWarning("Received RPC \"" + m["method"] + "\" for viewID " + m["view"] + " but this PhotonView does not exist!"); break; }
                Invoke(view, (string)m["method"], (object[])Wire.Read(m["args"]), PhotonPlayer.Find((int)m["sender"]), (double)m["ts"]);
                break;
            case "inst":
                GameObject prefab = Resources.Load((string)m["prefab"], typeof(GameObject)) as GameObject;
                int id = (int)m["view"];
                lastSceneView = Math.Max(lastSceneView, id - 100);
                JsonArray pos = (JsonArray)m["pos"], rot = (JsonArray)m["rot"];
                Spawn(prefab, new Vector3((float)pos[0], (float)pos[1], (float)pos[2]), new Quaternion((float)rot[0], (float)rot[1], (float)rot[2], (float)rot[3]), (object[])Wire.Read(m["data"]), id);
                break;
            case "ser":
                view = PhotonView.Find((int)m["view"]);
                if (view == null || view.isMine) break;
                PhotonMessageInfo info = new PhotonMessageInfo { timestamp = (double)m["ts"], sender = PhotonPlayer.Find((int)m["sender"]) };
                foreach (UnityEngine.MonoBehaviour c in view.GetComponents<UnityEngine.MonoBehaviour>())
                    if (PlayerLoop.Method(c.GetType(), "OnPhotonSerializeView") != null && c.isActiveAndEnabled)
                        PlayerLoop.Call(c, "OnPhotonSerializeView", new object[] { new PhotonStream(false, new List<object>((object[])Wire.Read(m["values"]))), info });
                break;
        }
    }

    static PhotonPlayer Player(JsonNode n)
    {
        PhotonPlayer p = new PhotonPlayer((int)n["id"], (string)n["nick"]);
        p.CustomProperties = Wire.ReadTable(n["props"]);
        return p;
    }

    internal static void Invoke(PhotonView view, string method, object[] args, PhotonPlayer sender, double timestamp)
    {
        if (!view) return;
        foreach (UnityEngine.MonoBehaviour m in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            System.Reflection.MethodInfo mi = PlayerLoop.Method(m.GetType(), method);
            if (mi == null) continue;
            object[] a = args ?? new object[0];
            System.Reflection.ParameterInfo[] ps = mi.GetParameters();
            if (ps.Length == a.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo))
            {
                object[] b = new object[a.Length + 1];
                a.CopyTo(b, 0);
                b[a.Length] = new PhotonMessageInfo { timestamp = timestamp, sender = sender };
                a = b;
            }
            PlayerLoop.Call(m, method, a);
        }
    }

    internal static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot, object[] data, int view)
    {
        GameObject go = null;
        PlayerLoop.Build(() =>
        {
            go = (GameObject)UnityEngine.Object.Instantiate(prefab, pos, rot, null);
            go.name = prefab.name + "(Clone)";
            foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true))
            {
                v.viewID = view;
                v.instantiationData = data;
            }
        });
        return go;
    }

    /// <summary>Each own view's OnPhotonSerializeView writes its state, which goes to the other players.</summary>
    static void Serialize()
    {
        foreach (KeyValuePair<int, PhotonView> kv in new List<KeyValuePair<int, PhotonView>>(PhotonView.views))
        {
            PhotonView v = kv.Value;
            if (!v || !v.isActiveAndEnabled || !v.isMine) continue;
            foreach (UnityEngine.MonoBehaviour m in v.GetComponents<UnityEngine.MonoBehaviour>())
            {
                if (PlayerLoop.Method(m.GetType(), "OnPhotonSerializeView") == null || !m.isActiveAndEnabled) continue;
                PhotonStream stream = new PhotonStream(true, new List<object>());
                PlayerLoop.Call(m, "OnPhotonSerializeView", new object[] { stream, new PhotonMessageInfo { timestamp = PhotonNetwork.time, sender = PhotonNetwork.player } });
                if (PhotonNetwork.inRoom) Request(Wire.SerializeMessage(v.viewID, stream.Data.ToArray()));
            }
        }
    }
}

/// <summary>One connection to the cloud: a JSON object a line; a request returns the cloud's acknowledgement, and what came before it waits in the inbox.</summary>
internal class CloudConnection
{
    readonly TcpClient tcp;
    readonly NetworkStream stream;
    readonly Queue<JsonObject> inbox;
    readonly byte[] chunk = new byte[65536];
    readonly Decoder decoder = Encoding.UTF8.GetDecoder();
    readonly StringBuilder text = new StringBuilder();

    internal CloudConnection(string address, Queue<JsonObject> inbox)
    {
        string[] hp = address.Split(':');
        tcp = new TcpClient();
        tcp.Connect(hp[0], int.Parse(hp[1]));
        tcp.NoDelay = true;
        stream = tcp.GetStream();
        this.inbox = inbox;
    }

    internal JsonObject Request(JsonObject m)
    {
        byte[] line = Encoding.UTF8.GetBytes(m.ToJsonString() + "\n");
        stream.Write(line, 0, line.Length);
        while (true)
        {
            JsonObject r = Next();
            if (r == null) { Fill(); continue; }
            if ((string)r["op"] == "ack") return r;
            inbox.Enqueue(r);
        }
    }

    /// <summary>Takes in what has arrived, without waiting.</summary>
    internal void Poll()
    {
        while (stream.DataAvailable) Fill();
        JsonObject r;
        while ((r = Next()) != null) inbox.Enqueue(r);
    }

    void Fill()
    {
        int n = stream.Read(chunk, 0, chunk.Length);
        if (n == 0) throw new IOException("the cloud closed the connection");
        char[] chars = new char[decoder.GetCharCount(chunk, 0, n)];
        decoder.GetChars(chunk, 0, n, chars, 0);
        text.Append(chars);
    }

    JsonObject Next()
    {
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] != '\n') continue;
            string line = text.ToString(0, i);
            text.Remove(0, i + 1);
            return (JsonObject)JsonNode.Parse(line);
        }
        return null;
    }

    internal void Close() { tcp.Close(); }
}

/// <summary>
/// How values travel: a string or bool as itself, an int, float or double tagged with its type
/// (the game unboxes them as the type it sent), an object[] and a Hashtable (string keys) nested.
/// </summary>
internal static class Wire
{
    internal static JsonNode Value(object v)
    {
        if (v == null) return null;
        if (v is string) return JsonValue.Create((string)v);
        if (v is bool) return JsonValue.Create((bool)v);
        if (v is int) return new JsonObject { ["i"] = (int)v };
        if (v is float) return new JsonObject { ["f"] = (float)v };
        if (v is double) return new JsonObject { ["d"] = (double)v };
        if (v is object[])
        {
            JsonArray a = new JsonArray();
            foreach (object x in (object[])v) a.Add(Value(x));
            return new JsonObject { ["a"] = a };
        }
        if (v is ExitGames.Client.Photon.Hashtable) return new JsonObject { ["h"] = Table((ExitGames.Client.Photon.Hashtable)v) };
        throw new ArgumentException("Photon cannot serialize a " + v.GetType().Name);
    }

    internal static JsonObject Table(ExitGames.Client.Photon.Hashtable h)
    {
        JsonObject o = new JsonObject();
        foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(h)) o[kv.Key.ToString()] = Value(kv.Value);
        return o;
    }

    internal static object Read(JsonNode n)
    {
        if (n == null) return null;
        if (n is JsonValue) { string s; return ((JsonValue)n).TryGetValue(out s) ? (object)s : (bool)n; }
        JsonObject o = (JsonObject)n;
        if (o.ContainsKey("i")) return (int)o["i"];
        if (o.ContainsKey("f")) return (float)o["f"];
        if (o.ContainsKey("d")) return (double)o["d"];
        if (o.ContainsKey("h")) return ReadTable(o["h"]);
        JsonArray a = (JsonArray)o["a"];
        object[] r = new object[a.Count];
        for (int i = 0; i < r.Length; i++) r[i] = Read(a[i]);
        return r;
    }

    internal static ExitGames.Client.Photon.Hashtable ReadTable(JsonNode n)
    {
        ExitGames.Client.Photon.Hashtable h = new ExitGames.Client.Photon.Hashtable();
        foreach (KeyValuePair<string, JsonNode> kv in (JsonObject)n) h[kv.Key] = Read(kv.Value);
        return h;
    }

    /// <summary>An RPC sent to a group of players, stamped with the sender's clock.</summary>
    internal static JsonObject RpcMessage(int view, string method, PhotonTargets target, object[] args)
    {
        return new JsonObject { ["op"] = "rpc", ["view"] = view, ["method"] = method, ["target"] = target.ToString(), ["args"] = Value(args), ["ts"] = PhotonNetwork.time };
    }

    /// <summary>The state a view's owner serialized, stamped with the sender's clock.</summary>
    internal static JsonObject SerializeMessage(int view, object[] values)
    {
        return new JsonObject { ["op"] = "ser", ["view"] = view, ["values"] = Value(values), ["ts"] = PhotonNetwork.time };
    }

    /// <summary>Merges changed properties in, as PUN does: a null value removes its key.</summary>
    internal static void Merge(ExitGames.Client.Photon.Hashtable into, ExitGames.Client.Photon.Hashtable changed)
    {
        foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(changed))
        {
            if (kv.Value == null) into.Remove(kv.Key);
            else into[kv.Key] = kv.Value;
        }
    }
}

/// <summary>A remote player scripted by tests and the host's `peer` command: a connection of its own to the cloud, with no game behind it.</summary>
public class ScriptedPeer
{
    readonly Queue<JsonObject> inbox = new Queue<JsonObject>();
    readonly CloudConnection connection;
    public readonly ExitGames.Client.Photon.Hashtable Properties;
    public int ID { get; private set; }
    /// <summary>The RPCs that reached this player, "method arg,arg,...".</summary>
    public readonly List<string> Received = new List<string>();

    public ScriptedPeer(string nick, ExitGames.Client.Photon.Hashtable props)
    {
        Properties = props;
        connection = new CloudConnection(PhotonServerSettings.Address, inbox);
        connection.Request(new JsonObject { ["op"] = "connect", ["nick"] = nick, ["props"] = Wire.Table(props) });
    }

    public void Create(string roomName, RoomOptions o) { Request(PhotonNetwork.CreateRequest(roomName, o, false)); }
    public void Join(string roomName) { Request(new JsonObject { ["op"] = "join", ["name"] = roomName }); }
    public void Leave() { Request(new JsonObject { ["op"] = "leave" }); }
    public void SetOpen(bool open) { Request(new JsonObject { ["op"] = "flags", ["open"] = open }); }
    public void Rpc(int view, string method, PhotonTargets target, params object[] args)
    {
        Request(Wire.RpcMessage(view, method, target, args));
    }
    /// <summary>Sends the state the view's owner serializes (read by the others' OnPhotonSerializeView).</summary>
    public void Serialize(int view, params object[] values)
    {
        Request(Wire.SerializeMessage(view, values));
    }
    public void Close() { connection.Close(); }

    void Request(JsonObject m) { connection.Request(m); Read(); }

    /// <summary>Takes in what reached this player: its actor number on joining, the RPCs sent to it.</summary>
    public void Read()
    {
        connection.Poll();
        while (inbox.Count > 0)
        {
            JsonObject m = inbox.Dequeue();
            if ((string)m["op"] == "joined") ID = (int)m["actor"];
            if ((string)m["op"] == "rpc")
                Received.Add(m["method"] + " " + string.Join(",", Array.ConvertAll((object[])Wire.Read(m["args"]), a => a == null ? "null" : Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture))));
        }
    }
}
