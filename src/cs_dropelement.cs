/*
 * Labels a dropdown entry with the mode name, using the text after the first slash.
 */
using UnityEngine;
using UnityEngine.UI;

public class cs_dropelement : MonoBehaviour
{

    // Use this for initialization
    void Start ()
    {
        // The grandparent's sibling index minus one picks the MultiplayerMode, so index 1 means
        // mode 0.
        GetComponent<Text>().text = Lang.Get("mp_mode_" + PhotonManagerLobby.GetStringMode((MultiplayerMode)(transform.parent.parent.GetSiblingIndex() - 1))).Split('/')[1];
    }
}
