/*
 * Turns touch buttons, device tilt or a slider-driven wheel into a steering value (horizontal) and
 * gas and brake flags. It also switches the player car between its interior and exterior cameras.
 * The chosen control scheme and camera view are stored in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlManager : MonoBehaviour
{

	public Material ls_matBrakeOff;
	public Material ls_matBrakeOn;
	public Material ls_matroadBrakeOff;
	public Material ls_matroadBrakeOn;
	enum Control
	{
		WHEEL,
		ARROWS,
		ACCELEROMETR
	}

	Control control;

	public int vertical;
	public int hor;
	public bool isBrake;
	public bool isLeft;
	public bool isRight;
	public bool isGravity;
	public float horizontal;

	public static bool isGas { get; private set; }


	public Transform controlToggles;

	public GameObject ArrowsGO;
	public GameObject AccelerometrGO;
	public GameObject WheelGO;
	public Slider sliderForWheel;
	public Transform wheelTransform;
	float positionSlider;

	bool isWheel;

	void Start()
	{
		control = (Control)PlayerPrefs.GetInt("_control");
		// The toggle children must follow the order of the Control enum, because the saved value
		// is used as the child index.
		controlToggles.GetChild((int)control).GetComponent<Toggle>().isOn = true;
		firstParentCam = Main.car.transform.Find("Interier").gameObject;
		thirdParentCam = Main.car.transform.Find("Exterier").gameObject;
		firstCam = firstParentCam.GetComponentInChildren<HeadControl>().cameraTransformCar.transform;

		// ChangeCamera from FIRST_PERSON always shows third person first. camType is then set to
		// 10 when the saved view was first person, so the next ChangeCamera wraps 11 to
		// FIRST_PERSON. Otherwise it is set to 0, so the next call gives THIRD_PERSON.
		int _camType = PlayerPrefs.GetInt("_cameraView") == 0 ? 10 : (int)CameraView.FIRST_PERSON;
		camType = CameraView.FIRST_PERSON;
		ChangeCamera();
		camType = (CameraView)_camType;
	}

	void Update()
	{
		switch (control)
		{
			case Control.ARROWS:
				horizontal = hor;
				break;
			case Control.ACCELEROMETR:
				// Tilt is scaled by 5 and is not clamped.
				horizontal = Input.acceleration.x * 5;
				break;
			case Control.WHEEL:
				if (isWheel)
				{
					// Steering is the slider's offset from where it was grabbed, clamped to [-1,
					// 1], and past the limit the anchor follows. E.g. grabbed at 0.5 and dragged
					// to 2, the value clamps to 1 and the anchor moves to 1, so sliding back to
					// 1.5 gives 0.5 at once.
					horizontal = sliderForWheel.value - positionSlider;
					if (horizontal > 1)
					{
						horizontal = 1;
						positionSlider = sliderForWheel.value - 1;
					}
					else if (horizontal < -1)
					{
						horizontal = -1;
						positionSlider = sliderForWheel.value + 1;
					}
				}
				// The wheel image turns 20 degrees per unit of steering.
				wheelTransform.localEulerAngles = Vector3.back * horizontal * 20;
				break;
		}
	}

	public void Gas(bool _isGas)
	{

		if (_isGas)
		{
			vertical = 1;
		}
		else
		{
			vertical = 0;
		}
		isGas = _isGas;

	}

	public void Brake(bool _isBrake)
	{
		if (_isBrake)
		{
			vertical = 1;
		}
		isBrake = _isBrake;
	}
	public void Left(bool _isLeft)
	{
		// Pressing one direction cancels the other. Releasing recenters the steering only when the
		// other button is not still held.
		if (_isLeft)
		{
			isLeft = true;
			isRight = false;
			hor = -1;
		}
		else
		{
			isLeft = false;
			if (!isRight)
			{
				hor = 0;
				isGravity = true;
			}
		}
	}
	public void Right(bool _isRight)
	{
		if (_isRight)
		{
			isRight = true;
			isLeft = false;
			hor = 1;
		}
		else
		{
			isRight = false;
			if (!isLeft)
			{
				hor = 0;
				isGravity = true;
			}
		}
	}

	public void ToggleArrows(bool toggle)
	{
		if (toggle)
		{
			control = Control.ARROWS;
			PlayerPrefs.SetInt("_control", (int)control);
		}
		// Only enabling a scheme saves it; disabling just hides its UI.
		ArrowsGO.SetActive(toggle);

	}

	public void ToggleAccelerometr(bool toggle)
	{
		if (toggle)
		{
			control = Control.ACCELEROMETR;
			PlayerPrefs.SetInt("_control", (int)control);
		}
		AccelerometrGO.SetActive(toggle);
	}

	public void ToggleWheel(bool toggle)
	{
		if (toggle)
		{
			control = Control.WHEEL;
			PlayerPrefs.SetInt("_control", (int)control);
		}
		WheelGO.SetActive(toggle);
	}

	public bool isIdle { get { return !isGas && !isBrake; } }

	public void UseWheel(bool _isWheel)
	{
		isWheel = _isWheel;
		// Grabbing stores the anchor; releasing recenters the steering.
		if (isWheel) positionSlider = sliderForWheel.value;
		else horizontal = 0;
	}

	#region CAMERA

	public enum CameraView
	{
		FIRST_PERSON,
		THIRD_PERSON
	}

	public Transform firstCam;
	public ThirdPersonView thirdCam;

	public CameraView camType;
	GameObject firstParentCam;
	GameObject thirdParentCam;

	public void ChangeCamera()
	{
		// Cycles by incrementing, and any value outside the two views wraps to FIRST_PERSON.
		camType += 1;
		if (camType != CameraView.FIRST_PERSON && camType != CameraView.THIRD_PERSON)
			camType = CameraView.FIRST_PERSON;
		switch (camType)
		{
			case CameraView.FIRST_PERSON:
				thirdCam.gameObject.SetActive(false);
				thirdParentCam.SetActive(false);
				firstParentCam.SetActive(true);
				break;
			case CameraView.THIRD_PERSON:
				firstParentCam.SetActive(false);
				// Before the race begins, the third-person camera starts from the first-person
				// camera's position.
				if (!thirdCam.isBeginRace) thirdCam.cameraPosition = firstCam.position;
				thirdCam.gameObject.SetActive(true);
				thirdParentCam.SetActive(true);
				break;
		}
		PlayerPrefs.SetInt("_cameraView", (int)camType);
		// Only the collider box of Main.car is adjusted for the new view.
		Main.car.GetComponent<ColliderGS>().ChangeCamera(camType);
	}

	#endregion
}
