/*
 * Applies the saved screen size and toggle states on Start and stores each change in PlayerPrefs.
 * Volume, quality and control index are saved when set, and their getters return 1 when nothing is
 * stored.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Автозагрузка настроек из PlayerPrefs
/// Управление настройками
/// </summary>

public class cs_setting : MonoBehaviour
{
    public Toggle toggleMirror;
    public Toggle toggleHD;

	void Start () {
        Screen.SetResolution(PlayerPrefs.GetInt("ScreenW"), PlayerPrefs.GetInt("ScreenH"), true);
        toggleMirror.isOn = (PlayerPrefs.GetInt("_mirror", 1) == 1) ? true : false;
        toggleHD.isOn = (PlayerPrefs.GetInt("_hd", 1) == 1) ? true : false;
    }
	
	public void ChangeMirrorSetting () {
        PlayerPrefs.SetInt("_mirror", (toggleMirror.isOn) ? 1 : 0);
    }

    public void ChangeHDSetting()
    {
        PlayerPrefs.SetInt("_hd", (toggleHD.isOn) ? 1 : 0);
    }

    public void SetVolume(float volume)
    {
        AudioListener.volume = volume;
        PlayerPrefs.SetFloat("_volume", volume);
    }

    /// <summary>
    /// The int goes to the float overload, so on gives volume 1 and off gives 0.
    /// </summary>
    public void SetVolume(bool isVolumeOn)
    {
        int volume = (isVolumeOn) ? 1 : 0;
        SetVolume(volume);
    }

    public void SetGraphic(int indexQuality)
    {
        PlayerPrefs.SetInt("_graphics", indexQuality);
        // Passing false leaves expensive changes, such as anti-aliasing, unapplied for now.
        QualitySettings.SetQualityLevel(indexQuality, false);
    }

    public void SetControl(int indexControl)
    {
        PlayerPrefs.SetInt("_control", indexControl);
    }

    public float GetVolume()
    {
        return PlayerPrefs.GetFloat("_volume", 1);
    }

    public int GetGraphic()
    {
        return PlayerPrefs.GetInt("_graphics", 1);
    }

    public int GetControl()
    {
        return PlayerPrefs.GetInt("_control", 1);
    }
}
