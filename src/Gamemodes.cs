/*
 * Defines plain-class game modes that the Modes component builds and drives. The base class holds
 * the player car, the score, and the status title, description and icon that Modes reads back. It
 * also has virtual hooks that Modes calls from Unity's Start, Update, FixedUpdate, Pause and
 * Resume. Free ride only adds score over time, and the timed mode extends a countdown at each
 * checkpoint. Pursuit moves a balance value between the player and a police car, and the finish
 * race counts places against a spawned bot. The modes that end a run set the status first and then
 * call Crash on the main car.
 */
using UnityEngine;
using UnityEngine.UI;

internal class iMode {
	public CarController11 car;
	public string statusTitle;
	public string statusDescription;
	public Sprite statusIco;
	public Score score;
	public iMode (CarController11 _car, Sprite _ico, Score _score) {
		car = _car;
		statusIco = _ico;
		score = _score;
	}

	public virtual void Start () {
		// This is the default description for every mode; the ending paths in subclasses overwrite
		// it, so it remains only when none of them ran.
		statusDescription = Lang.Get("score_description_crash");
	}

	public virtual void Update () { }

	public virtual void FixedUpdate () { }

	public virtual void Pause () { }

	public virtual void Resume () { }

	public virtual void Finish () { }
}

internal class Free_ride : iMode {

	public Free_ride (CarController11 _car, Sprite ico, Score score, Slider slider) : base (_car, ico, score) {
		slider.transform.parent.gameObject.SetActive (false);
	}

	public override void Start () {
		base.Start ();
		statusTitle = Lang.Get ("score_title_free");
	}

	public override void Update () {
		score.AddResult (4, Time.deltaTime);
	}

	public void Pause () {
	}

	public void Finish () {
	}
}

internal class On_time : iMode {

	private float timer;
	private Slider slider;
	private Transform checkPoint;
	private Text timerText;

	private float averageSpeed;
	private float stepAverageSpeed;

	public On_time (CarController11 _car, Sprite ico, Score score, Slider _slider, GameObject _checkPoint, Text _timerText) : base (_car, ico, score) {
		timerText = _timerText;
		slider = _slider;
		slider.transform.parent.gameObject.SetActive (true);
		slider.gameObject.SetActive (true);

		checkPoint = GameObject.Instantiate (_checkPoint, GameObject.Find ("ROAD_SYSTEM/Other").transform).transform;

		slider.maxValue = 0;
		// These are the starting pace and its step per checkpoint: for maxSpeed 180 they come to
		// about 27.78 and 2.78, since 180 / 1.8 / 3.6 = 27.78 and 180 / 18 / 3.6 = 2.78.
		averageSpeed = Main.car.engine.maxSpeed / 1.8f / 3.6f;
		stepAverageSpeed = Main.car.engine.maxSpeed / 18f / 3.6f;

		// Five seconds here plus 30 from the NextCheckPoint call below gives 35 seconds for the
		// first leg.
		timer = 5f;
		NextCheckPoint ();
	}

	public override void Start () {
		base.Start ();
		Debug.Log ("on_time");

		statusTitle = Lang.Get ("score_title_onTime");
	}

	public override void Update () {
		if (timer > 0f) {
			// The format's colon is a literal and the tenths go after it: 35 seconds becomes 350,
			// printed as "35:0".
			timerText.text = (timer * 10f).ToString ("0:0");
			slider.value = Main.car.distance;
			// Reaching the slider's top means the checkpoint distance is covered, so the next leg
			// is added and score entry 6 gets 1.
			if (slider.value >= slider.maxValue) {
				NextCheckPoint ();
				score.AddResult (6, 1f);
			}
			score.AddResult (4, Time.deltaTime);
		} else {
			Lose ();
		}

		timer -= Time.deltaTime;
	}

	public void Pause () {
	}

	public void Finish () {
	}

	private void NextCheckPoint () {
		timer += 30;

		averageSpeed += stepAverageSpeed;
		// The leg length is 30 seconds at the raised pace, floored to a multiple of 20: a pace of
		// 30.56 gives 30.56 × 30 / 20 = 45.8, floored to 45, so the leg is 900.
		float distance = Mathf.Floor (averageSpeed * 30f / 20f) * 20f;

		// The marker is placed at distance × 3.6, while the slider counts only distance.
		checkPoint.localPosition = Vector3.forward * distance * 3.6f;

		// The slider range moves forward with each leg: the first leg runs from 0 to 900 and the
		// next one starts at 900.
		slider.minValue = slider.maxValue;
		slider.maxValue += distance;
	}

	private void Lose () {
		statusDescription = Lang.Get ("score_description_onTime");
		Main.car.Crash (null);
	}
}

internal class Pursuit : iMode {

	private float scale = 0.5f;
	private float timer;
	private Image sliderLeft;
	private Image sliderRight;
	private Image right;
	private Image left;
	private GameObject parent;
	private PathSearch pathSearch;

