// Stand-in for Photon PUN classic 1.x and its cloud (PhotonNetwork, PhotonView, PhotonPlayer, Room,
// Photon.MonoBehaviour, ExitGames.Client.Photon.Hashtable): one in-process cloud. The local client
// is one player; remote players are simulated through PhotonCloud (tests and the host's `peer`).
// PUN's callbacks and RPCs reach MonoBehaviours by method name, as PUN sends them.
using System;
using System.Collections.Generic;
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

public class PhotonPlayer
{
    public PhotonPlayer(int id, string nick) { ID = id; NickName = nick; CustomProperties = new ExitGames.Client.Photon.Hashtable(); }
    public int ID { get; private set; }
    public string NickName { get; set; }
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; internal set; }
    public static PhotonPlayer Find(int ID)
    {
        if (PhotonNetwork.room == null) return PhotonNetwork.player.ID == ID ? PhotonNetwork.player : null;
        return PhotonNetwork.room.players.Find(p => p.ID == ID);
    }
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet, ExitGames.Client.Photon.Hashtable expectedValues = null, bool webForward = false)
    {
        foreach (KeyValuePair<object, object> kv in propertiesToSet) CustomProperties[kv.Key] = kv.Value;
        if (PhotonNetwork.room != null && PhotonNetwork.room.players.Contains(this))
            PhotonCloud.Send("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { this, propertiesToSet } });
    }
    public override string ToString() { return "#" + ID + " '" + NickName + "'"; }
}

public class RoomInfo
{
    public string Name { get; internal set; }
    public byte MaxPlayers { get; internal set; }
    public virtual int PlayerCount { get { return players.Count; } }
    public bool IsOpen { get; set; } = true;
    public bool IsVisible { get; set; } = true;
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; internal set; } = new ExitGames.Client.Photon.Hashtable();
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterId;
}

public class Room : RoomInfo
{
    public new string Name { get { return base.Name; } internal set { base.Name = value; } }
    public int MasterClientId { get { return masterId; } }
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet, ExitGames.Client.Photon.Hashtable expectedValues = null, bool webForward = false)
    {
        foreach (KeyValuePair<object, object> kv in propertiesToSet) CustomProperties[kv.Key] = kv.Value;
        if (PhotonNetwork.room == this) PhotonCloud.Send("OnPhotonCustomRoomPropertiesChanged", new object[] { propertiesToSet });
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

    public void RPC(string methodName, PhotonTargets target, params object[] parameters) { PhotonCloud.Rpc(this, methodName, target, null, PhotonNetwork.player, parameters); }
    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters) { PhotonCloud.Rpc(this, methodName, PhotonTargets.All, targetPlayer, PhotonNetwork.player, parameters); }
}

public static class PhotonNetwork
{
    public static bool connected { get; internal set; }
    public static bool insideLobby { get; internal set; }
    public static Room room { get; internal set; }
    public static bool inRoom { get { return room != null; } }
    public static PhotonPlayer player { get; internal set; } = new PhotonPlayer(1, string.Empty);
    public static bool isMasterClient { get { return room == null || room.masterId == player.ID; } }
    public static bool isMessageQueueRunning { get; set; } = true;
    public static double time { get { return Time.time; } }
    public static int sendRate = 20;
    public static PhotonPlayer[] playerList { get { return room == null ? new[] { player } : room.players.ToArray(); } }
    public static PhotonPlayer[] otherPlayers { get { return room == null ? new PhotonPlayer[0] : room.players.FindAll(p => p != player).ToArray(); } }
    public static int countOfRooms { get { return PhotonCloud.rooms.Count; } }
    public static int countOfPlayersInRooms { get { int n = 0; foreach (Room r in PhotonCloud.rooms) n += r.PlayerCount; return n; } }
    public static int countOfPlayers { get { return countOfPlayersInRooms + (inRoom ? 0 : connected ? 1 : 0); } }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        PhotonCloud.Later(() =>
        {
            connected = true;
            PhotonCloud.Send("OnConnectedToPhoton", null);
            PhotonCloud.Send("OnConnectedToMaster", null);
            JoinLobby();
        });
        return true;
    }
    public static bool JoinLobby()
    {
        if (!connected) return false;
        PhotonCloud.Later(() =>
        {
            insideLobby = true;
            PhotonCloud.Send("OnJoinedLobby", null);
            PhotonCloud.Send("OnReceivedRoomListUpdate", null);
        });
        return true;
    }
    public static RoomInfo[] GetRoomList() { return PhotonCloud.rooms.FindAll(r => r.IsVisible).ToArray(); }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connected || inRoom) return false;
        PhotonCloud.Later(() =>
        {
            if (PhotonCloud.Find(roomName) != null) { PhotonCloud.Send("OnPhotonCreateRoomFailed", new object[] { new object[] { (short)32766, "A game with the specified id already exist." } }); return; }
            Room r = PhotonCloud.Make(roomName, roomOptions, player);
            PhotonCloud.Enter(r, true);
        });
        return true;
    }
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connected || inRoom) return false;
        PhotonCloud.Later(() =>
        {
            Room r = PhotonCloud.Find(roomName);
            if (r == null) { PhotonCloud.Enter(PhotonCloud.Make(roomName, roomOptions, player), true); return; }
            PhotonCloud.TryJoin(r, roomName);
        });
        return true;
    }
    public static bool JoinRoom(string roomName)
    {
        if (!connected || inRoom) return false;
        PhotonCloud.Later(() => PhotonCloud.TryJoin(PhotonCloud.Find(roomName), roomName));
        return true;
    }
    public static bool LeaveRoom()
    {
        if (room == null) return false;
        Room r = room;
        PhotonCloud.Remove(r, player);
        room = null;
        insideLobby = false;
        PhotonCloud.Later(() =>
        {
            PhotonCloud.Send("OnLeftRoom", null);
            JoinLobby();
        });
        return true;
    }

    public static int AllocateViewID() { return player.ID * 1000 + (++PhotonCloud.lastView % 1000); }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!isMasterClient) return null;
        GameObject prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        if (prefab == null) { Debug.LogError("PhotonNetwork: no prefab '" + prefabName + "' in Resources"); return null; }
        return PhotonCloud.Spawn(prefab, prefabName, position, rotation, data, 0, true);
    }
}

