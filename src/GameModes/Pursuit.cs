/*
 * Runs the police chase as a scene component. A police car is spawned at start, and a seven-second
 * timer shows the chase bar and releases the police at three seconds, then starts the scale
 * updates at zero. Each physics step moves scale with the player's speed and the police position
 * and mirrors it into both bar images. The run ends by crash, as a loss at 1000 or a win at 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameModes {
	public class Pursuit : GameMode {

		[SerializeField] private GameObject progressBarGO;
		[SerializeField] private GameObject policePrefab;
		[SerializeField] private Image sliderLeft;
		[SerializeField] private Image sliderRight;

		private PathSearch pathSearch;
		private bool isGo;
		private float scale = 400;
		private float timer = 7f;

		private void Start () {
			StartGM (Pause, Resume);

			pathSearch = Instantiate (policePrefab).GetComponent<PathSearch> ();
			statusTitle = Lang.Get ("score_title_police");

			sliderRight.fillAmount = sliderLeft.fillAmount = scale * 0.001f;
		}

		private void Update () {
			UpdateGM ();
			if (!isCrash) {
				timer -= Time.deltaTime;

				if (!isGo) {
					if (timer <= 3 && !pathSearch.isGo) {
						parentProgresBar.SetActive (true);
						parentProgresBar.GetComponent<Animator> ().SetBool ("isPolice", true);
						progressBarGO.SetActive (true);
						pathSearch.isGo = true;
					}

					if (timer <= 0) {
						isGo = true;
					}
				}
			}
		}

		private void FixedUpdate () {
			if (isGo && !isCrash) {
				// Example: at speed 100 with the police at z = -20, scale changes by -0.1 + 0.5 =
				// +0.4 this step, so the bar grows toward a loss.
				scale -= 0.001f * Main.car.velocity;
				scale += 0.005f * (pathSearch.fixedPosition.z + 120f);
				sliderRight.fillAmount = sliderLeft.fillAmount = scale * 0.001f;

				// Both checks can run in one step; the crash they cause stops later steps.
				if (scale >= 1000) {
					Lose ();
				}
				if (scale <= 0) {
					Win ();
				}
			}
		}

		public override void Pause () {
			base.Pause ();
		}

		public override void Resume () {
			base.Resume ();
		}

		private void Lose () {
			statusDescription = Lang.Get ("score_description_police_lose");
			statusColor = Color.red;

			score.isPursuitWin = false;
			Main.car.Crash (null);
		}

		private void Win () {
			statusDescription = Lang.Get ("score_description_police_win");
			statusColor = Color.green;

			score.isPursuitWin = true;
			Main.car.Crash (null);
		}
	}
}