	private float distance = -1000;
	private float velocity = 60;
	private float distanceToPlayer = 150f;

	private float coefficient = 1f;

	private float maxSpeed;

	private float acceleration = 15f;

	private float aX;
	private float aB;

	private bool isGo;
	private bool isCrash;

	public Pursuit (CarController11 _car, Sprite ico, Score score, Image _sliderLeft, Image _sliderRight, Image _right, Image _left,
		GameObject policePrefab, GameObject _parent) : base (_car, ico, score) {
		pathSearch = GameObject.Instantiate (policePrefab).GetComponent<PathSearch>();
		parent = _parent;
		sliderLeft = _sliderLeft;
		sliderRight = _sliderRight;
		right = _right;
		left = _left;
		
		// Any crash of the main car, including the ones Win and Lose trigger, sets isCrash and
		// freezes both the timer and the scale updates.
		Main.car.OnCrash += Crash;

		maxSpeed = UnityEngine.Random.Range (160f, 250f);
		coefficient = UnityEngine.Random.Range (0.8f, 1.2f);

		aX = -acceleration / maxSpeed;
		aB = acceleration;
	}

	public override void Start () {
		base.Start ();
		Debug.Log ("Pursuit");

		statusTitle = Lang.Get ("score_title_police");

		// Scale runs from 0 (win) to 1000 (loss) and starts at 400, which shows as fill 0.4 on
		// both bars.
		scale = 400;
		sliderRight.fillAmount = sliderLeft.fillAmount = scale * 0.001f;

		timer = 7f;
	}

	public override void FixedUpdate () {
		if (isGo && !isCrash) {
			// Faster driving lowers scale and a police car further ahead raises it: at speed 200
			// with the police at z = -120 the step is -0.2.
			scale -= 0.001f * Main.car.velocity;
			scale += 0.005f * (pathSearch.fixedPosition.z + 120);
			sliderRight.fillAmount = sliderLeft.fillAmount = scale * 0.001f;

			if (scale >= 1000) {
				Lose ();
			}
			if (scale <= 0) {
				Win ();
			}
		}
	}

	public override void Update () {
		if (!isCrash) {
			timer -= Time.deltaTime;

			if (!isGo) {
				// At three seconds left the chase bar's parents are shown, the police animation
				// flag is set and the police car is released; the check on pathSearch.isGo keeps
				// this to a single time.
				if (timer <= 3 && !pathSearch.isGo) {
					parent.transform.parent.gameObject.SetActive (true);
					parent.transform.parent.GetComponent<Animator> ().SetBool ("isPolice", true);
					parent.SetActive (true);
					pathSearch.isGo = true;
				}

				if (timer <= 0) {
					isGo = true;
				}
			}
		}
		score.AddResult (4, Time.deltaTime);
	}

	public override void Pause () {
		// Pausing freezes the police effect animator by setting its speed to zero, and Resume
		// restores normal speed.
		right.transform.parent.GetComponent<Animator> ().speed = 0;
	}

	public override void Resume () {
		right.transform.parent.GetComponent<Animator> ().speed = 1;
	}

	public void Finish () {
	}

	private void Crash (float velocity) {
		isCrash = true;
	}

	private void Lose () {
		statusDescription = Lang.Get ("score_description_police_lose");
		score.isPursuitWin = false;
		Main.car.Crash (null);
	}

	private void Win () {
		statusDescription = Lang.Get ("score_description_police_win");
		score.isPursuitWin = true;
		Main.car.Crash (null);
	}
}

internal class ToFinish : iMode {

	private Transform checkPoint;

	private Transform myCarIco;
	private Transform aiCarIco;

	private Transform aiCarTr;
	private PathSearch pathSearch;
	private Transform[] wheels;
	private float startPositionOnSlider = 18f;
	private float endPositionOnSlider = 351f;
	private float distanceToFinish = 12000f;
	private bool isFinish;
	private int myTop;

	private float halfPositionOnSlider;

	private bool isGo;

	Sprite icoWin;

