/*
 * Runs a five-step daily bonus for online players. edb holds the streak step and bde an event code
 * read from prefs: 2 resets the step to 0, and any value other than 4 opens the bonus window.
 * Claiming pays the current step, advances it up to 4, and stores bde as 4 so the window stays
 * closed.
 */
using UnityEngine;
using UnityEngine.UI;

public class cs_bonuseveryday : MonoBehaviour
{
    public int[] Bonus = new int[5];
    private int BonusEvent;
    public cs_menuui script;
    private int BonusPosition;
    // Use this for initialization
    void Start()
    {
        if (PrefsJSON.GetBool("player", "isOnline"))
        {
            BonusPosition = PrefsJSON.GetInt("player", "edb");
            BonusEvent = PrefsJSON.GetInt("player", "bde");

            if (BonusEvent == 2)
            {
                BonusPosition = 0;
                PrefsJSON.Set("player", "edb", string.Empty + BonusPosition);                
            }
            if (BonusPosition > 4)
            {
                BonusPosition = 4;                
            }           

            if (BonusEvent != 4)
            {
                script.ui_changeposition("pivot_Window");
                script.ui_openUI("UI_EveryDayBonus");
                Transform childButton = GameObject.Find("EveryDayBonusItems").transform;
                for (int i = 0; i < 5; i++)
                {
                    childButton.GetChild(i).Find("Bonus").GetComponent<Text>().text = Bonus[i].ToString("### ### ###");
                    // Steps up to and including the current one are tinted green.
                    if (BonusPosition >= i)
                        childButton.GetChild(i).GetComponent<Image>().color = cs_main.hexToColor("00FF76FF");
                }
            }
        }
    }

    public void ui_getbonus()
    {
        MoneyTransaction.AddMoney(Bonus[BonusPosition]);

        BonusPosition++;

        // Caps at the last of the five bonuses, so later claims repeat it.
        if (BonusPosition > 4)
        {
            BonusPosition = 4;
        }

        BonusEvent = 4;
        PrefsJSON.Set("player", "edb", string.Empty + BonusPosition);
        PrefsJSON.Set("player", "bde", string.Empty + BonusEvent);
        script.ui_openUI("null");
    }
}
