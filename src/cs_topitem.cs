/*
 * Holds one leaderboard row: each setter writes its UI element and keeps the value, and each
 * getter returns the kept value instead of reading the UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class cs_topitem : MonoBehaviour
{
    public Image ui_avatar;
    public Text ui_nick;
    public Text ui_place;
    public Text ui_score;

    public string idbase;
    /// <summary>
    /// Set once the avatar is in place or given up on; LoadingAvatars waits on it per row.
    /// </summary>
    public bool isAvatarLoad;

    string tempplace;
    string tempnick;
    string tempscore;
    Sprite tempavatar;

    public Sprite avatar
    {
        get { return tempavatar; }
        set
        {
            ui_avatar.sprite = value;
            tempavatar = value;
        }
    }
    public string place
    {
        get { return tempplace; }
        set
        {
            ui_place.text = "" + value;
            tempplace = value;
        }
    }
    public string nick
    {
        get { return tempnick; }
        set
        {
            ui_nick.text = "" + value;
            tempnick = value;
        }
    }
    public string score
    {
        get { return tempscore; }
        set
        {
            ui_score.text = "" + value;
            tempscore = value;
        }
    }
}
