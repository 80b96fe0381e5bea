/*
 * Runs the main menu scene: a car showroom where the chosen car slides out and back in, a tuning
 * and paint screen with prices, a set of overlay windows, game mode selection and the start of a
 * race. Awake caches UI parts found by name and reads saved state. Start fills the mode records
 * and launches the CorCamera coroutine. Update drives the car swap, the Escape key, the premium
 * banner and the money counter. Screen state lives in three strings: PositionActive names the
 * scene pivot the camera eases to, PositionOld is where Escape or closing a window returns, and
 * WindowUI names the open overlay or holds "null". COST is shared by the tuning, paint and car
 * purchase paths: each sets it, UpdateCost turns it into the buy button's state, and
 * ui_buybutton_click charges it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using uCPf;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Attached to an object whose children are the showroom cars, indexed by
/// SelectCars.indexCurrentCar. The same object carries the cs_player, cs_Lobby, cs_friends,
/// cs_TopList and PhotonManagerLobby components that are fetched here with GetComponent.
/// </summary>
public class cs_menuui : MonoBehaviour
{
    /// <summary>
    /// Number of upgrade levels per stat. Level prices stop at this cap, and UpdateTuning divides
    /// each stat range into this many steps.
    /// </summary>
    public static int TuningCountMax = 5;
    public cs_setting Settings;
    public cs_Sound Sounds;
    public SelectCars scr_SelectCar;
    public bool inLobby;
    cs_player Player;
    public bool isChangeCar = false;
    /// <summary>
    /// Child index of the car now shown, copied from SelectCars.indexCurrentCar at the midpoint of
    /// a swap.
    /// </summary>
    int IndexCarPosition;
    /// <summary>
    /// Static and read every frame in Update: while true, the start and tuning buttons stay
    /// disabled.
    /// </summary>
    public static bool isSladerMove = false;
    GameObject GOCar;
    Transform GOCarBlock;
    /// <summary>
    /// Index into Manager.carSettings of the shown car; the initial value is replaced when the
    /// first swap in Update matches the car object.
    /// </summary>
    public int IndexCar = 3;
    /// <summary>
    /// Selected mode, or -1 for none; ui_clickStartGame only loads the game when it is not -1.
    /// </summary>
    int IndexGameMode = -1;
    public CarManager Manager;
    public Material CarMaterial;
    public Material CarMaterialGame;
    public Material PlatformIllum;
    /// <summary>
    /// Price behind the buy button, where 0 means nothing is left to pay for. Set by
    /// ui_clicktuning, ui_click_changecolor, UpdateCost and the purchase path.
    /// </summary>
    int COST = -1;
    int oldCOST = -1;
    /// <summary>
    /// Stat ranges over all cars, filled once by TuningCalculate. Speed and control start at 10000
    /// for the minimum and 0 for the maximum. The acceleration pair starts the other way round,
    /// because its range runs from the largest default down to the smallest maximum.
    /// </summary>
    float minSpeed = 10000;
    float maxSpeed = 0;
    float minContol = 10000;
    float maxControl = 0;
    float minAcceleration = 0;
    float maxAcceleration = 10000;
    Color ColorPremium;
    Color ColorSimple;

	/// <summary>
	/// Selected tuning row: -1 for none, 0 to 2 for a row, and 3 for a state where no row is lit,
	/// which is used as a step to force a fresh selection.
	/// </summary>
	int TuningCheck=-1;
	Color ColorTuning=new Color(0.48f,1f,0.43f);
    /// <summary>
    /// Open tuning tab, "Tuning" or "Color"; UpdateCost picks its label rules from it.
    /// </summary>
    string TuningStr = "Tuning";

    //Camera
    Camera cam;
    Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Name of the scene object whose local pose the camera eases to; it is compared as a string
    /// throughout.
    /// </summary>
    string PositionActive = "pivot_StartGame";
    string PositionNext = string.Empty;
    public string PositionOld = "null";
    /// <summary>
    /// Name of the open overlay window, or the literal "null" when none is open.
    /// </summary>
    public string WindowUI = "null";

    Vector3 cam_posnew, cam_rotnew;
    /// <summary>
    /// Target x of the CenterTunings panel, eased toward every frame in Update; 0 shows the stat
    /// tab and 186.27 shows the color tab.
    /// </summary>
    float xTuning=0f;
    
    Text ui_Title,ui_Money,ui_Gold;
    RectTransform cFooter, cBaraban, cTuning, cCarSettings, CenterTunings;

    Transform trModeSelect;
    /// <summary>
    /// Images of the tuning rows; only rows 0 to 2 are filled in Awake. Columns 0 to 2 take the
    /// highlight color, and column 3 is white on the selected row and clear on the others.
    /// </summary>
    Image[,] TunColor=new Image[6,4];

    /// <summary>
    /// Panel positions read in Awake. Each panel eases between its shown position and a shifted
    /// one, depending on PositionActive (see CorCamera).
    /// </summary>
    Vector3 VectorBaraban,VectorTuning,VectorCarSetShow,VectorCenterTunings;
    Vector3 VectorBarabanSide,VectorTuningSide,VectorCarSetHide;
    //UI
    Image imgIconCar, imgButtonStartGame;
    Image slMaxSpeed, slMaxSpeedNext, slMaxControl, slMaxControlNext, slMaxAcceleration, slMaxAccelerationNext;
    Image slmainspeed, slmainacceleration, slmaincontrol;
    Transform sliderMaxSpeed, sliderMaxControl, sliderMaxAcceleration;
    RectTransform cPremiumUI;

    Button uibut_Start, uibut_Tuning, uibut_cost;
    Slider MetalicSlider;
    ColorPicker AreaUI;
    public CanvasGroup BGcg, Windowscg;
    /// <summary>
    /// True during the first half of a car swap (sliding out) and false during the second half
    /// (sliding back in).
    /// </summary>
    bool isFirst = true;
    bool isBGchange;
    /// <summary>
    /// Shared opacity of the background and window groups, eased by CorCamera.
    /// </summary>
    float BG_alpha=0f;

	//Options

    GameObject UIgo;
    public Slider slQuality, slVolume;
    public Toggle tglMusic;
    public ColorBlock[] ui_cb;

    Transform modes;
    Animation SlideAnimation;
    bool isMoneyNotEquals=false;
    /// <summary>
    /// Value shown by the money counter; it eases toward the real balance in UpdateMoney instead of
    /// jumping to it.
    /// </summary>
    double MoneyCount=0;

    public Button butIntView;
    private bool isIntView;
    public AnimationClip anim1, anim2;
    public Transform parentButtonsForDonate;

    private void Awake()
    {
        // Music is on unless the saved flag is 0; the default of 1 turns it on at first launch.
        tglMusic.isOn = (PlayerPrefs.GetInt("_music", 1) == 1) ? true : false;
        if (FindObjectOfType<cs_musicsystem>())
        {
            FindObjectOfType<cs_musicsystem>().AS.mute = !tglMusic.isOn;
        }
        SlideAnimation = GameObject.Find("UI_GameModes").GetComponent<Animation>();
        int width = Screen.width;
        int height = Screen.height;

        // Integer division, so this holds for any ratio from 2:1 up to, but not including, 3:1.
        // For example, 2340x1080 gives 2 and switches the canvas to the wide reference resolution.
        if (width / height == 2)
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().referenceResolution = new Vector2(2160, 1080);

        cam = Camera.main;
        // Runs before the fields below are set. Since PositionActive starts as pivot_StartGame,
        // this stores that as PositionOld and points the camera target at the select-car pivot.
        ui_changeposition("pivot_SelectCar");
        uibut_Tuning = GameObject.Find("ui_button_tuning").GetComponent<Button>();
        uibut_Start = GameObject.Find("ui_button_start").GetComponent<Button>();
        uibut_cost = GameObject.Find("Button_buy").GetComponent<Button>();
        ui_Title = GameObject.Find("ui_Titile").GetComponent<Text>();
        ui_Money = GameObject.Find("ui_moneycount").GetComponent<Text>();

        cFooter = GameObject.Find("mainfooter").GetComponent<RectTransform>();
        cBaraban = GameObject.Find("SelectCarCanvas").GetComponent<RectTransform>();
        cTuning = GameObject.Find("TuningCanvas").GetComponent<RectTransform>();
        cCarSettings = GameObject.Find("CanvasCarSettings").GetComponent<RectTransform>();
        CenterTunings = GameObject.Find("CenterTunings").GetComponent<RectTransform>();

        modes = GameObject.Find("ui_SelectMode").transform;

        sliderMaxSpeed = GameObject.Find("progress_0_tuning").transform;
        sliderMaxAcceleration = GameObject.Find("progress_1_tuning").transform;
        sliderMaxControl = GameObject.Find("progress_2_tuning").transform;
        // In each progress bar, child 1 is the current-level fill and child 0 is the preview of
        // the next level.
        slMaxSpeed = sliderMaxSpeed.GetChild(1).GetComponent<Image>();
        slMaxSpeedNext = sliderMaxSpeed.GetChild(0).GetComponent<Image>();
        slMaxControl = sliderMaxControl.GetChild(1).GetComponent<Image>();
        slMaxControlNext = sliderMaxControl.GetChild(0).GetComponent<Image>();
        slMaxAcceleration = sliderMaxAcceleration.GetChild(1).GetComponent<Image>();
        slMaxAccelerationNext = sliderMaxAcceleration.GetChild(0).GetComponent<Image>();
        slmainspeed = GameObject.Find("0_progress_null").GetComponent<Image>();
        slmainacceleration = GameObject.Find("1_progress_null").GetComponent<Image>();
        slmaincontrol = GameObject.Find("2_progress_null").GetComponent<Image>();
        trModeSelect = null;

        for (int i = 0; i < 3; i++)
        {
            // Rows are found by the names 0_tuning to 2_tuning.
            Transform row = GameObject.Find(i + "_tuning").transform;
            TunColor[i, 0] = row.GetComponent<Image>();
            TunColor[i, 1] = row.GetChild(0).GetComponent<Image>();
            TunColor[i, 2] = row.GetChild(1).GetChild(0).GetComponent<Image>();
            TunColor[i, 3] = row.GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>();
        }

        //premium
        cPremiumUI = GameObject.Find("ui_premium").GetComponent<RectTransform>();
        ColorPremium = cs_main.hexToColor("C17400");
        ColorSimple = cs_main.hexToColor("336CB0");
        // A saved premium key places the premium panel at once; Update animates the same change
        // when the purchase manager reports VIP.
        if (PlayerPrefs.HasKey("_premium"))
        {
            Vector2 temppos = cPremiumUI.anchoredPosition;
            temppos.y = 0;
            cPremiumUI.anchoredPosition = temppos;
            PlatformIllum.SetColor("_Emission", ColorPremium);
        }
        else
        {
            PlatformIllum.SetColor("_Emission", ColorSimple);
        }
        //premium

        imgIconCar = GameObject.Find("ui_icon_car").GetComponent<Image>();
        imgButtonStartGame = GameObject.Find("ui_button_startgame").GetComponent<Image>();
        AreaUI = GameObject.Find("PresetColorPicker").GetComponent<ColorPicker>();
        MetalicSlider = GameObject.Find("MetalicSlider").GetComponent<Slider>();
        trModeSelect = GameObject.Find("ui_SelectMode").transform;

        VectorBaraban = cBaraban.anchoredPosition;
        // The side positions push the car list 150 units left and the tuning panel 150 units
        // right; the car settings panel is shown 129.1 units below its hidden spot.
        VectorBarabanSide = VectorBaraban - new Vector3(150, 0, 0);
        VectorTuning = cTuning.anchoredPosition;
        VectorTuningSide = VectorTuning + new Vector3(150, 0, 0);
        VectorCarSetHide = cCarSettings.anchoredPosition;
        VectorCarSetShow = VectorCarSetHide + new Vector3(0, -129.1f, 0);
        VectorCenterTunings = CenterTunings.anchoredPosition;

        // The first car shown is the saved current car; ChangeCar below starts a swap from it to
        // the slider's car.
        GOCar = Manager.carSettings[PrefsJSON.GetInt("player", "currentcarid")].menu_obj;
        GOCarBlock = GOCar.transform.Find("Block").GetChild(0);
        UpdateCurrency();
        LoadAllSettings();
        // ChangeCar only sets flags, so UpdateCar, and with it UpdateTuning, runs in a later
        // Update after TuningCalculate has filled the stat ranges.
        ChangeCar();
        TuningCalculate();

        // Counts menu visits in prefs and sets an ads flag.
        PlayerPrefs.SetInt("ads_count", (PlayerPrefs.GetInt("ads_count") + 1));
        PlayerPrefs.SetInt("ads_active", 1);
    }

    void Start()
    {
        InitDonate();
        // Shows a warning when the saved online flag is false.
        if (!PrefsJSON.GetBool("player", "isOnline")) cs_PopUp.Show(Lang.Get("server_not_connect_title"), Lang.Get("server_not_connect_text"));
        // A stored stat of "0" means no record yet, so each mode card shows either a record label
        // with its value or a no-record label. Card 3 always shows a fixed rating text.
        modes.GetChild(0).Find("Record").GetComponent<Text>().text = (PrefsJSON.GetString("player", "stats", "modeFree") != "0") ? Lang.Get("gamemode_record") + "\n" + PrefsJSON.GetString("player", "stats", "modeFree") : Lang.Get("gamemode_record_null");
        modes.GetChild(1).Find("Record").GetComponent<Text>().text = (PrefsJSON.GetString("player", "stats", "modeRace") != "0") ? Lang.Get("gamemode_racewin") + "\n" + PrefsJSON.GetString("player", "stats", "modeRace") : Lang.Get("gamemode_racenull");
        modes.GetChild(2).Find("Record").GetComponent<Text>().text = (PrefsJSON.GetString("player", "stats", "modePolice") != "0") ? Lang.Get("gamemode_record") + "\n" + PrefsJSON.GetString("player", "stats", "modePolice") : Lang.Get("gamemode_record_null");
        modes.GetChild(3).Find("Record").GetComponent<Text>().text = Lang.Get("gamemode_rating") + "\n∞ " + Lang.Get("gamemode_position");
        StartCoroutine(CorCamera());
        // Trims the lobby user list to its first entry, which ui_openUI later updates with the
        // chosen car.
        PhotonManagerLobby.usersList.RemoveRange(1, PhotonManagerLobby.usersList.Count - 1);
        AppodealManager.Inst.ShowFullScreen();
    }

    /// <summary>
    /// Copies each car's saved state from prefs into Manager.carSettings: purchase flag, three
    /// tuning levels, color and metallic value. Each car is keyed by its index written as a string.
    /// </summary>
    public void InitCarManager()
    {
        for (int i = 0; i < Manager.carSettings.Count; i++)
        {
            Manager.carSettings[i].isBuy = PrefsJSON.GetBool("cars", "" + i, "isBuy");
            Manager.carSettings[i].tuning.currentAcceleration = PrefsJSON.GetInt("cars", "" + i, "tunacceleration");
            Manager.carSettings[i].tuning.currentControl = PrefsJSON.GetInt("cars", "" + i, "tuncontrol");
            Manager.carSettings[i].tuning.currentMaxSpeed = PrefsJSON.GetInt("cars", "" + i, "tunspeed");
            Manager.carSettings[i].Color = cs_main.hexToColor(PrefsJSON.GetString("cars", "" + i, "color"));
            Manager.carSettings[i].ColorMetalic = PrefsJSON.GetFloat("cars", "" + i, "colormetalic");
        }
    }

    void Update()
    {
		// Frame-rate-based ease: each frame covers deltaTime*4 of the remaining gap to xTuning.
		VectorCenterTunings.x = Mathf.Lerp(VectorCenterTunings.x, xTuning, Time.deltaTime * 4);
		CenterTunings.anchoredPosition=VectorCenterTunings;
		
        if (isSladerMove)
        {
            uibut_Start.interactable = uibut_Tuning.interactable = false;
        }
        else
        {
            // Skipped during a swap, so the buttons reflect the new car only once UpdateCar has
            // run.
            if (!isChangeCar)
                uibut_Start.interactable = uibut_Tuning.interactable = (Manager.carSettings[IndexCar].isBuy && !Manager.carSettings[IndexCar].isLocked);
        }
        if (isChangeCar)
        {
            // The swap runs in two phases. Lerp never reaches its target, so each phase ends at a
            // threshold short of it: the car slides out until z passes 9.01 of 9.06, then back in
            // until z falls under 0.02.
            if (isFirst)
            {
                GOCar.transform.localPosition = new Vector3(0, GOCar.transform.localPosition.y, Mathf.Lerp(GOCar.transform.localPosition.z, 9.06f, Time.deltaTime * 14));
                if (GOCar.transform.localPosition.z > 9.01f)
                {
                    uibut_cost.interactable = false;
                    IndexCarPosition = SelectCars.indexCurrentCar;
                    isFirst = false;
                    GOCar.SetActive(false);
                    // The new car takes the old car's far-out position, so it slides in from the
                    // same spot.
                    transform.GetChild(IndexCarPosition).localPosition = GOCar.transform.localPosition;
                    GOCar = transform.GetChild(IndexCarPosition).gameObject;
                    GOCar.SetActive(true);
                    // IndexCar is found by matching the menu object; if no car matches, the
                    // previous index stays.
                    for (int i = 0; i < Manager.carSettings.Count; i++)
                    {
                        if (Manager.carSettings[i].menu_obj == GOCar)
                        {
                            IndexCar = i;
                            break;
                        }
                    }
                    UpdateCar();
                    Sounds.sound_swipe();
                }
            }
            else
            {
                GOCar.transform.localPosition = new Vector3(0, GOCar.transform.localPosition.y, Mathf.Lerp(GOCar.transform.localPosition.z, 0, Time.deltaTime * 14));
                if (GOCar.transform.localPosition.z < 0.02f)
                {
                    isFirst = true;
                    isChangeCar = false;
                }
            }
        }

        // Eases the interior or case camera's field of view from the zoomed 20 back to the angle
        // saved when the view opened.
        if(isIntView)
        {
            playerCam.fieldOfView=Mathf.Lerp(playerCam.fieldOfView,camAngle,Time.deltaTime*10f);
        }
        // Escape works as back. It first leaves an interior view, then closes a user profile and
        // stops. Otherwise it hides a popup, closes a window, returns to the previous pivot, or on
        // the select-car pivot asks to quit. Inside a lobby it asks to disconnect instead.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Sounds.sound_click();
            if(isIntView)
            {
				cam.enabled=true;
				isIntView=false;
                DestroyInterior();
                ui_Title.text = Manager.carSettings[IndexCar].name;
                FindObjectOfType<cs_case_system>().canvas.SetActive(false);
                FindObjectOfType<cs_case_system>().caseparent.gameObject.SetActive(false);
            }
            // Still reached after leaving the interior view above, so one press can close both.
            if (GetComponent<cs_player>().isOpenUserProfile)
            {
                GetComponent<cs_player>().CloseProfile();
                return;
            }
            else
            {
                if (!inLobby)
                {
                    if (cs_PopUp.isShow)
                    {
                        cs_PopUp.Hide();
                    }
                    else
                    {
                        if (WindowUI == "null")
                        {
                            if (PositionActive != "pivot_SelectCar")
                            {
                                ui_changeposition(PositionOld);
                            }
                            else
                            {
                                cs_PopUp.Show(OnQuit, Lang.Get("popup_exit_title"), Lang.Get("popup_exit_message"));
                            }
                        }
                        else
                        {
                            ui_openUI("null");
                        }
                    }

                }
                else
                {
                    cs_PopUp.Show(GetComponent<cs_Lobby>().DisconnectFromLobby, Lang.Get("popup_exit_lobby_title"), Lang.Get("popup_exit_lobby_message"));
                }
            }
        }

        //Premium
        if (PurchaseManagerGS.Instance.isVip)
        {
            // Stops once the panel is within 0.1 of 0, and once the emission exactly equals the
            // premium color.
            if (cPremiumUI.anchoredPosition.y > 0.1f)
            {
                Vector2 newPos = cPremiumUI.anchoredPosition;
                newPos.y = Mathf.Lerp(newPos.y, 0, Time.deltaTime * 5);
                cPremiumUI.anchoredPosition = newPos;
            }
            if (PlatformIllum.GetColor("_Emission") != ColorPremium)
            {
                PlatformIllum.SetColor("_Emission", Color.Lerp(PlatformIllum.GetColor("_Emission"), ColorPremium, Time.deltaTime * 2));
            }
        }
        //Premium
        UpdateMoney();
    }

    /// <summary>
    /// Moves the counter a fraction of the gap each frame. For example, a rise of 50 gives 0.001*50
    /// = 0.05, so the counter covers 5% of the gap. Gains above 100 clamp to 10%, and gains below
    /// 40 or any drop clamp to 4%. The text is rewritten on every step while the two values differ.
    /// </summary>
    void UpdateMoney()
    {
        double TempCount = MoneyTransaction.GetMoney();
        if (MoneyCount != TempCount)
        {
            float spd = Mathf.Clamp(0.001f * (float)(TempCount - MoneyCount), 0.04f, 0.1f);
            MoneyCount = LerpDouble(MoneyCount, TempCount, spd);
            ui_Money.text = MoneyCount.ToString("### ### ###");
        }
    }

    /// <summary>
    /// Linear interpolation in double precision, so large balances keep their precision; time is
    /// not clamped.
    /// </summary>
    double LerpDouble(double from, double to, float time)
    {
        return ((to - from) * time + from);
    }

    /// <summary>
    /// Refreshes everything that depends on IndexCar: the color picker and metallic slider from the
    /// car's stored color, the buy button, the title, the stat bars and the button states. The
    /// interior view button is disabled only for locked cars.
    /// </summary>
    public void UpdateCar()
    {
        MetalicSlider.value = Manager.carSettings[IndexCar].ColorMetalic;
        AreaUI.hsv = HSV.ColorToHSV(Manager.carSettings[IndexCar].Color);
        AreaUI.UpdateUI();
        UpdateCost();

        ui_Title.text = Manager.carSettings[IndexCar].name;
        UpdateTuning();
        uibut_Start.interactable = uibut_Tuning.interactable = (Manager.carSettings[IndexCar].isBuy && !Manager.carSettings[IndexCar].isLocked);
        butIntView.interactable = !Manager.carSettings[IndexCar].isLocked;
    }

    /// <summary>
    /// Sets the buy button's text, clickability and color block from PositionActive, the car's
    /// state and COST. On the select-car pivot it writes COST itself: the car price, or 0 once
    /// bought. On the tuning pivot it only reads COST: with a stat row chosen, 0 shows the maximum
    /// label; on the color tab, 0 shows the plain label. Any other pivot leaves the button as it
    /// was except for its colors.
    /// </summary>
    public void UpdateCost()
    {
        if (PositionActive == "pivot_SelectCar")
        {
            if (!Manager.carSettings[IndexCar].isBuy)
            {
                COST = Manager.carSettings[IndexCar].cost;
                uibut_cost.transform.Find("TextCost").GetComponent<Text>().text = COST.ToString("### ### ###");
                uibut_cost.interactable = true;
                if (Manager.carSettings[IndexCar].isLocked)
                {
                    uibut_cost.interactable = false;
                    uibut_cost.transform.Find("TextCost").GetComponent<Text>().text = Lang.Get("menu_soon");

                }
            }
            else
            {
                uibut_cost.interactable = false;
                uibut_cost.transform.Find("TextCost").GetComponent<Text>().text = Lang.Get("is_buyed");
                COST = 0;
            }
        }
        if (PositionActive == "pivot_Tuning")
        {
            if (TuningStr == "Tuning")
            {
                uibut_cost.interactable = false;
                uibut_cost.transform.Find("TextCost").GetComponent<Text>().text = Lang.Get("tuning");
                if (TuningCheck != -1 && TuningCheck != 3)
                {
                    if (COST == 0)
                    {
                        uibut_cost.transform.Find("TextCost").GetComponent<Text>().text = Lang.Get("maximum");
                        uibut_cost.interactable = false;
                    }
                    else
                    {
                        uibut_cost.transform.Find("TextCost").GetComponent<Text>().text = COST.ToString("### ### ###");
                        uibut_cost.interactable = true;
                    }
                }
            }
            else if (TuningStr == "Color")
            {
                if (COST == 0)
                {
                    uibut_cost.transform.Find("TextCost").GetComponent<Text>().text = Lang.Get("tuning");
                    uibut_cost.interactable = false;
                }
                else
                {
                    uibut_cost.transform.Find("TextCost").GetComponent<Text>().text = COST.ToString("### ### ###");
                    uibut_cost.interactable = true;
                }
            }
        }
        // Color block 1 marks a price the balance covers, and block 2 one it can't cover.
        if (MoneyTransaction.GetMoney() >= COST)
        {
            uibut_cost.colors = ui_cb[1];
        }
        else
        {
            uibut_cost.colors = ui_cb[2];
        }
    }

    public void UpdateCurrency()
    {
    }

    /// <summary>
    /// Starts the two-phase swap that Update plays; the target car comes from
    /// SelectCars.indexCurrentCar when the first phase ends.
    /// </summary>
    public void ChangeCar()
    {
        isFirst = true;
        isChangeCar = true;
    }

    /// <summary>
    /// Fills each stat's current-level bar and its next-level preview. A level maps linearly from
    /// the stat's default to its maximum in TuningCountMax steps, then is scaled against the range
    /// over all cars. Example: default 200, maximum 250 and level 2 give a step of 10 and a value
    /// of 220. With an all-car range of 180 to 300, that is 40/120 = 0.333, and the preview at
    /// level 3 is 0.417; both pass through GetFillAmount.
    /// </summary>
    void UpdateTuning()
    {
        for (int t = 0; t < 3; t++)
        {
            float StartTune = 0, EndTune = 0, SelectedTune = 0, minS = 0, maxS = 0;
            Image curS = null, nextS = null, curmainS=null;
            switch (t)
            {
                case 0:
                    StartTune = Manager.carSettings[IndexCar].tuning.defaultMaxSpeed;
                    minS = minSpeed;
                    EndTune = Manager.carSettings[IndexCar].tuning.maxMaxSpeed;
                    maxS = maxSpeed;
                    SelectedTune = Manager.carSettings[IndexCar].tuning.currentMaxSpeed;
                    curS = slMaxSpeed;
                    nextS = slMaxSpeedNext;
                    curmainS=slmainspeed;
                    break;
                case 1:
                    StartTune = Manager.carSettings[IndexCar].tuning.defaultControl;
                    minS = minContol;
                    EndTune = Manager.carSettings[IndexCar].tuning.maxControl;
                    maxS = maxControl;
                    SelectedTune = Manager.carSettings[IndexCar].tuning.currentControl;
                    curS = slMaxControl;
                    nextS = slMaxControlNext;
                    curmainS=slmaincontrol;
                    break;
                case 2:
                    // Acceleration runs reversed: it starts at the maximum, ends at the default,
                    // and its level is counted down from TuningCountMax. This matches the reversed
                    // range set in TuningCalculate.
                    StartTune = Manager.carSettings[IndexCar].tuning.maxAcceleration;
                    minS = minAcceleration;
                    EndTune = Manager.carSettings[IndexCar].tuning.defaultAcceleration;
                    maxS = maxAcceleration;
                    SelectedTune = (TuningCountMax) - Manager.carSettings[IndexCar].tuning.currentAcceleration;
                    curS = slMaxAcceleration;
                    nextS = slMaxAccelerationNext;
                    curmainS=slmainacceleration;
                    break;
            }
            // The preview is one level above, or equal to the current bar once the level reaches
            // the cap.
            int n_nextLevel = 1;
            if (SelectedTune >= TuningCountMax)
                n_nextLevel = 0;
            // For acceleration, the counted-down level means the next upgrade is one step lower;
            // at 0 there is nothing further to preview.
            if (t == 2)
            {
                n_nextLevel = -1;
                if (SelectedTune == 0)
                    n_nextLevel = 0;
            }
            float calcline = (EndTune - StartTune) / TuningCountMax;
            float calcresult = StartTune + (calcline) * SelectedTune;
            float calculate = (calcresult - minS) / (maxS - minS);
            curS.fillAmount = curmainS.fillAmount = GetFillAmount(calculate);
            calcresult = StartTune + (calcline) * (SelectedTune + n_nextLevel);
            calculate = (calcresult - minS) / (maxS - minS);
            nextS.fillAmount = GetFillAmount(calculate);
        }
    }

    /// <summary>
    /// Maps a 0..1 ratio onto the bar's visual fill. It squeezes the ratio to 0.025..0.925, mixes
    /// 76% of that with 24% of it floored to two decimals, then adds 0.015. Examples: 0 gives about
    /// 0.039, 0.5 about 0.489, and 1 about 0.939.
    /// </summary>
    float GetFillAmount(float calc)
    {
        return (0.76f * (calc * 0.9f + 0.025f)) + 0.24f * Mathf.Floor(100 * (calc * 0.9f + 0.025f)) / 100 + 0.015f;
    }

    //Tuning
    public void ui_clicktuning(int i)
    {
        // Clicking the selected row again deselects it and clears the price; any other index
        // becomes the selection. Index 3 matches no row, so no row is lit.
        if (TuningCheck != i)
        {
            TuningCheck = i;
        }
        else
        {
            TuningCheck = -1;
            COST = 0;
        }
        for (int k = 0; k < 3; k++)
        {
            if (k == TuningCheck)
            {
                for (int c = 0; c < 3; c++)
                {
                    // Highlights the selected row's first three images and shows its fourth.
                    TunColor[k, c].color = ColorTuning;
                }
                int lvl;
                switch (TuningCheck)
                {
                    case 0:
                        lvl = Manager.carSettings[IndexCar].tuning.currentMaxSpeed;
                        // At or past the cap there is nothing to buy, which UpdateCost shows as
                        // the maximum label.
                        if (lvl > TuningCountMax - 1)
                        {
                            COST = 0;
                        }
                        else
                        {
                            // The price grows with the level being bought: (level+1) times a share
                            // of the car price. The share is 10% here, 15% for row 1 and 8% for
                            // row 2.
                            COST = (int)((lvl + 1) * Manager.carSettings[IndexCar].cost * 0.1f);
                        }
                        break;
                    case 1:
                        lvl = Manager.carSettings[IndexCar].tuning.currentAcceleration;
                        if (lvl > TuningCountMax - 1)
                        {
                            COST = 0;
                        }
                        else
                        {
                            COST = (int)((lvl + 1) * Manager.carSettings[IndexCar].cost * 0.15f);
                        }
                        break;
                    case 2:
                        lvl = Manager.carSettings[IndexCar].tuning.currentControl;
                        if (lvl > TuningCountMax - 1)
                        {
                            COST = 0;
                        }
                        else
                        {
                            COST = (int)((lvl + 1) * Manager.carSettings[IndexCar].cost * 0.08f);
                        }
                        break;
                }
                // Rounds up to a multiple of 100. Example: a car price of 33333 with row 1 at
                // level 0 gives (int)4999.95 = 4999, then ceil(49.99) = 50, so 5000. A price of 0
                // stays 0.
                COST = Mathf.CeilToInt(COST / 100f) * 100;
                TunColor[k, 3].color = Color.white;
            }
            else
            {
                for (int c = 0; c < 3; c++)
                {
                    TunColor[k, c].color = Color.white;
                }
                TunColor[k, 3].color = Color.clear;
            }
        }
        UpdateCost();
    }

    /// <summary>
    /// Scans all cars once for the stat ranges that UpdateTuning scales against. Speed and control
    /// use the lowest default and the highest maximum. Acceleration keeps the highest default and
    /// the lowest maximum. For example, defaults 8 and 10 with maximums 5 and 6 give a range of 10
    /// to 5, and a value of 7 scales to (7-10)/(5-10) = 0.6.
    /// </summary>
    void TuningCalculate()
    {
        for (int i = 0; i < Manager.carSettings.Count; i++)
        {
            if (Manager.carSettings[i].tuning.defaultMaxSpeed < minSpeed)
                minSpeed = Manager.carSettings[i].tuning.defaultMaxSpeed;

            if (Manager.carSettings[i].tuning.defaultControl < minContol)
                minContol = Manager.carSettings[i].tuning.defaultControl;

            if (Manager.carSettings[i].tuning.defaultAcceleration > minAcceleration)
                minAcceleration = Manager.carSettings[i].tuning.defaultAcceleration;

            if (Manager.carSettings[i].tuning.maxMaxSpeed > maxSpeed)
                maxSpeed = Manager.carSettings[i].tuning.maxMaxSpeed;

            if (Manager.carSettings[i].tuning.maxControl > maxControl)
                maxControl = Manager.carSettings[i].tuning.maxControl;

            if (Manager.carSettings[i].tuning.maxAcceleration < maxAcceleration)
                maxAcceleration = Manager.carSettings[i].tuning.maxAcceleration;
        }
    }

    /// <summary>
    /// Opens the overlay whose child of Windowscg has the given name; with "null" it closes the
    /// overlay and returns the camera to PositionOld.
    /// </summary>
    public void ui_openUI(string windowui)
    {
        // The shop needs the purchase manager ready; otherwise a connection popup shows and
        // nothing opens.
        if (windowui == "UI_Donate" && !PurchaseManagerGS.Instance.IsInitialized())
        {
            cs_PopUp.Show(Lang.Get("server_not_connect_title"), Lang.Get("server_not_connect_text"));
            return;
        }
        // Reopening the open window, other than the lobby list, sends the camera back, but the
        // window is still shown again below.
        if (WindowUI == windowui && WindowUI!="UI_LobbyList")
        {
            ui_changeposition(PositionOld);
        }
        // Inside a lobby only the lobby window can be shown; any other request asks to disconnect
        // first.
        if (inLobby && windowui != "UI_Lobby")
        {
            cs_PopUp.Show(GetComponent<cs_Lobby>().DisconnectFromLobby, Lang.Get("popup_exit_lobby_title"), Lang.Get("popup_exit_lobby_message"));
        }
        else
        {
            if (windowui != "null")
            {
                Windowscg.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
                // Exactly one child stays active, the one whose name matches; all others are
                // hidden.
                for (int i = 0; i < Windowscg.transform.childCount; i++)
                {
                    if (Windowscg.transform.GetChild(i).name == windowui)
                    {
                        Windowscg.transform.GetChild(i).gameObject.SetActive(true);
                    }
                    else
                    {
                        Windowscg.transform.GetChild(i).gameObject.SetActive(false);
                    }

                }
                GameObject.Find(windowui).SetActive(true);
                Windowscg.interactable = true;
                Windowscg.blocksRaycasts = true;
                WindowUI = windowui;
                switch (WindowUI)
                {
                    case "UI_Options":
                        ui_Title.text = Lang.Get("settings");
                        //Controls
                        int settingsControl = Settings.GetControl();
                        Transform ControlToggles = GameObject.Find("ControlToggles").transform;
                        ControlToggles.GetChild(settingsControl).GetComponent<Toggle>().isOn = true;
                        break;
                    case "UI_GameModes":
                        if (PlayerPrefs.GetInt("_mirror") == 1 && !PlayerPrefs.HasKey("_mirrorpopup"))
                        {
                            cs_PopUp.Show(Lang.Get("popup_info_title"), Lang.Get("popup_mirror"));
                            PlayerPrefs.SetInt("_mirrorpopup", 1);
                        }
                        // Entering mode selection saves the shown car as the current car. Its
                        // index goes to the transfer object and the lobby user list, and the room
                        // list and player info are refreshed when connected.
                        PrefsJSON.Set("player", "currentcarid", "" + IndexCar);
                        DataTransfer.Inst.idCar = IndexCar;
						PhotonManagerLobby.usersList[0].idCar=IndexCar;
						if(PhotonNetwork.connected){
							GetComponent<PhotonManagerLobby>().OnReceivedRoomListUpdate();
						}
                        Manager.carSettings[IndexCar].Activate();
                        FindObjectOfType<PhotonManagerLobby>().SetInfoForMyPlayer();
                        TuningCheck = -1;

                        // Cleared first, so the call selects mode 0 even when it is still chosen.
                        IndexGameMode = -1;
                        ui_changegamemod(0);
                        // TuningCheck is -1 here, so this call takes the deselect branch: every
                        // row is cleared and COST is set to 0.
                        ui_clicktuning(TuningCheck);
                        GetComponent<cs_friends>().LoadList();
                        UpdateCar();
                        // The in-game material takes the showroom paint color.
                        CarMaterialGame.color = CarMaterial.color;
                        ui_Title.text = Lang.Get("gamemode");
                        imgIconCar.sprite = Manager.carSettings[IndexCar].sprite;
                        break;
                    case "UI_Profile":
                        ui_Title.text = Lang.Get("profile");
                        break;
                    case "UI_Donate":
                        // The shop moves the camera to the window pivot, where CorCamera hides the
                        // footer and the car settings panel.
                        ui_changeposition("pivot_Window");
                        ui_Title.text = Lang.Get("donate");
                        break;
                    case "UI_Notifications":
                        ui_Title.text = Lang.Get("notifications_title");
                        break;
                    case "UI_Friends":
                        GetComponent<cs_friends>().LoadList();
                        ui_Title.text = Lang.Get("friend_listtitle");
                        break;
                    case "UI_CreateLobby":
                        ui_Title.text = Lang.Get("mpmode_createlobby");
                        break;
                    case "UI_Lobby":
                        ui_Title.text = Lang.Get("mpmode_lobby");
                        break;
                    case "UI_LobbyList":
                        ui_Title.text = Lang.Get("mpmode_listlobby");
                        break;
                    case "UI_TopList":
                        ui_Title.text = Lang.Get("top_title");
                        GetComponent<cs_TopList>().OpenTop();
                        break;
                    case "UI_Inventory":
                        ui_Title.text = Lang.Get("inventory", "", "", "", "").ToUpper();
                        break;
                    case "UI_Case":
                        ui_Title.text = Lang.Get("inventory", "", "", "", "").ToUpper();
                        break;
                }
            }
            else
            {
                ui_Title.text = Manager.carSettings[IndexCar].name;
                Windowscg.interactable = false;
                Windowscg.blocksRaycasts = false;
                WindowUI = "null";
                ui_changeposition(PositionOld);
            }


        }
    }
    /// <summary>
    /// Records a move between scene pivots. PositionOld keeps only one step: going select-car,
    /// tuning, select-car leaves PositionOld at the tuning pivot. Asking for the active pivot
    /// changes nothing. The camera's target pose is the named object's local position and angles,
    /// which CorCamera eases toward.
    /// </summary>
    public void ui_changeposition(string nextwindow)
    {
        if (PositionActive != nextwindow)
        {
            PositionOld = PositionActive;
            PositionNext = nextwindow;
            PositionActive = PositionNext;
            cam_posnew = GameObject.Find(nextwindow).transform.localPosition;
            cam_rotnew = GameObject.Find(nextwindow).transform.localEulerAngles;
        }
    }
    public void ui_changegamemod(int idmode)
    {
        // Selecting the chosen mode again deselects it and turns the start button red; a new mode
        // turns it green.
        if (IndexGameMode != idmode)
        {
            IndexGameMode = idmode;
            imgButtonStartGame.color = cs_main.hexToColor("2BC996EA");
        }
        else
        {
            IndexGameMode = -1;
            imgButtonStartGame.color = cs_main.hexToColor("C92129EA");
        }
        for (int i = 0; i < trModeSelect.childCount; i++)
        {
            // Only the card at index idmode is highlighted. Mode 5 also highlights card 1, and
            // modes with no card highlight none.
            trModeSelect.GetChild(i).GetComponent<Image>().color = (idmode == i) ? new Color(0.545f, 1f, 0.7372f) : new Color(1f, 1f, 1f);
        }
        if (idmode == 5)
            trModeSelect.GetChild(1).GetComponent<Image>().color = new Color(0.545f, 1f, 0.7372f);
        // Modes 3 and 4 connect to Photon and play their slide-in animation from the start at 1.5x
        // speed.
        if (idmode == 3)
        {
            SlideAnimation.clip = anim1;
            GetComponent<PhotonManagerLobby>().Connect();
            SlideAnimation["mm_modesanim"].normalizedTime = 0;
            SlideAnimation["mm_modesanim"].speed = 1.5f;
            SlideAnimation.Play();
        }
        if (idmode == 4)
        {
            SlideAnimation.clip = anim2;
            GetComponent<PhotonManagerLobby>().Connect();
            SlideAnimation["mm_modesanim2"].normalizedTime = 0;
            SlideAnimation["mm_modesanim2"].speed = 1.5f;
            SlideAnimation.Play();
        }
        // Stores idmode even when the click deselected it.
        DataTransfer.Inst.modeType = (ModeType)idmode;
    }
    /// <summary>
    /// Returns from a multiplayer panel. Mode 0 is forced to selected after the call, because
    /// ui_changegamemod deselects it if it was already chosen. Both slide clips then play backward
    /// from their end.
    /// </summary>
    public void ui_backtomodes()
    {
        ui_changegamemod(0);
        IndexGameMode = 0;
        SlideAnimation["mm_modesanim"].normalizedTime = 1;
        SlideAnimation["mm_modesanim"].normalizedSpeed = -1.5f;
        SlideAnimation["mm_modesanim2"].normalizedTime = 1;
        SlideAnimation["mm_modesanim2"].normalizedSpeed = -1.5f;
        SlideAnimation.Play();
    }
    /// <summary>
    /// Puts the saved graphics and volume values into their sliders and applies them.
    /// </summary>
    public void LoadAllSettings()
    {
        //Graphic
        int gfx = Settings.GetGraphic();
        slQuality.value = gfx;
        Settings.SetGraphic(gfx);
        //Graphic

        //Music
        float vol = Settings.GetVolume();
        slVolume.value = vol;
        Settings.SetVolume(vol);
        //Music
    }

    /// <summary>
    /// Mutes the music player, if one exists, to match the toggle, and saves the choice as 1 or 0.
    /// </summary>
    public void UI_changemusic()
    {
        if (FindObjectOfType<cs_musicsystem>())
        {
            FindObjectOfType<cs_musicsystem>().AS.mute = !tglMusic.isOn;
        }
        PlayerPrefs.SetInt("_music", tglMusic.isOn ? 1 : 0);
    }

    public void UI_changequality()
    {
        // Slider values are truncated to whole quality levels before being saved and applied.
        int quality = (int)slQuality.value;
        PlayerPrefs.SetInt("_graphics", quality);
        Settings.SetGraphic(quality);
    }
    public void UI_changevolume()
    {
        float volume = slVolume.value;
        PlayerPrefs.SetFloat("_volume", volume);
        Settings.SetVolume(volume);
    }

    /// <summary>
    /// Toggles between the select-car and tuning pivots. The call first moves TuningCheck to 3, or
    /// to -1 if it was 3, so no row stays lit. COST is cleared before the button is refreshed.
    /// </summary>
    public void ui_clickTuningButton()
    {
        ui_clicktuning(3);
        COST = 0;
        if (PositionActive == "pivot_Tuning")
        {
            ui_changeposition("pivot_SelectCar");
            UpdateCar();
        }
        else
        {
            ui_changeposition("pivot_Tuning");
            UpdateCost();
        }
    }

    /// <summary>
    /// Switches the tuning tab. TuningCheck is set to 3 first so the call takes its deselect
    /// branch: TuningCheck ends at -1, no row is lit and COST is 0. Update then slides the panel to
    /// the tab's x position.
    /// </summary>
    public void ui_clickChangeTuning(string str)
    {
        TuningCheck = 3;
        ui_clicktuning(3);
        TuningStr = str;
		switch(str){
			case "Color":
				xTuning=186.27f;
				break;
			case "Tuning":
				xTuning=0;
				break;
		}
    }

    /// <summary>
    /// With a mode chosen, it counts one more entry for the car in prefs, activates the car, saves
    /// it as current and loads the game scene. With no mode chosen, it selects mode 0 instead.
    /// </summary>
    public void ui_clickStartGame()
    {
        if (IndexGameMode != -1)
        {
			PrefsJSON.Set("cars","" + IndexCar, "countenter", "" + (PrefsJSON.GetInt("cars", "" + IndexCar, "countenter") + 1));
            Manager.carSettings[IndexCar].Activate();
            PrefsJSON.Set("player", "currentcarid", "" + IndexCar);
            cs_main.LoadLevel("scene_Game", false);
		}else{
			ui_changegamemod(0);
		}
    }
    public void OnQuit()
    {
        Application.Quit();
        Debug.Log("Game is closed.");
    }

	/// <summary>
	/// The slider value becomes a gray reflection color on both the showroom and game materials,
	/// and the paint price is then refreshed through ui_click_changecolor.
	/// </summary>
	public void OnChangeMetallic()
	{
		float metallic= MetalicSlider.value;
		CarMaterial.SetColor ("_ReflectColor", new Color (metallic, metallic, metallic));
		CarMaterialGame.SetColor ("_ReflectColor", new Color (metallic, metallic, metallic));
		ui_click_changecolor ();
	}
    /// <summary>
    /// Charges COST and, only if the charge goes through, applies what the active pivot was
    /// pricing: paint, one stat level, or the car itself. A failed charge offers to open the shop.
    /// </summary>
    public void ui_buybutton_click()
    {
		if(MoneyTransaction.DeleteMoney(COST))
		{
            switch (PositionActive)
            {
                case "pivot_Tuning":
                    if (TuningStr == "Color")
                    {
                        // Paint is saved as a hex color and a metallic value in text form, then
                        // copied into the car's settings.
                        PrefsJSON.Set("cars", "" + IndexCar, "color", cs_main.colorToHex((Color32)CarMaterial.color));
                        PrefsJSON.Set("cars", "" + IndexCar, "colormetalic", MetalicSlider.value.ToString());
                        Manager.carSettings[IndexCar].Color = CarMaterial.color;
                        Manager.carSettings[IndexCar].ColorMetalic = MetalicSlider.value;
                        COST = 0;
                        UpdateCost();
                    }
                    else
                    {
                        int CurTunTemp = TuningCheck;
                        switch (TuningCheck)
                        {
                            case 0:
                                // The saved level and the in-memory level both go up by one. Here
                                // row 0 maps to speed, row 1 to acceleration and row 2 to control.
                                PrefsJSON.Set("cars", "" + IndexCar, "tunspeed", (Manager.carSettings[IndexCar].tuning.currentMaxSpeed + 1) + "");
                                Manager.carSettings[IndexCar].tuning.currentMaxSpeed += 1;
                                break;
                            case 1:
                                PrefsJSON.Set("cars", "" + IndexCar, "tunacceleration", (Manager.carSettings[IndexCar].tuning.currentAcceleration + 1) + "");
                                Manager.carSettings[IndexCar].tuning.currentAcceleration += 1;
                                break;
                            case 2:
                                PrefsJSON.Set("cars", "" + IndexCar, "tuncontrol", (Manager.carSettings[IndexCar].tuning.currentControl + 1) + "");
                                Manager.carSettings[IndexCar].tuning.currentControl += 1;
                                break;
                        }
                        UpdateCar();
                        // Moving TuningCheck to 3 first makes the second call select the same row
                        // again instead of deselecting it, so the price is recomputed for the next
                        // level.
                        ui_clicktuning(3);
                        ui_clicktuning(CurTunTemp);
                    }
                    break;
                case "pivot_SelectCar":
                    Manager.carSettings[IndexCar].isBuy = true;
                    PrefsJSON.Set("cars", "" + IndexCar, "isBuy", "True");
                    // SelectCars unlocks the car in the slider; UpdateCar then turns the buy
                    // button into the bought label.
                    scr_SelectCar.UnLockCar(IndexCar);
                    UpdateCar();
                    break;
            }
            Sounds.sound_buy();
        }
		else
		{
            cs_PopUp.Show(OpenDonate,Lang.Get("popup_sorry"),Lang.Get("popup_money_tight"),Lang.Get("popup_ok"),Lang.Get("popup_opendonate"));
		}
        UpdateCurrency();
    }

	private void OpenDonate()
	{
		ui_openUI("UI_Donate");
	}

    /// <summary>
    /// Prices paint from the metallic value: (metallic+1) times 20% of the car price, rounded up to
    /// a multiple of 100. Example: metallic 0.5 and a price of 40000 give 12000. Outside the tuning
    /// pivot COST is left unchanged.
    /// </summary>
    public void ui_click_changecolor()
    {
        if (PositionActive == "pivot_Tuning")
        {
            COST = (int)((MetalicSlider.value + 1) * Manager.carSettings[IndexCar].cost * 0.2f);
            COST = Mathf.CeilToInt(COST / 100f) * 100;
        }
        UpdateCost();
    }

    public void ShowPopUpInfoMessage(string langtext)
    {
        cs_PopUp.Show(Lang.Get("donate_info_popup_title"), Lang.Get(langtext));
    }

    public void UI_ShowAds()
    {
    }

    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    /// <summary>
    /// Builds the share text, with a referral line when a code is saved. It copies the bundled
    /// share image from streaming assets to persistent storage and hands both to NativeShare. Any
    /// exception, including the one thrown for a failed image read, ends in the error popup.
    /// </summary>
    public void ShareGame()
    {
        try
        {
            string imgfile;
            string code = PlayerPrefs.GetString("_refkey", string.Empty);
            string shareText = Lang.Get("share_message", cs_main.url_googleplay, System.Environment.NewLine, ((code != string.Empty && code != null) ? Lang.Get("share_refbonus", code) : string.Empty) + System.Environment.NewLine + System.Environment.NewLine + "#RealTrafficDriver #Android #Game #Игра #Гонка #Скорость #игромир #ночь #RTDO #Online #Rush #Traffic #Трафик #Полиция #Салон #Менты #Погоня #GooglePlay");
            print(shareText);
            imgfile = System.IO.Path.Combine(Application.streamingAssetsPath, "Share.jpg");
            WWW www = new WWW(imgfile);
            // Spins until the request finishes, so this call holds the frame until the image is
            // loaded.
            while (!www.isDone)
            {
                //do nothing
            }
            if (www.error != null)
            {
                Debug.Log("error:" + www.error);
                // An image that can't be read ends in the error popup, not in a broken share.
                throw new System.IO.IOException(www.error);
            }
            string imgPath = Application.persistentDataPath + "/Share.jpg";
            System.IO.File.WriteAllBytes(imgPath, www.bytes);
            new NativeShare().AddFile(imgPath, "image/*").SetSubject("Real Traffic Driver Online").SetText(shareText).Share();
        }
        catch
        {
            cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_error_message"));
        }
    }

    void InitDonate()
    {
        PurchaseManagerGS.Instance.InitForBtn(parentButtonsForDonate);
    }

    public void AppodealShowVideo(string name)
    {
        AppodealManager.Inst.ShowVideoReward(name);
    }

    /// <summary>
    /// Runs for the life of the menu, about every 0.01 seconds. Each pass eases the camera toward
    /// the target pose, fades the background and windows, and moves the footer and panels according
    /// to PositionActive.
    /// </summary>
    IEnumerator CorCamera()
    {
        bool isStart=true;
        while (isStart)
        {
            // Awake's call to ui_changeposition sets PositionNext to a pivot name, so this holds
            // from the first pass.
            if (PositionNext != "null")
            {
                cam.transform.localPosition = Vector3.Lerp(cam.transform.localPosition, cam_posnew, Time.deltaTime * 4);
                cam.transform.localEulerAngles = Vector3.Lerp(cam.transform.localEulerAngles, cam_rotnew, Time.deltaTime * 4);
            }
            if (WindowUI != "null")
            {
                if (BG_alpha < 1)
                {
                    BG_alpha = Mathf.Lerp(BG_alpha, 1, Time.deltaTime * 4);
                    BGcg.alpha = BG_alpha;
                    Windowscg.alpha = BG_alpha;
                }
                BGcg.blocksRaycasts = true;
            }
            else
            {
                if (BG_alpha > 0)
                {
                    // Easing toward -0.5 instead of 0 lets BG_alpha actually cross 0 and stop;
                    // easing toward 0 would never reach it.
                    BG_alpha = Mathf.Lerp(BG_alpha, -0.5f, Time.deltaTime * 4);
                    BGcg.alpha = BG_alpha;
                    Windowscg.alpha = BG_alpha;
                }
                BGcg.blocksRaycasts = false;
            }
            if (PositionActive != "pivot_Window")
            {
                // Outside the window pivot the footer rises back to y 0.
                cFooter.anchoredPosition = new Vector3(0, Mathf.Lerp(cFooter.anchoredPosition.y, 0, Time.deltaTime * 4));
            }
            switch (PositionActive)
            {
                case "pivot_Window":
                    // On the window pivot the window group slides to y -60 and the footer drops to
                    // -150.
                    Windowscg.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, Mathf.Lerp(Windowscg.GetComponent<RectTransform>().anchoredPosition.y, -60, Time.deltaTime * 4));
                    cFooter.anchoredPosition = new Vector3(0, Mathf.Lerp(cFooter.anchoredPosition.y, -150, Time.deltaTime * 4));
                    cCarSettings.anchoredPosition=Vector3.Lerp(cCarSettings.anchoredPosition, VectorCarSetHide, Time.deltaTime * 4);
                    break;
                case "pivot_Tuning":
                    cTuning.anchoredPosition = Vector3.Lerp(cTuning.anchoredPosition, VectorTuning, Time.deltaTime * 4);
                    cBaraban.anchoredPosition = Vector3.Lerp(cBaraban.anchoredPosition, VectorBarabanSide, Time.deltaTime * 4);
                    cCarSettings.anchoredPosition = Vector3.Lerp(cCarSettings.anchoredPosition, VectorCarSetHide, Time.deltaTime * 4);
                    break;
                case "pivot_SelectCar":
                    cTuning.anchoredPosition = Vector3.Lerp(cTuning.anchoredPosition, VectorTuningSide, Time.deltaTime * 4);
                    cBaraban.anchoredPosition = Vector3.Lerp(cBaraban.anchoredPosition, VectorBaraban, Time.deltaTime * 4);
                    cCarSettings.anchoredPosition = Vector3.Lerp(cCarSettings.anchoredPosition, VectorCarSetShow, Time.deltaTime * 4);
                    break;
            }
            yield return new WaitForSeconds(0.01f);
        }
        yield return null;
    }

	/// <summary>
	/// Shows the car's interior. It copies the paint to the game material, moves to the window
	/// pivot and switches off the main camera. It then replaces any previous interior with the
	/// car's prefab and zooms the player camera to 20 degrees, so Update can ease it back to its
	/// own angle. Escape in Update undoes this.
	/// </summary>
	public void OpenInterior(){
		CarMaterialGame.color = CarMaterial.color;
		ui_changeposition("pivot_Window");
		cam.enabled=false;
		isIntView=true;
        DestroyInterior();
        Transform parentInterior=GameObject.Find("InteriorView").transform;
        GameObject.Instantiate(Manager.carSettings[IndexCar].prefabInterior,parentInterior);

        playerCam=GameObject.Find("CameraPlayer").GetComponent<Camera>();
        camAngle=playerCam.fieldOfView;
        playerCam.fieldOfView=20f;
	}

    /// <summary>
    /// Same view mode for the case display, using the cases camera and no interior prefab.
    /// </summary>
    public void OpenCases()
    {
        ui_changeposition("pivot_Window");
		cam.enabled=false;
		isIntView=true;

        playerCam=GameObject.Find("CasesCam").GetComponent<Camera>();
        camAngle=playerCam.fieldOfView;
        playerCam.fieldOfView=20f;

        ui_Title.text = Lang.Get("notifications_title");
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the children stay in place while the loop
    /// walks them by index.
    /// </summary>
    void DestroyInterior(){
        Transform parentInterior=GameObject.Find("InteriorView").transform;
        for(int i=0;i<parentInterior.childCount;i++){
            Destroy(parentInterior.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Field of view the interior or case camera is eased back to, and that camera itself; both are
    /// set by OpenInterior or OpenCases.
    /// </summary>
    float camAngle=0;
    Camera playerCam;
}
