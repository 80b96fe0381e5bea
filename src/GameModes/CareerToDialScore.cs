/*
 * Career mission to reach a target score. The remaining amount is computed from the total shown in
 * the textTotalScore label, which Start resets to "0". Update recomputes it every frame, and
 * FixedUpdate wins once it reaches zero or below.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameModes
{
    public class CareerToDialScore : GameMode
    {
        [SerializeField] Text textCount;
        [SerializeField] Text textTotalScore;

        public bool isFinish;
        float leftCount;
        float scoreCount = 1000;
        float priceForFinish = 3000;

        void Start()
        {
            StartGM(Pause, Resume);

            scoreCount = DataTransfer.Inst.careerValues[0];
            priceForFinish = DataTransfer.Inst.careerValues[1];
            statusTitle = Lang.Get("score_title_careerToDialScore");

            parentProgresBar.SetActive(true);
            textCount.transform.parent.gameObject.SetActive(true);
            textTotalScore.text = "0";

            UpdateTextScore();
            // Set again after UpdateTextScore, which has already computed the same value from the
            // "0" label.
            leftCount = scoreCount;
        }

        void Update()
        {
            if (isPause || isCrash)
                return;

            UpdateGM();
            UpdateTextScore();
        }

        void FixedUpdate()
        {
            if (!isPause && !isCrash && leftCount <= 0)
                Finish();
        }

        void UpdateTextScore()
        {
            // int.Parse requires the label to hold an integer string. For example, a target of
            // 1000 with "250" shown leaves 750.
            leftCount = scoreCount - int.Parse(textTotalScore.text);
            textCount.text = string.Empty + leftCount.ToString("#");
        }

        public override void Overtake()
        {
        }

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
