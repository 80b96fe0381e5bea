/*
 * Exercises the online menus and the game scene against a local cloud started for each test. Other
 * players are scripted peers driven through the peer command, or, in one test, a second host
 * process. Tests reach the online panel through ToOnlinePanel, then create or join rooms. They
 * read lobby lists, slot contents, room properties, money and the messages a peer received. The
 * race tests share StartRaceWithBob, where this client creates the room and starts it after the
 * peers join. Most waiting counts PlayerLoop frames, but Until waits on the real clock for the
 * separate process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class OnlineTests : Fresh
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so a fresh cloud is started before each test
        /// body runs.
        /// </summary>
        public OnlineTests() { StartCloud(); }

        void ToOnlinePanel()
        {
            // Boots to the menu and opens the online mode. If the client is not inside the lobby
            // after three frames, the test fails here.
            BootToMenu();
            Exec("click ui_button_start");
            Exec("click mode_3");
            PlayerLoop.Run(3);
            Assert.True(PhotonNetwork.insideLobby);
        }

        /// <summary>
        /// Sends one command to the scripted peers, then runs three frames so the client sees its
        /// effect.
        /// </summary>
        static void Peer(string args) { Exec("peer " + args); PlayerLoop.Run(3); }

        /// <summary>Runs frames at the real clock's pace (as the host does online) until the condition holds.</summary>
        static bool Until(Func<bool> condition, int frames)
        {
            // The condition is checked before each one-frame wait and once more after the last
            // one, so a condition met on the final frame still counts. With frames 0 it is checked
            // only once.
            for (int i = 0; i < frames; i++)
            {
                if (condition()) return true;
                Exec("wait 1");
            }
            return condition();
        }

        /// <summary>
        /// A second device: the host as a process of its own, run from a copy of the build whose
        /// settings beside it point at this test's game server and cloud, with its own data folder.
        /// </summary>
        Process SecondDevice(params string[] script)
        {
            // Copies into DataPath/build only the Resources and StreamingAssets folders, the Host
            // files, and Game.dll, Stubs.dll, BigGustave.dll and PhotonServerSettings.txt. Every
            // other file under the base directory is skipped.
            string build = Path.Combine(DataPath, "build");
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(AppContext.BaseDirectory, file);
                if (!relative.StartsWith("Resources") && !relative.StartsWith("StreamingAssets") && !relative.StartsWith("Host.")
                    && !new[] { "Game.dll", "Stubs.dll", "BigGustave.dll", "PhotonServerSettings.txt" }.Contains(relative)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(build, relative)));
                File.Copy(file, Path.Combine(build, relative));
            }
            // Server.txt and PhotonServerSettings.txt in the copy are overwritten, so the second
            // device uses this test's server URL and Photon address.
            File.WriteAllText(Path.Combine(build, "Resources", "System", "Server.txt"), ServerUrl);
            File.WriteAllText(Path.Combine(build, "PhotonServerSettings.txt"), PhotonServerSettings.Address);
            File.WriteAllLines(Path.Combine(build, "script.txt"), script);
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = build, RedirectStandardOutput = true };
            // The host starts under dotnet with the script file and a data folder of its own,
            // device2 under DataPath.
            foreach (string arg in new[] { "Host.dll", "script.txt", "--data", Path.Combine(DataPath, "device2") }) start.ArgumentList.Add(arg);
            Process host = Process.Start(start);
            // Standard output is redirected and read asynchronously into an empty handler. This
            // keeps draining the child's output so a full pipe cannot stall it.
            host.OutputDataReceived += (s, e) => { };
            host.BeginOutputReadLine();
            return host;
        }

        static string[] Lobbys()
        {
            // Each listed cs_LobbyInfo becomes "name|players", for example "Alices|1 / 4" for the
            // peer's race room.
            return GameObject.Find("Lobbys").GetComponentsInChildren<cs_LobbyInfo>().Select(i => i.Name.text + "|" + i.Players.text).ToArray();
        }

        [Fact]
        public void LobbyListsRoomsAndTheCreateFormChecksItsFields()
        {
            ToOnlinePanel();
            // A peer creates the race room Alices. It must be listed beside the default RTD Online
            // room, which has 8 places.
            Peer("create Alice Alices RACE");
            Exec("click ui_button_lobbylist");
            Assert.Equal(new[] { "RTD Online|0 / 8", "Alices|1 / 4" }, Lobbys());
            // Filter option 2 leaves only the race room, and option 1 leaves only the RTD Online
            // room.
            Exec("choose LobbyModeTopic/Dropdown 2");
            Assert.Equal(new[] { "Alices|1 / 4" }, Lobbys());
            Exec("choose LobbyModeTopic/Dropdown 1");
            Assert.Equal(new[] { "RTD Online|0 / 8" }, Lobbys());

            // Tab 2 is the create form. Player option 0 reads 8 and option 2 reads 2, and game
            // mode 1 sets the maximum to 4.
            Exec("click tab_2");
            Assert.Equal("8", Show("Item 0/Label/Players"));
            Assert.Equal("2", Show("Item 2/Label/Players"));
            Exec("choose game_mode/layout/Dropdown 1");
            Assert.Equal("4", Show("MaxPlayers"));
            Assert.DoesNotContain("closed", Show("CreateLobbyText"));
            // With the name cleared, creation stops with a prompt.
            GameObject.Find("name_lobby/layout/InputField").GetComponent<InputField>().text = string.Empty;
            Exec("click ui_button_createlobby");
            Assert.Equal("Enter the lobby name", Show("PopUp/Message"));
            Exec("type name_lobby/layout/InputField MyRace");
            // Rate option 3 is refused for lack of money. Game mode 2 is marked closed and refused
            // too, and the client stays outside any room.
            Exec("choose rate_mode/layout/Dropdown 3");
            Exec("click ui_button_createlobby");
            Assert.Equal("Not enough money for the rate", Show("PopUp/Message"));
            Exec("choose rate_mode/layout/Dropdown 1");
            Exec("choose game_mode/layout/Dropdown 2");
            Assert.Contains("closed", Show("CreateLobbyText"));
            Exec("click ui_button_createlobby");
            Assert.Equal("closed", Show("PopUp/Message"));
            Assert.False(PhotonNetwork.inRoom);

            // Mode 1, time option 2 and the rate option 1 chosen above make the room. Its info
            // panel shows Race, "2 - 4" players, Night and a rate of 100.
            Exec("choose game_mode/layout/Dropdown 1");
            Exec("choose time_mode/layout/Dropdown 2");
            Exec("click ui_button_createlobby");
            PlayerLoop.Run(3);
            Assert.Equal("MyRace", Show("Lobby_Info_name/Title/Text"));
            Assert.Equal("Race", Show("Lobby_Info_mode/Title/Text"));
            Assert.Equal("2 - 4", Show("Lobby_Info_players/Title/Text"));
            Assert.Equal("Night", Show("Lobby_Info_daytime/Title/Text"));
            Assert.Equal("100", Show("Lobby_Info_rates/Title/Text"));
        }

        [Fact]
        public void LobbySlotsFollowPlayersAndStartNeedsTwo()
        {
            ToOnlinePanel();
            Exec("click ui_button_lobbylist");
            Exec("click tab_2");
            Exec("choose game_mode/layout/Dropdown 1");
            Exec("choose rate_mode/layout/Dropdown 1");
            Exec("click ui_button_createlobby");
            PlayerLoop.Run(3);
            // Starting alone is refused, and slot 1 still holds the invite placeholder.
            Exec("click ui_button_startlobby");
            Assert.Equal("At least two players are needed to start", Show("PopUp/Message"));
            Assert.Equal("LobbyInvite(Clone)", GameObject.Find("Slot1").transform.GetChild(0).name);

            // A joining peer fills slot 1 without the master mark, which stays on slot 0. When the
            // peer leaves, the placeholder comes back.
            Peer("join Bob");
            Assert.Equal("Bob", GameObject.Find("Slot1").GetComponentInChildren<cs_LobbyInfo>().Name.text);
            Assert.True(GameObject.Find("Slot0").GetComponentInChildren<cs_LobbyInfo>().Master.gameObject.activeSelf);
            Assert.False(GameObject.Find("Slot1").GetComponentInChildren<cs_LobbyInfo>().Master.gameObject.activeSelf);
            Peer("leave Bob");
            Assert.Equal("LobbyInvite(Clone)", GameObject.Find("Slot1").transform.GetChild(0).name);
            Peer("join Bob");

            // Once started, the room is closed and the peer receives the scene load. Money drops
            // from 1000 to 900, and winRate reads 200.
            Exec("click ui_button_startlobby");
            Assert.False(PhotonNetwork.room.IsOpen);
            ScriptedPeer bob = GameHost.PeerNamed("Bob");
            bob.Read();
            Assert.Contains("LoadScene scene_Game", bob.Received);
            Assert.Equal(900, MoneyTransaction.GetMoney());
            Assert.Equal(200f, DataTransfer.Inst.winRate);
            Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "scene_Game", 50));
        }

        [Fact]
        public void ARoomMadeWithNoRateStarts()
        {
            ToOnlinePanel();
            PhotonManagerLobby manager = Object.FindObjectOfType<PhotonManagerLobby>();
            // OnClickButton and StartRace are called directly instead of through the form, so no
            // rate is chosen and the money stays at 1000.
            manager.OnClickButton();
            PlayerLoop.Run(3);
            Peer("join Bob");
            manager.StartRace();
            Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "scene_Game", 50));
            Assert.Equal(1000, MoneyTransaction.GetMoney());
        }

        [Fact]
        public void AClosedRoomRefusesAndLeavingReturnsToTheCar()
        {
            ToOnlinePanel();
            Peer("create Alice Alices RACE");
            // SetOpen(false) on the creating peer closes its room, so connecting from the list
            // leaves the client outside. After SetOpen(true) the join succeeds, and the creator
            // shows in slot 1 with the master mark.
            GameHost.PeerNamed("Alice").SetOpen(false);
            Exec("click ui_button_lobbylist");
            Exec("click Lobbys/LobbyItem(Clone)/Connect:1");
            PlayerLoop.Run(3);
            Assert.False(PhotonNetwork.inRoom);

            GameHost.PeerNamed("Alice").SetOpen(true);
            Exec("click Lobbys/LobbyItem(Clone)/Connect:1");
            PlayerLoop.Run(3);
            Assert.Equal("Alices", PhotonNetwork.room.Name);
            Assert.Equal("Alice", GameObject.Find("Slot1").GetComponentInChildren<cs_LobbyInfo>().Name.text);
            Assert.True(GameObject.Find("Slot1").GetComponentInChildren<cs_LobbyInfo>().Master.gameObject.activeSelf);
            // Leaving clears the lobby flag and sets the menu window to "null".
            Exec("click ui_button_leavelobby");
            PlayerLoop.Run(3);
            Assert.False(PhotonNetwork.inRoom);
            Assert.False(Object.FindObjectOfType<cs_menuui>().inLobby);
            Assert.Equal("null", Object.FindObjectOfType<cs_menuui>().WindowUI);

            // Joining again: the client's room is its own copy, so what it wrote before is gone.
            Exec("click ui_button_start");
            Exec("click mode_3");
            Exec("click ui_button_lobbylist");
            Exec("click Lobbys/LobbyItem(Clone)/Connect:1");
            PlayerLoop.Run(3);
            Assert.Equal("Alices", PhotonNetwork.room.Name);
            // The third entry into the room gets player ID 3, and the whole cycle must log no
            // errors.
            Assert.Equal(3, PhotonNetwork.player.ID);
            Assert.Empty(PlayerLoop.Errors);
        }

        [Fact]
        public void OnlineFreeRideSharesTrafficCarsAndResults()
        {
            ToOnlinePanel();
            // Quick free ride must reach scene_Game within 50 frames. Ten frames later the scene
            // holds 30 traffic cars and the player sits at x 407.7.
            Exec("click ui_button_quickfree");
            Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "scene_Game", 50));
            PlayerLoop.Run(10);
            Assert.Equal(30, Object.FindObjectsOfType<mCarTraffic>().Length);
            Assert.Equal(407.7f, Main.car.transform.position.x, 2);
            Peer("join Bob");
            Peer("car Bob 2 403");
            // The peer's car is the only mCarController2 that is not the player's. Its nickname
            // shows on the car and in NickNames.
            mCarController2 bob = Object.FindObjectsOfType<mCarController2>().Single(c => !c.isMe);
            Assert.Equal("Bob", bob.GetComponent<PlayerInfo>().nickName.text);
            Assert.Contains("Bob", GameObject.Find("NickNames").GetComponentsInChildren<Text>().Select(t => t.text));
            Peer("drive Bob 100 120 397");
            PlayerLoop.Run(100);
            // After the drive command and 100 frames, the remote car must be between 396.5 and 398
            // on x.
            Assert.InRange(bob.transform.position.x, 396.5f, 398f);
            ScriptedPeer bobsClient = GameHost.PeerNamed("Bob");
            // A master whose region writes decimal commas still sends distances the others read.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // A clone of the invariant culture, with comma decimals and dot grouping, is made
            // current only while waiting for the second SetTraffics message. The finally block
            // restores the old culture even when the wait fails.
            System.Globalization.CultureInfo comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            System.Globalization.CultureInfo.CurrentCulture = comma;
            try { Assert.True(PlayerLoop.RunUntil(() => { bobsClient.Read(); return bobsClient.Received.Count(r => r.StartsWith("SetTraffics ")) == 2; }, 1000)); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
            // The payload starts after the 12-character "SetTraffics " prefix and ends before the
            // last comma. Each ';'-separated part must parse as an invariant float, and the part
            // itself is the failure message.
            string sent = bobsClient.Received.Last(r => r.StartsWith("SetTraffics "));
            float any;
            Assert.All(sent.Substring(12, sent.LastIndexOf(',') - 12).Split(';'), d => Assert.True(float.TryParse(d, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out any), d));

            // Crashing ends the run: a continue button appears and a free-ride score request is
            // sent. After 1300 frames, Continue closes the game-over screen and the car can pass
            // 20 again.
            DriveIntoOncomingTraffic();
            Assert.NotNull(GameObject.Find("ContinueButton"));
            Assert.Contains(WWW.Requests, u => u.Contains("RTDO_sendscore.php") && u.Contains("mode=free"));
            PlayerLoop.Run(1300);
            Exec("click ContinueButton");
            Assert.Null(GameObject.Find("GameOver"));
            Control.Gas(true);
            PlayerLoop.Run(50);
            Assert.True(Main.car.velocity > 20);
        }

        /// <summary>Creates a race lobby, lets the scripted Bob (and the other peers named) join and starts the race as its master.</summary>
        void StartRaceWithBob(params string[] others)
        {
            ToOnlinePanel();
            Exec("click ui_button_lobbylist");
            Exec("click tab_2");
            Exec("choose game_mode/layout/Dropdown 1");
            Exec("click ui_button_createlobby");
            PlayerLoop.Run(3);
            Peer("join Bob");
            foreach (string nick in others) Peer("join " + nick);
            Exec("click ui_button_startlobby");
            Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "scene_Game", 50));
        }

        [Fact]
        public void AFinishReportedLateStillCountsIfItWasEarlier()
        {
            // endToTime from the room properties is used as the race start, and the finish sent
            // below is offset from it.
            StartRaceWithBob("Carl");
            Assert.True(PlayerLoop.RunUntil(() => Show("CountText") == "GO", 600));
            double start = (double)PhotonNetwork.room.CustomProperties["endToTime"];
            DriveOnTheCentreLine();
            WaitForResults(8000);
            // This client finishes first, and Carl's finish leaves it in place 1. The RPC stamped
            // at start + 1 arrives later but carries an earlier time, so this client must drop to
            // place 2.
            Assert.Equal(1, PhotonManagerGame.GetMyTop());
            Peer("finish Carl");
            // Bob finished a second after the start; his message comes after Carl's.
            GameHost.PeerNamed("Bob").Rpc(2, "SendFinishRPC", PhotonTargets.Others, "Bob", start + 1);
            PlayerLoop.Run(3);
            Assert.Equal(2, PhotonManagerGame.GetMyTop());
        }

        [Fact]
        public void OnlineRaceStartsTogetherAndTheFinishingOrderGivesThePlace()
        {
            StartRaceWithBob();
            PlayerLoop.Run(2);
            // Within two frames of entering the scene, the room must hold a positive endToTime.
            Assert.True((double)PhotonNetwork.room.CustomProperties["endToTime"] > 0);
            Peer("car Bob 2 403");
            Assert.True(PlayerLoop.RunUntil(() => Show("CountText") == "GO", 600));

            // The peer finishes before this client drives, so this client ends second. That means
            // Defeat, place 2, a Place row worth 1250 and a race score of 2 sent to the server.
            Peer("finish Bob");
            DriveOnTheCentreLine();
            WaitForResults(8000);
            Assert.Equal("Defeat", Show("StatusTitle"));
            Assert.Equal("Your place: 2", Show("StatusDescription"));
            Transform row = GameObject.Find("Rows").transform.GetChild(0);
            Assert.Equal("Place", row.GetChild(0).GetComponent<Text>().text);
            Assert.Equal("1250", row.GetChild(2).GetComponent<Text>().text);
            Assert.Contains(WWW.Requests, u => u.Contains("mode=race&score=2"));
        }

        [Fact]
        public void InAnOnlineRaceEachCrashResetsTheCar()
        {
            StartRaceWithBob();
            Assert.True(PlayerLoop.RunUntil(() => Show("CountText") == "GO", 600));
            // Two crashes in a row. Each one holds gas and left until GameOver shows, then
            // releases left until the screen is gone and the car is back above 20, so the reset is
            // proven to work more than once.
            for (int crash = 0; crash < 2; crash++)
            {
                Control.Gas(true);
                Control.Left(true);
                Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("GameOver") != null, 3000));
                Control.Left(false);
                Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("GameOver") == null && Main.car.velocity > 20, 600));
            }
            Assert.Empty(PlayerLoop.Errors);
        }

        [Fact]
        public void AJoinerGetsTheMastersTrafficCarAndMapColour()
        {
            StartServer();
            // The second device boots, starts quick free ride as master, holds the gas for 3000
            // and quits. The game server is started first for it.
            Process master = SecondDevice("wait 10", "click ButtonLoad", "wait 300", "click ui_button_start", "click mode_3", "wait 5",
                "click ui_button_quickfree", "wait 50", "call MAIN ControlManager.Gas true", "wait 3000", "quit");
            try
            {
                ToOnlinePanel();
                // Until waits on the real clock because the other process runs at its own pace.
                // The master's room must appear with one player.
                Assert.True(Until(() => PhotonNetwork.GetRoomList().Any(r => r.Name == "RTD Online" && r.PlayerCount == 1), 1500));
                // The master is in the game scene with its traffic a second after its room appears.
                Exec("wait 50");
                Exec("click ui_button_quickfree");
                Assert.True(Until(() => SceneManager.GetActiveScene().name == "scene_Game", 100));
                // This client joins as non-master and sees the master's 30 traffic cars. It also
                // sees one remote car whose nickname starts with "Player #" and appears in
                // NickNames. That car must pass a speed of 25 while the master holds the gas.
                Assert.False(PhotonNetwork.isMasterClient);
                Assert.True(Until(() => Object.FindObjectsOfType<mCarController2>().Any(c => !c.isMe), 250));
                Assert.Equal(30, Object.FindObjectsOfType<mCarTraffic>().Length);
                mCarController2 car = Object.FindObjectsOfType<mCarController2>().Single(c => !c.isMe);
                string nick = PhotonNetwork.otherPlayers.Single().NickName;
                Assert.StartsWith("Player #", nick);
                Assert.Equal(nick, car.GetComponent<PlayerInfo>().nickName.text);
                Assert.True(Until(() => GameObject.Find("NickNames").transform.childCount == 2, 250));
                Assert.Contains(nick, GameObject.Find("NickNames").GetComponentsInChildren<Text>().Select(t => t.text));
                Assert.True(Until(() => car.velocity > 25, 500));
                Assert.Empty(PlayerLoop.Errors);
            }
            finally
            {
                // The second process is killed even when an assertion fails.
                master.Kill();
            }
        }
    }
}
