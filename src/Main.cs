/*
 * Scene controller for a race. Awake may halve the screen resolution, activates the game mode
 * child that matches DataTransfer.Inst.modeType (and careerType for career missions), then creates
 * and places the player's car. Its static pause, resume and reset events link the game modes with
 * the head and hand controllers, and UI buttons go through OpenWindow. Before a restart or a
 * return to the menu, these events and GameMode's event are cleared.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public delegate void MethodPause();
public class Main : MonoBehaviour
{
    public static event MethodPause OnPause;
    public static event MethodPause OnResume;
    public static event MethodPause OnResetPlayer;

    /// <summary>
    /// Static, so game modes and controllers reach the car as Main.car; it is assigned in LoadLevel
    /// during Awake.
    /// </summary>
    public static CarController11 car;
    public GameObject[] windows;
    public GameObject countdown;
    public GameObject background;
    [SerializeField] GameObject hintObject;
    public static float deltaTime;

    private void Awake()
    {
        // A "_graphics" setting of 2 or less runs fullscreen at half the stored screen size;
        // 1920x1080 becomes 960x540.
        if (PlayerPrefs.GetInt("_graphics") <= 2)
            Screen.SetResolution(PlayerPrefs.GetInt("ScreenW") / 2, PlayerPrefs.GetInt("ScreenH") / 2, true);

        StartGameMode();
        LoadLevel();
    }

    public void OpenWindow(string name)
    {
        switch (name)
        {
            case "pause":
                Pause();
                background.SetActive(true);
                windows[0].SetActive(true);
                break;
            case "score":
                OnPause();
                break;
            case "gameOver":
                windows[1].SetActive(true);
                // Offline, a full-screen ad is shown when adsCount is a multiple of 3, and only
                // then does the counter advance.
                if (DataTransfer.Inst.modeType != ModeType.ONLINE && DataTransfer.Inst.adsCount % 3 == 0)
                {
                    AppodealManager.Inst.ShowFullScreen();
                    DataTransfer.Inst.adsCount += 1;
                }
                break;
            case "resume":
                windows[0].SetActive(false);
                // Offline play resumes after a 3-second countdown, while online play starts the
                // countdown at 0.
                if (DataTransfer.Inst.modeType != ModeType.ONLINE)
                    GetComponent<Countdown2>().StartTimer(3f);
                else GetComponent<Countdown2>().StartTimer(0);
                car.PauseClose();
                break;
            case "restart":
                // Restart does nothing online. The static events are cleared first so that their
                // delegates no longer point at this scene's destroyed objects. Here adsCount
                // advances on every restart, so every third restart shows an ad.
                if(DataTransfer.Inst.modeType != ModeType.ONLINE)
                {
                    Clear();

                    if (DataTransfer.Inst.adsCount % 3 == 0)
                    {
                        AppodealManager.Inst.ShowFullScreen();
                    }
                    DataTransfer.Inst.adsCount += 1;

                    SceneManager.LoadScene(SceneManager.GetActiveScene().name);
                }
                break;
            case "goMenu":
                Clear();

                if (FindObjectOfType<cs_musicsystem>())
                    FindObjectOfType<cs_musicsystem>().PlayMusic("menu");

                if (DataTransfer.Inst.modeType == ModeType.ONLINE)
                    GetComponent<PhotonManagerGame>().DisconnectRoom();

                cs_main.LoadLevel("MainMenu", false);
                break;
        }
    }

    void Update()
    {
        deltaTime = Time.deltaTime;
    }

    void LoadLevel()
    {
        car = Instantiate(DataTransfer.Inst.prefabGame).GetComponent<CarController11>();

        if (DataTransfer.Inst.modeType != ModeType.ONLINE)
            car.transform.position = new Vector3(406, 1, 0);
        else
        {
            DataTransfer.Inst.isFinish = false;
            car.transform.position = new Vector3(GetComponent<PhotonManagerGame>().MyPlace(), 1, 0);
        }
    }

    void StartGameMode()
    {
        switch (DataTransfer.Inst.modeType)
        {
            case ModeType.FREE_RIDE:
                transform.Find("GameMode").Find("FreeRide").gameObject.SetActive(true);
                break;
            case ModeType.PURSUIT:
                transform.Find("GameMode").Find("Pursuit").gameObject.SetActive(true);
                break;
            case ModeType.TO_FINISH:
                transform.Find("GameMode").Find("ToFinish").gameObject.SetActive(true);
                break;
            case ModeType.ONLINE:
                transform.Find("GameMode").Find("Online").gameObject.SetActive(true);              
                break;
            case ModeType.CAREER:
                // Career missions pick one of four children by careerType; any other careerType
                // activates none.
                switch (DataTransfer.Inst.careerType)
                {
                    case CareerMissionType.OnTime:
                        transform.Find("GameMode").Find("CareerOnTime").gameObject.SetActive(true);
                        break;
                    case CareerMissionType.Overtake:
                        transform.Find("GameMode").Find("CareerOvertakeCars").gameObject.SetActive(true);
                        break;
                    case CareerMissionType.NoDamage:
                        transform.Find("GameMode").Find("CareerNoDamage").gameObject.SetActive(true);
                        break;
                    case CareerMissionType.ToDialScore:
                        transform.Find("GameMode").Find("CareerToDialScore").gameObject.SetActive(true);
                        break;
                }
                break;

        }
    }

    void Clear()
    {
        OnPause = null;
        OnResume = null;
        OnResetPlayer = null;

        GameMode.Clear();
    }

    public void Pause()
    {
        // OnPause is raised without a null check, so at least one handler must be registered, such
        // as the one StartGM adds.
        OnPause();
        print("pause");
        AppodealManager.Inst.ShowFullScreen();
    }

    public void Resume() => OnResume();

    public void ResetPlayer() => OnResetPlayer();

    public void HideHintBtn()
    {
        hintObject.SetActive(false);
        GetComponent<Countdown2>().StartTimer(3f);
    }

    public void ShowRewardBonus()
    {
        AppodealManager.Inst.ShowVideoReward("bonus");
    }
}