	public ToFinish (CarController11 _car, Sprite colorIco, Sprite colorIcoWin, Score score, GameObject _checkPoint, Transform _myCarIco, Transform _aiCarIco, Sprite botAvatar) : base (
		_car, colorIco, score) {
		// The checkpoint is created under the road's Other object, with its cs_objectposition
		// turned off until StartRace enables it.
		checkPoint = GameObject.Instantiate (_checkPoint, GameObject.Find ("ROAD_SYSTEM/Other").transform).transform;
		checkPoint.GetComponent<cs_objectposition> ().enabled = false;
		checkPoint.localPosition = Vector3.forward * distanceToFinish;


		GameObject go = null;

		do {
			go = GameObject.Find ("MAIN").GetComponent<PhotonManagerGame> ().Prefabs_mCar[UnityEngine.Random.Range (0, 8)];
		} while (go == null);

		aiCarTr = GameObject.Instantiate (go).transform;
		aiCarTr.position = new Vector3 (401.5f, aiCarTr.position.y, -15);

		GameObject.Destroy (aiCarTr.GetComponent<PhotonView> ());
		mCarController2 mC = aiCarTr.GetComponent<mCarController2> ();
		wheels = mC.wheels;
		GameObject.Destroy (mC);

		PlayerInfo pi = aiCarTr.GetComponent<PlayerInfo> ();
		Debug.Log ("Set nick");
		pi.SetData (Lang.Get ("bot_name"), botAvatar, cs_main.colorToHex (UnityEngine.Random.ColorHSV ()));
		GameObject.Destroy (pi);
		pathSearch = aiCarTr.gameObject.AddComponent<PathSearch> ();
		aiCarTr.GetComponent<ColliderGS> ().ChangeType (ColliderGS.ColliderGSType.AI);

		myCarIco = _myCarIco;
		myCarIco.GetComponent<Image> ().sprite = DataTransfer.Inst.sprite;
		aiCarIco = _aiCarIco;

		icoWin = colorIcoWin;
	}

	public override void Start () {
		base.Start ();
		Main.car.isCanGo = false;
		statusTitle = Lang.Get ("score_title_toFinish");
		halfPositionOnSlider = (endPositionOnSlider - startPositionOnSlider) * 0.5f;
		// The distance is stored as its reciprocal, 1 / 12000, so IconsUpdate turns distances into
		// course fractions by multiplying.
		distanceToFinish = 1f / distanceToFinish;

		myCarIco.parent.gameObject.SetActive (true);
		myCarIco.parent.parent.gameObject.SetActive (true);

		GameObject.Find ("MAIN").GetComponent<Countdown2> ().StartTimer (7);
	}

	public override void FixedUpdate () {
		if (!isFinish) {
			// Place counting: if the bot's z passes the checkpoint first, myTop becomes 1, and the
			// player's crossing adds one more to give 2, a loss; otherwise the crossing gives 1, a
			// win.
			if (checkPoint.localPosition.z < 0) {
				myTop++;
				EndRace ();
				return;
			}

			if (myTop < 1) {
				if (aiCarTr.position.z > checkPoint.position.z) {
					myTop++;
				}
			}
		}
	}

	public override void Update () {
		IconsUpdate ();
		if (!isGo) {
			aiCarTr.position = new Vector3 (aiCarTr.position.x, aiCarTr.position.y, Mathf.Lerp (aiCarTr.position.z, 0, Time.deltaTime));
		}

		WheelUpdate ();

		score.AddResult (4, Time.deltaTime);
	}

	private void WheelUpdate () {
		for (int i = 0; i < wheels.Length; i++) {
			// Spins each wheel about its x axis by currentSpeed / (π / 2) degrees per frame, so a
			// speed of 3.14 turns it 2 degrees.
			wheels[i].Rotate (pathSearch.currentSpeed / (Mathf.PI / 2f), 0, 0);
		}
	}

	private void IconsUpdate () {
		myCarIco.localPosition = Vector3.right * ((endPositionOnSlider - startPositionOnSlider) * (1 - checkPoint.position.z * distanceToFinish) - halfPositionOnSlider);
		if (aiCarIco.localPosition.x < halfPositionOnSlider) {
			aiCarIco.localPosition = Vector3.right * ((endPositionOnSlider - startPositionOnSlider) * (1 - (checkPoint.position.z - aiCarTr.position.z) * distanceToFinish) - halfPositionOnSlider);
		}
	}

	public override void Pause () {
	}

	public override void Resume () {
		// The first Resume is what starts the race; later ones only pass through.
		if (!isGo) {
			StartRace ();
		}
	}

	public void StartRace () {
		Object.FindObjectOfType<PathSearch> ().isGo = true;
		Object.FindObjectOfType<PathSearch> ().fixedPosition = aiCarTr.position;
		checkPoint.GetComponent<cs_objectposition> ().enabled = true;
		isGo = true;
		Main.car.isCanGo = true;
	}

	private void EndRace () {
		isFinish = true;

		if (myTop == 1) {
			score.isToFinishWin = true;
			statusTitle = Lang.Get ("score_title_win");
			PrefsJSON.Set ("player", "stats", "modeRace", "" + (PrefsJSON.GetInt ("player", "stats", "modeRace") + 1));
			// A win swaps the status icon for the colorIcoWin sprite and adds one to the saved
			// modeRace count.
			statusIco = icoWin;
		} else {
			statusTitle = Lang.Get ("score_title_lose");
		}

		statusDescription = Lang.Get ("score_description_online", "" + myTop, "", "", "");

		Main.car.Crash (null);
	}


}
