// The host's scene_Game: MAIN with the game scripts, the game modes, the road system with its
// blocks and spawn points, the camera rig, the game's windows; and the prefabs the scene uses: the
// traffic cars (registered under Resources "Traffic/...") and each car's game prefab.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    static partial class Scenes
    {
        /// <summary>The traffic prefabs, registered once per process under Resources "Traffic/...".</summary>
        static void RegisterTraffic()
        {
            // Any asset already under "Traffic" means an earlier load registered the set, so a
            // second load of the scene registers nothing again.
            if (Resources.LoadAll("Traffic").Length > 0) return;
            string[] names = { "traffic_sedan", "traffic_van", "traffic_truck" };
            for (int i = 0; i < names.Length; i++)
            {
                // The length grows by 1.5 per index: sedan 4.5, van 6, truck 7.5; width and height
                // stay the same.
                float length = 4.5f + 1.5f * i;
                // The fill runs inside B.Prefab before the next iteration, so each car gets the
                // length of its own index.
                GameObject car = B.Prefab(names[i], g =>
                {
                    g.tag = "Traffic";
                    BoxCollider box = g.AddComponent<BoxCollider>();
                    box.size = new Vector3(2.6f, 1.6f, length);
                    // Lifting the centre by half the 1.6 height puts the box's bottom at the
                    // object's origin.
                    box.center = new Vector3(0, 0.8f, 0);
                    g.AddComponent<cs_trafficset>();
                    g.AddComponent<ColliderGS>().type = ColliderGS.ColliderGSType.TRAFFIC;
                    g.AddComponent<PathTraffic>();
                    g.AddComponent<Animator>();
                    g.AddComponent<PhotonView>();
                    g.AddComponent<mCarTraffic>();
                }, false);
                // The "Traffic/" path is what the LoadAll guard above looks under on the next
                // call.
                Resources.Register("Traffic/" + names[i], car);
            }
        }

        /// <summary>A car's game prefab (CarSetting.prefabGame): the player's car in scene_Game.</summary>
        static GameObject GameCar(int index)
        {
            // The player car is built as a non-UI prefab; the fill wires every component to
            // children it creates itself, so the prefab needs nothing else in the scene.
            return B.Prefab("car_game_" + index, g =>
            {
                g.tag = "Player";
                Transform t = g.transform;
                g.AddComponent<Rigidbody>().mass = 1200;
                BoxCollider box = g.AddComponent<BoxCollider>();
                // A trigger box, later handed to ColliderGS as colThirdCam too.
                box.isTrigger = true;
                box.size = new Vector3(2, 1.5f, 4.4f);
                box.center = new Vector3(0, 0.75f, 0);
                CarController11 car = g.AddComponent<CarController11>();
                car.engine = new Engine11 { transmission = new Transmission11() };
                car.CoM = B.Go("CoM", t, new Vector3(0, 0.4f, 0.1f)).transform;
                List<Wheel7> wheels = new List<Wheel7>();
                // Four wheels in this order: x 0.8 then -0.8 at the front (z 1.3), the same at the
                // rear (z -1.3), all 0.3 up; car.wheel keeps that order.
                foreach (Vector3 p in new[] { new Vector3(0.8f, 0.3f, 1.3f), new Vector3(-0.8f, 0.3f, 1.3f), new Vector3(0.8f, 0.3f, -1.3f), new Vector3(-0.8f, 0.3f, -1.3f) })
                {
                    Wheel7 w = B.Go("Wheel", t, p).AddComponent<Wheel7>();
                    // Each wheel's visual is a separate child, so wheel and mesh transforms can
                    // move apart.
                    w.obj = B.Go("WheelMesh", w.transform).transform;
                    w.radius = 0.33f; w.upLimit = 0.1f; w.downLimit = 0.2f;
                    wheels.Add(w);
                }
                car.wheel = wheels.ToArray();

                // The exterior group holds the rear flares, a shadow plane and the front wheel
                // transforms that steer.
                Transform exterier = B.Go("Exterier", t).transform;
                Transform flares = B.Go("rear_flares", exterier).transform;
                B.Go("flare_left", flares).AddComponent<MeshRenderer>();
                B.Go("flare_right", flares).AddComponent<MeshRenderer>();
                B.Go("rearlight_plane", B.Go("shadow", exterier).transform).AddComponent<MeshRenderer>();
                car.WheelRotationLeft = B.Go("WheelFrontLeft", exterier).transform;
                car.WheelRotationRight = B.Go("WheelFrontRight", exterier).transform;

                Transform interier = B.Go("Interier", t).transform;
                car.WheelRotationMesh = B.Go("SteeringWheel", interier).transform;
                // The head chain is Head > BodyRight > Child > CameraParent, with CameraCar and
                // CameraOther under CameraParent; BodyLeft and EmptyCamera hang directly off Head.
                HeadControl head = B.Go("Head", interier).AddComponent<HeadControl>();
                head.car = car;
                head.bodyRight = B.Go("BodyRight", head.transform).transform;
                head.bodyLeft = B.Go("BodyLeft", head.transform).transform;
                head.child = B.Go("Child", head.bodyRight).transform;
                head.handRight = B.Go("HandRight", head.bodyRight).transform;
                Transform camParent = B.Go("CameraParent", head.child).transform;
                head.cameraTransformCar = B.Go("CameraCar", camParent).AddComponent<Camera>();
                head.cameraTransformOther = B.Go("CameraOther", camParent).transform;
                head.emptyCameraOnCar = B.Go("EmptyCamera", head.transform).transform;
                // The car and the head point to each other, head.car having been set above.
                car.headControl = head;
                car.interier = interier;
                car.exterier = exterier;
                car.headForRoadRoughness = head.transform;
                B.Go("Follow", t, new Vector3(0, 0.5f, 0));

                Dashboard dash = g.AddComponent<Dashboard>();
                // Both needles sweep from rotation 120 to -120; only the speedometer gets a
                // full-scale value, 260.
                dash.speedometer.startRotation = 120; dash.speedometer.endRotation = -120;
                dash.speedometer.maxSpeedOnSpeedometer = 260;
                dash.speedometer.arrow = B.Go("SpeedArrow", interier).transform;
                dash.tachometer.startRotation = 120; dash.tachometer.endRotation = -120;
                dash.tachometer.arrow = B.Go("RpmArrow", interier).transform;

                ColliderGS col = g.AddComponent<ColliderGS>();
                // Marked as the player's own car, with the trigger box from above as its
                // third-camera collider.
                col.type = ColliderGS.ColliderGSType.ME;
                col.colThirdCam = box;
                g.AddComponent<PathTraffic>();

                AudioController audio = g.AddComponent<AudioController>();
                Transform sounds = B.Go("Sounds", t).transform;
                // Eight sources, each on its own child under Sounds, so each can play, stop or
                // change volume alone.
                audio.engine = B.Audio("engine", sounds); audio.traffic = B.Audio("traffic", sounds);
                audio.wind = B.Audio("wind", sounds); audio.hit_1 = B.Audio("hit_1", sounds);
                audio.hit_2 = B.Audio("hit_2", sounds); audio.gear = B.Audio("gear", sounds);
                audio.screech = B.Audio("screech", sounds); audio.crash = B.Audio("crash", sounds);
                g.AddComponent<PhotonView>();
                mCarController2 net = g.AddComponent<mCarController2>();
                // The network component is flagged as the local car and given no wheel transforms.
                net.isMe = true;
                net.wheels = new Transform[0];
            }, false);
        }

        /// <summary>
        /// Order matters: traffic prefabs first; Modes before the Online mode, which looks up the
        /// ProgressBar that Modes makes; the RaceBar only after Set creates it; Road and Dressing
        /// last.
        /// </summary>
        static void Game()
        {
            RegisterTraffic();

            GameObject mainGo = B.Go("MAIN");
            ControlManager control = mainGo.AddComponent<ControlManager>();
            // View ID 2 is fixed because the scripted peers send their RPCs to view 2.
            mainGo.AddComponent<PhotonView>().viewID = 2;
            PhotonManagerGame photon = mainGo.AddComponent<PhotonManagerGame>();
            mainGo.AddComponent<TrafficManager>();
            mainGo.AddComponent<MapLine>();
            Score score = mainGo.AddComponent<Score>();
            Countdown2 countdown = mainGo.AddComponent<Countdown2>();
            Main main = mainGo.AddComponent<Main>();
            Transform modes = B.Go("GameMode", mainGo.transform).transform;
            Transform pool = B.Go("Pool").transform;
            // Five items exist under Pool before cs_PoolSystem is added.
            for (int i = 0; i < 5; i++) B.Go("PoolItem", pool).AddComponent<cs_poolitem>();
            pool.gameObject.AddComponent<cs_PoolSystem>();

            Services();
            Transform canvas = B.Go("Canvas", null, true).transform;
            canvas.gameObject.AddComponent<CanvasScaler>();

            // Controls
            control.ls_matBrakeOff = B.Material("BrakeOff"); control.ls_matBrakeOn = B.Material("BrakeOn");
            // Four materials, two for the brake off and on and two for the road brake, are handed
            // over for ControlManager to use.
            control.ls_matroadBrakeOff = B.Material("RoadBrakeOff"); control.ls_matroadBrakeOn = B.Material("RoadBrakeOn");
            Transform controls = B.Go("Controls", canvas, true).transform;
            control.controlToggles = B.Go("ControlToggles", controls, true).transform;
            // All three toggles join this group, so turning one on turns the others off.
            ToggleGroup group = control.controlToggles.gameObject.AddComponent<ToggleGroup>();
            B.Add<Toggle>("Wheel", control.controlToggles).onValueChanged.AddListener(control.ToggleWheel);
            B.Add<Toggle>("Arrows", control.controlToggles).onValueChanged.AddListener(control.ToggleArrows);
            B.Add<Toggle>("Tilt", control.controlToggles).onValueChanged.AddListener(control.ToggleAccelerometr);
            foreach (Toggle t in control.controlToggles.GetComponentsInChildren<Toggle>()) t.group = group;
            control.ArrowsGO = B.Go("ArrowsControl", controls, true);
            control.AccelerometrGO = B.Go("TiltControl", controls, true);
            control.WheelGO = B.Go("WheelControl", controls, true);
            control.sliderForWheel = B.Add<Slider>("WheelSlider", control.WheelGO.transform);
            // The wheel slider runs from -2 to 2, 0 in the middle.
            control.sliderForWheel.minValue = -2; control.sliderForWheel.maxValue = 2;
            control.wheelTransform = B.Image("WheelImage", control.WheelGO.transform).transform;
            // Only the chosen control's panel shows: its toggle turns it on when ControlManager starts.
            foreach (GameObject panel in new[] { control.ArrowsGO, control.AccelerometrGO, control.WheelGO }) panel.SetActive(false);
            B.Button("CameraButton", controls, control.ChangeCamera);

            ThirdPersonView third = B.Go("ThirdCamera").AddComponent<ThirdPersonView>();
            // The only camera tagged MainCamera is the ThirdCamera's child; the car's cameras stay
            // untagged.
            B.Go("Camera", third.transform).AddComponent<Camera>().tag = "MainCamera";
            Animator intro = third.gameObject.AddComponent<Animator>();
            // A 4.5 s intro under "Entry": BeginLookAt at 0.5 s, BeginRace at 4 s,
            // EndAnimationBeginRace at 4.2 s.
            intro.clips["Entry"] = B.Clip("CameraIntro", 4.5f).Event(0.5f, "BeginLookAt").Event(4f, "BeginRace").Event(4.2f, "EndAnimationBeginRace");
            control.thirdCam = third;

            // HUD
            Transform hud = B.Go("HUD", canvas, true).transform;
            score.totalScoreText = B.Text("TotalScore", hud);
            score.carSpeedText = B.Text("CarSpeed", hud);
            // Both labels are children named "Text"; their parents, Convergence and
            // OppositeDirection, tell them apart.
            score.convergenceText = B.Text("Text", B.Go("Convergence", hud, true).transform);
            score.opposideDirectionText = B.Text("Text", B.Go("OppositeDirection", hud, true).transform);
            score.carIcoProgressBar = B.Image("CarIcoProgressBar", hud);
            score.carIcoPursuit = B.Image("CarIcoPursuit", hud);
            score.carIcoToTime = B.Image("CarIcoToTime", hud);
            // Each window button passes Main.OpenWindow a key: "pause" here, then "resume",
            // "restart" and "goMenu".
            B.Button("PauseButton", hud, () => main.OpenWindow("pause"));

            // Countdown
            countdown.background = B.Image("CountdownBackground", canvas);
            countdown.countText = B.Text("CountText", B.Go("Countdown", canvas, true).transform);
            // Main gets the Countdown panel, the text's parent, not the text.
            main.countdown = countdown.countText.transform.parent.gameObject;
            main.background = B.Go("WindowBackground", canvas, true);
            main.background.SetActive(false);

            // Pause window
            GameObject pause = B.Go("PauseWindow", canvas, true);
            score.pauseTimeText = B.Text("PauseTime", pause.transform);
            score.pauseDistanceText = B.Text("PauseDistance", pause.transform);
            score.pauseCarIco = B.Image("PauseCarIco", pause.transform);
            B.Button("ResumeButton", pause.transform, () => main.OpenWindow("resume"));
            B.Button("RestartButton", pause.transform, () => main.OpenWindow("restart"));
            B.Button("MenuButton", pause.transform, () => main.OpenWindow("goMenu"));
            pause.SetActive(false);

            // The windows array holds the pause window first and the game-over object second.
            main.windows = new[] { pause, GameOver(canvas, score, main) };
            Modes(modes, hud, score);
            // FindAny finds the ProgressBar that Modes just made under the HUD; with Modes moved
            // after this line the bar would not exist yet.
            GameModes.Online online = Mode<GameModes.Online>(modes, "Online", PlayerLoop.FindAny("ProgressBar"));
            Set(online, "toFinishForRace", B.Go("RaceBar", hud, true));
            // Set has just created RaceBar and stored it in the private field, so the lookup finds
            // it and hides it.
            PlayerLoop.FindAny("RaceBar").SetActive(false);
            MapLine map = mainGo.GetComponent<MapLine>();
            map.parentMapLine = B.Go("MapLine", hud, true).transform;
            map.parentMapLine.gameObject.SetActive(false);
            map.parentNickName = B.Go("NickNames", hud, true).transform;
            // Both prefabs take Prefab's default ui true, so they carry RectTransforms.
            map.prefabMapLine = B.Prefab("MapLineCar", g => g.AddComponent<Image>());
            map.prefabNickName = B.Prefab("NickName", g => { g.AddComponent<Image>(); B.Text("Text", g.transform); });
            // Eight colours, the same count as the eight network car prefabs below.
            map.colors = new[] { Color.red, Color.blue, Color.green, Color.yellow, Color.white, Color.gray, new Color(1, 0.5f, 0), new Color(0.5f, 0, 1) };
            // modes.Find returns null unless Modes built ToFinish, and GetComponent on it would
            // then throw.
            Set(map, "toFinish", modes.Find("ToFinish").GetComponent<GameModes.ToFinish>());
            photon.Prefabs_mCar = new GameObject[8];
            // Eight network cars; index i becomes each car's idCar.
            for (int i = 0; i < 8; i++) photon.Prefabs_mCar[i] = NetCar(i);

            mainGo.GetComponent<TrafficManager>().roadSystem = Road();
            Dressing();
        }

        static GameObject GameOver(Transform canvas, Score score, Main main)
        {
            GameObject over = B.Go("GameOver", canvas, true);
            GS_ForAnimationEvent ev = over.AddComponent<GS_ForAnimationEvent>();
            ev.score = score;
            // A 1 s show clip: ShowScore at 0.6 s, OffGameOverObject at 1 s.
            over.AddComponent<Animator>().clips["Entry"] = B.Clip("GameOverShow", 1f).Event(0.6f, "ShowScore").Event(1f, "OffGameOverObject");
            score.GameOverObject = over;
            // Two objects here are named Background: the outer one under GameOver and the score
            // panel under Score.
            Transform image = B.Go("BackgroundImage", B.Go("Background", over.transform, true).transform, true).transform;
            Transform panel = B.Go("Background", B.Go("Score", image, true).transform, true).transform;
            score.carIco = B.Image("CarIco", panel);
            score.carName = B.Text("CarName", panel);
            score.playerName = B.Text("PlayerName", panel);
            score.statusTitle = B.Text("StatusTitle", panel);
            score.statusDescription = B.Text("StatusDescription", panel);
            score.statusIco = B.Image("StatusIco", panel);
            score.win = B.Sprite(); score.lose = B.Sprite(); score.standard = B.Sprite();
            score.BackgroundScore = B.Image("BackgroundScore", panel);
            score.rows = B.Go("Rows", panel, true).transform;
            // Each row prefab has four texts, Title, Result, Price and PriceVip; Score keeps the
            // prefab's transform.
            score.rowScore = B.Prefab("RowScore", g =>
            {
                foreach (string n in new[] { "Title", "Result", "Price", "PriceVip" }) B.Text(n, g.transform);
            }).transform;
            score.totalOUTVip = B.Text("Total", panel);
            score.totalVip = B.Text("TotalVip", panel);
            score.selectedWithoutVip = B.Go("SelectedWithoutVip", panel, true);
            score.selectedWithVip = B.Go("SelectedWithVip", panel, true);
            score.bonusVisual = B.Go("BonusVisual", panel, true);
            // Six score items, each a key and a number: 50 for overtake, 0.5 for distance, 20 for
            // speed100, 2 for time, 1 for oncoming and combo.
            score.scores = new List<ScoreItem>
            {
                new ScoreItem("overtake", 50), new ScoreItem("distance", 0.5f), new ScoreItem("speed100", 20),
                new ScoreItem("oncoming", 1), new ScoreItem("time", 2), new ScoreItem("combo", 1),
            };
            Transform footer = B.Go("Footer", panel, true).transform;
            score.bonusGet = B.Button("BonusButton", footer, main.ShowRewardBonus).gameObject;
            score.buttonRestartSingle = B.Button("ScoreRestartButton", footer, () => main.OpenWindow("restart")).gameObject;
            B.Button("ScoreMenuButton", footer, () => main.OpenWindow("goMenu"));
            Button next = B.Button("ContinueButton", footer, score.ButtonAdsContinue);
            score.buttonContinueMultiplayer = B.Text("Text", next.transform);
            score.buttonContinueMultiplayerDescription = B.Text("Description", next.transform);
            next.gameObject.SetActive(false);
            // The search includes inactive children, so ContinueButton, hidden just above, is made
            // non-interactable too.
            foreach (Button b in footer.GetComponentsInChildren<Button>(true)) b.interactable = false;
            over.SetActive(false);
            return over;
        }

        /// <summary>MAIN/GameMode: one inactive child per mode, activated by Main.StartGameMode.</summary>
        static void Modes(Transform modes, Transform hud, Score score)
        {
            // One ProgressBar serves every mode; each mode gets it through Mode and it stays
            // hidden until used.
            GameObject bar = B.Go("ProgressBar", hud, true);
            bar.AddComponent<Animator>();
            // One CheckPoint prefab is shared by ToFinish, CareerOnTime and CareerNoDamage.
            GameObject checkPoint = B.Prefab("CheckPoint", g => g.AddComponent<cs_objectposition>(), false);
            // The chain is FillBar > FillFrame > Fill; fill.parent.parent below is FillBar, which
            // is what gets hidden.
            RectTransform fill = (RectTransform)B.Go("Fill", B.Go("FillFrame", B.Go("FillBar", bar.transform, true).transform, true).transform, true).transform;
            B.Image("CarIco", fill);
            fill.parent.parent.gameObject.SetActive(false);
            // The timer text is shared by CareerOnTime and CareerOvertakeCars, and the count by
            // CareerOvertakeCars and CareerToDialScore; their panels start hidden.
            Text timer = B.Text("Timer", B.Go("TimerPanel", bar.transform, true).transform);
            timer.transform.parent.gameObject.SetActive(false);
            Text count = B.Text("Count", B.Go("CountPanel", bar.transform, true).transform);
            count.transform.parent.gameObject.SetActive(false);

            // FreeRide gets only the bar.
            Mode<GameModes.FreeRide>(modes, "FreeRide", bar);

            GameModes.Pursuit pursuit = Mode<GameModes.Pursuit>(modes, "Pursuit", bar);
            GameObject police = B.Go("PoliceBar", bar.transform, true);
            // The police bar fields are private, so they go through Set; the bar starts hidden.
            Set(pursuit, "progressBarGO", police);
            Set(pursuit, "sliderLeft", B.Image("SliderLeft", police.transform));
            Set(pursuit, "sliderRight", B.Image("SliderRight", police.transform));
            police.SetActive(false);
            Set(pursuit, "policePrefab", B.Prefab("Police", g =>
            {
                BoxCollider box = g.AddComponent<BoxCollider>();
                box.size = new Vector3(2.2f, 1.6f, 4.8f);
                box.isTrigger = true;
                g.tag = "Traffic";
                PathSearch search = g.AddComponent<PathSearch>();
                search.isFollowMe = true;
                // The position is stored on the prefab's own transform.
                g.transform.position = new Vector3(406, 0.4f, -60);
                g.AddComponent<ColliderGS>().type = ColliderGS.ColliderGSType.AI;
                g.AddComponent<PathTraffic>();
            }, false));

            GameModes.ToFinish toFinish = Mode<GameModes.ToFinish>(modes, "ToFinish", bar);
            Transform track = B.Go("Track", B.Go("TrackPanel", hud, true).transform, true).transform;
            toFinish.myCarIco = B.Image("MyCarIco", track).transform;
            toFinish.aiCarIco = B.Image("AiCarIco", track).transform;
            // TrackPanel, not Track, is hidden; the icons stay active inside it.
            track.parent.gameObject.SetActive(false);
            Set(toFinish, "prefabCheckPoint", checkPoint);
            Set(toFinish, "botAvatar", B.Sprite());

            GameModes.CareerOnTime onTime = Mode<GameModes.CareerOnTime>(modes, "CareerOnTime", bar);
            Set(onTime, "prefabCheckPoint", checkPoint);
            Set(onTime, "trFill", fill);
            Set(onTime, "textTimer", timer);
            // AddTime sits straight on the bar, outside the hidden panels.
            Set(onTime, "trAddTime", B.Text("AddTime", bar.transform).transform);
            GameModes.CareerOvertakeCars overtake = Mode<GameModes.CareerOvertakeCars>(modes, "CareerOvertakeCars", bar);
            Set(overtake, "textCount", count);
            Set(overtake, "textTimer", timer);
            GameModes.CareerNoDamage noDamage = Mode<GameModes.CareerNoDamage>(modes, "CareerNoDamage", bar);
            Set(noDamage, "prefabCheckPoint", checkPoint);
            Set(noDamage, "trFill", fill);
            GameModes.CareerToDialScore dial = Mode<GameModes.CareerToDialScore>(modes, "CareerToDialScore", bar);
            Set(dial, "textCount", count);
            Set(dial, "textTotalScore", score.totalScoreText);
            // The bar is hidden only after every mode holds it.
            bar.SetActive(false);
        }

        static T Mode<T>(Transform modes, string name, GameObject bar) where T : GameMode
        {
            // Each mode is a child of GameMode, holds the shared bar and starts inactive.
            T mode = B.Go(name, modes).AddComponent<T>();
            mode.parentProgresBar = bar;
            mode.gameObject.SetActive(false);
            return mode;
        }

        /// <summary>Sets a serialized private field, as the scene file does.</summary>
        static void Set(object target, string field, object value)
        {
            // Finds public or non-public instance fields by name; a wrong name makes GetField
            // return null and SetValue throw. Private fields declared on a base class are not
            // found this way.
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
        }

        /// <summary>PhotonManagerGame's car prefabs: the other players' cars online, the bot offline.</summary>
        static GameObject NetCar(int index)
        {
            return B.Prefab("mCar_" + index, g =>
            {
                // The Multiplayer tag and the MULTIPLAYER collider type set these cars apart from
                // player and traffic.
                g.tag = "Multiplayer";
                BoxCollider box = g.AddComponent<BoxCollider>();
                box.size = new Vector3(2, 1.5f, 4.4f);
                box.center = new Vector3(0, 0.75f, 0);
                g.AddComponent<PhotonView>();
                mCarController2 car = g.AddComponent<mCarController2>();
                car.idCar = index;
                Transform exterier = B.Go("Exterier", g.transform).transform;
                // exterier is private on mCarController2, hence Set.
                Set(car, "exterier", exterier);
                car.wheels = new Transform[4];
                // Four wheel transforms, Wheel0 to Wheel3, under Exterier.
                for (int w = 0; w < 4; w++) car.wheels[w] = B.Go("Wheel" + w, exterier).transform;
                PlayerInfo info = g.AddComponent<PlayerInfo>();
                Transform label = B.Go("Label", g.transform, true).transform;
                info.avatar = B.Image("Avatar", label);
                info.nickName = B.Text("Nick", label);
                info.bodyColor = B.Go("Body", exterier).AddComponent<MeshRenderer>();
                // Two materials; indexMaterial 1 points at Paint, the one the player colour
                // applies to.
                info.bodyColor.materials = new[] { B.Material("Glass"), B.Material("Paint") };
                info.indexMaterial = 1;
                g.AddComponent<ColliderGS>().type = ColliderGS.ColliderGSType.MULTIPLAYER;
            }, false);
        }

        static cs_roadsystem Road()
        {
            GameObject roadGo = B.Go("ROAD_SYSTEM");
            cs_roadsystem road = roadGo.AddComponent<cs_roadsystem>();
            // Roads, Traffic with Back, Forward and Points, and Other with Center are made by
            // name.
            B.Go("Roads", roadGo.transform);
            Transform traffic = B.Go("Traffic", roadGo.transform).transform;
            B.Go("Back", traffic);
            B.Go("Forward", traffic);
            B.Go("Center", B.Go("Other", roadGo.transform).transform);
            Transform points = B.Go("Points", traffic).transform;
            Transform left = B.Go("PointLeft", points).transform;
            // Left spawn points at x 395.5 and 391, right ones at 402.5 and 407.
            B.Go("1", left, new Vector3(395.5f, 0, 0));
            B.Go("2", left, new Vector3(391, 0, 0));
            Transform right = B.Go("PointRight", points).transform;
            B.Go("1", right, new Vector3(402.5f, 0, 0));
            B.Go("2", right, new Vector3(407, 0, 0));

            // Three themes give three MainRoads, each with three blocks and three transitions.
            string[] themes = { "city", "highway", "desert" };
            road.MainRoads = new cs_roadsystem.MainRoad[themes.Length];
            for (int a = 0; a < themes.Length; a++)
            {
                cs_roadsystem.MainRoad m = new cs_roadsystem.MainRoad { name = themes[a], RoadsSet = new List<cs_roadsystem.RoadSetting>(), InTo = new List<bool>(), Prefabs = new List<GameObject>() };
                // Block i gets Percent 3 - i: block 0 gets 3, block 1 gets 2, block 2 gets 1.
                for (int i = 0; i < 3; i++)
                    m.RoadsSet.Add(new cs_roadsystem.RoadSetting { Prefab = B.Prefab(themes[a] + "_block_" + i, null, false), Percent = 3 - i, enable = true });
                for (int b = 0; b < themes.Length; b++)
                {
                    // InTo is false only at a road's own index: for city it is false, true, true,
                    // while Prefabs still holds city_to_city, city_to_highway and city_to_desert
                    // in the same order.
                    m.InTo.Add(b != a);
                    m.Prefabs.Add(B.Prefab(themes[a] + "_to_" + themes[b], null, false));
                }
                road.MainRoads[a] = m;
            }
            // ambientLenght is set to 40.
            road.ambientLenght = 40;

            GameObject bg = B.Go("BackGround");
            bg.AddComponent<cs_bgchange>();
            B.Go("Sky", bg.transform).AddComponent<MeshRenderer>().sharedMaterial = B.Material("Background");
            Animation change = bg.AddComponent<Animation>();
            change.playAutomatically = false;
            // A 6 s clip with ChangeBG at 4 s; playAutomatically false leaves starting it to a
            // later Play call.
            change.AddClip(B.Clip("Anim_BackGround_change", 6f).Event(4f, "ChangeBG"));
            return road;
        }

        static void Dressing()
        {
            GameObject lights = B.Go("Global Direction");
            B.Go("DayLight", lights.transform).AddComponent<Light>();
            B.Go("NightLight", lights.transform).AddComponent<Light>().enabled = false;
            // Eight light levels rise then fall: 0.4, 0.55, 0.7, 0.85, then 0.8, 0.65, 0.5, 0.35.
            // For i 2, dir is (0.7, 0.7, 0.63), amb is (0.35, 0.35, 0.42) and fog is (0.49, 0.49,
            // 0.56).
            Color[] dir = new Color[8], amb = new Color[8], fog = new Color[8];
            for (int i = 0; i < 8; i++)
            {
                float v = i < 4 ? 0.4f + 0.15f * i : 1.4f - 0.15f * i;
                dir[i] = new Color(v, v, v * 0.9f);
                amb[i] = new Color(v * 0.5f, v * 0.5f, v * 0.6f);
                fog[i] = new Color(v * 0.7f, v * 0.7f, v * 0.8f);
            }
            GameObject weatherGo = B.Go("Weather");
            B.Go("Moon", weatherGo.transform);
            // The online scene's weather follows the room's daytime setting (cs_WeatherSystem_v2).
            if (DataTransfer.Inst.modeType == ModeType.ONLINE)
            {
                // DataTransfer's mode is read when the scene is built. Only the online branch adds
                // a Sun, hands over the light group and sets the buildings material.
                B.Go("Sun", weatherGo.transform);
                cs_WeatherSystem_v2 v2 = weatherGo.AddComponent<cs_WeatherSystem_v2>();
                v2.Light = lights;
                v2.mSky = B.Material("Sky"); v2.mStars = B.Material("Stars"); v2.buildingLight = B.Material("Buildings");
                v2.ColorSDir = dir; v2.ColorSAmb = amb; v2.ColorSFog = fog;
            }
            else
            {
                // Offline gets the other weather component with sky, stars and the same three
                // colour tables.
                cs_weathersystem weather = weatherGo.AddComponent<cs_weathersystem>();
                weather.mSky = B.Material("Sky"); weather.mStars = B.Material("Stars");
                weather.ColorSDir = dir; weather.ColorSAmb = amb; weather.ColorSFog = fog;
            }

            B.Go("CameraRear").AddComponent<Camera>();
            cs_MirrorSetting mirror = B.Go("Mirror").AddComponent<cs_MirrorSetting>();
            mirror.materialMirror = B.Material("Mirror");
            // The mirror renders into a 256x128 texture with a 16-bit depth buffer; the 4x4
            // texture is set alongside it as liteTextureMirror.
            mirror.renderTextureMirror = new RenderTexture(256, 128, 16);
            mirror.liteTextureMirror = new Texture2D(4, 4);
        }
    }
}
