/*
 * Base for the game modes. Each subclass calls StartGM from its Start, which registers its pause
 * and resume handlers on Main's static events and subscribes Crash to the car's crash event.
 * StartGM also binds the mode to the Score component on "MAIN" and can pause the game to show a
 * hint. Subclasses read isPause and isCrash to gate their per-frame work and call UpdateGM to feed
 * the score.
 */
using System.Collections;
using UnityEngine;

public abstract class GameMode : MonoBehaviour
{
    public static event MethodPause OnChangePositionCenter;

    public GameObject parentProgresBar;
    public GameObject hintText;
    [HideInInspector] public string statusTitle;
    string statusDescrTemp;
    [HideInInspector] public Color statusColor;
    public bool isPause;
    public bool isCrash;
    internal Score score;

    [HideInInspector]
    public string statusDescription
    {
        get
        {
            print("GET description = " + statusDescrTemp);
            return statusDescrTemp;
        }
        set
        {
            print("SET description = " + value);
            statusDescrTemp = value;
        }
    }

    public virtual void StartGM(MethodPause _pause, MethodPause _resume)
    {
        statusDescription = Lang.Get("score_description_crash");
        statusColor = Color.gray;
        score = GameObject.Find("MAIN").GetComponent<Score>();
        score.SetGameMode(this);

        Main.OnPause += _pause;
        Main.OnResume += _resume;
        Main.car.OnCrash += Crash;

        // With a hint assigned, isPause is set at once so subclass updates stop; one second later
        // Main.Pause runs and the hint and its parent are shown.
        if (hintText != null)
        {
            isPause = true;
            StartCoroutine(WaitForShowHint());
        }
    }

    IEnumerator WaitForShowHint()
    {
        yield return new WaitForSeconds(1f);
        GameObject.Find("MAIN").GetComponent<Main>().Pause();
        hintText.SetActive(true);
        hintText.transform.parent.gameObject.SetActive(true);
    }

    public virtual void UpdateGM()
    {
        // Passes 4 and the frame's deltaTime to Score.AddResult each frame a subclass calls it.
        score.AddResult(4, Time.deltaTime);
    }

    public virtual void Pause() => isPause = true;

    public virtual void Resume() => isPause = false;

    public virtual void Overtake()
    {
    }

    public void Crash(float velocity) => isCrash = true;

    public void OnChangedPositionCenter() => OnChangePositionCenter();

    /// <summary>
    /// The event is static, so it outlives the scene; Main.Clear calls this together with its own
    /// event reset before loading a scene.
    /// </summary>
    public static void Clear()
    {
        OnChangePositionCenter = null;
    }
}
