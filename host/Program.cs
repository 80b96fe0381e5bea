// The host: does the engine's part for the game. It registers the scene builders, loads the first
// scene and runs frames, taking the player's input as commands, one a line, from a script file
// given as its argument or from standard input. Debug output goes to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class GameHost
    {
        /// <summary>Starts the game as a new process would, with its prefs under dataPath.</summary>
        public static void Start(string dataPath)
        {
            PlayerLoop.Reset();
            Application.persistentDataPath = dataPath;
            Scenes.Register();
            foreach (ScriptedPeer p in peers.Values) p.Close();
            peers.Clear();
            PlayerLoop.LoadSceneNow("scene_First");
        }

        /// <summary>Runs one command; returns false once the game has quit.</summary>
        public static bool Exec(string line)
        {
            string[] a = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#")) return true;
            switch (a[0])
            {
                case "wait":
                    for (int i = 0; i < (a.Length > 1 ? int.Parse(a[1]) : 1) && !Application.QuitRequested; i++) { PlayerLoop.Frame(); Pace(); }
                    break;
                case "click":
                    Button b = Find(a[1])?.GetComponent<Button>();
                    if (b == null || !b.Click()) Say("cannot click " + a[1]);
                    else PlayerLoop.Frame();
                    break;
                case "call":
                    Call(a[1], a[2], a.Length > 3 ? a[3] : null);
                    PlayerLoop.Frame();
                    break;
                case "toggle":
                    Find(a[1]).GetComponent<Toggle>().isOn = a[2] == "on";
                    PlayerLoop.Frame();
                    break;
                case "slide":
                    Find(a[1]).GetComponent<Slider>().value = float.Parse(a[2], CultureInfo.InvariantCulture);
                    PlayerLoop.Frame();
                    break;
                case "type":
                    string[] typed = line.Trim().Split(' ', 3);
                    Find(a[1]).GetComponent<InputField>().text = typed.Length > 2 ? typed[2] : string.Empty;
                    break;
                case "gallery":
                    NativeGallery.NextPick = line.Trim().Split(' ', 2)[1];
                    break;
                case "choose":
                    Find(a[1]).GetComponent<Dropdown>().value = int.Parse(a[2]);
                    PlayerLoop.Frame();
                    break;
                case "key":
                    Input.Release((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true));
                    PlayerLoop.Frame();
                    break;
                case "mouse":
                    Input.mousePosition = new Vector3(Screen.width / 2f, float.Parse(a[1], CultureInfo.InvariantCulture), 0);
                    break;
                case "tilt":
                    Input.acceleration = new Vector3(float.Parse(a[1], CultureInfo.InvariantCulture), 0, 0);
                    break;
                case "print":
                    Say(a[1] + ": " + Print(a[1]));
                    break;
                case "peer":
                    Peer(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    PlayerLoop.Frame();
                    break;
                case "quit":
                    Quit();
                    return false;
                default:
                    Say("unknown command: " + line);
                    break;
            }
            if (Application.QuitRequested) { Quit(); return false; }
            return true;
        }

        /// <summary>The engine quits: OnApplicationQuit reaches every live script.</summary>
        public static void Quit()
        {
            PlayerLoop.SendApplicationMessage("OnApplicationQuit", false);
        }

        /// <summary>What `print` shows: a Text's or input's text, a sound's clip and state, a light's on/off, else whether the object is active.</summary>
        public static string Print(string name)
        {
            GameObject g = Find(name);
            if (g == null) return "(none)";
            if (g.GetComponent<Text>() != null) return g.GetComponent<Text>().text;
            if (g.GetComponent<InputField>() != null) return g.GetComponent<InputField>().text;
            AudioSource audio = g.GetComponent<AudioSource>();
            if (audio != null) return (audio.clip != null ? audio.clip.name : "no clip") + (audio.isPlaying ? " playing" : " stopped") + (audio.mute ? ", muted" : "") + ", volume " + audio.volume.ToString(CultureInfo.InvariantCulture);
            if (g.GetComponent<Light>() != null) return g.GetComponent<Light>().isActiveAndEnabled ? "on" : "off";
            if (g.activeInHierarchy && g.transform.childCount > 0 && g.GetComponentsInChildren<Text>().Length > 0)
            {
                // A list (the results rows): each child's texts on a line of its own.
                List<string> lines = new List<string>();
                foreach (Transform child in g.transform)
                    lines.Add(string.Join(" | ", Array.ConvertAll(child.GetComponentsInChildren<Text>(), t => t.text)));
                return "\n  " + string.Join("\n  ", lines);
            }
            return g.activeInHierarchy ? "active" : "inactive";
        }

        public static GameObject Find(string name)
        {
            // "NAME:N" picks the N-th object of that name (0 the first), as in a list of items.
            int colon = name.LastIndexOf(':');
            int nth;
            GameObject g = colon > 0 && int.TryParse(name.Substring(colon + 1), out nth) ? PlayerLoop.FindAny(name.Substring(0, colon), nth) : PlayerLoop.FindAny(name);
            if (g == null) Say("no object " + name);
            return g;
        }

        /// <summary>What a control wired in the scene calls: Component.Method with one optional argument.</summary>
        static void Call(string name, string target, string arg)
        {
            GameObject g = Find(name);
            string[] cm = target.Split('.');
            Component c = null;
            foreach (Component x in g.GetComponents<Component>()) if (x.GetType().Name == cm[0]) c = x;
            if (c == null) { Say("no " + cm[0] + " on " + name); return; }
            MethodInfo m = null;
            foreach (MethodInfo x in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (x.Name == cm[1] && x.GetParameters().Length == (arg == null ? 0 : 1)) m = x;
            if (m == null) { Say("no method " + target); return; }
            object[] args = arg == null ? new object[0] : new[] { Arg(arg, m.GetParameters()[0].ParameterType) };
            try { m.Invoke(c, args); }
            catch (TargetInvocationException e) { PlayerLoop.LogException(e.InnerException); }
        }

        static object Arg(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s);
            if (t == typeof(Color)) return cs_main.hexToColor(s);
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static void Say(string s) { Debug.Log("> " + s); }

        static readonly Dictionary<string, ScriptedPeer> peers = new Dictionary<string, ScriptedPeer>();

        static ExitGames.Client.Photon.Hashtable PeerProps(string idBase)
        {
            ExitGames.Client.Photon.Hashtable p = new ExitGames.Client.Photon.Hashtable();
            p["idBase"] = idBase;
            p["idCar"] = "2";
            return p;
        }

        /// <summary>
        /// A scripted remote player on the Photon cloud: peer create NICK ROOM MODE [STAKE [ID]] (ID: its
        /// game-server id) | join NICK (our room) | leave NICK | car NICK CARID X (its car reaches us) |
        /// drive NICK DISTANCE VELOCITY X | finish NICK.
        /// </summary>
        public static void Peer(string[] a)
        {
            string nick = a[2];
            ScriptedPeer p;
            peers.TryGetValue(nick, out p);
            switch (a[1])
            {
                case "create":
                    MultiplayerMode mode = (MultiplayerMode)Enum.Parse(typeof(MultiplayerMode), a[4]);
                    string id = a.Length > 6 ? a[6] : "9" + (peers.Count + 1);
                    RoomOptions o = new RoomOptions { MaxPlayers = (byte)(mode == MultiplayerMode.FREE ? 8 : mode == MultiplayerMode.DRAG ? 2 : 4), CustomRoomProperties = new ExitGames.Client.Photon.Hashtable(), CustomRoomPropertiesForLobby = new[] { "m", "r", "p" } };
                    o.CustomRoomProperties["m"] = a[4];
                    o.CustomRoomProperties["r"] = a.Length > 5 ? int.Parse(a[5]) : 0;
                    o.CustomRoomProperties["daytime"] = "auto";
                    o.CustomRoomProperties["p"] = id;
                    peers[nick] = new ScriptedPeer(nick, PeerProps(id));
                    peers[nick].Create(a[3], o);
                    break;
                case "join":
                    peers[nick] = new ScriptedPeer(nick, PeerProps("9" + (peers.Count + 1)));
                    peers[nick].Join(PhotonNetwork.room.Name);
                    break;
                case "leave":
                    p.Leave();
                    p.Close();
                    peers.Remove(nick);
                    break;
                case "car":
                    p.Rpc(2, "CreateCar", PhotonTargets.OthersBuffered, p.ID * 1000 + 1, (string)p.Properties["idBase"], int.Parse(a[3]), "FF0000", float.Parse(a[4], CultureInfo.InvariantCulture), p.ID);
                    PlayerLoop.Frame();
                    p.Read();
                    // The master asks the new player to take a map colour; its client answers to all.
                    string ask = p.Received.LastOrDefault(r => r.StartsWith("AcceptColor "));
                    if (ask != null)
                    {
                        string[] args = ask.Split(' ')[1].Split(',');
                        p.Rpc(2, "SetColorPlayer", PhotonTargets.AllBuffered, int.Parse(args[0]), int.Parse(args[1]));
                    }
                    break;
                case "drive":
                    p.Serialize(p.ID * 1000 + 1, float.Parse(a[3], CultureInfo.InvariantCulture), float.Parse(a[4], CultureInfo.InvariantCulture), float.Parse(a[5], CultureInfo.InvariantCulture), 0f);
                    break;
                case "finish":
                    p.Rpc(2, "SendFinishRPC", PhotonTargets.Others, nick, PhotonNetwork.time);
                    break;
            }
        }

        /// <summary>The scripted remote players in the cloud, by nickname.</summary>
        public static ScriptedPeer PeerNamed(string nick) { return peers[nick]; }

        static System.Diagnostics.Stopwatch paced;
        static float pacedFrom;

        /// <summary>While online the frames keep to the real clock, as on a device, so that every player's clock follows the cloud's.</summary>
        static void Pace()
        {
            if (!PhotonNetwork.connected) { paced = null; return; }
            if (paced == null) { paced = System.Diagnostics.Stopwatch.StartNew(); pacedFrom = Time.realtimeSinceStartup; }
            double ahead = Time.realtimeSinceStartup - pacedFrom - paced.Elapsed.TotalSeconds;
            if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            string script = null;
            string data = Path.Combine(Environment.CurrentDirectory, "game-data");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data") data = args[++i];
                else script = args[i];
            }
            GameHost.Start(data);
            TextReader input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
                if (!GameHost.Exec(line)) break;
            Debug.Log("exceptions logged: " + PlayerLoop.Errors.Count);
            return PlayerLoop.Errors.Count == 0 ? 0 : 1;
        }
    }
}
