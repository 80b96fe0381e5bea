/*
 * Career mission to overtake a set number of cars before a countdown runs out. Start loads the
 * time, the count and the reward from careerValues. FixedUpdate counts down and fails the run at
 * zero, while Overtake, called once per overtaken car, decrements the count and wins when it hits
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameModes
{
    public class CareerOvertakeCars : GameMode
    {
        [SerializeField] Text textCount;
        [SerializeField] Text textTimer;

        public bool isFinish;
        int overtakeCount = 5;
        float timer = 40;
        float priceForFinish = 3000;

        void Start()
        {
            StartGM(Pause, Resume);

            timer = DataTransfer.Inst.careerValues[0];
            // careerValues holds floats, so the count is truncated; 5.9 becomes 5.
            overtakeCount = (int)DataTransfer.Inst.careerValues[1];
            priceForFinish = DataTransfer.Inst.careerValues[2];
            statusTitle = Lang.Get("score_title_careerOvertakeCars");

            parentProgresBar.SetActive(true);
            textCount.transform.parent.gameObject.SetActive(true);
            textTimer.transform.parent.gameObject.SetActive(true);

            UpdateTextTimer();
            UpdateTextOvertakeCount();
        }

        void Update()
        {
            if (isPause || isCrash)
                return;

            UpdateGM();
            UpdateTextTimer();
        }

        void FixedUpdate()
        {
            if (isPause || isCrash)
                return;

            timer -= Time.fixedDeltaTime;

            if (timer <= 0)
                TimeIsOver();
        }

        void UpdateTextTimer()
        {
            // The "#" format shows rounded whole seconds and an empty string once the value rounds
            // to zero.
            textTimer.text = string.Empty + timer.ToString("#");
        }

        void UpdateTextOvertakeCount()
        {
            textCount.text = string.Empty + overtakeCount;
        }

        public override void Overtake()
        {
            overtakeCount--;
            UpdateTextOvertakeCount();

            // Because the test is <=, a count loaded as zero or below finishes on the first
            // overtake.
            if (overtakeCount <= 0)
                Finish();
        }

        void TimeIsOver()
        {
            statusDescription = Lang.Get("score_description_onTime");
            Main.car.Crash(null);
        }

        /// <summary>
        /// A win and a time-out both end through Main.car.Crash. isFinish, the green color and the
        /// win description mark this as success, and the mission is reported complete.
        /// </summary>
        void Finish()
        {
            isFinish = true;
            statusDescription = Lang.Get("score_description_win");
            statusColor = Color.green;
            Main.car.Crash(null);
            cs_missions_system.MissionComplete(DataTransfer.Inst.careerMissionId);
        }

        public int GetPriceForWin() => (int)priceForFinish;

        public override void Pause() => base.Pause();

        public override void Resume() => base.Resume();
    }
}
