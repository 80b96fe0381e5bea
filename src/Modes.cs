/*
 * Chooses and drives one plain-class game mode per scene. Awake builds the mode from
 * DataTransfer's mode type, falls back to free ride, and gives the mode the gray icon, with green
 * as the finish race's win icon. Start hooks Resume to Main.OnResume and starts the mode. After
 * that, each frame and physics step is forwarded unless paused, and the getters return the mode's
 * current status title, description and icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class Modes : MonoBehaviour {

	private iMode currentMode;

	public Sprite red;
	public Sprite green;
	public Sprite gray;

	public Sprite botAvatar;

	public Slider progBar;
	public Slider progBarOnTime;
	public Image progBarPursuitLeft;
	public Image progBarPursuitRight;
	public GameObject pursuitParent;
	public GameObject checkPoint;
	public Text timerText;
	public Image rightPoliceEffect;
	public Image leftPoliceEffect;
	public GameObject policePrefab;

	public Transform toFinishMyCarIco;
	public Transform toFinishAiCarIco;

	private Score score;

	private bool isPause;

	public static event MethodPause OnChangePositionCenter;

	private void Awake () {
		score = GetComponent<Score>();
		
		Debug.Log ("modes");

		switch (DataTransfer.Inst.modeType) {
			case ModeType.FREE_RIDE:
				currentMode = new Free_ride (Main.car, gray, score, progBar);
				break;
			case ModeType.ON_TIME:
				currentMode = new On_time (Main.car, gray, score, progBarOnTime, checkPoint, timerText);
				break;
			case ModeType.PURSUIT:
				currentMode = new Pursuit (Main.car, gray, score, progBarPursuitLeft, progBarPursuitRight, rightPoliceEffect, leftPoliceEffect, policePrefab, pursuitParent);
				break;
			case ModeType.ONLINE:
				currentMode = new Online (Main.car, gray, score, progBar, GetComponent<Main>(), GetComponent<Countdown2>(), checkPoint);
				break;
			case ModeType.TO_FINISH:
				currentMode = new ToFinish (Main.car, gray, green, score, checkPoint, toFinishMyCarIco, toFinishAiCarIco, botAvatar);
				break;
			// Career has no mode of its own here and runs as a free ride.
			case ModeType.CAREER:
				currentMode = new Free_ride (Main.car, gray, score, progBar);
				break;
			default:
				currentMode = new Free_ride (Main.car, gray, score, progBar);
				break;
		}
	}

	private void Start () {
		// Main's resume event is routed here, so resuming there clears isPause and reaches the
		// mode's Resume.
		Main.OnResume += Resume;
		currentMode.Start ();
	}

	private void Update () {
		if (!isPause) {
			currentMode.Update ();
		}
	}

	private void FixedUpdate () {
		if (!isPause) {
			currentMode.FixedUpdate ();
		}
	}

	public void Pause () {
		isPause = true;
		currentMode.Pause ();
	}

	public void Resume () {
		isPause = false;
		currentMode.Resume ();
	}

	public string GetTitle () {
		return currentMode.statusTitle;
	}

	public string GetDescription () {
		return currentMode.statusDescription;
	}

	public Sprite GetIco () {
		return currentMode.statusIco;
	}

	public static void OnChangedPositionCenter () {
		// Invokes the static event directly, so at least one handler must be attached when this is
		// called.
		OnChangePositionCenter ();
	}

	public void Clear(){
		// Because it is static, the event outlives this component; clearing it drops every
		// handler.
		OnChangePositionCenter = null;
	}
}
