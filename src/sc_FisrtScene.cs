using UnityEngine;

/// <summary>
/// Script of the first scene: counts the launch, creates the save on a first run or checks it on
/// later ones, asks the server who the player is and goes on to the main menu. Its object lives on, so the save's hash is written
/// again whenever the game pauses or quits.
/// </summary>
public class sc_FisrtScene : MonoBehaviour
{
    /// <summary>
    /// True once per start, until cs_player has shown its prompt.
    /// </summary>
    public static bool isLaunch;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        isLaunch = true;
        PlayerPrefs.SetInt("launch", PlayerPrefs.GetInt("launch", 0) + 1);

        cs_updategame update = GetComponent<cs_updategame>();
        if (!PlayerPrefs.HasKey("data"))
        {
            update.CreateJSON();
            update.UpdateJSON();
            PlayerPrefs.SetInt("ScreenW", Screen.width);
            PlayerPrefs.SetInt("ScreenH", Screen.height);
            PrefsJSON.Md5Check("save");
        }
        else
        {
            // A save edited outside the game wipes the prefs and quits; the object is deactivated so
            // that nothing else on it wakes and writes into the wiped prefs.
            if (!PrefsJSON.Md5Check("check"))
            {
                gameObject.SetActive(false);
                return;
            }
            update.UpdateJSON();
        }
        // Who the player is comes from the server before the menu loads.
        cs_main.SendOnline();
    }

    void Start()
    {
        cs_main.LoadLevel("MainMenu", false);
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            PrefsJSON.Md5Check("save");
        }
    }

    void OnApplicationQuit()
    {
        PrefsJSON.Md5Check("save");
    }
}
