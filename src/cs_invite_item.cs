using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One friend in the lobby's invite list.
/// </summary>
public class cs_invite_item : MonoBehaviour
{
    public Text Nickname;
    public Image Avatar;
    public Image Online;
    public int ID;
}
