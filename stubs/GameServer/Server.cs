// Stand-in for the game's server: an HttpListener on 127.0.0.1 answering the *.php requests the
// game makes, from state kept in memory per device id. Coupons, the referral bonus and the
// administration's notices are seeded from a small text file (see seed.txt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace GameServer
{
    public class Player
    {
        public int Id;
        public string Device, Nick, Avatar = string.Empty, RefKey, Save;
        public DateTime Registered, LastSeen, LastDay;
        public int Gold, Silver, Bronze, Free, Race;
        public bool UsedRef, Ads = true;
        public readonly HashSet<int> Friends = new HashSet<int>(), Requests = new HashSet<int>();
    }

    public class Notice
    {
        public int Id, Sender, Receiver;
        public string Type, Message, SenderNick = string.Empty, Key = string.Empty, Bonus = string.Empty, Argument = string.Empty, Lang = string.Empty;
    }

    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly object sync = new object();
        public readonly List<Player> Players = new List<Player>();
        public readonly List<Notice> Notices = new List<Notice>();
        public readonly Dictionary<string, string> Coupons = new Dictionary<string, string>();
        public readonly HashSet<string> UsedBonusKeys = new HashSet<string>();
        public string RefBonus = string.Empty;
        int nextPlayer = 100, nextNotice = 1;

        /// <summary>How far the server's clock runs ahead of the real one; tests move it to pass days.</summary>
        public TimeSpan Offset;
        /// <summary>The server's clock: the real one, moved by Offset.</summary>
        public DateTime Now { get { return DateTime.UtcNow + Offset; } }

        public Server(int port, string seedFile = null)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            if (seedFile != null) Seed(File.ReadAllLines(seedFile));
        }

        /// <summary>Seed lines: "coupon|CODE|json", "ref|json", "notice|lang|type|message[|key|json]".</summary>
        public void Seed(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                string[] p = line.Split('|');
                if (p[0] == "coupon") Coupons[p[1].ToUpperInvariant()] = B64(p[2]);
                else if (p[0] == "ref") RefBonus = B64(p[1]);
                else if (p[0] == "notice")
                    Notices.Add(new Notice { Id = nextNotice++, Receiver = 1, Lang = p[1], Type = p[2], Message = p[3], SenderNick = "Admin", Key = p.Length > 4 ? p[4] : string.Empty, Bonus = p.Length > 5 ? B64(p[5]) : string.Empty });
            }
        }

        static string B64(string json) { return Convert.ToBase64String(Encoding.ASCII.GetBytes(json)); }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(c));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Stop(); listener.Close(); }

        void Serve(HttpListenerContext c)
        {
            Dictionary<string, string> q = new Dictionary<string, string>();
            foreach (string k in c.Request.QueryString.AllKeys) if (k != null) q[k] = c.Request.QueryString[k];
            if (c.Request.HasEntityBody)
                using (StreamReader r = new StreamReader(c.Request.InputStream))
                    foreach (string pair in r.ReadToEnd().Split('&'))
                    {
                        int i = pair.IndexOf('=');
                        if (i > 0) q[WebUtility.UrlDecode(pair.Substring(0, i))] = WebUtility.UrlDecode(pair.Substring(i + 1));
                    }
            string name = Path.GetFileNameWithoutExtension(c.Request.Url.AbsolutePath).Replace("RTDO_", string.Empty);
            string reply;
            int status = 200;
            lock (sync)
            {
                try { reply = Answer(name, q); }
                catch (KeyNotFoundException) { reply = "missing parameter"; status = 400; }
            }
            if (reply == null) { reply = "unknown request"; status = 404; }
            byte[] body = Encoding.UTF8.GetBytes(reply);
            c.Response.StatusCode = status;
            c.Response.ContentType = "text/plain; charset=utf-8";
            c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
        }

        Player ByDevice(string device)
        {
            Player p = Players.Find(x => x.Device == device);
            if (p == null)
            {
                p = new Player { Id = nextPlayer++, Device = device, Registered = Now, LastSeen = Now, LastDay = DateTime.MinValue };
                p.Nick = "Player #" + p.Id;
                p.RefKey = p.Id.ToString("X5");
                Players.Add(p);
            }
            return p;
        }

        Player ById(string id) { int n; return int.TryParse(id, out n) ? Players.Find(x => x.Id == n) : null; }

        static string Line(params object[] kv)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < kv.Length; i += 2) b.Append(i == 0 ? string.Empty : "↔").Append(kv[i]).Append('→').Append(kv[i + 1]);
            return b.ToString();
        }

        void Notify(Player to, Player from, string type, string message, string argument = "")
        {
            Notices.Add(new Notice { Id = nextNotice++, Sender = from.Id, Receiver = to.Id, Type = type, Message = message, SenderNick = from.Nick, Argument = argument });
        }

        /// <summary>Seconds until the weekly leaderboard reset (Monday 00:00 UTC).</summary>
        int ResetIn()
        {
            DateTime next = Now.Date.AddDays(((int)DayOfWeek.Monday - (int)Now.DayOfWeek + 7) % 7);
            if (next <= Now) next = next.AddDays(7);
            return (int)(next - Now).TotalSeconds;
        }

        string Answer(string name, Dictionary<string, string> q)
        {
            Player me;
            switch (name)
            {
                case "online":
                    me = ByDevice(q["deviceid"]);
                    me.LastSeen = Now;
                    List<object> info = new List<object> { "asset", me.Id, "nickname", me.Nick, "refkey", me.RefKey, "gold", me.Gold, "silver", me.Silver, "bronze", me.Bronze };
                    if (me.LastDay != Now.Date)
                    {
                        // First request of a day: 2 when a day was missed, else a fresh day.
                        info.Add("bde");
                        info.Add(me.LastDay == Now.Date.AddDays(-1) || me.LastDay == DateTime.MinValue ? 1 : 2);
                        me.LastDay = Now.Date;
                    }
                    return Line(info.ToArray());
                case "getAvatar":
                    me = q.ContainsKey("playerid") ? ById(q["playerid"]) : Players.Find(x => x.Device == q["deviceid"]);
                    return me == null ? string.Empty : me.Avatar;
                case "sendAvatar":
                    ByDevice(q["deviceid"]).Avatar = q["avatar"];
                    return string.Empty;
                case "changenick":
                    me = ByDevice(q["deviceid"]);
                    string nick = q["playernick"];
                    if (Players.Any(x => x != me && x.Nick.Equals(nick, StringComparison.OrdinalIgnoreCase))) return "taken";
                    me.Nick = nick;
                    return string.Empty;
                case "getrefbonus":
                    me = ByDevice(q["deviceid"]);
                    if (me.UsedRef) return "RefActive";
                    Player owner = Players.Find(x => x.RefKey == q["code"].ToUpperInvariant());
                    if (owner == null || owner == me) return "KeyIsNotCorrect";
                    me.UsedRef = true;
                    return RefBonus;
                case "getcouponbonus":
                    string bonus;
                    return Coupons.TryGetValue(q["code"].ToUpperInvariant(), out bonus) ? bonus : "null";
                case "GetUserInfo":
                    me = ByDevice(q["deviceid"]);
                    Player user = ById(q["userid"]);
                    if (user == null) return "unknown user";
                    int friend = me.Friends.Contains(user.Id) ? 1 : user.Requests.Contains(me.Id) ? 0 : -1;
                    return Line("base64", user.Avatar == string.Empty ? "null" : user.Avatar, "datelast", (int)(Now - user.LastSeen).TotalSeconds,
                        "registration", (int)(Now - user.Registered).TotalSeconds, "nickname", user.Nick, "gold", user.Gold, "silver", user.Silver, "bronze", user.Bronze, "friend", friend);
                case "friend":
                    me = ByDevice(q["deviceid"]);
                    Player other = ById(q["friendid"]);
                    if (other == null || other == me) return "unknown user";
                    switch (q["event"])
                    {
                        case "0":
                            other.Requests.Add(me.Id);
                            Notify(other, me, "friendship", "Friend request from {0}");
                            break;
                        case "1":
                            if (!me.Requests.Remove(other.Id)) return "no request";
                            me.Friends.Add(other.Id);
                            other.Friends.Add(me.Id);
                            Notify(other, me, "notice", "Friend request accepted&{0} accepted your friend request".Replace("{0}", me.Nick));
                            break;
                        case "2":
                            me.Requests.Remove(other.Id);
                            Notify(other, me, "notice", "Friend request declined&{0} declined your friend request".Replace("{0}", me.Nick));
                            break;
                        case "3":
                            Notify(other, me, "invite", "{0} invites you to a lobby", q["namelobby"]);
                            break;
                    }
                    return string.Empty;
                case "getfriends":
                    me = ByDevice(q["deviceid"]);
                    return "!" + string.Concat(me.Friends.Select(id => Players.Find(x => x.Id == id)).Select(f => Line("Id", f.Id, "Name", f.Nick, "Second", (int)(Now - f.LastSeen).TotalSeconds) + "\n"));
                case "getnotices":
                    me = ByDevice(q["deviceid"]);
                    string lang = q.ContainsKey("lang") ? q["lang"] : "en";
                    return "!" + string.Concat(Notices.Where(n => n.Receiver == me.Id || n.Receiver == 1 && (n.Lang == lang || n.Lang == string.Empty) && !UsedBonusKeys.Contains(n.Key))
                        .Select(n => Line("id", n.Id, "senderid", n.Sender, "receiverid", n.Receiver, "type", n.Type, "message", n.Message, "sender_nickname", n.SenderNick, "key", n.Key, "bonus", n.Bonus, "argument", n.Argument) + "\n"));
                case "deletenotice":
                    me = ByDevice(q["deviceid"]);
                    Notices.RemoveAll(n => n.Receiver == me.Id && n.Id.ToString() == q["noticeid"]);
                    return string.Empty;
                case "usebonus":
                    UsedBonusKeys.Add(q["key"]);
                    return string.Empty;
                case "gettop":
                    me = ByDevice(q["deviceid"]);
                    bool free = q["top"] == "free";
                    List<Player> top = Players.Where(x => (free ? x.Free : x.Race) > 0).OrderByDescending(x => free ? x.Free : x.Race).ToList();
                    StringBuilder t = new StringBuilder();
                    foreach (Player x in top.Take(10)) t.Append(Line("id", x.Id, "nick", x.Nick, "free", x.Free, "race", x.Race)).Append('\n');
                    return t.Append(Line("time", ResetIn(), "place", top.IndexOf(me) + 1, "score", free ? me.Free : me.Race)).ToString();
                case "sendscore":
                    me = ByDevice(q["deviceid"]);
                    int score = int.Parse(q["score"]);
                    if (q["mode"] == "free") me.Free += score;
                    else
                    {
                        me.Race += score;
                        if (score == 3) me.Gold++;
                        if (score == 2) me.Silver++;
                        if (score == 1) me.Bronze++;
                    }
                    return string.Empty;
                case "save":
                    me = ByDevice(q["deviceid"]);
                    if (q["event"] == "save") { me.Save = q["message"]; return string.Empty; }
                    return me.Save ?? "Null";
                case "changeads":
                    ByDevice(q["deviceid"]).Ads = false;
                    return string.Empty;
            }
            return null;
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            Server server = new Server(port, args.Length > 1 ? args[1] : null);
            server.Start();
            Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/ (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
