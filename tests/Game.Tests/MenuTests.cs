/*
 * Boots to the main menu and drives it with host commands: clicks, keys, slider and toggle values,
 * mouse positions and direct method calls. Results are read back from shown texts, PrefsJSON and
 * PlayerPrefs. Several tests quit and boot again over the same prefs folder to check what a new
 * start reads. A fresh folder starts with 1000 money, which the price sums below build on.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : Fresh
    {
        /// <summary>A tap on the drum above (up) or below the middle of the screen.</summary>
        static void Tap(bool up)
        {
            // Mouse y 900 counts as above the middle and 100 as below. The touch down and up are
            // called on SelectCars, then 80 frames let the drum turn.
            Exec("mouse " + (up ? 900 : 100));
            Exec("call SelectCars SelectCars.DownTouch");
            Exec("call SelectCars SelectCars.UpTouch");
            PlayerLoop.Run(80);
        }

        /// <summary>
        /// Counts Images named Lock; buying a car lowers it by one.
        /// </summary>
        static int Locks() { return Object.FindObjectsOfType<Image>().Count(i => i.name == "Lock"); }
        static float Bar(string name) { return GameObject.Find(name).GetComponent<Image>().fillAmount; }

        [Fact]
        public void SwipeAndTapTurnTheDrumAndTheShownCarFollows()
        {
            BootToMenu();
            // One tap up moves from Sedan to Sport, priced 12 000 with a space between thousands,
            // and its speed bar differs.
            float speedBar = Bar("0_progress_null");
            Tap(true);
            Assert.Equal("Sport", Show("ui_Titile"));
            Assert.Equal("12 000", Show("Button_buy/TextCost"));
            Assert.NotEqual(speedBar, Bar("0_progress_null"));
            Assert.Equal(9, Locks());

            // The pointer rises 120 per frame over four frames before ExitTouch. After 300 frames
            // a car other than Sport is shown.
            Exec("call SelectCars SelectCars.BeginDrag");
            foreach (int y in new[] { 300, 420, 540, 660 }) { Exec("mouse " + y); PlayerLoop.Run(1); }
            Exec("call SelectCars SelectCars.ExitTouch");
            PlayerLoop.Run(300);
            Assert.NotEqual("Sport", Show("ui_Titile"));
            Assert.Empty(PlayerLoop.Errors);
        }

        [Fact]
        public void BuyingACarTakesItsPriceOnlyWhenTheMoneyCovers()
        {
            BootToMenu();
            Tap(true);
            Exec("click Button_buy");
            // With 1000 money, the 12 000 car is refused by a popup and nothing is saved.
            Assert.Equal("Not enough money. Open the shop?", Show("PopUp/Message"));
            Assert.Equal(1000, MoneyTransaction.GetMoney());
            Assert.False(PrefsJSON.GetBool("cars", "2", "isBuy"));

            MoneyTransaction.AddMoney(20000);
            Exec("click Button_buy");
            // After adding 20000, 21000 - 12000 = 9000 remains, car 2 is saved as bought and one
            // lock goes.
            Assert.Equal(9000, MoneyTransaction.GetMoney());
            Assert.True(PrefsJSON.GetBool("cars", "2", "isBuy"));
            Assert.Equal("Bought", Show("Button_buy/TextCost"));
            Assert.Equal(8, Locks());
        }

        [Fact]
        public void TuningPricesTheNextLevelAndStopsAtTheCap()
        {
            BootToMenu();
            MoneyTransaction.AddMoney(100000);
            Exec("click ui_button_tuning");
            Exec("click 0_tuning");
            // Level 1 of speed costs 1 500 and level 2 costs 3 000. Five levels take 22 500 = 1
            // 500 × (1+2+3+4+5) from 101 000.
            Assert.Equal("1 500", Show("Button_buy/TextCost"));
            float before = Bar("0_progress_null");
            Exec("click Button_buy");
            Assert.Equal(1, PrefsJSON.GetInt("cars", "3", "tunspeed"));
            Assert.Equal("3 000", Show("Button_buy/TextCost"));
            Assert.True(Bar("0_progress_null") > before);
            for (int i = 0; i < 4; i++) Exec("click Button_buy");
            Assert.Equal(5, PrefsJSON.GetInt("cars", "3", "tunspeed"));
            // At level 5 the button shows Maximum, and a further click charges nothing.
            Assert.Equal("Maximum", Show("Button_buy/TextCost"));
            int money = MoneyTransaction.GetMoney();
            Exec("click Button_buy");
            Assert.Equal(money, MoneyTransaction.GetMoney());
            Assert.Equal(101000 - 22500, money);

            // One level of tab 1 plus the five speed levels reach the start window as top speed
            // 256 and acceleration 10.5 - 4.4/5 = 9.62.
            Exec("click 1_tuning");
            Exec("click Button_buy");
            Exec("click ui_button_tuning");
            Exec("click ui_button_start");
            Assert.Equal(256f, DataTransfer.Inst.maxSpeed, 3);
            Assert.Equal(10.5f - 4.4f / 5, DataTransfer.Inst.acceleration, 3);
        }

        [Fact]
        public void PaintIsPricedBoughtAndReadBack()
        {
            BootToMenu();
            MoneyTransaction.AddMoney(10000);
            Exec("click ui_button_tuning");
            Exec("click tab_color");
            // set_color is the picker's property setter. It stores the colour as HSV and raises
            // onValueChanged, so the shown colour and price follow.
            Exec("call PresetColorPicker ColorPicker.set_color FF0000");
            Exec("slide MetalicSlider 0.5");
            // Red with metallic 0.5 costs 4 500, leaving 10000 + 1000 - 4500 = 6500.
            Assert.Equal("4 500", Show("Button_buy/TextCost"));
            Exec("click Button_buy");
            Assert.Equal(6500, MoneyTransaction.GetMoney());
            Assert.Equal("FF0000", PrefsJSON.GetString("cars", "3", "color"));
            Assert.Equal(0.5f, PrefsJSON.GetFloat("cars", "3", "colormetalic"));
            Host.GameHost.Quit();

            BootToMenu();
            // After a quit and a new start, car 3 reads back pure red and metallic 0.5.
            CarSetting car = GameObject.Find("MAIN").GetComponent<CarManager>().carSettings[3];
            Assert.Equal(new Color(1, 0, 0), car.Color);
            Assert.Equal(0.5f, car.ColorMetalic);
            // A repaint of the metallic alone keeps the saved colour, which the picker shows again.
            Exec("click ui_button_tuning");
            Exec("click tab_color");
            Exec("slide MetalicSlider 0");
            Exec("click Button_buy");
            Assert.Equal("FF0000", PrefsJSON.GetString("cars", "3", "color"));
            Assert.Equal(0f, PrefsJSON.GetFloat("cars", "3", "colormetalic"));
        }

        [Fact]
        public void SettingsAreAppliedSavedAndReadOnTheNextStart()
        {
            BootToMenu();
            Exec("click ui_button_options");
            Exec("slide QualitySlider 3");
            Exec("slide VolumeSlider 0.4");
            Exec("toggle MusicToggle off");
            Exec("toggle MirrorToggle off");
            Exec("toggle HDToggle off");
            Exec("toggle Arrows on");
            Exec("toggle Tilt on");
            // Arrows switched on, then Tilt on, leaves Arrows off. Quality, volume and the music
            // mute take effect at once.
            Assert.False(GameObject.Find("Arrows").GetComponent<Toggle>().isOn);
            Assert.Equal(3, QualitySettings.level);
            Assert.Equal(0.4f, AudioListener.volume);
            Assert.True(Object.FindObjectOfType<cs_musicsystem>().AS.mute);
            Host.GameHost.Quit();

            BootToMenu();
            // On the next start the sliders, toggles and mute come back from the saved settings,
            // and Tilt remains scheme 2.
            Assert.Equal(3f, GameObject.Find("QualitySlider").GetComponent<Slider>().value);
            Assert.Equal(0.4f, AudioListener.volume);
            Assert.False(GameObject.Find("MusicToggle").GetComponent<Toggle>().isOn);
            Assert.True(Object.FindObjectOfType<cs_musicsystem>().AS.mute);
            Assert.False(GameObject.Find("MirrorToggle").GetComponent<Toggle>().isOn);
            Assert.False(GameObject.Find("HDToggle").GetComponent<Toggle>().isOn);
            Exec("click ui_button_options");
            Assert.True(GameObject.Find("Tilt").GetComponent<Toggle>().isOn);
            Assert.Equal(2, PlayerPrefs.GetInt("_control"));
        }

        [Fact]
        public void CareerPlacesOpenMissionsAndStartsTheChosenOne()
        {
            Boot();
            // With _mcom set to 0;1;, progress shows 25%. Three mission points are placed, each
            // alone under its parent, and mission start is inactive until one is chosen.
            PlayerPrefs.SetString("_mcom", "0;1;");
            Host.GameHost.Quit();
            BootToMenu();
            Assert.Equal("Progress\n25%", Show("CareerRecord"));
            Button[] points = Object.FindObjectsOfType<Button>().Where(b => b.name == "MissionPoint(Clone)").ToArray();
            Assert.Equal(3, points.Length);
            Assert.All(points, p => Assert.Equal(1, p.transform.parent.childCount));
            Assert.Equal("inactive", Show("ui_button_startmission"));

            // The first mission button opens mission 2, No damage, with 3000 in its info. Starting
            // it sets career mode and loads scene_Game through scene_Load.
            Object.FindObjectOfType<cs_missions_system>().ButtonMissions[0].button.Click();
            Assert.Equal("No damage", Show("MissionTitle"));
            Assert.Contains("3000", Show("MissionInfo"));
            Exec("click ui_button_startmission");
            Assert.Equal(ModeType.CAREER, DataTransfer.Inst.modeType);
            Assert.Equal(CareerMissionType.NoDamage, DataTransfer.Inst.careerType);
            Assert.Equal(2, DataTransfer.Inst.careerMissionId);
            Assert.Equal("scene_Load", SceneManager.GetActiveScene().name);
            Assert.Equal("scene_Game", PlayerPrefs.GetString("_loadlevel"));
        }

        [Fact]
        public void EscapeBacksOutStepByStepToTheQuitPopup()
        {
            BootToMenu();
            cs_menuui menu = Object.FindObjectOfType<cs_menuui>();
            Exec("click ui_button_interior");
            // The interior view has one child. Escape leaves it for the Sedan view without a
            // popup.
            Assert.Single(GameObject.Find("InteriorView").transform);
            Exec("key Escape");
            Assert.Equal("Sedan", Show("ui_Titile"));
            Assert.False(cs_PopUp.isShow);

            Exec("click ui_button_profile");
            // With a popup over the profile window, the first Escape closes only the popup. The
            // second closes the window, which WindowUI then reports as the string null.
            cs_PopUp.Show(Lang.Get("popup_info_title"), "x");
            Exec("key Escape");
            Assert.False(cs_PopUp.isShow);
            Assert.Equal("UI_Profile", menu.WindowUI);
            Exec("key Escape");
            Assert.Equal("null", menu.WindowUI);

            Exec("click ui_button_tuning");
            // Escape in tuning opens no popup and keeps pivot_Tuning as the old position. The next
            // Escape asks to quit, and ButtonRight confirms.
            Exec("key Escape");
            Assert.False(cs_PopUp.isShow);
            Assert.Equal("pivot_Tuning", menu.PositionOld);
            Exec("key Escape");
            Assert.Equal("Quit the game?", Show("PopUp/Message"));
            Exec("click ButtonRight");
            Assert.True(Application.QuitRequested);
        }

        [Fact]
        public void CasesInfoShareAndLinksDoTheirPart()
        {
            BootToMenu();
            Exec("click ui_button_cases");
            // Cases opens with case_0 first, and Escape removes the case parent.
            Assert.Equal("case_0(Clone)", GameObject.Find("CaseParent").transform.GetChild(0).name);
            Exec("key Escape");
            Assert.Null(GameObject.Find("CaseParent"));

            Exec("click ui_button_info_tuning");
            // The tuning info text is shown once: its button is removed and PlayerPrefs tuning
            // becomes 1.
            Assert.StartsWith("Tuning makes", Show("PopUp/Message"));
            Assert.Null(GameObject.Find("ui_button_info_tuning"));
            Assert.Equal(1, PlayerPrefs.GetInt("tuning"));

            Exec("click ui_button_share");
            // Share writes Share.jpg into the prefs folder and hands one item to NativeShare. Rate
            // opens the Play Store page.
            Assert.Single(NativeShare.Shared);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(DataPath, "Share.jpg")));
            Exec("click ui_button_rate");
            Assert.StartsWith("https://play.google.com/store/apps/details?id=", Application.OpenedURLs.Single());
        }

        [Fact]
        public void ChosenModeIsSetAndStartLoadsTheGame()
        {
            BootToMenu();
            Exec("click ui_button_start");
            // Opening the start window counts no entry for car 3.
            Assert.Equal(0, PrefsJSON.GetInt("cars", "3", "countenter"));
            // A second click on mode_2 drops pursuit back to free ride, and start game then stays
            // in MainMenu.
            Exec("click mode_2");
            Assert.Equal(ModeType.PURSUIT, DataTransfer.Inst.modeType);
            Exec("click mode_2");
            Exec("click ui_button_startgame");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Equal(ModeType.FREE_RIDE, DataTransfer.Inst.modeType);
            // The window opened again with mode 0 chosen keeps it chosen.
            Exec("key Escape");
            Exec("click ui_button_start");
            // The start button's colour is compared with the hex value through cs_main.hexToColor.
            Assert.Equal(cs_main.hexToColor("2BC996EA"), GameObject.Find("ui_button_startgame").GetComponent<Image>().color);
            Exec("click mode_1");
            Assert.Equal(ModeType.TO_FINISH, DataTransfer.Inst.modeType);
            // With mode 1 chosen, starting counts one entry for car 3 and loads scene_Game through
            // scene_Load.
            Exec("click ui_button_startgame");
            Assert.Equal(1, PrefsJSON.GetInt("cars", "3", "countenter"));
            Assert.Equal("scene_Game", PlayerPrefs.GetString("_loadlevel"));
            Assert.Equal("scene_Load", SceneManager.GetActiveScene().name);
            Assert.Empty(PlayerLoop.Errors);
        }
    }
}
