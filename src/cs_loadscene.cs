/*
 * Shows a loading screen: the scene named in the "_loadlevel" preference loads in the background
 * with activation held back, while the background pulses and the dots cycle. When loading reaches
 * its held point, Update swaps the text, may show a full-screen ad and enables the load button.
 * Click then plays that scene's music and lets the scene activate, and Update calls Click itself
 * when "_ismp" is "True".
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class cs_loadscene : MonoBehaviour
{
    public int CountBackGrounds = 3;

    string loadlevel;
    public Image BackGround;

    AsyncOperation asyncLoad;
    bool isDone;
    Color backgroundColor = Color.white;

    float delta;

    public Text ui_loadpoints;
    public Text ui_text;
    public string[] loadtext;
    string[] points = { ".", ".  .", ".  .  .", string.Empty };

    public Button butload;

    private void Awake()
    {
        // The int Range upper bound is exclusive, so this picks 1..CountBackGrounds; "0#" pads to
        // two digits, so 3 gives "loadbg03".
        BackGround.sprite = Resources.Load("LoadingBG/loadbg" + UnityEngine.Random.Range(1, CountBackGrounds + 1).ToString("0#"), typeof(Sprite)) as Sprite;
    }

    void Start()
    {
        AppodealManager.Inst.SetScoreInGame(null);

        loadlevel = PlayerPrefs.GetString("_loadlevel");
        StartCoroutine(LoadYourAsyncScene());

        ui_text.text = Lang.Get(loadtext[UnityEngine.Random.Range(0, loadtext.Length)]);
    }

    void Update()
    {
        delta += Time.deltaTime;
        // The grey level swings between 0.72 and 1.0.
        backgroundColor.b = backgroundColor.g = backgroundColor.r = 0.86f + 0.14f * Mathf.Sin(delta);
        BackGround.color = backgroundColor;

        // With activation held back, progress stops at 0.9, so this marks a finished load that is
        // waiting for activation.
        if (asyncLoad.progress == 0.9f && !isDone)
        {
            isDone = true;

            if (cs_main.lastloadlevel== "scene_Game")
            {
                cs_main.adscountloader++;

                // The ad shows on every second load counted after scene_Game.
                if (cs_main.adscountloader % 2 == 0)
                {
                    AppodealManager.Inst.ShowFullScreen();
                }

            }

            ui_text.text = Lang.Get("isloadscene");
        }
        

        if (isDone) ui_loadpoints.text = points[2];
        else ui_loadpoints.text = points[(int)(delta % 4f)];

        if (isDone)
        {
                if (PlayerPrefs.GetString("_ismp") == "True")
            {
                Click();
            }
            butload.interactable = true;
        }
    }

    public void Click()
    {
        if (FindObjectOfType<cs_musicsystem>())
        {
            FindObjectOfType<cs_musicsystem>().PlayMusic(loadlevel);
        }
        asyncLoad.allowSceneActivation = true;
    }

    IEnumerator LoadYourAsyncScene()
    {
        asyncLoad = SceneManager.LoadSceneAsync(loadlevel, LoadSceneMode.Single);
        asyncLoad.allowSceneActivation = false;

        while (!asyncLoad.isDone)
        {
            yield return null;
        }
    }
}
