/*
 * Drives the in-race score and the end-of-run results screen. Every frame that is not paused, the
 * combo counters in AddResult age out and the on-screen total is refreshed. When the run ends,
 * Show writes one four-column row per ScoreItem, appends rows for the current mode, then sums
 * prices into plain and VIP totals. Total credits one of those totals as money and writes stats
 * through PrefsJSON. ScoreWindowClose zeroes the results and hands control back to Main. Code here
 * reaches items by fixed list position: 0 feeds the overtake combo, 1 is shown as distance, 3
 * feeds the opposite-direction combo, 4 is shown as time and is the divisor for averages, and 5
 * receives combo bonuses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameModes;

public class Score : MonoBehaviour
{
    public GameObject GameOverObject;
    public Image carIco;
    public Text carName;
    public Text playerName;
    public Text statusTitle, statusDescription;
    public Image statusIco;
    public Sprite win;
    public Sprite lose, standard;
    public Image BackgroundScore;
    public Transform rows, rowScore;
    public Text totalOUTVip;
    public Text totalVip;
    [Header("Game")]
    public Text totalScoreText;
    public Text carSpeedText, convergenceText;
    /// <summary>
    /// Seconds left before the overtake combo resets. AddResult sets it to 3, and UpdateScore
    /// counts it down.
    /// </summary>
    private float convergenceTimer;
    private int convergenceCombo;
    public Text opposideDirectionText;
    /// <summary>
    /// opposideDirectionCombo sums the values from index-3 results within one streak. Its timer
    /// gives the streak 1.5 s before the counter clears.
    /// </summary>
    private float opposideDirectionCombo, opposideDirectionTimer;

    [Header("Временно для паузы")]
    public Text pauseTimeText;
    public Image pauseCarIco;
    public Text pauseDistanceText;

    /// <summary>
    /// List order matters: AddResult, Total, Pause and AddLastScore reach items 0 to 5 by index,
    /// and the mode rows are appended after them.
    /// </summary>
    public List<ScoreItem> scores;
    //переменные нужные, чтобы показать результат после окончания заезда
    public GameObject bonusVisual, bonusGet;
    private float sumTotalScore;
    private bool isPause;
    public bool isPursuitWin, isToFinishWin;
    public Image carIcoProgressBar, carIcoPursuit, carIcoToTime;
    private float sum, sumVip;

    public GameObject buttonRestartSingle;
    public Text buttonContinueMultiplayer, buttonContinueMultiplayerDescription;
    private bool isFreeMultiplayer;
    /// <summary>
    /// True from Show until the free-multiplayer countdown ends or the ads close. While it is true,
    /// ButtonAdsContinue shows an ad instead of closing the window.
    /// </summary>
    private bool isShow;

    private GameMode gameMode;

    public GameObject selectedWithoutVip;
    public GameObject selectedWithVip;

    private float timerForButtonToContinue;
    /// <summary>
    /// Countdown length in seconds. Start replaces this default with 25 when ads are shown,
    /// otherwise 3.
    /// </summary>
    private float waitTime = 15f;

    /// <summary>
    /// Only the first mode passed in is kept; later calls are ignored.
    /// </summary>
    public void SetGameMode(GameMode _gameMode)
    {
        if (gameMode == null)
        {
            gameMode = _gameMode;
        }
    }
    void Awake()
    {
        // Static events outlive this component, so OnDestroy removes the same handlers.
        Main.OnPause += Pause;
        Main.OnResume += Resume;
    }

    void OnDestroy()
    {
        Main.OnPause -= Pause;
        Main.OnResume -= Resume;
    }

    void Start()
    {
        // The ad manager gets a reference to this component only online; other modes pass null.
        AppodealManager.Inst.SetScoreInGame(DataTransfer.Inst.modeType == ModeType.ONLINE ? this : null);
        playerName.text = PrefsJSON.GetString("player", "name");

        carName.text = DataTransfer.Inst.name;
        carIco.sprite = carIcoProgressBar.sprite = carIcoToTime.sprite = pauseCarIco.sprite = DataTransfer.Inst.sprite;

        switch (DataTransfer.Inst.modeType)
        {
            // Time mode adds a checkpoint item worth 150 per checkpoint to the end of the list.
            case ModeType.ON_TIME: scores.Add(new ScoreItem("checkPoints", 150)); break;
            case ModeType.ONLINE:
                // Room property "m" holds the multiplayer mode string. Free rooms swap the restart
                // button for the timed continue button, and other online rooms leave restart
                // disabled.
                if (PhotonNetwork.room.CustomProperties["m"].ToString() == PhotonManagerLobby.GetStringMode(MultiplayerMode.FREE))
                {
                    isFreeMultiplayer = true;
                    buttonRestartSingle.SetActive(false);
                    buttonContinueMultiplayer.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    buttonRestartSingle.GetComponent<Button>().interactable = false;
                }
                break;
        }

        for (int i = 0; i < scores.Count; i++)
        {
            // Loads each item's localized title and result format. Items set up in the Inspector
            // get them only here.
            scores[i].Init();
        }

        CheckVip();

        if (PurchaseManagerGS.Instance.isShowAds)
        {
            waitTime = 25f;
        }
        else
        {
            waitTime = 3f;
        }
    }

    void Update()
    {
        // Paused means the race is not running. The results countdown is advanced only after Show
        // has set isShow.
        if (!isPause)
        {
            UpdateScore();
        }
        else
        {
            if (isShow)
            {
                UpdateButtonToContinue();
            }
        }
    }

    void FixedUpdate()
    {
        if (!isPause)
        {
            // Recomputes the total every physics step so totalScoreText stays current.
            // AddLastScore later parses that text.
            TotalScore();
        }
    }

    public void Show()
    {
        // Uses realtimeSinceStartup, which ignores Time.timeScale, so the countdown runs while the
        // game is paused.
        timerForButtonToContinue = Time.realtimeSinceStartup;
        isShow = true;
        GetComponent<Main>().OpenWindow("score");
        statusIco.color = gameMode.statusColor;
        statusTitle.text = gameMode.statusTitle;
        statusDescription.text = gameMode.statusDescription;

        // Writes one row per current item, with columns for title, result, price and VIP price
        // from GetColumn.
        for (int i = 0; i < scores.Count; i++)
        {
            Transform row = Instantiate(rowScore, rows);
            for (int n = 0; n < 4; n++)
            {
                row.GetChild(n).GetComponent<Text>().text = scores[i].GetColumn(n);
            }
        }

        // Mode rows must be added before Total so that their prices are part of the sums that get
        // credited.
        AddLastScore();
        Total();

        ButtonOn();
    }

    /// <summary>
    /// Appends a place item with factor 1, puts PhotonManagerGame.myTop into its result and adds a
    /// row for it. It does this only online.
    /// </summary>
    private void AddMyPlace()
    {
        if (DataTransfer.Inst.modeType == ModeType.ONLINE)
        {
            print("setPlace");
            scores.Add(new ScoreItem("myPlace", 1));
            AddResult(0, GetComponent<PhotonManagerGame>().myTop);
            Transform row = Instantiate(rowScore, rows);
            for (int n = 0; n < 4; n++)
            {
                row.GetChild(n).GetComponent<Text>().text = scores[scores.Count - 1].GetColumn(n);
            }
        }
    }

    void ButtonOn()
    {
        // Looks up the footer by its full hierarchy path and enables every button under it.
        Button[] b = GameObject.Find("GameOver/Background/BackgroundImage/Score/Background/Footer").GetComponentsInChildren<Button>();
        for (int i = 0; i < b.Length; i++)
        {
            b[i].interactable = true;
        }
    }

    /// <summary>
    /// Doubles both shown totals and credits the amount from before doubling once more. Total
    /// already credited it once, so the player gets twice the total; e.g. 500 credited earlier
    /// becomes 1000 shown and 500 more credited.
    /// </summary>
    public void AddBonus()
    {
        float tempSum = sum, tempSumVip = sumVip;
        sum *= 2;
        sumVip *= 2;

        bonusVisual.SetActive(true);
        bonusGet.SetActive(false);

        DataTransfer.Inst.isBonus = false;

        totalOUTVip.text = string.Empty + (int)sum;
        totalVip.text = string.Empty + (int)sumVip;

        if (PurchaseManagerGS.Instance.isVip)
        {
            // VIP players are credited the VIP total, others the plain total. The stats entry is
            // read, increased and written back.
            PrefsJSON.Set("player", "stats", "totalEarned", string.Empty + (PrefsJSON.GetInt("player", "stats", "totalEarned") + (int)tempSumVip));
            MoneyTransaction.AddMoney((int)tempSumVip);
        }
        else
        {
            PrefsJSON.Set("player", "stats", "totalEarned", string.Empty + (PrefsJSON.GetInt("player", "stats", "totalEarned") + (int)tempSum));
            MoneyTransaction.AddMoney((int)tempSum);
        }
    }

    void Total()
    {
        // A bonus run multiplies both totals by 1.3, e.g. 1000 → 1300. Otherwise the bonus-get
        // button is shown and is made non-interactable when purchasing has not initialized.
        sum = TotalScore();
        sumVip = TotalScoreVip();

        if (DataTransfer.Inst.isBonus)
        {
            sum *= 1.3f;
            sumVip *= 1.3f;

            bonusVisual.SetActive(true);
            bonusGet.SetActive(false);

            // The bonus flag is used up here, so the next run starts without it.
            DataTransfer.Inst.isBonus = false;
        }
        else
        {
            bonusGet.SetActive(true);
            bonusVisual.SetActive(false);

            if (!PurchaseManagerGS.Instance.IsInitialized())
            {
                bonusGet.GetComponent<Button>().interactable = false;
            }
        }

        totalOUTVip.text = string.Empty + (int)sum;
        totalVip.text = string.Empty + (int)sumVip;

        if (PurchaseManagerGS.Instance.isVip)
        {
            PrefsJSON.Set("player", "stats", "totalEarned", string.Empty + (PrefsJSON.GetInt("player", "stats", "totalEarned") + (int)sumVip));
            MoneyTransaction.AddMoney((int)sumVip);

            // Online runs also report the credited amount, truncated to int, to cs_main.
            if (DataTransfer.Inst.modeType == ModeType.ONLINE)
            {
                cs_main.SendScoreFreeride((int)sumVip);
            }
        }
        else
        {
            PrefsJSON.Set("player", "stats", "totalEarned", string.Empty + (PrefsJSON.GetInt("player", "stats", "totalEarned") + (int)sum));
            MoneyTransaction.AddMoney((int)sum);

            if (DataTransfer.Inst.modeType == ModeType.ONLINE)
            {
                cs_main.SendScoreFreeride((int)sum);
            }
        }

        // Weighted sum of items 0, 2 and 3, divided by item 4. For example, results 10, 5 and 200
        // with 90 give (10 + 1.5 + 2) / 90 = 0.15. The value is added to a running sum, and
        // countRuns is stored beside it.
        float hazardLevel = scores[0].result + scores[2].result * 0.3f + scores[3].result * 0.01f;
        hazardLevel /= scores[4].result;

        PrefsJSON.Set("player", "stats", "countRuns", string.Empty + (PrefsJSON.GetInt("player", "stats", "countRuns") + 1));
        PrefsJSON.Set("player", "stats", "sumHazardLevel", string.Empty + (PrefsJSON.GetFloat("player", "stats", "sumHazardLevel") + hazardLevel));
        PrefsJSON.Set("player", "stats", "totalDistance", string.Empty + (PrefsJSON.GetFloat("player", "stats", "totalDistance") + scores[1].result));
    }

    /// <summary>
    /// Adds the truncated integer prices, so the float sum prints with no decimals and
    /// Convert.ToInt32 can parse totalScoreText.
    /// </summary>
    private float TotalScore()
    {
        float tempSum = 0;
        for (int i = 0; i < scores.Count; i++)
        {
            tempSum += scores[i].price;
        }
        totalScoreText.text = string.Empty + tempSum;
        return tempSum;
    }

    /// <summary>
    /// Same sum using priceVIP. Each positive price there is scaled by MoneyTransaction.vipFactor.
    /// </summary>
    private float TotalScoreVip()
    {
        float tempSum = 0;
        for (int i = 0; i < scores.Count; i++)
        {
            tempSum += scores[i].priceVIP;
        }
        return tempSum;
    }

    public void AddResult(int index, float value)
    {
        // Every index accumulates its result. Only 0 and 3 also drive combos.
        scores[index].result += value;
        switch (index)
        {
            case 0:
                convergenceCombo++;
                // From the second overtake in a streak, item 5 gains a tenth of item 0's factor;
                // with factor 100, three quick overtakes add 20.
                if (convergenceCombo > 1)
                    scores[5].result += scores[index].factor * .1f;
                convergenceText.text = "x" + convergenceCombo;
                // The font grows by one point per combo step, from 26 up to a cap of 40.
                convergenceText.fontSize = 25 + convergenceCombo;
                if (convergenceText.fontSize > 40) convergenceText.fontSize = 40;
                convergenceTimer = 3;
                convergenceText.transform.parent.gameObject.SetActive(true);

                if (DataTransfer.Inst.modeType == ModeType.CAREER)
                {
                    gameMode.Overtake();
                }
                break;

            case 3:
                opposideDirectionCombo += value;
                opposideDirectionText.text = scores[index].StringValue(opposideDirectionCombo);
                opposideDirectionTimer = 1.5f;
                opposideDirectionText.transform.parent.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Ends the overtake streak on the next UpdateScore. In the no-damage career mission it also
    /// runs that mode's damage check.
    /// </summary>
    public void ConvergenceReset()
    {
        convergenceTimer = 0;
        if (DataTransfer.Inst.modeType == ModeType.CAREER && DataTransfer.Inst.careerType == CareerMissionType.NoDamage)
        {
            ((CareerNoDamage)gameMode).CheckDamage();
        }
    }

    void UpdateScore()
    {
        carSpeedText.text = Lang.Get("kmh", Main.car.velocity.ToString("#"));

        if (convergenceCombo != 0)
        {
            if (convergenceTimer > 0)
            {
                convergenceTimer -= Time.deltaTime;
                // The shrink is truncated to int, e.g. 0.016 s × 3 × 5 = 0.24 → 0. So the text
                // only visibly shrinks on long frames.
                convergenceText.fontSize -= (int)(Time.deltaTime * convergenceTimer * 5);
            }
            else
            {
                convergenceCombo = 0;
                convergenceText.transform.parent.gameObject.SetActive(false);
            }
        }

        if (opposideDirectionCombo != 0)
        {
            if (opposideDirectionTimer > 0)
            {
                opposideDirectionTimer -= Time.deltaTime;
            }
            else
            {
                opposideDirectionCombo = 0;
                opposideDirectionText.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    void Pause()
    {
        isPause = true;
        // Takes the distance and time strings at the moment of pausing; they are not updated while
        // paused.
        pauseDistanceText.text = string.Empty + scores[1].resultString;
        pauseTimeText.text = string.Empty + scores[4].resultString;
    }

    void Resume()
    {
        isPause = false;
    }

    void AddLastScore()
    {
        print("непонятно почему pursuit case ModeType.TO_FINISH:");
        switch (DataTransfer.Inst.modeType)
        {
            case ModeType.FREE_RIDE:
                // Keeps the best free-ride total by comparing with the stored stat, which GetInt
                // returns as 0 when it is missing.
                if (PrefsJSON.GetInt("player", "stats", "modeFree") < Convert.ToInt32(totalScoreText.text))
                {
                    PrefsJSON.Set("player", "stats", "modeFree", totalScoreText.text);
                }

                // Factor is time / 45 × 2, and the result is distance / time × 3.6. Distance 900
                // and time 90 give factor 4, result 36 and a price of 144.
                scores.Add(new ScoreItem("averageSpeed", (scores[4].result / 45) * 2));
                AddResult(scores.Count - 1, (scores[1].result / scores[4].result) * 3.6f);

                Transform row = Instantiate(rowScore, rows);
                for (int i = 0; i < 4; i++)
                {
                    row.GetChild(i).GetComponent<Text>().text = scores[scores.Count - 1].GetColumn(i);
                }
                break;

            case ModeType.ON_TIME:
                if (PrefsJSON.GetInt("player", "stats", "modeTime") < Convert.ToInt32(totalScoreText.text))
                {
                    PrefsJSON.Set("player", "stats", "modeTime", totalScoreText.text);
                }
                break;

            case ModeType.PURSUIT:
                if (PrefsJSON.GetInt("player", "stats", "modePolice") < Convert.ToInt32(totalScoreText.text))
                {
                    PrefsJSON.Set("player", "stats", "modePolice", totalScoreText.text);
                }

                if (isPursuitWin)
                {
                    // Reward rows use a negative factor with result −1. The price comes out
                    // positive (5000), while resultString shows "-" because the result is
                    // negative.
                    scores.Add(new ScoreItem("pursuitWin", -5000));
                    AddResult(scores.Count - 1, -1);
                }
                else
                {
                    // A loss row costs 80% of the current total: with 1000, factor 800 gives price
                    // −800. priceVIP stays −800 because the product is negative and vipFactor is
                    // skipped.
                    scores.Add(new ScoreItem("pursuitLose", 0.8f * TotalScore()));
                    AddResult(scores.Count - 1, -1);
                }

                Transform row1 = Instantiate(rowScore, rows);
                for (int i = 0; i < 4; i++)
                {
                    row1.GetChild(i).GetComponent<Text>().text = scores[scores.Count - 1].GetColumn(i);
                }

                // Adds this row's price to amountFines: positive after a win, negative after a
                // loss.
                PrefsJSON.Set("player", "stats", "amountFines", string.Empty + (PrefsJSON.GetInt("player", "stats", "amountFines") + scores[scores.Count - 1].price));
                break;

            case ModeType.ONLINE:

                if (PhotonNetwork.room.CustomProperties["m"].ToString() != PhotonManagerLobby.GetStringMode(MultiplayerMode.FREE))
                {
                    // Race placing is sent as 4 − place, e.g. first place sends 3.
                    int place = PhotonManagerGame.GetMyTop();
                    cs_main.SendScoreRace(4 - place);

                    // A reverse item pays factor / result, so place 1 earns 2500 and place 2 earns
                    // 1250. Its row is moved to the top.
                    scores.Add(new ScoreItem("myPlace", 2500));
                    scores[scores.Count - 1].isReverce = true;
                    AddResult(scores.Count - 1, place);

                    Transform row2 = Instantiate(rowScore, rows);
                    row2.SetSiblingIndex(0);
                    for (int i = 0; i < 4; i++)
                    {
                        row2.GetChild(i).GetComponent<Text>().text = scores[scores.Count - 1].GetColumn(i);
                    }

                    if (place == 1)
                    {
                        // First place adds the win-rate reward as the second row, using the same
                        // negative factor and −1 result trick.
                        scores.Add(new ScoreItem("winRate", -DataTransfer.Inst.winRate));
                        AddResult(scores.Count - 1, -1);

                        Transform row3 = Instantiate(rowScore, rows);
                        row3.SetSiblingIndex(1);
                        for (int i = 0; i < 4; i++)
                        {
                            row3.GetChild(i).GetComponent<Text>().text = scores[scores.Count - 1].GetColumn(i);
                        }
                    }
                }
                break;

            case ModeType.TO_FINISH:
                if (PrefsJSON.GetInt("player", "stats", "modePolice") < Convert.ToInt32(totalScoreText.text))
                {
                    PrefsJSON.Set("player", "stats", "modePolice", totalScoreText.text);
                }

                if (isToFinishWin)
                {
                    scores.Add(new ScoreItem("toFinishWin", -3000));
                    AddResult(scores.Count - 1, -1);

                    Transform row6 = Instantiate(rowScore, rows);
                    row6.SetSiblingIndex(0);
                    for (int i = 0; i < 4; i++)
                    {
                        row6.GetChild(i).GetComponent<Text>().text = scores[scores.Count - 1].GetColumn(i);
                    }
                }
                break;

            case ModeType.CAREER:
                switch (DataTransfer.Inst.careerType)
                {
                    case CareerMissionType.OnTime:

                        // Each finished career mission puts a "missionAccomplished" row first. Its
                        // price equals that mode's GetPriceForWin.
                        if (((CareerOnTime)gameMode).isFinish)
                        {
                            scores.Add(new ScoreItem("missionAccomplished", -((CareerOnTime)gameMode).GetPriceForWin()));
                            AddResult(scores.Count - 1, -1);

                            Transform row7 = Instantiate(rowScore, rows);
                            row7.SetSiblingIndex(0);
                            for (int i = 0; i < 4; i++)
                            {
                                row7.GetChild(i).GetComponent<Text>().text = scores[scores.Count - 1].GetColumn(i);
                            }
                        }
                        break;

                    case CareerMissionType.Overtake:
                        if (((CareerOvertakeCars)gameMode).isFinish)
                        {
                            scores.Add(new ScoreItem("missionAccomplished", -((CareerOvertakeCars)gameMode).GetPriceForWin()));
                            AddResult(scores.Count - 1, -1);

                            Transform row7 = Instantiate(rowScore, rows);
                            row7.SetSiblingIndex(0);
                            for (int i = 0; i < 4; i++)
                            {
                                row7.GetChild(i).GetComponent<Text>().text = scores[scores.Count - 1].GetColumn(i);
                            }
                        }
                        break;

                    case CareerMissionType.NoDamage:
                        if (((CareerNoDamage)gameMode).isFinish)
                        {
                            scores.Add(new ScoreItem("missionAccomplished", -((CareerNoDamage)gameMode).GetPriceForWin()));
                            AddResult(scores.Count - 1, -1);

                            Transform row7 = Instantiate(rowScore, rows);
                            row7.SetSiblingIndex(0);
                            for (int i = 0; i < 4; i++)
                            {
                                row7.GetChild(i).GetComponent<Text>().text = scores[scores.Count - 1].GetColumn(i);
                            }
                        }
                        break;

                    case CareerMissionType.ToDialScore:
                        if (((CareerToDialScore)gameMode).isFinish)
                        {
                            scores.Add(new ScoreItem("missionAccomplished", -((CareerToDialScore)gameMode).GetPriceForWin()));
                            AddResult(scores.Count - 1, -1);

                            Transform row7 = Instantiate(rowScore, rows);
                            row7.SetSiblingIndex(0);
                            for (int i = 0; i < 4; i++)
                            {
                                row7.GetChild(i).GetComponent<Text>().text = scores[scores.Count - 1].GetColumn(i);
                            }
                        }
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so childCount and GetChild(i) stay stable
    /// during this loop.
    /// </summary>
    void ClearStats()
    {
        for (int i = 0; i < scores.Count; i++)
        {
            scores[i].result = 0;
        }
        for (int i = 0; i < rows.childCount; i++)
        {
            Destroy(rows.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Highlights either the plain or the VIP total column, depending on VIP status.
    /// </summary>
    private void CheckVip()
    {
        if (PurchaseManagerGS.Instance.isVip)
        {
            selectedWithoutVip.SetActive(false);
            selectedWithVip.SetActive(true);
        }
        else
        {
            selectedWithoutVip.SetActive(true);
            selectedWithVip.SetActive(false);
        }
    }

    private void UpdateButtonToContinue()
    {
        if (isFreeMultiplayer)
        {
            float deltaTime = Time.realtimeSinceStartup - timerForButtonToContinue;
            if (deltaTime < waitTime)
            {
                // Shows the whole seconds left, plus one, e.g. waitTime 3 and 0.4 s elapsed give
                // (int)3.6 = 3.
                buttonContinueMultiplayerDescription.text = Lang.Get("score_btn_description", string.Empty + (int)((waitTime - deltaTime) + 1));
            }
            else
            {
                ShowButtonRestart();
            }
        }
    }

    /// <summary>
    /// During the countdown the button shows a full-screen ad. After it, the button closes the
    /// window directly.
    /// </summary>
    public void ButtonAdsContinue()
    {
        if (isShow)
        {
            AppodealManager.Inst.ShowFullScreen();
        }
        else
        {
            ScoreWindowClose();
        }
    }

    void ShowButtonRestart()
    {
        buttonContinueMultiplayerDescription.text = string.Empty;
        isShow = false;
    }

    /// <summary>
    /// Closing runs first. Clearing isShow then makes the next button press close without another
    /// ad.
    /// </summary>
    public void AdsClosed()
    {
        ScoreWindowClose();
        ShowButtonRestart();
    }

    /// <summary>
    /// Clears results and rows, hides the results panel and game-over object, then resets and
    /// resumes the player through Main.
    /// </summary>
    public void ScoreWindowClose()
    {
        ClearStats();
        GameOverObject.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
        GameOverObject.SetActive(false);
        GetComponent<Main>().ResetPlayer();
        GetComponent<Main>().Resume();
    }
}

[Serializable]
public class ScoreItem
{
    public string name;
    [HideInInspector]
    public float result;
    public bool isReverce;
    public float factor = 1;

    /// <summary>
    /// Parameterless constructor for serialization; Init still has to run before title is set.
    /// </summary>
    private ScoreItem() { resultFormat = string.Empty; }

    public ScoreItem(string _name, float _factor)
    {
        name = _name;
        factor = _factor;
        resultFormat = string.Empty;
        Init();
    }

    public void Init()
    {
        // The localized text must hold a '~' between the title and the format; otherwise s[1]
        // throws IndexOutOfRangeException.
        string[] s = Lang.Get("score_item_" + name).Split('~');
        title = s[0];
        resultFormat = s[1];
    }

    public string title { get; private set; }

    public string resultFormat { get; private set; }

    public string resultString
    {
        get
        {
            // Negative results, as used by reward rows, show as "-" instead of a formatted number.
            return result >= 0 ? string.Format(resultFormat, result) : "-";
        }
    }

    public string StringValue(float value)
    {
        return string.Format(resultFormat, value);
    }

    public int price
    {
        get
        {
            // Normal items pay result × factor, truncated. Reverse items pay factor / result, so a
            // smaller result pays more.
            if (!isReverce)
            {
                return (int)(result * factor);
            }
            else
            {
                return (int)(factor / result);
            }
        }
    }

    public int priceVIP
    {
        get
        {
            if (!isReverce)
            {
                // vipFactor applies only when result × factor is non-negative. Fines and other
                // negative prices keep their plain value.
                return (int)((result * factor) * ((result * factor) >= 0 ? MoneyTransaction.vipFactor : 1));
            }
            else
            {
                return (int)((factor / result) * ((result * factor) >= 0 ? MoneyTransaction.vipFactor : 1));
            }
        }
    }

    /// <summary>
    /// Column order matches the four child Text objects of each row prefab; any other index gives
    /// an empty string.
    /// </summary>
    public string GetColumn(int index)
    {
        switch (index)
        {
            case 0: return title;
            case 1: return resultString;
            case 2: return string.Empty + price;
            case 3: return string.Empty + priceVIP;
            default: return string.Empty;
        }
    }

}
