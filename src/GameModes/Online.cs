/*
 * Runs the networked session. On start it reads the room's mode property and sets up either free
 * roaming or a race, and only the master client creates traffic. Each physics step moves the
 * shared center transform to follow the local car's distForCenter. In free mode it also wraps that
 * distance by distanceCycle, which keeps the center near the origin. A race ends through EndRace,
 * which the sibling ToFinish object calls; it stops the race's center tracking and, after a short
 * wait, picks the win or loss status from the player's network place.
 */
using UnityEngine;

namespace GameModes {
	public class Online : GameMode {
		[SerializeField] private GameObject toFinishForRace;
		private MultiplayerMode currentMultiplayerMode;
		private float distanceToFinish;
		private bool isFinish;

		private void Start () {
			StartGM (Pause, Resume);

			statusTitle = Lang.Get ("score_title_online");

			// The room's custom property "m" names the mode; if it maps to neither FREE nor RACE,
			// the switch below runs no setup at all.
			currentMultiplayerMode = PhotonManagerLobby.GetMode ((string) PhotonNetwork.room.CustomProperties["m"]);
			Debug.Log (DataTransfer.Inst.modeType + " _ " + currentMultiplayerMode);

			switch (currentMultiplayerMode) {
				case MultiplayerMode.FREE:
					StartFree ();
					break;
				case MultiplayerMode.RACE:
					StartRace ();
					break;
			}

			// This runs after either setup, so the first FixedUpdate places the center at z = 50.
			Main.car.distForCenter = -50;
		}

		private void StartFree () {
			PhotonManagerGame.distanceCycle = 3000;

			if (PhotonNetwork.isMasterClient) {
				FindObjectOfType<TrafficManager> ().CreateTraffic ();
			}

			parentProgresBar.SetActive (true);
			GameObject.Find ("MAIN").GetComponent<Main> ().Pause ();
			GameObject.Find ("MAIN").GetComponent<Countdown2> ().StartTimer (0);
		}

		private void StartRace () {
			GameObject.Find ("MAIN").GetComponent<Main> ().Pause ();

			distanceToFinish = 12000;
			PhotonManagerGame.distanceCycle = 3000;

			if (PhotonNetwork.isMasterClient) {
				FindObjectOfType<TrafficManager> ().CreateTraffic ();
			}

			toFinishForRace.SetActive (true);
			transform.parent.Find ("ToFinish").gameObject.SetActive (true);
		}

		private void Update () {
			UpdateGM ();
		}

		private void FixedUpdate () {
			switch (currentMultiplayerMode) {
				case MultiplayerMode.FREE:
					// The wrap point is half a cycle: with distanceCycle 3000, a distForCenter of
					// 1510 becomes -1490 and the center jumps to z = 1490.
					if (Main.car.distForCenter >= PhotonManagerGame.distanceCycle * 0.5f) {
						Main.car.distForCenter -= PhotonManagerGame.distanceCycle;
						PhotonManagerGame.center.position = new Vector3 (400f, 0f, -Main.car.distForCenter);
						OnChangedPositionCenter ();
					} else {
						PhotonManagerGame.center.position = new Vector3 (400f, 0f, -Main.car.distForCenter);
					}
					break;
				case MultiplayerMode.RACE:
					if (!isFinish) {
						PhotonManagerGame.center.position = new Vector3 (400f, 0f, -Main.car.distForCenter);
					}
					break;
			}
		}

		public void EndRace () {
			PhotonManagerGame.Finish ();
			isFinish = true;
			StartCoroutine (EndRaceCorotine ());
		}

		private System.Collections.IEnumerator EndRaceCorotine () {
			DataTransfer.Inst.isFinish = true;

			// The short wait lets the finishing order settle before the place and the win or loss
			// title are picked.
			yield return new WaitForSeconds (0.1f);
			statusDescription = Lang.Get ("score_description_online", "" + PhotonManagerGame.GetMyTop (), "", "", "");

			if (PhotonManagerGame.GetMyTop () == 1) {
				score.isToFinishWin = true;
				statusTitle = Lang.Get ("score_title_win");
				statusColor = Color.green;
			} else {
				statusTitle = Lang.Get ("score_title_lose");
				statusColor = Color.gray;
			}

			Main.car.CrashOnline ();
		}

		public override void Pause () {
			base.Pause ();
		}

		public override void Resume () {
			base.Resume ();
		}
	}
}
