/*
 * Runs an online multiplayer match as an iMode. Start reads the room's "m" property to choose
 * FREE, RACE, DRAG or DROPOUT. FREE and RACE set a 3000-unit loop and pause the game, and the
 * master client spawns traffic. RACE also places a checkpoint 12000 units ahead and drives a
 * progress slider. FixedUpdate keeps PhotonManagerGame.center following the local car: in FREE it
 * wraps the car's distance at half a cycle, and in RACE it ends the race once the checkpoint is
 * passed. Update adds elapsed time to score slot 4 in every mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

class Online : iMode
{
    Main main;
    Countdown2 countdown2;
    MultiplayerMode currentMultiplayerMode;

    Slider slider;
    GameObject checkPoint;
    bool isFinish;
    bool isSinch;
    float distanceToFinish;

    public Online(CarController11 _car, Sprite ico, Score score, Slider _slider, Main _main, Countdown2 _countdown2, GameObject _checkPoint) : base(_car, ico, score)
    {
        slider = _slider;
        checkPoint = _checkPoint;
        main = _main;
        countdown2 = _countdown2;
    }

    public override void Start()
    {
        base.Start();
        statusTitle = Lang.Get("score_title_online");
        currentMultiplayerMode = PhotonManagerLobby.GetMode((string)PhotonNetwork.room.CustomProperties["m"]);
        Debug.Log(DataTransfer.Inst.modeType + " _ " + currentMultiplayerMode);
        switch (currentMultiplayerMode)
        {
            case MultiplayerMode.FREE:
                PhotonManagerGame.distanceCycle = 3000f;
                // Only the master client calls CreateTraffic; other clients do not.
                if (PhotonNetwork.isMasterClient)
                    GameObject.FindObjectOfType<TrafficManager>().CreateTraffic();
                slider.transform.parent.gameObject.SetActive(false);
                main.Pause();

                // FREE starts the countdown right here. RACE instead sets up the checkpoint and
                // slider in RaceStart.
                countdown2.StartTimer(0);
                break;

            case MultiplayerMode.RACE:
                main.Pause();
                distanceToFinish = 12000f;
                PhotonManagerGame.distanceCycle = 3000f;

                if (PhotonNetwork.isMasterClient)
                    GameObject.FindObjectOfType<TrafficManager>().CreateTraffic();

                RaceStart();
                break;

            case MultiplayerMode.DRAG:
                distanceToFinish = 3000;
                break;

            case MultiplayerMode.DROPOUT:
                break;
        }
        // Every mode starts the local car 50 units behind the center.
        Main.car.distForCenter = -50f;
        statusTitle = Lang.Get("score_title_online");
    }

    void RaceStart()
    {
        slider.transform.parent.gameObject.SetActive(true);
        slider.gameObject.SetActive(true);
        // The field now holds the spawned clone under ROAD_SYSTEM/Other. Its cs_objectposition
        // stays disabled until Resume turns it on.
        checkPoint = GameObject.Instantiate(checkPoint, GameObject.Find("ROAD_SYSTEM/Other").transform);
        checkPoint.GetComponent<cs_objectposition>().enabled = false;
        // The checkpoint sits at z = distanceToFinish, and the slider spans 0 to that same
        // distance.
        checkPoint.transform.localPosition = Vector3.forward * distanceToFinish;

        slider.minValue = 0;
        slider.maxValue = distanceToFinish;

    }

    public override void FixedUpdate()
    {
        switch (currentMultiplayerMode)
        {
            case MultiplayerMode.FREE:
                // With a cycle of 3000, a distForCenter of 1520 reaches 1500 and becomes -1480.
                // The center moves to z = 1480 and Modes.OnChangedPositionCenter is called.
                if (Main.car.distForCenter >= PhotonManagerGame.distanceCycle * 0.5f)
                {
                    Main.car.distForCenter -= PhotonManagerGame.distanceCycle;
                    PhotonManagerGame.center.position = new Vector3(400, 0, -Main.car.distForCenter);
                    Modes.OnChangedPositionCenter();
                }
                else
                {
                    PhotonManagerGame.center.position = new Vector3(400, 0, -Main.car.distForCenter);
                }
                break;

            case MultiplayerMode.RACE:
                if (!isFinish)
                {
                    PhotonManagerGame.center.position = new Vector3(400, 0, -Main.car.distForCenter);
                    // Progress is the distance the checkpoint has moved toward the car. A
                    // checkpoint at z = 9000 gives a slider value of 3000.
                    slider.value = distanceToFinish - checkPoint.transform.localPosition.z;
                    // A z below 0 means the car has passed the checkpoint. isFinish makes Finish
                    // and EndRace run just once.
                    if (checkPoint.transform.localPosition.z < 0)
                    {
                        PhotonManagerGame.Finish();
                        isFinish = true;
                        EndRace();
                    }
                }
                break;
        }
    }

    public override void Update()
    {
        switch (currentMultiplayerMode)
        {
            case MultiplayerMode.FREE:
                break;

            case MultiplayerMode.RACE:
                break;

            case MultiplayerMode.DRAG:
                break;

            case MultiplayerMode.DROPOUT:
                break;
        }

        // Elapsed time goes into score slot 4 in every multiplayer mode.
        score.AddResult(4, Time.deltaTime);
    }

    public override void Resume()
    {
        // Turns on the checkpoint movement that RaceStart disabled.
        checkPoint.GetComponent<cs_objectposition>().enabled = true;
    }

    public void Pause()
    {
    }

    public void Finish()
    {
    }

    void EndRace()
    {
        // Online is not a MonoBehaviour, so the coroutine runs on the Modes component of the
        // "MAIN" object.
        GameObject.Find("MAIN").GetComponent<Modes>().StartCoroutine(EndRaceCorotine());
    }

    /// <summary>
    /// Sets the finish flag and waits 0.1 seconds. It then writes the result text with the player's
    /// place from GetMyTop and crashes the car to close the run.
    /// </summary>
    IEnumerator EndRaceCorotine()
    {
        DataTransfer.Inst.isFinish = true;
        yield return new WaitForSeconds(0.1f);
        statusDescription = Lang.Get("score_description_online", PhotonManagerGame.GetMyTop() + "", "", "", "");
        Main.car.CrashOnline();
    }
}
