/*
 * Shows a one-time info button. It removes itself if its Key is already stored or info is
 * disabled; on click it shows the info popup, removes itself and stores Key.
 */
using UnityEngine;
using UnityEngine.UI;

public class cs_ButInfo : MonoBehaviour {

    public string Key;

	// Use this for initialization
	void Start () {
        if(PlayerPrefs.HasKey(Key) || PlayerPrefs.HasKey("InfoDisable"))
        {
            Destroy(gameObject);
            return;
        }
        Button currentButton = GetComponent<Button>();
        currentButton.onClick.AddListener(() => {
            cs_PopUp.Show(Lang.Get("donate_info_popup_title"), Lang.Get("info_" + Key));
            Destroy(gameObject);
            PlayerPrefs.SetInt(Key, 1);
        });
    }
}
