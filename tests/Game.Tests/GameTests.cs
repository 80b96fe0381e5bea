/*
 * Covers the game end to end through the host's command channel and the stepped player loop, plus
 * a few classes built and checked directly. Each test gets the base's new prefs folder and reset
 * statics. Most begin with StartRun, which boots to the menu and enters scene_Game in free ride.
 * They then act through Control, Exec clicks and keys, and frame counts. Results are read back
 * from scene objects, Show texts and PrefsJSON. Frame counts are waiting budgets: a RunUntil that
 * misses its condition within its budget fails the assertion.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class GameTests : Fresh
    {
        [Fact]
        public void FreeRideRunsFromSpawnToResultsAndSavesProgress()
        {
            // Before any input, the car must sit at spawn x 406 at start speed 20, with traffic
            // already placed.
            StartRun();
            Assert.Equal(new Vector3(406, 1, 0), Main.car.transform.position);
            Assert.Equal(20f, Main.car.velocity);
            // The needle's rotation at start speed is kept, so a later change shows that the
            // dashboard follows the speed.
            Transform arrow = Main.car.GetComponent<Dashboard>().speedometer.arrow;
            Quaternion idle = arrow.localRotation;
            Assert.True(Object.FindObjectsOfType<cs_trafficset>().Length > 0);
            Control.Gas(true);
            // 150 frames of held gas must lift the speed above 40 and engage a gear above 0.
            PlayerLoop.Run(150);
            Assert.True(Main.car.velocity > 40);
            Assert.True(Main.car.engine.transmission.currentGear > 0);
            Assert.NotEqual(idle.eulerAngles, arrow.localRotation.eulerAngles);
            // After the car has moved, no road block may lie behind z -350.
            Assert.True(Object.FindObjectOfType<cs_roadsystem>().roads.All(r => r.transform.localPosition.z > -350));

            // Money is read before the run ends, so the saved gain can be set against the results'
            // Total: 1000 before and a Total of 350 must read 1350.
            int money = MoneyTransaction.GetMoney();
            DriveIntoOncomingTraffic();
            Assert.Equal("Free ride", Show("StatusTitle"));
            // Free ride results show seven rows.
            Assert.Equal(7, GameObject.Find("Rows").transform.childCount);
            int total = int.Parse(Show("Total"));
            Assert.True(total > 0);
            Assert.Equal(money + total, MoneyTransaction.GetMoney());
            // The run stats are read straight from the JSON prefs.
            Assert.Equal(2, PrefsJSON.GetInt("player", "stats", "countRuns"));
            Assert.True(PrefsJSON.GetFloat("player", "stats", "totalDistance") > 0);
            Assert.Equal(total, PrefsJSON.GetInt("player", "stats", "totalEarned"));
            Assert.True(PrefsJSON.GetInt("player", "stats", "modeFree") > 0);
            Assert.Empty(PlayerLoop.Errors);
        }

        [Fact]
        public void WheelTiltAndCameraControlsActOnTheCar()
        {
            StartRun();
            // With Tilt on, the control scheme is stored as 2 and the wheel and arrow controls go
            // inactive.
            Exec("toggle Tilt on");
            Assert.Equal(2, PlayerPrefs.GetInt("_control"));
            Assert.Equal("inactive", Show("WheelControl"));
            Assert.Equal("inactive", Show("ArrowsControl"));
            // A tilt of 0.3 held for 60 frames must carry the car more than half a metre right of
            // x 406.
            Exec("tilt 0.3");
            PlayerLoop.Run(60);
            Assert.True(Main.car.transform.position.x > 406.5f);
            Exec("tilt 0");
            Exec("toggle Wheel on");
            Assert.Equal("active", Show("WheelControl"));
            Control.UseWheel(true);
            // The slider is pushed to -1.5, but the horizontal input reads -1.
            Exec("slide WheelSlider -1.5");
            Assert.Equal(-1f, Control.horizontal);
            PlayerLoop.Run(60);
            Assert.True(Main.car.transform.position.x < 406.5f);
            Control.UseWheel(false);

            // The camera button must switch to another view, and the Interier child is active
            // exactly when that view is first person.
            ControlManager.CameraView view = Control.camType;
            Exec("click CameraButton");
            Assert.NotEqual(view, Control.camType);
            Assert.Equal(Control.camType == ControlManager.CameraView.FIRST_PERSON, Main.car.transform.Find("Interier").gameObject.activeSelf);
        }

        [Fact]
        public void TrafficBrakesBehindSlowerCarsAndAsksThemToChangeLane()
        {
            StartRun();
            // Unity carries out Destroy at the end of the frame, so one frame runs before the
            // density is set to 0. After that, the two sedans placed here are the only traffic.
            foreach (cs_trafficset t in Object.FindObjectsOfType<cs_trafficset>()) Object.Destroy(t.gameObject);
            PlayerLoop.Run(1);
            Object.FindObjectOfType<cs_roadsystem>().TrafficDensity = 0;
            GameObject prefab = (GameObject)Resources.Load("Traffic/traffic_sedan", typeof(GameObject));
            Transform forward = GameObject.Find("Traffic/Forward").transform;
            // Both sedans go in forward lane 1 at x 402.5, with the slow one 30 m ahead.
            cs_trafficset slow = ((GameObject)Object.Instantiate(prefab, new Vector3(402.5f, 0.4f, 230), Quaternion.identity, forward)).GetComponent<cs_trafficset>();
            cs_trafficset fast = ((GameObject)Object.Instantiate(prefab, new Vector3(402.5f, 0.4f, 200), Quaternion.identity, forward)).GetComponent<cs_trafficset>();
            slow.pos_Forward = fast.pos_Forward = true;
            slow.pos_number = fast.pos_number = 1;
            slow.Speed = 18;
            fast.Speed = 30;
            // On catching up, the fast car brakes to 0.96 of the slow car's speed: 18 × 0.96 =
            // 17.28. Meanwhile the slow car is told to change position.
            Assert.True(PlayerLoop.RunUntil(() => fast.Status == cs_trafficset.State.Brake, 300));
            Assert.Equal(18 * 0.96f, fast.Speed, 3);
            Assert.Equal(cs_trafficset.State.ChangePosition, slow.Status);
            // The slow car settles in lane 2, whose fixed x is 407.
            Assert.True(PlayerLoop.RunUntil(() => slow.pos_number == 2, 600));
            Assert.Equal(407f, slow.fixedPosition.x, 2);

            // With every spawn point's safety ray blocked, no car spawns and the game goes on; the
            // cars that leave the road drop their pause handlers.
            BoxCollider block = new GameObject("Block").AddComponent<BoxCollider>();
            // The block stands on the centre line x 399, 15 m beyond the first spawn point under
            // PointLeft, and is 40 m wide.
            block.transform.position = new Vector3(399, 1.77f, GameObject.Find("PointLeft").transform.GetChild(0).position.z + 15);
            block.size = new Vector3(40, 4, 10);
            Object.FindObjectOfType<cs_roadsystem>().TrafficDensity = 40;
            DriveOnTheCentreLine();
            // Destroyed objects compare equal to null in Unity, so this waits until both sedans
            // are removed.
            Assert.True(PlayerLoop.RunUntil(() => slow == null && fast == null, 3000));
            Assert.Empty(Object.FindObjectsOfType<cs_trafficset>());
            // OnPause is a private static delegate on Main, read by reflection. Each handler left
            // in it must be static or belong to an object not yet destroyed.
            System.Delegate onPause = (System.Delegate)typeof(Main).GetField("OnPause", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            Assert.All(onPause.GetInvocationList(), h => Assert.True(h.Target == null || (Object)h.Target != null));
            Assert.Empty(PlayerLoop.Errors);
        }

        [Fact]
        public void PauseStopsTheRunResumeCountsDownAndMenuReturns()
        {
            StartRun();
            Control.Gas(true);
            PlayerLoop.Run(100);
            Exec("click PauseButton");
            Assert.NotNull(GameObject.Find("PauseWindow"));
            // While paused, 100 frames must leave both the speed and the first road block's z
            // unchanged.
            float v = Main.car.velocity;
            float z = Object.FindObjectOfType<cs_roadsystem>().roads[0].transform.position.z;
            PlayerLoop.Run(100);
            Assert.Equal(v, Main.car.velocity);
            Assert.Equal(z, Object.FindObjectOfType<cs_roadsystem>().roads[0].transform.position.z);

            // Resume starts a countdown at 3. The car stays frozen for 100 frames and gains speed
            // within the next 120.
            Exec("click ResumeButton");
            Assert.Equal("3", Show("CountText"));
            PlayerLoop.Run(100);
            Assert.Equal(v, Main.car.velocity);
            PlayerLoop.Run(120);
            Assert.True(Main.car.velocity > v);

            // Restart from the pause menu reloads scene_Game with a new MAIN and keeps free ride.
            GameObject oldMain = GameObject.Find("MAIN");
            Exec("click PauseButton");
            Exec("click RestartButton");
            Assert.NotSame(oldMain, GameObject.Find("MAIN"));
            Assert.Equal("scene_Game", SceneManager.GetActiveScene().name);
            Assert.Equal(ModeType.FREE_RIDE, DataTransfer.Inst.modeType);

            PlayerLoop.Run(300);
            Exec("click PauseButton");
            // Menu passes through scene_Load, with the next level saved under _loadlevel.
            Exec("click MenuButton");
            Assert.Equal("scene_Load", SceneManager.GetActiveScene().name);
            Assert.Equal("MainMenu", PlayerPrefs.GetString("_loadlevel"));
            Assert.Empty(PlayerLoop.Errors);
        }

        [Fact]
        public void SceneDressingFollowsTheSettingsAndTheRoad()
        {
            // Writing _mirror 0 and quitting makes the next start, over the same folder, read the
            // mirror as off.
            Boot();
            PlayerPrefs.SetInt("_mirror", 0);
            Host.GameHost.Quit();
            StartRun();
            Assert.Null(GameObject.Find("CameraRear"));
            Assert.Contains(Object.FindObjectOfType<cs_musicsystem>().AS.clip.name, new[] { "game_1", "game_2" });
            Light day = GameObject.Find("DayLight").GetComponent<Light>();
            Assert.NotEqual(Color.white, day.color);
            Assert.NotEqual(new Color(0, 0, 0, 0), RenderSettings.ambientLight);

            cs_roadsystem road = Object.FindObjectOfType<cs_roadsystem>();
            DriveOnTheCentreLine();
            PlayerLoop.Run(200);
            int ambient = road.Ambient;
            // The ambient length is set one past the private roadBlockCount, read by reflection.
            // The background animation must then play, the ambient must change and a block named
            // with _to_ must be laid.
            road.ambientLenght = (int)typeof(cs_roadsystem).GetField("roadBlockCount", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(road) + 1;
            Animation change = GameObject.Find("BackGround").GetComponent<Animation>();
            Assert.True(PlayerLoop.RunUntil(() => change.isPlaying, 1000));
            Assert.True(PlayerLoop.RunUntil(() => road.Ambient != ambient, 1000));
            Assert.Contains(road.roads, r => r.name.Contains("_to_"));
            Assert.True(PlayerLoop.RunUntil(() => !change.isPlaying, 1000));
            // Once the animation stops, the background offset is 0 for ambient 1 and 0.5 for any
            // other.
            Assert.Equal(road.Ambient == 1 ? 0f : 0.5f, road.BGoffsetY);

            Exec("click PauseButton");
            Exec("click MenuButton");
            PlayerLoop.Run(10);
            Exec("click ButtonLoad");
            PlayerLoop.Run(200);
            Assert.Contains(Object.FindObjectOfType<cs_musicsystem>().AS.clip.name, new[] { "menu_1", "menu_2" });
        }

        [Fact]
        public void PoolShowsOnQAndHidesOnE()
        {
            StartRun();
            cs_PoolSystem system = Object.FindObjectOfType<cs_PoolSystem>();
            GameObject pool = system.gameObject;
            // Q adds one pool item and E removes it again.
            Assert.Equal(0, system.PoolItemsCount);
            Exec("key Q");
            Assert.Equal(1, system.PoolItemsCount);
            // The newest child is the shown item: it has left y -400, and its objects entry, found
            // through the item's index, is marked shown.
            Transform shown = pool.transform.GetChild(pool.transform.childCount - 1);
            Assert.NotEqual(-400f, shown.localPosition.y);
            Assert.True(system.objects[shown.GetComponent<cs_poolitem>().index].isShow);
            Exec("key E");
            Assert.Equal(0, system.PoolItemsCount);
            Assert.Equal(-400f, pool.transform.GetChild(0).localPosition.y);
        }

        [Fact]
        public void GearsShiftUpWithSpeedAndDownBelowTheirBand()
        {
            // The transmission is driven directly, with five gears and a bare AudioController
            // whose gear sound can be checked.
            DataTransfer.Inst.countGears = 5;
            AudioController audio = new GameObject("audio").AddComponent<AudioController>();
            audio.gear = audio.gameObject.AddComponent<AudioSource>();
            Transmission11 t = new Transmission11();
            t.SetAudioController(audio);
            t.Init(200, 20);
            Assert.Equal(44f, t.step, 3);
            // At 50 the gear stays 0 for eleven frames and turns 1 on the twelfth call, with the
            // gear sound playing.
            for (int i = 0; i < 11; i++) { PlayerLoop.Run(1); Assert.Equal(0, t.GetCurrentGear(50)); }
            Assert.Equal(1, t.GetCurrentGear(50));
            Assert.True(audio.gear.isPlaying);
            // At 120 the gear reads 1 at first and reaches 2 after the same wait.
            Assert.Equal(1, t.GetCurrentGear(120));
            for (int i = 0; i < 11; i++) { PlayerLoop.Run(1); t.GetCurrentGear(120); }
            Assert.Equal(2, t.currentGear);
            // CheckGear keeps gear 2 at 75 and drops to gear 1 at 74.
            t.CheckGear(75);
            Assert.Equal(2, t.currentGear);
            t.CheckGear(74);
            Assert.Equal(1, t.currentGear);
        }

        [Fact]
        public void FootprintsCollideOnlyWhenTheyWillOverlapOnBothAxes()
        {
            Boot();
            PlayerLoop.Run(1);
            ColliderGS a = Footprint("a", 400, 0);
            ColliderGS b = Footprint("b", 401.5f, 3);
            ColliderGS far = Footprint("far", 403, 3);
            ColliderGS ahead = Footprint("ahead", 400, 6);
            PlayerLoop.Run(1);
            // The half width 1 and forward 2.25 are halves of the box's 2 and 4.5.
            Assert.Equal(1f, a.widthHalf);
            Assert.Equal(2.25f, a.forward);
            float dx, dy;
            // b is 1.5 m across and 3 m ahead, so both axes overlap: dx = 2 - 1.5 = 0.5 and dy =
            // 4.5 - 3 = 1.5.
            Assert.True(a.FutureCollisionCheck(b, out dx, out dy));
            Assert.Equal(0.5f, dx, 3);
            Assert.Equal(1.5f, dy, 3);
            // far is 3 m across, beyond the 2 m limit, and ahead is 6 m forward, beyond 4.5. Each
            // overlaps on the other axis only.
            Assert.False(a.FutureCollisionCheck(far, out dx, out dy));
            Assert.False(a.FutureCollisionCheck(ahead, out dx, out dy));
        }

        /// <summary>
        /// Builds a decoration collider at (x, 0, z) with a 2 × 1 × 4.5 box.
        /// </summary>
        static ColliderGS Footprint(string name, float x, float z)
        {
            GameObject g = new GameObject(name);
            g.transform.position = new Vector3(x, 0, z);
            BoxCollider box = g.AddComponent<BoxCollider>();
            box.size = new Vector3(2, 1, 4.5f);
            ColliderGS col = g.AddComponent<ColliderGS>();
            col.type = ColliderGS.ColliderGSType.DECORATION;
            return col;
        }

        [Fact]
        public void ScoreRowsPriceResultsAndCombos()
        {
            LangLoad.WriteHashtable("ENGLISH");
            // A distance row at 0.5 with result 101 prices at 50, the 50.5 truncated. The VIP
            // price multiplies the whole 50.5 before truncating.
            ScoreItem row = new ScoreItem("distance", 0.5f) { result = 101 };
            Assert.Equal(50, row.price);
            Assert.Equal((int)(50.5f * MoneyTransaction.vipFactor), row.priceVIP);
            // A fine with result -1 shows a dash and costs the full 800, even for VIP.
            ScoreItem fine = new ScoreItem("pursuitLose", 800) { result = -1 };
            Assert.Equal("-", fine.GetColumn(1));
            Assert.Equal(-800, fine.priceVIP);
            // A reversed row for place 2 pays 1250, half of 2500.
            ScoreItem place = new ScoreItem("myPlace", 2500) { isReverce = true, result = 2 };
            Assert.Equal(1250, place.price);
            Assert.Equal((int)(1250 * MoneyTransaction.vipFactor), place.priceVIP);

            StartRun();
            Score score = GameObject.Find("MAIN").GetComponent<Score>();
            // Two results 50 frames apart show x2 and set row 5 to 5. A third, 200 frames later,
            // leaves row 5 at 5 and shows x1.
            score.AddResult(0, 1);
            PlayerLoop.Run(50);
            score.AddResult(0, 1);
            Assert.Equal(5f, score.scores[5].result);
            Assert.Equal("x2", Show("Convergence/Text"));
            PlayerLoop.Run(200);
            score.AddResult(0, 1);
            Assert.Equal(5f, score.scores[5].result);
            Assert.Equal("x1", Show("Convergence/Text"));
        }

        [Fact]
        public void RoadPickTableHoldsEachBlockByItsPercent()
        {
            StartRun();
            foreach (cs_roadsystem.MainRoad m in Object.FindObjectOfType<cs_roadsystem>().MainRoads)
            {
                // The six picks hold block 1 three times, block 2 twice and block 3 once: 3 + 2 +
                // 1 = 6.
                Assert.Equal(6, m.Random.Length);
                for (int i = 0; i < 3; i++) Assert.Equal(3 - i, m.Random.Count(v => v == i + 1));
            }
        }
    }
}
