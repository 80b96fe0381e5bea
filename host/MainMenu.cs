// The host's MainMenu scene: the garage with its car models and pivots, the menu canvas with its
// windows, and the objects the menu scripts find in Awake and Start.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    static partial class Scenes
    {
        /// <summary>The cars of the garage, as the scene's CarManager lists them.</summary>
        static readonly string[] CarNames = { "Compact", "Coupe", "Sport", "Sedan", "Roadster", "Hatch", "Muscle", "Wagon", "Rally", "Super" };
        /// <summary>
        /// Prices run parallel to CarNames by index: Compact at index 0 costs 5000 and Super at
        /// index 9 costs 80000. MainMenu loops over CarNames.Length, so this array must be at least
        /// as long, or Car throws IndexOutOfRangeException.
        /// </summary>
        static readonly int[] CarCosts = { 5000, 8000, 12000, 15000, 20000, 26000, 34000, 45000, 60000, 80000 };

        /// <summary>
        /// Builds the whole menu scene in one pass. The order of the blocks matters: later steps
        /// look objects up by name with GameObject.Find, or read fields set earlier. Options needs
        /// menu.Settings, Profile needs HeaderAvatar and Canvas, Notifications needs the
        /// notifications button, and Lobby needs UI_GameModes. Moving a block above what it depends
        /// on makes a lookup return null.
        /// </summary>
        static void MainMenu()
        {
            // Garage: MAIN holds the menu scripts; its children are the cars' menu models.
            GameObject mainGo = B.Go("MAIN");
            // The lobby manager is kept in a local because Notifications and Lobby both receive it
            // at the end.
            PhotonManagerLobby lobbyManager = mainGo.AddComponent<PhotonManagerLobby>();
            mainGo.AddComponent<PhotonView>().viewID = 1;
            CarManager manager = mainGo.AddComponent<CarManager>();
            mainGo.AddComponent<cs_updategame>();
            // menu, player, lobby, top and notices are the scripts the window builders below wire
            // up. Each is added once to MAIN and shared by reference.
            cs_menuui menu = mainGo.AddComponent<cs_menuui>();
            cs_player player = mainGo.AddComponent<cs_player>();
            mainGo.AddComponent<cs_friends>();
            cs_Lobby lobby = mainGo.AddComponent<cs_Lobby>();
            cs_TopList top = mainGo.AddComponent<cs_TopList>();
            cs_notices notices = mainGo.AddComponent<cs_notices>();
            // One menu model per car name. Index i ties together the model, the CarSetting
            // returned by Car and its entry in manager.carSettings, so carSettings[i] describes
            // CarNames[i].
            for (int i = 0; i < CarNames.Length; i++)
            {
                GameObject model = B.Go("menu_car_" + i, mainGo.transform);
                B.Go("Model", B.Go("Block", model.transform).transform);
                // Every model starts inactive, so none of the ten is shown until other code
                // activates one.
                model.SetActive(false);
                // Car gets the same i, so its name, cost and stats come from index i of the arrays
                // and formulas.
                manager.carSettings.Add(Car(i, model));
            }

            GameObject cam = B.Go("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            // The x coordinate is the pivot name's length: pivot_StartGame and pivot_SelectCar
            // give 15, and pivot_Tuning and pivot_Window give 12. y and z are the same for all
            // four.
            foreach (string p in new[] { "pivot_StartGame", "pivot_SelectCar", "pivot_Tuning", "pivot_Window" })
                B.Go(p, null, new Vector3(p.Length, 1.5f, -6));
            B.Go("InteriorView");
            // The player and case cameras get Camera components that start disabled, leaving Main
            // Camera the only enabled camera at start.
            B.Go("CameraPlayer").AddComponent<Camera>().enabled = false;
            B.Go("CasesCam").AddComponent<Camera>().enabled = false;

            GameObject sounds = B.Go("Sounds");
            // The four audio fields are set on this one cs_Sound, and menu.Sounds later receives
            // the same instance.
            cs_Sound snd = sounds.AddComponent<cs_Sound>();
            snd.as_Click = B.Audio("click", sounds.transform);
            snd.as_Swipe = B.Audio("swipe", sounds.transform);
            snd.as_Hat = B.Audio("hat", sounds.transform);
            snd.as_buy = B.Audio("buy", sounds.transform);

            Services();
            B.Go("BackSystem").AddComponent<cs_backsystem>();

            // Canvas
            Transform canvas = B.Go("Canvas", null, true).transform;
            // canvas is the parent of every bar, window and button below. Its object name, Canvas,
            // is what Profile later passes to GameObject.Find.
            canvas.gameObject.AddComponent<CanvasScaler>();
            B.Text("ui_Titile", canvas);
            B.Text("ui_moneycount", canvas);
            B.Text("ui_playername", canvas);
            RectTransform premium = B.Rect("ui_premium", canvas, 0, 120);
            B.Image("ui_icon_car", canvas);
            // HeaderAvatar has to exist before Profile runs, because Profile fetches its Image by
            // name.
            B.Image("HeaderAvatar", canvas);

            RectTransform footer = B.Rect("mainfooter", canvas);
            // Window buttons pass ui_openUI the window's object name as a string. Each string
            // matches a name placed under Windows further down (UI_GameModes, UI_Options,
            // UI_Profile and so on), so renaming one side alone breaks the button.
            Button start = B.Button("ui_button_start", footer, () => menu.ui_openUI("UI_GameModes"));
            Button tuning = B.Button("ui_button_tuning", footer, menu.ui_clickTuningButton);
            Button buy = B.Button("Button_buy", footer, menu.ui_buybutton_click);
            B.Text("TextCost", buy.transform);
            // The interior button is stored on the menu as well as wired, so the menu can reach it
            // later.
            menu.butIntView = B.Button("ui_button_interior", footer, menu.OpenInterior);
            B.Button("ui_button_options", footer, () => menu.ui_openUI("UI_Options"));
            B.Button("ui_button_profile", footer, () => menu.ui_openUI("UI_Profile"));
            B.Button("ui_button_donate", footer, () => menu.ui_openUI("UI_Donate"));
            // Notifications later finds this button by its name, ui_button_notifications, to hang
            // the unread-count knob on it.
            B.Button("ui_button_notifications", footer, () => menu.ui_openUI("UI_Notifications"));
            B.Button("ui_button_friends", footer, () => menu.ui_openUI("UI_Friends"));
            B.Button("ui_button_top", footer, () => menu.ui_openUI("UI_TopList"));
            B.Button("ui_button_share", footer, menu.ShareGame);
            B.Button("ui_button_rate", footer, () => menu.OpenURL(cs_main.url_googleplay));
            B.Button("ui_button_reward", footer, () => menu.AppodealShowVideo("reward"));
            B.Button("ui_button_bonus", footer, () => menu.AppodealShowVideo("bonus"));

            // Car carousel
            RectTransform baraban = B.Rect("SelectCarCanvas", canvas, 300, 0);
            // The carousel receives both the menu and the car manager. The menu receives the
            // carousel back through scr_SelectCar, so each side holds a reference to the other.
            SelectCars select = B.Go("SelectCars", baraban).AddComponent<SelectCars>();
            B.Go("Drum", select.transform);
            select.speed = 20;
            select.minSpeed = 0.4f;
            select.scr_mainmenu = menu;
            select.carManager = manager;
            // The lambda gives the carousel entry an Item holding an Icon and a Lock image.
            select.carSelect = B.Prefab("carSelect", g =>
            {
                Transform item = B.Go("Item", g.transform, true).transform;
                B.Image("Icon", item);
                B.Image("Lock", item);
            });
            menu.scr_SelectCar = select;

            // Stat bars and tuning
            RectTransform carSettings = B.Rect("CanvasCarSettings", canvas, 0, 0);
            // Three stat bars, named 0_progress_null, 1_progress_null and 2_progress_null.
            for (int i = 0; i < 3; i++)
                B.Image(i + "_progress_null", carSettings);
            RectTransform tuningCanvas = B.Rect("TuningCanvas", canvas, -300, 0);
            RectTransform centerTunings = B.Rect("CenterTunings", tuningCanvas);
            // Three tuning rows. Each has a progress bar with Next and Current images, and a
            // button with an icon and a Level mark.
            for (int i = 0; i < 3; i++)
            {
                // Copying i into row matters. A C# for loop has one shared variable, so lambdas
                // capturing i directly would all see 3 after the loop, and every button would call
                // ui_clicktuning(3). With the copy, 0_tuning calls ui_clicktuning(0). The same
                // copy is made for mode, tab and index elsewhere in this file.
                int row = i;
                Transform bar = B.Go("progress_" + i + "_tuning", centerTunings, true).transform;
                B.Image("Next", bar);
                B.Image("Current", bar);
                Button rowButton = B.Button(i + "_tuning", centerTunings, () => menu.ui_clicktuning(row));
                B.Image("Icon", rowButton.transform);
                Transform level = B.Go("Level", rowButton.transform, true).transform;
                Transform mark = B.Image("Mark", level).transform;
                B.Image("Selected", B.Go("Frame", mark, true).transform);
            }
            // Both tabs call the same method and differ only in the string passed, Tuning or
            // Color.
            B.Button("tab_tuning", tuningCanvas, () => menu.ui_clickChangeTuning("Tuning"));
            B.Button("tab_color", tuningCanvas, () => menu.ui_clickChangeTuning("Color"));
            uCPf.ColorPicker picker = B.Add<uCPf.ColorPicker>("PresetColorPicker", centerTunings);
            Slider metallic = B.Add<Slider>("MetalicSlider", centerTunings);
            // The listener drops the slider's new value v and only calls OnChangeMetallic.
            metallic.onValueChanged.AddListener(v => menu.OnChangeMetallic());
            menu.CarMaterial = B.Material("CarPaint");
            menu.CarMaterialGame = B.Material("CarPaintGame");
            menu.PlatformIllum = B.Material("PlatformIllum");
            // The lambda reads menu.CarMaterial when the picker fires, not when the listener is
            // added, so it recolors the CarPaint material assigned just above. The color is set
            // first, then ui_click_changecolor runs.
            picker.onValueChanged.AddListener(c => { menu.CarMaterial.color = c; menu.ui_click_changecolor(); });

            menu.ui_cb = new ColorBlock[3];
            menu.Manager = manager;
            // menu.Settings must be set before Options runs, because Options reads it to wire the
            // mirror, HD and control toggles.
            menu.Settings = B.Go("Settings").AddComponent<cs_setting>();
            menu.Sounds = snd;
            menu.BGcg = B.Add<CanvasGroup>("BG", canvas);
            // BG starts fully transparent with a CanvasGroup alpha of 0, and Windows starts the
            // same way.
            menu.BGcg.alpha = 0;

            // Windows: the children of Windowscg, one open at a time.
            menu.Windowscg = B.Add<CanvasGroup>("Windows", canvas);
            menu.Windowscg.alpha = 0;
            Transform windows = menu.Windowscg.transform;
            // Each window builder gets its own object under Windows plus the scripts it wires.
            // Lobby is the exception: it receives the Windows transform itself, because it adds
            // three windows of its own.
            Options(B.Go("UI_Options", windows, true).transform, menu);
            GameModes(B.Go("UI_GameModes", windows, true).transform, menu, lobby);
            Profile(B.Go("UI_Profile", windows, true).transform, player, manager);
            // Donate returns the parent of the purchase buttons, and the menu keeps it.
            menu.parentButtonsForDonate = Donate(B.Go("UI_Donate", windows, true).transform);
            Notifications(B.Go("UI_Notifications", windows, true).transform, notices, lobbyManager);
            // GetComponent fetches the cs_friends that was added to MAIN among the menu scripts.
            Friends(B.Go("UI_Friends", windows, true).transform, mainGo.GetComponent<cs_friends>());
            // This must run after GameModes, because Lobby finds UI_GameModes by name to put the
            // online buttons on it.
            Lobby(windows, lobby, menu, lobbyManager);
            TopList(B.Go("UI_TopList", windows, true).transform, top);
            // UI_Inventory and UI_Case get no content here. cs_Inventory is added to MAIN
            // alongside the other menu scripts.
            B.Go("UI_Inventory", windows, true);
            mainGo.AddComponent<cs_Inventory>();
            B.Go("UI_Case", windows, true);
            EveryDayBonus(B.Go("UI_EveryDayBonus", windows, true).transform, menu);

            // Cases
            GameObject cases = B.Go("Cases");
            cs_case_system caseSystem = cases.AddComponent<cs_case_system>();
            B.Go("CaseParent", cases.transform);
            // The case canvas sits under the main canvas and is deactivated right away.
            caseSystem.canvas = B.Go("CaseCanvas", canvas, true);
            caseSystem.canvas.SetActive(false);
            // Fills slots 0, 1 and 2 of the case system's cases with the results for case_0,
            // case_1 and case_2.
            for (int i = 0; i < 3; i++) caseSystem.cases[i] = B.Prefab("case_" + i, null, false);
            Button casesButton = B.Button("ui_button_cases", footer, menu.OpenCases);
            // Adds CreateCase(0) as one more listener on the cases button. A click there calls it
            // as well as menu.OpenCases, which was passed in the same B.Button call.
            casesButton.onClick.AddListener(() => caseSystem.CreateCase(0));
            for (int i = 0; i < 3; i++)
            {
                int index = i;
                // Each select button passes its own copied index, 0 to 2, to CreateCase.
                B.Button("case_select_" + i, caseSystem.canvas.transform, () => caseSystem.CreateCase(index));
            }
            // The info button on the tuning canvas is given the key "tuning" through cs_ButInfo.
            B.Button("ui_button_info_tuning", tuningCanvas).gameObject.AddComponent<cs_ButInfo>().Key = "tuning";

            // The popup is added to the canvas last, after every window.
            PopUp(canvas);
        }

        /// <summary>
        /// Fills car i's settings from the parallel arrays and index-based formulas. For i = 9
        /// (Super): countGears = 5 + 9 / 4 = 7, minMaxSpeed = 250, maxMaxSpeed = 328,
        /// minAcceleration = 7.5 and maxAcceleration = 4.3. For i = 0 the same fields are 5, 160,
        /// 220, 12 and 7.
        /// </summary>
        static CarSetting Car(int i, GameObject model)
        {
            CarSetting c = new CarSetting();
            c.name = CarNames[i];
            c.cost = CarCosts[i];
            c.menu_obj = model;
            c.sprite = B.Sprite();
            c.isEnable = true;
            c.prefabInterior = B.Prefab("interior_" + i, null, false);
            // gameCars is allocated once, with one slot per car name. A slot is filled by GameCar
            // only while it is null, so a later MainMenu build reuses the game cars already stored
            // instead of making new ones.
            if (gameCars == null) gameCars = new GameObject[CarNames.Length];
            if (gameCars[i] == null) gameCars[i] = GameCar(i);
            c.prefabGame = gameCars[i];
            // Integer division: cars 0 to 3 get 5 gears, cars 4 to 7 get 6, and cars 8 and 9 get
            // 7.
            c.countGears = 5 + i / 4;
            c.tuning.minMaxSpeed = 160 + 10 * i;
            c.tuning.maxMaxSpeed = 220 + 12 * i;
            // Both acceleration values fall as i rises, by 0.5 and 0.3 per car. Min stays above
            // max at every index here: 12 against 7 at i = 0, and 7.5 against 4.3 at i = 9.
            c.tuning.minAcceleration = 12 - 0.5f * i;
            c.tuning.maxAcceleration = 7 - 0.3f * i;
            // The control bounds are the same, 1 to 2, for every car.
            c.tuning.minControl = 1;
            c.tuning.maxControl = 2;
            return c;
        }

        /// <summary>The store and ad managers the game's scripts find in every scene.</summary>
        static void Services()
        {
            // Both managers go on one object named Services, and MainMenu calls this before
            // building the canvas.
            GameObject services = B.Go("Services");
            services.AddComponent<PurchaseManagerGS>();
            services.AddComponent<AppodealManager>();
        }

        /// <summary>
        /// Wires the settings window. Every slider and toggle listener ignores its new value and
        /// calls a parameterless handler, except the control toggles, which pass their index.
        /// </summary>
        static void Options(Transform w, cs_menuui menu)
        {
            B.LangText("Title", w, "settings");
            cs_setting settings = menu.Settings;
            menu.slQuality = B.Add<Slider>("QualitySlider", w);
            // The quality slider tops out at 5; its minValue stays at Slider's default of 0.
            menu.slQuality.maxValue = 5;
            menu.slQuality.onValueChanged.AddListener(v => menu.UI_changequality());
            menu.slVolume = B.Add<Slider>("VolumeSlider", w);
            menu.slVolume.onValueChanged.AddListener(v => menu.UI_changevolume());
            menu.tglMusic = B.Add<Toggle>("MusicToggle", w);
            menu.tglMusic.onValueChanged.AddListener(v => menu.UI_changemusic());
            settings.toggleMirror = B.Add<Toggle>("MirrorToggle", w);
            settings.toggleMirror.onValueChanged.AddListener(v => settings.ChangeMirrorSetting());
            settings.toggleHD = B.Add<Toggle>("HDToggle", w);
            settings.toggleHD.onValueChanged.AddListener(v => settings.ChangeHDSetting());
            Transform controls = B.Go("ControlToggles", w, true).transform;
            // Putting the three control toggles in one ToggleGroup lets only one be on at a time.
            ToggleGroup group = controls.gameObject.AddComponent<ToggleGroup>();
            string[] names = { "Wheel", "Arrows", "Tilt" };
            for (int i = 0; i < names.Length; i++)
            {
                int index = i;
                Toggle t = B.Add<Toggle>(names[i], controls);
                t.group = group;
                // Only the toggle being switched on calls SetControl. Turning Arrows on makes the
                // group turn Wheel off; Wheel's listener sees on == false and does nothing, so
                // SetControl(1) runs once. index maps Wheel to 0, Arrows to 1 and Tilt to 2.
                t.onValueChanged.AddListener(on => { if (on) settings.SetControl(index); });
            }
        }

        static void GameModes(Transform w, cs_menuui menu, cs_Lobby lobby)
        {
            // The two clips are stored on the menu as anim1 and anim2, and also added to this
            // window's Animation.
            Animation slide = w.gameObject.AddComponent<Animation>();
            menu.anim1 = B.Clip("mm_modesanim");
            menu.anim2 = B.Clip("mm_modesanim2");
            slide.AddClip(menu.anim1);
            slide.AddClip(menu.anim2);
            Transform tiles = B.Go("ui_SelectMode", w, true).transform;
            // Five mode tiles, mode_0 to mode_4. Each calls ui_changegamemod with its own copied
            // index and holds a Record text.
            for (int i = 0; i < 5; i++)
            {
                int mode = i;
                Button tile = B.Button("mode_" + i, tiles, () => menu.ui_changegamemod(mode));
                B.Text("Record", tile.transform);
            }
            B.Button("ui_button_startgame", w, menu.ui_clickStartGame);
            B.Button("ui_button_backtomodes", w, menu.ui_backtomodes);
            // The career map is placed as a child of the game-modes window.
            Missions(B.Go("Career", w, true).transform, menu);
        }

        static void Missions(Transform w, cs_menuui menu)
        {
            // The missions list is replaced with a new one before the eight rows are added, so
            // only these rows are in it.
            cs_missions_system ms = w.gameObject.AddComponent<cs_missions_system>();
            ms.missions = new List<cs_missions_system.Mission>();
            // OnTime: seconds per leg, leg length, reward; Overtake: seconds, cars, reward;
            // NoDamage: distance, reward; ToDialScore: score, reward.
            float[][] values =
            {
                new float[] { 15, 500, 3000 }, new float[] { 60, 5, 4000 }, new float[] { 1500, 3000, 0 }, new float[] { 500, 3500, 0 },
                new float[] { 12, 500, 6000 }, new float[] { 90, 10, 7000 }, new float[] { 3000, 6000, 0 }, new float[] { 1500, 8000, 0 },
            };
            // The type is cast from i % 4, so rows 0 to 3 and again rows 4 to 7 run through the
            // first four CareerMissionType values in order. Row 2 (i % 4 = 2, NoDamage) reads 1500
            // as distance and 3000 as reward, with its trailing 0 outside the two-value layout.
            // Reordering rows would hand a type another type's values.
            for (int i = 0; i < values.Length; i++)
                ms.missions.Add(new cs_missions_system.Mission { type = (CareerMissionType)(i % 4), values = values[i] });
            ms.parentMissions = B.Go("MapPoints", w, true).transform;
            for (int i = 0; i < 6; i++) B.Go("point_" + i, ms.parentMissions, true);
            ms.prefabMissonPoint = B.Prefab("MissionPoint", g => { g.AddComponent<Image>(); g.AddComponent<Button>(); });
            ms.anim = w.gameObject.AddComponent<Animator>();
            ms.buttonImages = B.Sprites(8);
            ms.CareerRecord = B.Text("CareerRecord", w);
            ms.mtitle = B.Text("MissionTitle", w);
            ms.minfo = B.Text("MissionInfo", w);
            // The start-mission button is stored under the key "isSelected" and hidden on the next
            // line, so it starts invisible.
            ms.anim.shows["isSelected"] = B.Button("ui_button_startmission", w, ms.StartMission).gameObject;
            ms.anim.shows["isSelected"].SetActive(false);
        }

        /// <summary>
        /// Wires the own-profile window and the overlay that shows another player's profile.
        /// </summary>
        static void Profile(Transform w, cs_player player, CarManager manager)
        {
            B.LangText("Title", w, "profile");
            player.Manager = manager;
            player.ProfileAvatar = B.Image("ProfileAvatar", w);
            // Looks up the header image by name. If HeaderAvatar did not exist yet, Find would
            // return null and GetComponent would throw a NullReferenceException.
            player.HeaderProfileAvatar = GameObject.Find("HeaderAvatar").GetComponent<Image>();
            player.ProfileGold = B.Go("ProfileGold", w, true).transform;
            // The loop starts at 1, giving place_1_text, place_2_text and place_3_text.
            for (int i = 1; i <= 3; i++) B.Text("place_" + i + "_text", player.ProfileGold);
            Button edit = B.Button("EditNick", w, player.ChangeNick);
            edit.gameObject.AddComponent<cs_rotate>();
            player.tr_edit = edit.transform;
            player.icon_edit = B.Sprite();
            player.icon_load = B.Sprite();
            B.Add<InputField>("profile_nickname_field", w);
            Text id = B.Text("profile_id", w);
            // The RefKey field is a child of the profile_id text, not of the window.
            B.Add<InputField>("RefKey", id.transform);
            foreach (string n in new[] { "ui_favorite_car" }) B.Image(n, w);
            foreach (string n in new[] { "ui_all_km", "ui_all_money", "ui_level_aggressor", "ui_cost_fines" }) B.Text(n, w);
            B.Button("ui_button_avatar", w, player.AvatarPick);
            B.Button("ui_button_codes", w, player.OpenInputPopUp);
            B.Button("ui_button_cloudsave", w, player.JsonSave);
            B.Button("ui_button_cloudload", w, player.JsonLoad);

            // The other player's profile is an overlay over any window (the top list opens it too).
            player.UserProfile = B.Go("UserProfile", GameObject.Find("Canvas").transform, true);
            // UserProfile is parented to the Canvas found by name rather than to w, so it is not
            // inside the profile window. It is deactivated once its children are in place.
            player.UserProfileLoad = B.Go("UserProfileLoad", player.UserProfile.transform, true);
            player.UserNoAvatar = B.Sprite();
            player.UserProfileText = B.Text("UserProfileText", player.UserProfile.transform);
            player.UserProfileAvatar = B.Image("UserProfileAvatar", player.UserProfile.transform);
            player.UserProfileGold = B.Go("UserProfileGold", player.UserProfile.transform, true).transform;
            for (int i = 1; i <= 3; i++) B.Text("place_" + i + "_text", player.UserProfileGold);
            // UserProfileButFriend is kept so that its Icon and Text children can be added below.
            player.UserProfileButFriend = B.Button("UserProfileButFriend", player.UserProfile.transform, player.SendFriendTo);
            B.Button("UserProfileClose", player.UserProfile.transform, player.CloseProfile);
            B.Button("UserProfileInventory", player.UserProfile.transform, player.OpenFriendInventory);
            B.Image("Icon", player.UserProfileButFriend.transform);
            B.Text("Text", player.UserProfileButFriend.transform);
            player.UserProfile.SetActive(false);
        }

        /// <summary>
        /// Wires five money products and one subscription, each keyed by the same string as its
        /// object name, and returns their common parent.
        /// </summary>
        static Transform Donate(Transform w)
        {
            B.LangText("Title", w, "donate");
            Transform parent = B.Go("DonateButtons", w, true).transform;
            for (int i = 1; i <= 5; i++)
            {
                ProductGS p = B.Button("money_" + i, parent).gameObject.AddComponent<ProductGS>();
                // Key and object name are the same string, money_1 to money_5.
                p.key = "money_" + i;
                p.txt_title = B.Text("Title", p.transform);
                p.txt_price = B.Text("Price", p.transform);
            }
            SubscriptionGS vip = B.Button("vip", parent).gameObject.AddComponent<SubscriptionGS>();
            vip.key = "vip";
            // The subscription gets only a price text, while each product gets a title as well.
            vip.txt_price = B.Text("Price", vip.transform);
            return parent;
        }

        /// <summary>
        /// Adds the language list to the notices' object, then the notices list, the notice prefabs
        /// and the unread knob.
        /// </summary>
        static void Notifications(Transform w, cs_notices notices, PhotonManagerLobby lobbyManager)
        {
            cs_langsetting lang = notices.gameObject.AddComponent<cs_langsetting>();
            // Five languages, each with a display name and a two-letter code.
            lang.Languages = new[]
            {
                new cs_langsetting.Language { name = "ENGLISH", shortname = "en" },
                new cs_langsetting.Language { name = "RUSSIAN", shortname = "ru" },
                new cs_langsetting.Language { name = "GERMAN", shortname = "de" },
                new cs_langsetting.Language { name = "SPANISH", shortname = "es" },
                new cs_langsetting.Language { name = "CHINESE", shortname = "zh" },
            };
            notices.NoticesList = B.Go("NoticesList", w, true).transform;
            // A notice: a background holding an icon, a title and Accept and Cancel buttons.
            // Accept's caption is its Text child.
            notices.NoticePrefabs = B.Prefab("Notice", g =>
            {
                Transform bg = B.Go("background", g.transform, true).transform;
                B.Image("Icon", bg);
                B.Text("Title", bg);
                B.Text("Text", B.Button("Accept", bg).transform);
                B.Button("Cancel", bg);
            });
            notices.PrefabError = B.Prefab("NoticeError", g => B.LangText("Text", g.transform, "popup_error_message"));
            notices.NoticePrefab_null = B.Prefab("NoticeNull", g => B.LangText("Text", g.transform, "notifications_title"));
            notices.NoticeIcons = B.Sprites(5);
            // Finds the footer notifications button by name; the knob and its Count text sit on
            // that button.
            notices.knob = B.Go("knob", GameObject.Find("ui_button_notifications").transform, true);
            B.Text("Count", notices.knob.transform);
            notices.Loading = B.Go("Loading", w, true);
            notices.manager = lobbyManager;
        }

        /// <summary>The online windows: the lobby list, the create-lobby form and the lobby itself.</summary>
        static void Lobby(Transform windows, cs_Lobby lobby, cs_menuui menu, PhotonManagerLobby manager)
        {
            // The lobby receives the menu and the lobby manager, so it can reach both.
            lobby.menu = menu;
            lobby.managerLobby = manager;
            lobby.AvatarDefault = B.Sprite();
            // Needs UI_GameModes from GameModes. Find returns null if it is missing, and reading
            // .transform would then throw.
            Transform modes = GameObject.Find("UI_GameModes").transform;
            lobby.mp_photon_load = B.Go("mp_photon_load", modes, true);
            B.Button("ui_button_lobbylist", modes, lobby.OpenListOrCreateLobby);
            B.Button("ui_button_quickgame", modes, lobby.StartRandomGame);
            B.Button("ui_button_quickfree", modes, lobby.StartRandomFree);

            // Lobby list
            Transform list = B.Go("UI_LobbyList", windows, true).transform;
            Transform tabs = B.Go("ListTabs", list, true).transform;
            // Three list tabs with copied indices. Each calls TabSwitch with 0, 1 or 2 and holds a
            // Mark image.
            for (int i = 0; i < 3; i++)
            {
                int tab = i;
                B.Image("Mark", B.Button("tab_" + i, tabs, () => lobby.TabSwitch(tab)).transform);
            }
            // The mode filter dropdown sits under the LobbyModeTopic text, and any change calls
            // UpdateLobbys.
            lobby.input_lobby_mode = B.Add<Dropdown>("Dropdown", B.Text("LobbyModeTopic", list).transform);
            lobby.input_lobby_mode.onValueChanged.AddListener(v => lobby.UpdateLobbys());
            lobby.NameLobbyNick = B.Text("NameLobbyNick", list);
            lobby.lobbysParent = B.Go("Lobbys", list, true).transform;
            lobby.mp_list_load = B.Go("mp_list_load", list, true);
            // Lobby list rows use the list layout of LobbyInfo: mode, rate, players and connect.
            lobby.prefab_lobby_item = B.Prefab("LobbyItem", g => LobbyInfo(g, true));

            // Create-lobby form
            Transform form = B.Go("UI_CreateLobby", windows, true).transform;
            lobby.trCreateLobby = form;
            Dropdown mode = B.Add<Dropdown>("Dropdown", B.Go("layout", B.Go("game_mode", form, true).transform, true).transform);
            Text number = B.Text("MaxPlayers", form);
            // The lambda captures the MaxPlayers text and hands it to DropChangeNumber whenever
            // the mode changes.
            mode.onValueChanged.AddListener(v => lobby.DropChangeNumber(number));
            // Gives the mode dropdown a Dropdown List/Content path, with an inactive Item inside
            // it.
            Transform content = B.Go("Content", B.Go("Dropdown List", mode.transform, true).transform, true).transform;
            B.Go("Item", content, true).SetActive(false);
            // One Item entry per MultiplayerMode member, counted with Enum.GetNames, so adding a
            // member to the enum adds an entry here. Each entry's Label/Players child carries a
            // Text and a cs_dropelement.
            for (int i = 0; i < System.Enum.GetNames(typeof(MultiplayerMode)).Length; i++)
                B.Go("Players", B.Go("Label", B.Go("Item " + i, content, true).transform, true).transform, true).AddComponent<Text>().gameObject.AddComponent<cs_dropelement>();
            B.Add<Dropdown>("Dropdown", B.Go("layout", B.Go("time_mode", form, true).transform, true).transform);
            Dropdown rate = B.Add<Dropdown>("Dropdown", B.Go("layout", B.Go("rate_mode", form, true).transform, true).transform);
            // Rate options in order: an empty first entry, then 100, 500 and 2000. Option index 0
            // is the empty one and index 3 is 2000.
            foreach (string r in new[] { string.Empty, "100", "500", "2000" }) rate.options.Add(new Dropdown.OptionData(r));
            B.Add<InputField>("InputField", B.Go("layout", B.Go("name_lobby", form, true).transform, true).transform);
            lobby.createLobbyText = B.Text("CreateLobbyText", form);
            lobby.LobbyCreateLoading = B.Go("LobbyCreateLoading", form, true);
            B.Button("ui_button_createlobby", form, lobby.CreateLobby);

            // The lobby: four player slots, the room's info, the invite window
            Transform room = B.Go("UI_Lobby", windows, true).transform;
            // Four player slots, Slot0 to Slot3, held in a four-element array.
            lobby.Users = new Transform[4];
            for (int i = 0; i < 4; i++) lobby.Users[i] = B.Go("Slot" + i, room, true).transform;
            // Player slots use the non-list layout of LobbyInfo (car and master images). LobbyNone
            // passes null where the others pass a lambda.
            lobby.prefab_user = B.Prefab("LobbyUser", g => LobbyInfo(g, false));
            lobby.prefab_none = B.Prefab("LobbyNone", null);
            lobby.prefab_invite = B.Prefab("LobbyInvite", g => { g.AddComponent<Image>(); g.AddComponent<Button>(); });
            // Five info rows, Lobby_Info_name to Lobby_Info_rates, each with a Title holding a
            // Text.
            foreach (string n in new[] { "name", "mode", "players", "daytime", "rates" })
                B.Text("Text", B.Go("Title", B.Go("Lobby_Info_" + n, room, true).transform, true).transform);
            lobby.butStart = B.Button("ui_button_startlobby", room, lobby.StartGame);
            B.Text("Text", B.Go("Label", lobby.butStart.transform, true).transform);
            B.Button("ui_button_leavelobby", room, lobby.DisconnectFromLobby);
            B.Button("ui_button_invite", room, lobby.OpenIviteFriends);
            lobby.InviteWindow = B.Go("InviteWindow", room, true);
            lobby.InviteItems = B.Go("InviteItems", lobby.InviteWindow.transform, true).transform;
            // The invite window is deactivated only after its InviteItems parent has been stored.
            lobby.InviteWindow.SetActive(false);
            // Invite rows reuse FriendItem, the same row as the friends list, but the lobby keeps
            // the prefab's transform rather than its GameObject.
            lobby.prefab_friend = FriendItem("InviteFriend").transform;
        }

        /// <summary>
        /// listItem picks the layout: true for lobby list rows, false for player slots. The fields
        /// of the other layout stay unset, so code reading Mode or Car depends on getting the
        /// matching variant.
        /// </summary>
        static void LobbyInfo(GameObject g, bool listItem)
        {
            cs_LobbyInfo info = g.AddComponent<cs_LobbyInfo>();
            info.Avatar = B.Image("Avatar", g.transform);
            info.Name = B.Text("Name", g.transform);
            if (listItem)
            {
                info.Mode = B.Text("Mode", g.transform);
                info.Rate = B.Text("Rate", g.transform);
                info.Players = B.Text("Players", g.transform);
                info.Connect = B.Button("Connect", g.transform);
            }
            else
            {
                info.Car = B.Image("Car", g.transform);
                info.Master = B.Image("Master", g.transform);
            }
        }

        static void Friends(Transform w, cs_friends friends)
        {
            B.LangText("Title", w, "friend_listtitle");
            friends.FriendsList = B.Go("FriendsList", w, true).transform;
            friends.PrefabFriend = FriendItem("Friend");
        }

        /// <summary>A friend's row: the UI_Friends list and the lobby's invite list use the same item.</summary>
        static GameObject FriendItem(string name)
        {
            // Each row is an Image and a Button with a cs_invite_item, whose Nickname, Avatar and
            // Online fields point to its children.
            return B.Prefab(name, g =>
            {
                g.AddComponent<Image>();
                g.AddComponent<Button>();
                cs_invite_item item = g.AddComponent<cs_invite_item>();
                item.Nickname = B.Text("Nickname", g.transform);
                item.Avatar = B.Image("Avatar", g.transform);
                item.Online = B.Image("Online", g.transform);
            });
        }

        static void TopList(Transform w, cs_TopList top)
        {
            B.LangText("Title", w, "top_title");
            top.parentItems = B.Go("TopItems", w, true).transform;
            // Top rows get avatar, nick, place and score. The separator passes null where this
            // passes a lambda.
            top.prefabItem = B.Prefab("TopItem", g =>
            {
                g.AddComponent<Image>();
                g.AddComponent<Button>();
                cs_topitem item = g.AddComponent<cs_topitem>();
                item.ui_avatar = B.Image("Avatar", g.transform);
                item.ui_nick = B.Text("Nick", g.transform);
                item.ui_place = B.Text("Place", g.transform);
                item.ui_score = B.Text("Score", g.transform);
            }).transform;
            top.prefabItem_separator = B.Prefab("TopSeparator", null).transform;
            top.loading = B.Go("TopLoading", w, true);
            // Both tabs call the same ChangeTab and are stored on top as tab0 and tab1.
            top.tab0 = B.Button("tab_free", w, top.ChangeTab);
            top.tab1 = B.Button("tab_race", w, top.ChangeTab);
            top.timeText = B.Text("TopTime", w);
        }

        static void EveryDayBonus(Transform w, cs_menuui menu)
        {
            cs_bonuseveryday bonus = w.gameObject.AddComponent<cs_bonuseveryday>();
            bonus.script = menu;
            // Five rewards and five day items, day_0 to day_4, each with a Bonus text. With these
            // values, the fifth reward is ten times the first.
            bonus.Bonus = new[] { 500, 1000, 1500, 2500, 5000 };
            Transform items = B.Go("EveryDayBonusItems", w, true).transform;
            for (int i = 0; i < 5; i++) B.Text("Bonus", B.Image("day_" + i, items).transform);
            B.Button("ui_button_getbonus", w, bonus.ui_getbonus);
        }

        static void PopUp(Transform canvas)
        {
            // The popup starts invisible through a CanvasGroup alpha of 0.
            cs_PopUp popup = B.Add<cs_PopUp>("PopUp", canvas);
            popup.gameObject.AddComponent<CanvasGroup>().alpha = 0;
            popup.ui_title = B.Text("Title", popup.transform);
            popup.ui_message = B.Text("Message", popup.transform);
            // The stored fields are the buttons' caption Texts, not the Buttons themselves. The
            // left button calls OnButton(false) and the right calls OnButton(true).
            popup.ui_butleft = B.Text("Text", B.Button("ButtonLeft", popup.transform, () => popup.OnButton(false)).transform);
            popup.ui_butright = B.Text("Text", B.Button("ButtonRight", popup.transform, () => popup.OnButton(true)).transform);
            // The input field, its message and its placeholder sit under one Input object, which
            // the popup keeps as go_Input.
            popup.go_Input = B.Go("Input", popup.transform, true);
            popup.ui_input = B.Add<InputField>("InputField", popup.go_Input.transform);
            popup.ui_input_message = B.Text("InputMessage", popup.go_Input.transform);
            popup.ui_input_placeholder = B.Text("Placeholder", popup.go_Input.transform);
        }
    }
}
