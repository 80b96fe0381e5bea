using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ServerTests : Fresh
    {
        public ServerTests() { StartServer(); }

        /// <summary>Another player's device talking to the server; returns its server id.</summary>
        string Other(string device, string nick = null)
        {
            // Registering a device through RTDO_online.php returns a table whose asset entry is
            // that player's id. The nick is changed only when one is given.
            string id = (string)cs_main.LsToHashTable(Http("RTDO_online.php?deviceid=" + device))["asset"];
            if (nick != null) Http("RTDO_changenick.php?deviceid=" + device + "&playernick=" + nick);
            return id;
        }

        /// <summary>
        /// Builds the URL on this test's ServerUrl and returns the response text.
        /// </summary>
        string Http(string path) { return new WWW(ServerUrl + path).text; }

        /// <summary>
        /// Day(i) reads the colour of the tile day_i, which is compared with marked.
        /// </summary>
        static Color Day(int i) { return GameObject.Find("day_" + i).GetComponent<Image>().color; }
        static readonly Color marked = cs_main.hexToColor("00FF76FF");

        [Fact]
        public void StartTellsTheServerAndSyncsEvery180Seconds()
        {
            BootToMenu();
            // After the menu boot the player is online, the name shows as "Player #" plus the
            // server id, and the profile shows the _refkey pref. There are two online calls at
            // start and a third after 9000 frames.
            Assert.Equal("True", PrefsJSON.GetString("player", "isOnline"));
            string id = PrefsJSON.GetString("player", "asset");
            Assert.Equal("Player #" + id, Show("ui_playername"));
            Assert.Equal("Hi, friend!", Show("PopUp/Title"));
            Assert.Equal(PlayerPrefs.GetString("_refkey"), Show("profile_id/RefKey"));
            Assert.Equal(2, WWW.Requests.Count(u => u.Contains("RTDO_online.php")));
            PlayerLoop.Run(9000);
            Assert.Equal(3, WWW.Requests.Count(u => u.Contains("RTDO_online.php")));

            // After race and free-ride scores are sent and a sync runs, _gold reads "1" and the
            // top list shows the free-ride score of 1200.
            cs_main.SendScoreRace(3);
            cs_main.SendScoreFreeride(1200);
            cs_main.SendOnline();
            Assert.Equal("1", PlayerPrefs.GetString("_gold"));
            Exec("click ui_button_top");
            Assert.Equal("1200", Show("TopItems/TopItem(Clone)/Score"));
        }

        [Fact]
        public void DailyBonusPaysEachDayAndRestartsAfterAMissedDay()
        {
            BootToMenu();
            Assert.Equal("UI_EveryDayBonus", UnityEngine.Object.FindObjectOfType<cs_menuui>().WindowUI);
            // Tile 0 is marked and pays 500 (1000 to 1500), while tile 1 shows "1 000". A second
            // claim adds nothing, and the next boot on the same day opens no window.
            Assert.Equal("1 000", Show("day_1/Bonus"));
            Assert.Equal(marked, Day(0));
            Assert.NotEqual(marked, Day(1));
            Exec("click ui_button_getbonus");
            Assert.Equal(1500, MoneyTransaction.GetMoney());
            Assert.Equal("null", UnityEngine.Object.FindObjectOfType<cs_menuui>().WindowUI);
            Exec("click ui_button_getbonus");
            Assert.Equal(1500, MoneyTransaction.GetMoney());
            Host.GameHost.Quit();

            BootToMenu();
            Assert.Equal("null", UnityEngine.Object.FindObjectOfType<cs_menuui>().WindowUI);
            Host.GameHost.Quit();

            // One day later, tile 1 is marked and pays 1000 (1500 to 2500). After a further two
            // days the mark is back on tile 0, which pays 500 again (to 3000).
            server.Offset += TimeSpan.FromDays(1);
            BootToMenu();
            Assert.Equal(marked, Day(1));
            Exec("click ui_button_getbonus");
            Assert.Equal(2500, MoneyTransaction.GetMoney());
            Host.GameHost.Quit();

            server.Offset += TimeSpan.FromDays(2);
            BootToMenu();
            Assert.Equal(marked, Day(0));
            Assert.NotEqual(marked, Day(1));
            Exec("click ui_button_getbonus");
            Assert.Equal(3000, MoneyTransaction.GetMoney());
        }

        [Fact]
        public void ProfileShowsStatsChangesNickAndUploadsTheAvatar()
        {
            // Another device holds the nick Taken, so choosing it is refused, and "Player #7" is
            // refused as taken too. An empty field is too short, while Speedy is saved and shown.
            Other("other-device", "Taken");
            BootToMenu();
            Exec("click ui_button_profile");
            Assert.Equal("Distance: 0 m", Show("ui_all_km"));
            Exec("type profile_nickname_field Taken");
            Exec("click EditNick");
            PlayerLoop.Run(10);
            Assert.Equal("This nickname is already taken", Show("PopUp/Message"));
            Exec("type profile_nickname_field Player #7");
            Exec("click EditNick");
            Assert.Equal("This nickname is already taken", Show("PopUp/Message"));
            Exec("type profile_nickname_field");
            Exec("click EditNick");
            Assert.Equal("The nickname is too short", Show("PopUp/Message"));
            Exec("type profile_nickname_field Speedy");
            Exec("click EditNick");
            PlayerLoop.Run(10);
            Assert.Equal("Speedy", Show("ui_playername"));
            Assert.Equal("Speedy", PrefsJSON.GetString("player", "name"));

            // A 300×200 PNG picked from the gallery becomes a 128×128 header avatar. The server
            // must return exactly its base64 form.
            Texture2D picture = new Texture2D(300, 200);
            string path = Path.Combine(DataPath, "photo.png");
            File.WriteAllBytes(path, picture.EncodeToPNG());
            Exec("gallery " + path);
            Exec("click ui_button_avatar");
            Sprite header = GameObject.Find("HeaderAvatar").GetComponent<Image>().sprite;
            Assert.Equal(128, header.texture.width);
            Assert.Equal(128, header.texture.height);
            Assert.Equal(TextureScale.Texture2DToBase64(header.texture), Http("RTDO_getAvatar.php?playerid=" + PrefsJSON.GetString("player", "asset")));
        }

        [Fact]
        public void AnotherPlayersProfileShowsStatusMedalsAndTakesAFriendRequest()
        {
            string id = Other("other-device", "Racer");
            // The other player sends a race score of 2, and the clock moves two hours. The profile
            // then reads "2 h 0 min ago" and place_2 shows "x1".
            Http("RTDO_sendscore.php?deviceid=other-device&mode=race&score=2");
            BootToMenu();
            server.Offset += TimeSpan.FromHours(2);
            UnityEngine.Object.FindObjectOfType<cs_player>().OpenProfile(id, "Racer");
            PlayerLoop.Run(10);
            Assert.Contains("Nickname: Racer", Show("UserProfileText"));
            Assert.Contains("2 h 0 min ago", Show("UserProfileText"));
            Assert.Equal("x1", Show("UserProfileGold/place_2_text"));
            Assert.Equal("Add friend", Show("UserProfileButFriend/Text"));
            Exec("click UserProfileButFriend");
            Assert.Equal("Request sent", Show("UserProfileButFriend/Text"));
            // The request lands in the other player's server Requests as this player's id. The
            // inventory button then opens that player's inventory.
            Assert.Contains(int.Parse(PrefsJSON.GetString("player", "asset")), server.Players.Find(p => p.Id.ToString() == id).Requests);

            Exec("click UserProfileInventory");
            Assert.Equal(int.Parse(id), UnityEngine.Object.FindObjectOfType<cs_Inventory>().inventorySet.id);
            Assert.Equal("UI_Inventory", UnityEngine.Object.FindObjectOfType<cs_menuui>().WindowUI);
        }

        /// <summary>
        /// Opens the codes popup, types the code, confirms with ButtonRight and runs 10 frames.
        /// </summary>
        void EnterCode(string code)
        {
            Exec("click ui_button_codes");
            Exec("type PopUp/Input/InputField " + code);
            Exec("click ButtonRight");
            PlayerLoop.Run(10);
        }

        [Fact]
        public void CouponsAndReferralCodesBringTheirBonusOnce()
        {
            Other("other-device");
            string refkey = server.Players.Find(p => p.Device == "other-device").RefKey;
            BootToMenu();
            Exec("click ui_button_profile");
            // gift pays 5000 (1000 to 6000), and GIFT is then refused as already used. ZZZZ is
            // wrong, and CARS marks cars 5 and 6 as bought.
            EnterCode("gift");
            Assert.Equal("Coins: 5000", Show("PopUp/Message"));
            Assert.Equal(6000, MoneyTransaction.GetMoney());
            EnterCode("GIFT");
            Assert.Equal("The code GIFT has already been used", Show("PopUp/Message"));
            EnterCode("ZZZZ");
            Assert.Equal("Wrong code", Show("PopUp/Message"));
            EnterCode("CARS");
            Assert.True(PrefsJSON.GetBool("cars", "5", "isBuy"));
            Assert.True(PrefsJSON.GetBool("cars", "6", "isBuy"));

            // A bad referral code is wrong. The other device's RefKey brings money to 9000 once,
            // and a second use is refused.
            EnterCode("R0BAD");
            Assert.Equal("Wrong code", Show("PopUp/Message"));
            EnterCode(refkey);
            Assert.Equal(9000, MoneyTransaction.GetMoney());
            EnterCode(refkey);
            Assert.Equal("The bonus is already active", Show("PopUp/Message"));
        }

        [Fact]
        public void CloudSaveAndLoadRestoreTheProgress()
        {
            BootToMenu();
            Exec("click ui_button_profile");
            Exec("click ui_button_cloudload");
            Exec("click ButtonRight");
            PlayerLoop.Run(10);
            // Loading before any save is refused.
            Assert.Equal("There is no save on the server yet", Show("PopUp/Message"));

            MoneyTransaction.AddMoney(4000);
            Exec("click ui_button_cloudsave");
            Assert.Equal("Save your progress on the server?", Show("PopUp/Message"));
            Exec("click ButtonRight");
            // The save holds 5000, so spending 4500 and loading brings back 5000 and lands in
            // scene_Load.
            MoneyTransaction.DeleteMoney(4500);
            Assert.Equal(500, MoneyTransaction.GetMoney());

            Exec("click ui_button_cloudload");
            Exec("click ButtonRight");
            PlayerLoop.Run(10);
            Assert.Equal(5000, MoneyTransaction.GetMoney());
            Assert.Equal("scene_Load", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        Button NoticeButton(string title, string button)
        {
            // Finds the first notice whose background/Title text matches and returns the named
            // button under background. First throws when none matches, which fails the test.
            return GameObject.Find("NoticesList").transform.Cast<Transform>()
                .First(n => n.Find("background/Title") != null && n.Find("background/Title").GetComponent<Text>().text == title)
                .Find("background/" + button).GetComponent<Button>();
        }

        [Fact]
        public void NotificationsAreListedAnsweredAndHidden()
        {
            string id = Other("other-device", "Racer");
            BootToMenu();
            // The other device sends a friend request (event 0). After 1600 frames the count shows
            // 4, and answering each notice brings it to 0.
            Http("RTDO_friend.php?deviceid=other-device&friendid=" + PrefsJSON.GetString("player", "asset") + "&event=0");
            Exec("click ui_button_notifications");
            PlayerLoop.Run(1600);
            Assert.Equal("4", Show("knob/Count"));

            NoticeButton("Friend request from Racer", "Accept").Click();
            Assert.Contains(int.Parse(id), server.Players.Find(p => p.Device == cs_main.Identifier).Friends);
            NoticeButton("Welcome", "Accept").Click();
            Assert.Equal("Thanks for playing! New cars arrive every month.", Show("PopUp/Message"));
            NoticeButton("Maintenance", "Accept").Click();
            Assert.Equal("Warning", Show("PopUp/Title"));
            int money = MoneyTransaction.GetMoney();
            NoticeButton("A gift from the team", "Accept").Click();
            // Accepting the gift pays 2000 and records WEEKGIFT as used.
            Assert.Equal(money + 2000, MoneyTransaction.GetMoney());
            Assert.Contains("WEEKGIFT", server.UsedBonusKeys);
            Assert.Equal("0", Show("knob/Count"));

            // An invite (event 3) to the RTD Online lobby adds one notice. Accepting it shows "No
            // connection to the server", and the count then falls back to 0.
            Http("RTDO_friend.php?deviceid=other-device&friendid=" + PrefsJSON.GetString("player", "asset") + "&event=3&namelobby=RTD%20Online");
            PlayerLoop.Run(1600);
            Assert.Equal("1", Show("knob/Count"));
            NoticeButton("Racer invites you to a lobby", "Accept").Click();
            Assert.Equal("No connection to the server", Show("PopUp/Title"));
            PlayerLoop.Run(1600);
            Assert.Equal("0", Show("knob/Count"));
        }

        [Fact]
        public void LeaderboardListsTheTopAndTheOwnPlace()
        {
            string id = Other("other-device", "Racer");
            Other("second-device", "Second");
            Http("RTDO_sendscore.php?deviceid=other-device&mode=free&score=900");
            Http("RTDO_sendscore.php?deviceid=other-device&mode=race&score=3");
            Http("RTDO_sendscore.php?deviceid=second-device&mode=free&score=500");
            BootToMenu();
            // This player's own free-ride score of 100 is sent after the boot.
            Http("RTDO_sendscore.php?deviceid=" + cs_main.Identifier + "&mode=free&score=100");
            GameObject.Find("ui_button_top").GetComponent<Button>().Click();
            // The avatar requests after the first one fail; the rest still finish.
            cs_main.url_server = "http://127.0.0.1:9/";
            // After one frame the free top lists Racer first with 900, has three rows and shows a
            // reset timer.
            PlayerLoop.Run(1);
            Transform[] rows = GameObject.Find("TopItems").transform.Cast<Transform>().ToArray();
            Assert.Equal(new[] { "Racer", "1", "900" }, new[] { rows[0].Find("Nick"), rows[0].Find("Place"), rows[0].Find("Score") }.Select(t => t.GetComponent<Text>().text));
            Assert.Equal(3, rows.Length);
            Assert.StartsWith("Reset in", Show("TopTime"));
            PlayerLoop.Run(5);
            // After five more frames every row must report its avatar loaded. The server URL is
            // then restored.
            Assert.All(rows, r => Assert.True(r.GetComponent<cs_topitem>().isAvatarLoad));
            cs_main.url_server = ServerUrl;
            // Not in the race top: the own row follows a separator.
            Exec("click tab_race");
            Assert.Equal("3", Show("TopItems/TopItem(Clone)/Score"));
            // In the race top the third child is the player's own row, with ∞ as its place.
            Assert.Equal("∞", GameObject.Find("TopItems").transform.GetChild(2).Find("Place").GetComponent<Text>().text);

            rows = GameObject.Find("TopItems").transform.Cast<Transform>().ToArray();
            // Clicking the first row opens that player's profile.
            rows[0].GetComponent<Button>().Click();
            PlayerLoop.Run(10);
            Assert.NotNull(GameObject.Find("UserProfile"));
            Assert.Contains("Nickname: Racer", Show("UserProfileText"));
        }

        [Fact]
        public void FriendsAreListedWithTheirOnlineMark()
        {
            // The cloud is started as well, for the lobby part of this test.
            StartCloud();
            string id = Other("other-device", "Racer");
            string far = Other("far-device", "Sleeper");
            BootToMenu();
            string me = PrefsJSON.GetString("player", "asset");
            // Each other device requests friendship (event 0) and this device accepts (event 1).
            // Ten minutes later only the first device checks in again, and only Racer shows
            // online.
            foreach (string device in new[] { "other-device", "far-device" })
            {
                Http("RTDO_friend.php?deviceid=" + device + "&friendid=" + me + "&event=0");
                Http("RTDO_friend.php?deviceid=" + cs_main.Identifier + "&friendid=" + (device == "far-device" ? far : id) + "&event=1");
            }
            server.Offset += TimeSpan.FromMinutes(10);
            Other("other-device");
            Exec("click ui_button_friends");
            PlayerLoop.Run(10);
            cs_invite_item[] items = GameObject.Find("FriendsList").GetComponentsInChildren<cs_invite_item>();
            Assert.Equal(new[] { "Racer", "Sleeper" }, items.Select(i => i.Nickname.text).OrderBy(n => n));
            Assert.True(items.Single(i => i.Nickname.text == "Racer").Online.enabled);
            Assert.False(items.Single(i => i.Nickname.text == "Sleeper").Online.enabled);
            Assert.Equal(2, UnityEngine.Object.FindObjectOfType<cs_friends>().friends.Count);

            // A lobby lists the friends to invite; an online friend gets the invitation.
            Exec("click ui_button_start");
            Exec("click mode_3");
            PlayerLoop.Run(3);
            // A friend's room shows in the friends tab under the friend's name.
            Exec("peer create Racer Racers RACE 0 " + id);
            Exec("click ui_button_lobbylist");
            Exec("click tab_1");
            Assert.Equal(new[] { "Racer" }, GameObject.Find("Lobbys").GetComponentsInChildren<cs_LobbyInfo>().Select(i => i.Name.text));
            Exec("click tab_2");
            Exec("choose game_mode/layout/Dropdown 1");
            Exec("click ui_button_createlobby");
            PlayerLoop.Run(3);
            // Inviting the online friend from the new lobby must post an invite notice to Racer's
            // id carrying the current room name.
            Exec("click ui_button_invite");
            PlayerLoop.Run(10);
            cs_invite_item racer = GameObject.Find("InviteItems").GetComponentsInChildren<cs_invite_item>().Single(i => i.Nickname.text == "Racer");
            racer.GetComponent<Button>().Click();
            Assert.Contains(server.Notices, n => n.Type == "invite" && n.Receiver.ToString() == id && n.Argument == PhotonNetwork.room.Name);
        }
    }
}
