/*
 * Career mission against the clock. Four checkpoints are spawned at equal spacing ahead; reaching
 * each one adds time, and reaching the last one wins. Start loads the time per checkpoint, the
 * spacing and the reward from careerValues. FixedUpdate detects checkpoints and counts the timer
 * down, while Update draws the progress bar, the timer text and a sliding "+time" label. Overtakes
 * also add a small time bonus.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameModes
{
    public class CareerOnTime : GameMode
    {
        [SerializeField] GameObject prefabCheckPoint;
        [SerializeField] RectTransform trFill;
        [SerializeField] Text textTimer;
        [SerializeField] RectTransform trAddTime;

        Transform[] checkPoint;
        int indexNextCheckPoint;
        public bool isFinish;
        float distanceToCheckPoint = 1000;
        float distanceToFill = 86;
        float timer = 15;
        float timerToCheckPoint = 12;
        float priceForFinish = 3000;
        /// <summary>
        /// Three states for the "+time" label: false means idle, true means sliding out toward x
        /// -200, and null means sliding back toward x 10.
        /// </summary>
        bool? isMovingAddTime = false;

        void Start()
        {
            StartGM(Pause, Resume);

            timerToCheckPoint = DataTransfer.Inst.careerValues[0];
            // The first stretch gets three seconds beyond the per-checkpoint time; for example, 12
            // becomes 15.
            timer = timerToCheckPoint + 3;
            distanceToCheckPoint = DataTransfer.Inst.careerValues[1];
            priceForFinish = DataTransfer.Inst.careerValues[2];
            statusTitle = Lang.Get("score_title_careerOnTime");

            parentProgresBar.SetActive(true);
            trFill.parent.parent.gameObject.SetActive(true);
            textTimer.transform.parent.gameObject.SetActive(true);

            checkPoint = new Transform[4];
            for (int i = 0; i < checkPoint.Length; i++)
            {
                checkPoint[i] = Instantiate(prefabCheckPoint, GameObject.Find("ROAD_SYSTEM/Other").transform).transform;
                checkPoint[i].localPosition = Vector3.forward * distanceToCheckPoint * (i + 1);
            }

            // Reciprocal of the whole route length, which is four spacings; a spacing of 1000
            // gives 1/4000, which UpdateFill applies to the last checkpoint's z.
            distanceToCheckPoint = 1 / (distanceToCheckPoint * 4);
            UpdateFill();
            UpdateTextTimer();
        }

        void Update()
        {
            if (isPause || isCrash)
                return;

            UpdateGM();
            UpdateFill();
            UpdateTextTimer();
            UpdateAddTime();
        }

        void FixedUpdate()
        {
            if (isPause || isCrash)
                return;

            // Only the next checkpoint is tested on each physics step, so checkpoints are passed
            // strictly in index order.
            if (checkPoint[indexNextCheckPoint].position.z <= 0)
                CheckPointIsDone();

            timer -= Time.fixedDeltaTime;

            if (timer <= 0)
                TimeIsOver();
        }

        void UpdateFill()
        {
            // Progress is measured by the last checkpoint's z. With the last checkpoint at z 1000
            // on a 4000 route, the width is (1 - 0.25) * 344 = 258.
            trFill.sizeDelta = new Vector2((1 - checkPoint[checkPoint.Length - 1].position.z * distanceToCheckPoint) * 344, trFill.sizeDelta.y);
        }

        void UpdateTextTimer()
        {
            // The "#" format rounds to a whole number and prints nothing once the value rounds to
            // zero.
            textTimer.text = string.Empty + timer.ToString("#");
        }

        void UpdateAddTime()
        {
            if (isMovingAddTime == false)
                return;

            if (isMovingAddTime == true)
            {
                // Lerp only approaches -200 and never reaches it, so the switch happens at -193.
                // The return leg aims at 10 so that x > 0 is actually reached.
                trAddTime.localPosition = new Vector3(Mathf.Lerp(trAddTime.localPosition.x, -200, Time.deltaTime * 2), 0);

                if (trAddTime.localPosition.x < -193)
                    isMovingAddTime = null;
            }
            else
            {
                trAddTime.localPosition = new Vector3(Mathf.Lerp(trAddTime.localPosition.x, 10, Time.deltaTime * 2), 0);

                if (trAddTime.localPosition.x > 0)
                    isMovingAddTime = false;
            }
        }

        void CheckPointIsDone()
        {
            indexNextCheckPoint++;
            AddTime(timerToCheckPoint);

            // The time bonus is added before the win check, so passing the fourth checkpoint also
            // adds time.
            if (indexNextCheckPoint >= checkPoint.Length)
                Finish();
        }

        public override void Overtake() => AddTime(0.15f);

        public void AddTime(float time)
        {
            timer += time;
            isMovingAddTime = true;
            trAddTime.GetComponent<Text>().text = "+" + time;
        }

        void TimeIsOver()
        {
            statusDescription = Lang.Get("score_description_onTime");
            Main.car.Crash(null);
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