/// <summary>The cloud itself: rooms, delivery, serialization and the simulated remote players.</summary>
public static class PhotonCloud
{
    internal static readonly List<Room> rooms = new List<Room>();
    internal static int lastView, lastSceneView, nextPlayer = 2;
    static readonly List<Action> queue = new List<Action>();
    static float lastSend;
    /// <summary>State the remote players last sent for each view id (OnPhotonSerializeView reads it).</summary>
    static readonly Dictionary<int, List<object>> remoteState = new Dictionary<int, List<object>>();
    /// <summary>RPCs that went to remote players: "target method args".</summary>
    public static readonly List<string> RemoteRpcs = new List<string>();

    static PhotonCloud()
    {
        PlayerLoop.FrameHook += Frame;
        PlayerLoop.ResetHook += Reset;
    }

    public static void Reset()
    {
        rooms.Clear(); queue.Clear(); remoteState.Clear(); RemoteRpcs.Clear();
        PhotonView.views.Clear();
        lastView = 0; lastSceneView = 0; nextPlayer = 2; lastSend = 0;
        PhotonNetwork.connected = false; PhotonNetwork.insideLobby = false; PhotonNetwork.room = null;
        PhotonNetwork.player = new PhotonPlayer(1, string.Empty);
        PhotonNetwork.isMessageQueueRunning = true;
    }

    internal static void Later(Action a) { queue.Add(a); }

    static void Frame()
    {
        if (!PhotonNetwork.isMessageQueueRunning) return;
        while (queue.Count > 0)
        {
            Action[] q = queue.ToArray();
            queue.Clear();
            foreach (Action a in q) a();
        }
        if (PhotonNetwork.inRoom && Time.time - lastSend >= 1f / PhotonNetwork.sendRate)
        {
            lastSend = Time.time;
            Serialize();
        }
    }

    internal static void Send(string msg, object[] args) { PlayerLoop.Broadcast(msg, args ?? new object[0]); }

    internal static Room Find(string name) { return rooms.Find(r => r.Name == name); }

    internal static Room Make(string name, RoomOptions o, PhotonPlayer creator)
    {
        Room r = new Room { Name = string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString("N").Substring(0, 8) : name, MaxPlayers = o.MaxPlayers };
        r.IsOpen = o.IsOpen; r.IsVisible = o.IsVisible;
        if (o.CustomRoomProperties != null) foreach (KeyValuePair<object, object> kv in o.CustomRoomProperties) r.CustomProperties[kv.Key] = kv.Value;
        r.masterId = creator.ID;
        rooms.Add(r);
        return r;
    }

    internal static void TryJoin(Room r, string name)
    {
        if (r == null || !r.IsOpen || (r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers))
        {
            Send("OnPhotonJoinRoomFailed", new object[] { new object[] { (short)(r == null ? 32758 : 32765), r == null ? "Game does not exist" : "Game full or closed" } });
            return;
        }
        Enter(r, false);
    }

    internal static void Enter(Room r, bool created)
    {
        r.players.Add(PhotonNetwork.player);
        if (r.masterId == 0) r.masterId = PhotonNetwork.player.ID;
        PhotonNetwork.room = r;
        PhotonNetwork.insideLobby = false;
        if (created) Send("OnCreatedRoom", null);
        Send("OnJoinedRoom", null);
    }

    internal static void Remove(Room r, PhotonPlayer p)
    {
        r.players.Remove(p);
        if (r.players.Count == 0) { rooms.Remove(r); return; }
        if (r.masterId == p.ID)
        {
            r.masterId = r.players[0].ID;
            if (PhotonNetwork.room == r && p != PhotonNetwork.player) Send("OnMasterClientSwitched", new object[] { r.players[0] });
        }
    }

