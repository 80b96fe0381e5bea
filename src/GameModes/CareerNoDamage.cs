/*
 * Career mission in which the car must reach a finish checkpoint placed ahead on the road, with a
 * progress bar filling as it gets closer. Start reads the distance and reward from
 * DataTransfer.Inst.careerValues and spawns the checkpoint. Update then refreshes the bar, and
 * FixedUpdate wins the run once the checkpoint's world z reaches zero. CheckDamage ends the run as
 * a failure through Main.car.Crash.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameModes
{
    public class CareerNoDamage : GameMode
    {
        [SerializeField] GameObject prefabCheckPoint;
        [SerializeField] RectTransform trFill;

        Transform trFinish;
        public bool isFinish;
        float distanceToFinish = 1500;
        float priceForFinish = 3000;

        void Start()
        {
            StartGM(Pause, Resume);

            distanceToFinish = DataTransfer.Inst.careerValues[0];
            priceForFinish = DataTransfer.Inst.careerValues[1];
            statusTitle = Lang.Get("score_title_careerNoDamage");

            trFinish = Instantiate(prefabCheckPoint, GameObject.Find("ROAD_SYSTEM/Other").transform).transform;
            trFinish.localPosition = Vector3.forward * distanceToFinish;

            trFill.GetChild(0).GetComponent<Image>().sprite = DataTransfer.Inst.sprite;
            trFill.transform.parent.parent.gameObject.SetActive(true);
            parentProgresBar.SetActive(true);

            // Stored as a reciprocal so that UpdateFill multiplies instead of dividing; from here
            // on the field no longer holds a distance.
            distanceToFinish = 1 / distanceToFinish;
            UpdateFill();
        }

        void Update()
        {
            if (isPause || isCrash)
                return;

            UpdateGM();
            UpdateFill();
        }

        void FixedUpdate()
        {
            if (isPause || isCrash)
                return;

            if (trFinish.position.z <= 0)
                Finish();
        }

        void UpdateFill()
        {
            // Bar width is the covered fraction times 344. With a 1500 finish and the checkpoint
            // at z 600, the width is (1 - 600/1500) * 344 = 206.4.
            trFill.sizeDelta = new Vector2((1 - trFinish.position.z * distanceToFinish) * 344, trFill.sizeDelta.y);
        }

        public void CheckDamage()
        {
            statusDescription = Lang.Get("score_description_damage");
            Main.car.Crash(null);
        }

        public override void Overtake()
        {
        }

        /// <summary>
        /// A win ends the run through Main.car.Crash just like a failure. isFinish and the green
        /// status color mark it as a win, and the mission is reported complete.
        /// </summary>
        void Finish()
        {
            isFinish = true;
            statusDescription = Lang.Get("score_description_win");
            Main.car.Crash(null);
            statusColor = Color.green;
            cs_missions_system.MissionComplete(DataTransfer.Inst.careerMissionId);
        }

        public int GetPriceForWin() => (int)priceForFinish;

        public override void Pause() => base.Pause();

        public override void Resume() => base.Resume();
    }
}
