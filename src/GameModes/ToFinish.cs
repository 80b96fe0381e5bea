/*
 * Runs a race to a checkpoint placed distanceToFinish ahead. Offline it spawns a bot from a random
 * network car prefab, strips its network and player components, drives it with PathSearch and
 * starts a seven-second countdown. Online it hides the progress icons and hands the result to the
 * sibling Online component. FixedUpdate counts places by who passes the checkpoint first, and
 * EndRace turns that count into a win or loss. Resume starts the race the first time it runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameModes {
	public class ToFinish : GameMode {
		[HideInInspector] public float distanceToFinish = 12000f;

		[SerializeField] private GameObject prefabCheckPoint;
		public Transform myCarIco;
		public Transform aiCarIco;
		[SerializeField] private Sprite botAvatar;

		private Transform checkPoint;

		private Transform aiCarTr;
		private PathSearch pathSearch;
		private Transform[] wheels;
		private float startPositionOnSlider = 18f;
		private float endPositionOnSlider = 351f;
		private bool isFinish;
		private int myTop;

		private float halfPositionOnSlider;

		private bool isGo;
		private bool isOnline;

		private void Start () {
			StartGM (Pause, Resume);

			isOnline = DataTransfer.Inst.modeType == ModeType.ONLINE;

			checkPoint = Instantiate (prefabCheckPoint, GameObject.Find ("ROAD_SYSTEM/Other").transform).transform;
			checkPoint.GetComponent<cs_objectposition> ().enabled = false;
			checkPoint.localPosition = Vector3.forward * distanceToFinish;

			if (!isOnline) {
				GameObject go = null;

				do {
					// Draws indexes 0 to 7 until a non-null prefab comes back, so at least one of
					// those first eight entries must be set or this loop does not end.
					go = GameObject.Find ("MAIN").GetComponent<PhotonManagerGame> ().Prefabs_mCar[Random.Range (0, 8)];
				} while (go == null);

				aiCarTr = Instantiate (go).transform;
				aiCarTr.position = new Vector3 (401.5f, aiCarTr.position.y, -15);

				Destroy (aiCarTr.GetComponent<PhotonView> ());
				// Only the wheel transforms are kept from mCarController2 before it is destroyed;
				// WheelUpdate spins them from PathSearch's speed instead.
				mCarController2 mC = aiCarTr.GetComponent<mCarController2> ();
				wheels = mC.wheels;
				Destroy (mC);

				PlayerInfo pi = aiCarTr.GetComponent<PlayerInfo> ();
				Debug.Log ("Set nick");
				pi.SetData (Lang.Get ("bot_name"), botAvatar, cs_main.colorToHex (Random.ColorHSV ()));
				Destroy (pi);
				pathSearch = aiCarTr.gameObject.AddComponent<PathSearch> ();
				aiCarTr.GetComponent<ColliderGS> ().ChangeType (ColliderGS.ColliderGSType.AI);

				myCarIco.GetComponent<Image> ().sprite = DataTransfer.Inst.sprite;

				GameObject.Find ("MAIN").GetComponent<Countdown2> ().StartTimer (7);
			} else {
				myCarIco.gameObject.SetActive (false);
				aiCarIco.gameObject.SetActive (false);
			}

			Main.car.isCanGo = false;
			statusTitle = Lang.Get ("score_title_toFinish");
			halfPositionOnSlider = (endPositionOnSlider - startPositionOnSlider) * 0.5f;
			// From here on this field holds 1 / 12000, so positions are turned into fractions of
			// the course by multiplying.
			distanceToFinish = 1f / distanceToFinish;

			myCarIco.parent.gameObject.SetActive (true);
			myCarIco.parent.parent.gameObject.SetActive (true);
		}

		private void Update () {
			if (!isOnline) {
				UpdateGM ();
				IconsMapUpdate ();
				if (!isGo) {
					// Before the start the bot eases from z = -15 toward 0, closing a
					// Time.deltaTime fraction of the gap each frame.
					aiCarTr.position = new Vector3 (aiCarTr.position.x, aiCarTr.position.y, Mathf.Lerp (aiCarTr.position.z, 0, Time.deltaTime));
				}

				WheelUpdate ();
			}
		}

		private void FixedUpdate () {
			if (!isFinish) {
				// The checkpoint's local z going below zero marks the player's crossing; myTop is
				// then 1 if the bot had not passed it and 2 if it had.
				if (checkPoint.localPosition.z < 0) {
					myTop++;
					EndRace ();
					return;
				}

				if (!isOnline && myTop < 1) {
					if (aiCarTr.position.z > checkPoint.position.z) {
						myTop++;
					}
				}
			}
		}

		private void WheelUpdate () {
			for (int i = 0; i < wheels.Length; i++) {
				wheels[i].Rotate (pathSearch.currentSpeed / (Mathf.PI / 2f), 0, 0);
			}
		}

		private void IconsMapUpdate () {
			// The slider width is 333 and half of it is 166.5: with the checkpoint 12000 ahead the
			// icon sits at -166.5, at 6000 it sits at 0, and at 0 it sits at 166.5.
			myCarIco.localPosition = Vector3.right * ((endPositionOnSlider - startPositionOnSlider) * (1 - checkPoint.position.z * distanceToFinish) - halfPositionOnSlider);
			// The bot icon updates only while it is left of the right end, so it stops once it
			// reaches that end.
			if (aiCarIco.localPosition.x < halfPositionOnSlider) {
				aiCarIco.localPosition = Vector3.right * ((endPositionOnSlider - startPositionOnSlider) * (1 - (checkPoint.position.z - aiCarTr.position.z) * distanceToFinish) - halfPositionOnSlider);
			}
		}

		public float GetPositionCarLine (float carPosition) {
			if (checkPoint != null) {
				return (endPositionOnSlider - startPositionOnSlider) * (carPosition * distanceToFinish) - halfPositionOnSlider;
			}

			return 0;
		}

		public void StartRace () {
			if (!isOnline) {
				FindObjectOfType<PathSearch> ().isGo = true;
				FindObjectOfType<PathSearch> ().fixedPosition = aiCarTr.position;
			}
			checkPoint.GetComponent<cs_objectposition> ().enabled = true;
			isGo = true;
			Main.car.isCanGo = true;
		}

		private void EndRace () {
			isFinish = true;

			if (!isOnline) {
				if (myTop == 1) {
					score.isToFinishWin = true;
					statusTitle = Lang.Get ("score_title_win");
					PrefsJSON.Set ("player", "stats", "modeRace", "" + (PrefsJSON.GetInt ("player", "stats", "modeRace") + 1));
					statusColor = Color.green;
				} else {
					statusTitle = Lang.Get ("score_title_lose");
				}

				statusDescription = Lang.Get ("score_description_online", "" + myTop, "", "", "");

				Main.car.Crash (null);
			} else {
				transform.parent.Find ("Online").GetComponent<Online> ().EndRace ();
			}
		}

		public override void Pause () {
			base.Pause ();
		}

		public override void Resume () {
			base.Resume ();

			if (!isGo) {
				StartRace ();
			}
			checkPoint.GetComponent<cs_objectposition> ().enabled = true;
		}

		public float GetWidthLine () {
			return endPositionOnSlider - startPositionOnSlider;
		}
	}
}