    internal static void Rpc(PhotonView view, string method, PhotonTargets target, PhotonPlayer one, PhotonPlayer sender, object[] args)
    {
        bool toLocal = one != null ? one == PhotonNetwork.player
            : target == PhotonTargets.All || target == PhotonTargets.AllBuffered || target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer
              || (target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered) && sender != PhotonNetwork.player
              || target == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient;
        if (sender == PhotonNetwork.player && PhotonNetwork.inRoom && (one == null ? target != PhotonTargets.MasterClient || !PhotonNetwork.isMasterClient : one != PhotonNetwork.player))
            RemoteRpcs.Add((one != null ? one.ID.ToString() : target.ToString()) + " " + method + " " + string.Join(",", Array.ConvertAll(args ?? new object[0], a => a == null ? "null" : a.ToString())));
        if (toLocal) Invoke(view, method, args, sender);
    }

    static void Invoke(PhotonView view, string method, object[] args, PhotonPlayer sender)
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
                b[a.Length] = new PhotonMessageInfo { timestamp = PhotonNetwork.time, sender = sender };
                a = b;
            }
            PlayerLoop.Call(m, method, a);
        }
    }

    internal static GameObject Spawn(GameObject prefab, string name, Vector3 pos, Quaternion rot, object[] data, int owner, bool local)
    {
        GameObject go = null;
        PlayerLoop.Build(() =>
        {
            go = (GameObject)UnityEngine.Object.Instantiate(prefab, pos, rot, null);
            go.name = prefab.name + "(Clone)";
            foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true))
            {
                v.viewID = owner == 0 ? 100 + ++lastSceneView : owner * 1000 + ++lastView % 1000;
                v.instantiationData = data;
                v.ownerId = owner;
            }
        });
        return go;
    }

    static void Serialize()
    {
        foreach (KeyValuePair<int, PhotonView> kv in new List<KeyValuePair<int, PhotonView>>(PhotonView.views))
        {
            PhotonView v = kv.Value;
            if (!v || !v.isActiveAndEnabled) continue;
            foreach (UnityEngine.MonoBehaviour m in v.GetComponents<UnityEngine.MonoBehaviour>())
            {
                if (PlayerLoop.Method(m.GetType(), "OnPhotonSerializeView") == null || !m.isActiveAndEnabled) continue;
                PhotonMessageInfo info = new PhotonMessageInfo { timestamp = PhotonNetwork.time, sender = v.owner };
                if (v.isMine)
                {
                    PlayerLoop.Call(m, "OnPhotonSerializeView", new object[] { new PhotonStream(true, new List<object>()), info });
                }
                else
                {
                    List<object> d;
                    if (remoteState.TryGetValue(v.viewID, out d))
                        PlayerLoop.Call(m, "OnPhotonSerializeView", new object[] { new PhotonStream(false, d), info });
                }
            }
        }
    }

    // ---- simulated remote players (tests and the host's `peer` command) ----

    /// <summary>A remote player connects to the cloud and creates a room of its own.</summary>
    public static PhotonPlayer PeerCreateRoom(string nick, string roomName, RoomOptions options, ExitGames.Client.Photon.Hashtable props = null)
    {
        PhotonPlayer p = new PhotonPlayer(nextPlayer++, nick);
        if (props != null) foreach (KeyValuePair<object, object> kv in props) p.CustomProperties[kv.Key] = kv.Value;
        Room r = Make(roomName, options, p);
        r.players.Add(p);
        if (PhotonNetwork.insideLobby) Later(() => Send("OnReceivedRoomListUpdate", null));
        return p;
    }

    /// <summary>A remote player (with the game's player properties) joins the room the local client is in.</summary>
    public static PhotonPlayer PeerJoin(string nick, ExitGames.Client.Photon.Hashtable props = null)
    {
        Room r = PhotonNetwork.room;
        PhotonPlayer p = new PhotonPlayer(nextPlayer++, nick);
        if (props != null) foreach (KeyValuePair<object, object> kv in props) p.CustomProperties[kv.Key] = kv.Value;
        r.players.Add(p);
        Later(() => Send("OnPhotonPlayerConnected", new object[] { p }));
        return p;
    }

    /// <summary>A remote player leaves the room the local client is in.</summary>
    public static void PeerLeave(PhotonPlayer p)
    {
        Room r = PhotonNetwork.room;
        if (r == null || !r.players.Contains(p)) return;
        Remove(r, p);
        Later(() => Send("OnPhotonPlayerDisconnected", new object[] { p }));
    }

    /// <summary>A remote player sends an RPC on a view.</summary>
    public static void PeerRpc(PhotonPlayer sender, int viewId, string method, PhotonTargets target, params object[] args)
    {
        PhotonView v = PhotonView.Find(viewId);
        Later(() => Rpc(v, method, target, null, sender, args));
    }

    /// <summary>A remote player instantiates an object it owns (its car), seen by the local client.</summary>
    public static GameObject PeerInstantiate(PhotonPlayer owner, GameObject prefab, Vector3 pos, Quaternion rot, object[] data)
    {
        return Spawn(prefab, prefab.name, pos, rot, data, owner.ID, false);
    }

    /// <summary>A remote player sends the state its view serializes (read by OnPhotonSerializeView).</summary>
    public static void PeerSendState(int viewId, params object[] values) { remoteState[viewId] = new List<object>(values); }
}
