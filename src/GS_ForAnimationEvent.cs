/*
 * Methods meant to be called from animation events on the game-over and hand animations. ShowScore
 * and OffGameOverObject decide whether to show the score panel or to reset the player and hide the
 * game-over object. They decide from the mode type, the room's "m" property and
 * DataTransfer.Inst.isFinish. GoChangePosition only forwards to HandController.
 */
using UnityEngine;

public class GS_ForAnimationEvent : MonoBehaviour
{
    [Header("For GameOver")]
    public Score score;
    public Sprite backgroundImg;

    [Header("For HandController")]
    public HandController handController;

    public void ShowScore()
    {
        // Offline, or online in free mode or after finishing, the first grandchild is shown
        // together with the score; any other online round resets the player instead.
        if (DataTransfer.Inst.modeType == ModeType.ONLINE)
        {
            if (PhotonNetwork.room.CustomProperties["m"].ToString() == PhotonManagerLobby.GetStringMode(MultiplayerMode.FREE) ||
                DataTransfer.Inst.isFinish)
            {
                transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                score.Show();
            }
            else
            {
                transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
                GameObject.Find("MAIN").GetComponent<Main>().ResetPlayer();
            }
        }
        else
        {
            transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
            score.Show();
        }
    }

    public void OffGameOverObject()
    {
        if (DataTransfer.Inst.modeType == ModeType.ONLINE && PhotonNetwork.room.CustomProperties["m"].ToString() != PhotonManagerLobby.GetStringMode(MultiplayerMode.FREE) && !DataTransfer.Inst.isFinish)
        {
            GameObject.Find("MAIN").GetComponent<Main>().ResetPlayer();
            gameObject.SetActive(false);
        }
    }

    public void GoChangePosition()
    {
        handController.GoChangePosition();
    }
}
