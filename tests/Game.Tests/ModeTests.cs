/*
 * Drives whole game runs and checks how each mode ends: the police pursuit (caught or escaped),
 * the race against a bot, and four career missions started from the mission menu. Each test reads
 * the outcome from on-screen texts looked up by object name, from the results table through Rows,
 * and from the saved state in PrefsJSON and PlayerPrefs. The career tests go through StartMission,
 * which seeds the completed-missions string, boots to the menu again and clicks through to a
 * loaded mission before any check runs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ModeTests : Fresh
    {
        /// <summary>
        /// Reads the results table. Each child of Rows gives its first and third child texts joined
        /// by '='. A row labelled Escape with the value 5000 becomes "Escape=5000", and the rows
        /// keep their child order.
        /// </summary>
        static string[] Rows()
        {
            return GameObject.Find("Rows").transform.Cast<Transform>().Select(r => r.GetChild(0).GetComponent<UnityEngine.UI.Text>().text + "=" + r.GetChild(2).GetComponent<UnityEngine.UI.Text>().text).ToArray();
        }

        [Fact]
        public void PursuitCatchesAnIdleDriverAndFinesHim()
        {
            // In mode 2 the single PathSearch found is the police car. It must be following the
            // player, hold a non-empty traffics list and show the PoliceBar as active.
            StartRun(2);
            PathSearch police = Object.FindObjectOfType<PathSearch>();
            Assert.True(police.isFollowMe);
            Assert.True(police.traffics.Count > 0);
            Assert.Equal("active", Show("PoliceBar"));
            // The car is never driven here, so the run has to reach its results within the limit
            // of 4000 and end with the catch.
            WaitForResults(4000);
            Assert.Equal("The police caught you", Show("StatusDescription"));
            // The chase ends once: no further lose on later steps.
            int sets = 0;
            // Debug.Output is swapped for a counter of "SET description" lines and put back after
            // 20 frames. This shows whether the status changes again without losing the normal
            // output for the rest of the test.
            System.Action<string> output = Debug.Output;
            Debug.Output = s => { if (s.StartsWith("SET description")) sets++; };
            PlayerLoop.Run(20);
            Debug.Output = output;
            Assert.Equal(0, sets);
            // The fine is the last results row. Its value, read with int.Parse after the '=', must
            // equal the amountFines stat, so a row "Fine=-300" must leave amountFines at -300.
            string fine = Rows().Last();
            Assert.StartsWith("Fine=-", fine);
            Assert.Equal(int.Parse(fine.Split('=')[1]), PrefsJSON.GetInt("player", "stats", "amountFines"));
            Assert.True(PrefsJSON.GetInt("player", "stats", "modePolice") != 0);
        }

        [Fact]
        public void PursuitIsEscapedWhenThePoliceFallFarBehind()
        {
            StartRun(2);
            DriveOnTheCentreLine();
            PathSearch police = Object.FindObjectOfType<PathSearch>();
            // The police fixedPosition keeps its x and y but is moved to z = -2000. That must end
            // the pursuit as an escape, listed last with 5000.
            police.fixedPosition = new Vector3(police.fixedPosition.x, police.fixedPosition.y, -2000);
            WaitForResults(3000);
            Assert.Equal("You escaped from the police", Show("StatusDescription"));
            Assert.Equal("Escape=5000", Rows().Last());
        }

        [Fact]
        public void RaceAgainstTheBotIsDecidedAtTheFinish()
        {
            // frames: 0 starts mode 1 without running frames, so the countdown can be watched from
            // its first value.
            StartRun(1, frames: 0);
            // The 7 s count runs through to GO when the camera intro restarts it at 3.
            System.Collections.Generic.List<string> counts = new System.Collections.Generic.List<string>();
            // Adds each new non-empty CountText value once, skipping repeats across frames, until
            // GO shows or 500 frames pass.
            Assert.True(PlayerLoop.RunUntil(() => { string c = Show("CountText"); if (c != "" && counts.LastOrDefault() != c) counts.Add(c); return c == "GO"; }, 500));
            // Any "8" seen is dropped before the sequence is compared.
            Assert.Equal(new[] { "7", "6", "5", "4", "3", "2", "1", "GO" }, counts.Where(c => c != "8"));
            // The bot is a local AI car. It has a ColliderGS marked isAI, no PhotonView and no
            // mCarController2, it is labelled Bot, and it is already released when GO shows.
            PathSearch bot = Object.FindObjectOfType<PathSearch>();
            Assert.NotNull(bot.GetComponent<ColliderGS>());
            Assert.True(bot.GetComponent<ColliderGS>().isAI);
            Assert.Null(bot.GetComponent<PhotonView>());
            Assert.Null(bot.GetComponent<mCarController2>());
            Assert.Equal("Bot", bot.GetComponentInChildren<UnityEngine.UI.Text>().text);
            Assert.True(bot.isGo);
            // The x of the AiCarIco object is read before driving and must differ after 500
            // frames.
            float icon = GameObject.Find("AiCarIco").transform.localPosition.x;
            DriveOnTheCentreLine();
            PlayerLoop.Run(500);
            Assert.NotEqual(icon, GameObject.Find("AiCarIco").transform.localPosition.x);
            WaitForResults(20000);
            string title = Show("StatusTitle");
            // Either outcome is accepted. The checks below tie the result to the title: modeRace
            // is 1 only on Victory, and the first row reads "Victory=3000" only then.
            Assert.Contains(title, new[] { "Victory", "Defeat" });
            Assert.Equal(title == "Victory" ? 1 : 0, PrefsJSON.GetInt("player", "stats", "modeRace"));
            Assert.Equal(title == "Victory", Rows()[0] == "Victory=3000");
        }

        /// <summary>
        /// Writes the given completed list into _mcom; for example, "0;" marks mission 0. It then
        /// quits the booted game, boots to the menu again and clicks the mission button whose
        /// missionID matches. Finally it starts and loads the mission, with 280 frames run for the
        /// scene.
        /// </summary>
        void StartMission(int id, string completed = "")
        {
            Boot();
            PlayerPrefs.SetString("_mcom", completed);
            Host.GameHost.Quit();
            BootToMenu();
            cs_missions_system missions = Object.FindObjectOfType<cs_missions_system>();
            // FindIndex gives -1 when no button has that id. Indexing with -1 then throws, which
            // fails the test.
            int button = System.Array.FindIndex(missions.ButtonMissions, b => b.missionID == id);
            missions.ButtonMissions[button].button.Click();
            Exec("click ui_button_startmission");
            PlayerLoop.Run(10);
            Exec("click ButtonLoad");
            PlayerLoop.Run(280);
        }

        [Fact]
        public void CareerOnTimeAddsTimeAtCheckpointsAndFinishes()
        {
            StartMission(0);
            DriveOnTheCentreLine();
            // Reaching a checkpoint shows "+15" in AddTime. The run must then finish as a win, and
            // mission 0 is appended to _mcom as "0;".
            Assert.True(PlayerLoop.RunUntil(() => Show("AddTime") == "+15", 3000));
            WaitForResults(8000);
            Assert.Equal("You won!", Show("StatusDescription"));
            Assert.Equal("Mission accomplished=3000", Rows()[0]);
            Assert.Equal("0;", PlayerPrefs.GetString("_mcom"));
        }

        [Fact]
        public void CareerOnTimeEndsWhenTimeRunsOut()
        {
            StartMission(0);
            // Without driving, mission 0 times out and _mcom stays empty.
            WaitForResults(3000);
            Assert.Equal("Time is up", Show("StatusDescription"));
            Assert.Equal(string.Empty, PlayerPrefs.GetString("_mcom"));
        }

        [Fact]
        public void CareerOvertakeCountsDownToTheGoal()
        {
            StartMission(1);
            // Mission 1 starts with 5 in Count, and the count must drop once the player drives.
            Assert.Equal("5", Show("Count"));
            DriveOnTheCentreLine();
            Assert.True(PlayerLoop.RunUntil(() => Show("Count") != "5", 3000));
            WaitForResults(4000);
            string end = Show("StatusDescription");
            Assert.Contains(end, new[] { "You won!", "Time is up" });
            // Either ending is allowed, but only a win appends "1;" to _mcom.
            Assert.Equal(end == "You won!" ? "1;" : "", PlayerPrefs.GetString("_mcom"));
        }

        [Fact]
        public void CareerNoDamageEndsAtAnyContactOrCompletesTheDistance()
        {
            StartMission(2);
            // A slow car ahead in the player's lane.
            GameObject prefab = (GameObject)Resources.Load("Traffic/traffic_sedan", typeof(GameObject));
            // The sedan is parented under Traffic/Forward at z 60. It is given pos_Forward true,
            // pos_number 2 and Speed 5.
            cs_trafficset slow = ((GameObject)Object.Instantiate(prefab, new Vector3(407, 0.4f, 60), Quaternion.identity, GameObject.Find("Traffic/Forward").transform)).GetComponent<cs_trafficset>();
            slow.pos_Forward = true;
            slow.pos_number = 2;
            slow.Speed = 5;
            // Only the gas is held, with no steering, so the player runs into the slow car and the
            // mission must end as damaged.
            Control.Gas(true);
            WaitForResults(6000);
            Assert.Equal("The car was damaged", Show("StatusDescription"));
            // The game is quit before the second attempt so that StartMission can boot again.
            Host.GameHost.Quit();

            StartMission(2);
            DriveOnTheCentreLine();
            WaitForResults(6000);
            Assert.Equal("You won!", Show("StatusDescription"));
            Assert.Equal("2;", PlayerPrefs.GetString("_mcom"));
        }

        [Fact]
        public void CareerScoreCountsDownToTheTarget()
        {
            // Mission 3 starts with "0;" already in _mcom, so a win appends "3;" after it, giving
            // "0;3;".
            StartMission(3, "0;");
            int left = int.Parse(Show("Count"));
            DriveOnTheCentreLine();
            Assert.True(int.Parse(Show("Count")) < left);
            WaitForResults(6000);
            Assert.Equal("You won!", Show("StatusDescription"));
            Assert.Equal("Mission accomplished=3500", Rows()[0]);
            Assert.Equal("0;3;", PlayerPrefs.GetString("_mcom"));
        }
    }
}
