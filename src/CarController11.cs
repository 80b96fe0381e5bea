/*
 * Runs the player car in a lane-based road game: forward speed, held in velocity, is not applied
 * to the car's transform but is handed to cs_roadsystem.Speed_road to scroll the road, while
 * steering moves the car sideways between lane bounds. FixedUpdate computes speed from gas, brake
 * and idle input through the engine, applies wheel forces, resolves contacts with tracked
 * ColliderGS objects, derives side acceleration, decays collision pushes, advances distance,
 * shifts the rigidbody's centre of mass and adds score. Update turns that state into lateral
 * position, steering-wheel rotation, clamped tilt, dashboard needles and road-roughness shake.
 * Collisions feed back through forceOther and velocity, and isCrash or isPause halts both loops.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarController11 : MonoBehaviour
{
	/// <summary>
	/// Summed from velocity times fixedDeltaTime only while isCanGo, with no unit conversion,
	/// unlike distance.
	/// </summary>
	public float distForCenter;

	/// <summary>
	/// Tracks whether brake materials are applied, so PhysicsMotion swaps materials only when
	/// braking starts or stops rather than every step.
	/// </summary>
	private bool ls_isBrake;
	private MeshRenderer[] ls_MeshRenderers;
	private MeshRenderer ls_RearLight;
	private Transform ls_shadow;

	public Engine11 engine;
	public Wheel7[] wheel;

	public Transform CoM;

	private Rigidbody rb;
	private Transform tr;
	private ControlManager control;

	/// <summary>
	/// Forward speed in km/h (distance divides it by 3.6 to get metres per second); PhysicsMotion
	/// keeps it at 15 or above, and Crash sets it to 0.
	/// </summary>
	public float velocity;
	[HideInInspector]
	float lastVelocity;

	/// <summary>
	/// Per-step speed change smoothed in PhysicsMotion; it shifts the centre of mass front to back
	/// and is passed to OnCrash when no traffic car is involved.
	/// </summary>
	float acceleration, oldAcceleration;
	public float brakeForce = 20.0f;

	//Удары об объекты
	public delegate void MethodCrash(float velocity);
	/// <summary>
	/// Raised without a null check, so a crash throws if nothing has subscribed.
	/// </summary>
	public event MethodCrash OnCrash;

	bool isCrash;
	bool isPause;
	bool isReset;

	public Score score;
	Dashboard dashboard;
	private AudioController audioController;

    //Center of mass
    private Vector3 distribution;
    /// <summary>
    /// Metres travelled, the sum of velocity / 3.6 * fixedDeltaTime over physics steps.
    /// </summary>
    public float distance;

	public HeadControl headControl;
	float factPositionX;
	GameObject objectWhenCrash;

    //Повороты
    public float sideAcceleration;
    float sideVelocity;
    float oldSideAcceleration;
    /// <summary>
    /// Set per step in TurnFixedUpdate: 1.3 while braking, 1.0 on gas, 1.1 coasting; it speeds the
    /// side-acceleration lerp and, through (2 - value), shrinks the sideways centre-of-mass shift.
    /// </summary>
    private float speedForSideAcceleration = 1;
    public float deltaSideAcceleration;

    public Transform WheelRotationMesh, WheelRotationRight, WheelRotationLeft;
    Vector3 steerwheel;

    //Для колизий с соседними машинами
    Vector3 carAngle = new Vector3();

    /// <summary>
    /// Set when any tracked collider is touched side-on in the current step, on either side; it
    /// stops the third-person yaw from following steering.
    /// </summary>
    bool isRightCollision;

    private ColliderGS myCol;

    /// <summary>
    /// ColliderGS components of Traffic and Multiplayer triggers overlapping the car; added on
    /// trigger enter, removed on exit, and dropped once the object is destroyed.
    /// </summary>
    private List<ColliderGS> otherColliders = new List<ColliderGS>();
    private bool isHitForAudio;

    //Для передачи расчетов другим объектам
    [HideInInspector]
    public float rpmPercent = 1;

    /// <summary>
    /// Collision push accumulated by AddForce: x joins the side-acceleration target and the
    /// centre-of-mass offset, z is added to velocity. OtherForceFixedUpdate keeps 30% of it per
    /// step.
    /// </summary>
    private Vector3 forceOther = new Vector3();

    /// <summary>
    /// Right and left limits for the car's x position, reset to 411 and 389 each physics step and
    /// narrowed by side contacts so the car stops at the other car's edge.
    /// </summary>
    float RL, LL;

    public bool isCanGo = true;

    //Для трясок
    private float uneven;
    private float timer;
    /// <summary>
    /// Reduced by each hit from a non-AI collider; once at or below 0, a hit larger than 5 causes a
    /// crash.
    /// </summary>
    private float healthPoint = 150;

    //Для дорожной неровности
    public Transform interier, exterier, headForRoadRoughness;
    /// <summary>
    /// Counts down at a rate proportional to speed; each time it passes 0 a new road bump starts.
    /// </summary>
    private float timerForRoadRoughness = 3;
    private float plusAngle;
    private float angleForRoadRoughness;
    // Use this for initialization
    void Awake()
	{
		// Subscribed in Awake so a pause raised before Start still reaches this car.
		Main.OnPause += Pause;
		rb = GetComponent<Rigidbody>();
		tr = transform;
	}

	void Start()
	{
		// Needs an active object named MAIN carrying ControlManager and Score; GameObject.Find
		// returns null otherwise and the lines after it throw.
		GameObject m = GameObject.Find("MAIN");
		Main.OnResume += Resume;
		Main.OnResetPlayer += ResetPlayer;
		control = m.GetComponent<ControlManager>();
		score = m.GetComponent<Score>();
		dashboard = GetComponent<Dashboard>();
		lastVelocity = 0.0f;

		//Shadow
		ls_MeshRenderers = tr.Find("Exterier/rear_flares").GetComponentsInChildren<MeshRenderer>();
		// These paths under the car must exist, or Find returns null and the calls that follow
		// fail.
		ls_shadow = tr.Find("Exterier/shadow");
		ls_RearLight = tr.Find("Exterier/shadow/rearlight_plane").GetComponent<MeshRenderer>();

		//WheelInit
		foreach (Wheel7 w in wheel)
		{
			w.Init(rb.mass);
			
		}
        // engine.Init sets engine.minSpeed, so the starting velocity must be read after it.
        engine.Init(control, GetComponent<Dashboard>());
        velocity = engine.minSpeed;

		InitWeight();
		// Default lane bounds; UpdateColliderGS restores them every physics step before applying
		// side contacts.
		RL = 411;
        LL = 389;
		myCol = GetComponent<ColliderGS>();
	}

	void Update()
	{
		if (!isCrash && !isPause)
		{
			TurnUpdate();
			DashboardUpdate();
            RoadRoughness();

			// Resets the shadow to a fixed world rotation each frame so it stays flat on the road
			// however the body tilts.
			ls_shadow.transform.rotation = Quaternion.Euler(90f, 0f, -180f);
		}

	}

	void FixedUpdate()
	{
		// Order matters: speed is settled first, contacts then adjust speed, forceOther and lane
		// bounds, turning reads the fresh forceOther, and only then is forceOther decayed; its
		// remaining z part reaches speed on the next step.
		if (!isCrash && !isPause)
		{
				PhysicsMotion();
				PhysicsWheel();
			
				UpdateColliderGS();

				TurnFixedUpdate();
				OtherForceFixedUpdate();

				MapFixedUpdate();

				PhysicsWeight();

				UpdateScore();
			
		}
	}

	void Pause()
	{
		// Offline the rigidbody is frozen; online the simulation keeps running but isCanGo blocks
		// gas and brake input. Road speed is zeroed either way.
		if(DataTransfer.Inst.modeType != ModeType.ONLINE)
		{
			isPause = true;
			rb.isKinematic = true;
		}
		else
		{
			isPause = false;
			isCanGo = false;
		}
		
		cs_roadsystem.Speed_road = 0;
	}

	void Resume()
	{
		if (DataTransfer.Inst.modeType != ModeType.ONLINE)
		{
			isPause = false;
		}
		else
		{
			isPause = false;
			isCanGo = true;
		}

		
		// Unfrozen in both modes; PauseClose restarts the engine sound if audio was set.
		rb.isKinematic = false;
		PauseClose();
	}

	void ResetPlayer()
	{
		isReset = true;
		isCanGo = true;
		isPause = false;
		isCrash = false;
		healthPoint = 150;

		velocity = engine.minSpeed;
		forceOther = Vector3.zero;
		sideAcceleration = 0;
		// 403 lies inside the default lane range 389 to 411.
		tr.position = new Vector3(403, tr.position.y, tr.position.z);

		rb.isKinematic = false;
	}

	void InitWeight()
    {
        // Both distances come from wheel[0] and are cut to 90%; a wheel at local x = 0.8 gives
        // distribution.x = 0.72.
        distribution.x = Mathf.Abs(wheel[0].transform.localPosition.x) * 0.9f;
        distribution.z = Mathf.Abs(CoM.localPosition.z - wheel[0].transform.localPosition.z) * 0.9f;
    }

    void PhysicsMotion()
    {	
		// Limit on how fast acceleration may follow the speed change; braking lowers it to 0.05 so
		// the weight shift builds gradually.
		float a = 0.2f;

		if (isCanGo)
		{
			if (ControlManager.isGas)
			{
				// GetForce can be negative; with a negative step MoveTowards moves away from
				// maxSpeed, so the car slows.
				velocity = Mathf.MoveTowards(velocity, engine.maxSpeed, engine.GetForce(velocity));
			}

			if (control.isBrake)
			{
				// Eases 1.8% of the gap per step toward 60% of minSpeed; at velocity 100 and
				// minSpeed 20 the target is 12 and velocity becomes 100 + (12 - 100) * 0.018 =
				// 98.416. The floor of 15 below stops it reaching 12.
				velocity = Mathf.Lerp(velocity, engine.minSpeed * 0.6f, 0.018f);
				engine.NoGaz(velocity);
				a = 0.05f;

				if (!ls_isBrake)
				{
					ls_isBrake = true;
					ls_RearLight.material = control.ls_matroadBrakeOn;

					foreach (MeshRenderer mr in ls_MeshRenderers)
					{
						mr.material = control.ls_matBrakeOn;
					}

				}
				
			}
			else
			{
				if (ls_isBrake)
				{
					ls_isBrake = false;
					ls_RearLight.material = control.ls_matroadBrakeOff;

					foreach (MeshRenderer mr in ls_MeshRenderers)
					{
						mr.material = control.ls_matBrakeOff;
					}
				}
			}
		}

		// Checked regardless of isCanGo, so idle slowing also runs while an online pause blocks
		// gas and brake.
		if (control.isIdle)
		{
			velocity = Mathf.MoveTowards(velocity, engine.minSpeed, engine.GetIdling(velocity));
			engine.NoGaz(velocity);
		}

		velocity += forceOther.z * 0.8f;

		// Lower bound on forward speed; collision code may drop it to 1, and this raises it back
		// on the next step.
		if (velocity < 15)
			velocity = 15;

		// acceleration follows the raw per-step change by at most a per step, so a sudden hit does
		// not jolt the centre of mass at once.
		acceleration = Mathf.MoveTowards(acceleration, velocity - lastVelocity, a);
		lastVelocity = velocity;
		oldAcceleration = acceleration;		
    }

	void PhysicsWeight()
    {
        switch (control.camType)
        {
            case ControlManager.CameraView.FIRST_PERSON:
				// Centre of mass moves opposite the side acceleration plus the collision push, and
				// backward under positive acceleration. Braking (factor 1.3) gives (2 - 1.3) = 0.7
				// of the gas-pedal sideways shift.
				rb.centerOfMass = CoM.localPosition + new Vector3(-distribution.x * sideAcceleration * (2 - speedForSideAcceleration) * 0.2f + forceOther.x, 0, -distribution.z * acceleration * 0.5f);
                break;

            case ControlManager.CameraView.THIRD_PERSON:
                // Third person uses the rate of change deltaSideAcceleration at five times the
                // first-person weighting, so the body leans on steering changes rather than steady
                // turns.
                rb.centerOfMass = CoM.localPosition + new Vector3(-distribution.x * deltaSideAcceleration * (2 - speedForSideAcceleration) * 1f + forceOther.x, 0, -distribution.z * acceleration * 0.5f);
                break;
        }
    }

    void TurnFixedUpdate()
    {
        float horizontal = control.horizontal;
		// Steering strength rises with speed to 1 at 100, then falls as 2 - a: velocity 49 gives
		// 0.7, 144 gives 1.2 then 0.8, and 400 gives 0.
		float a = Mathf.Sqrt(velocity) / 10;

		if (a > 1)
		{
			a = 2 - a;
		}

		if (control.isBrake)
			speedForSideAcceleration = 1.3f;
		else if (ControlManager.isGas)
			speedForSideAcceleration = 1.0f;
		else
			speedForSideAcceleration = 1.1f;

		// At full steering on gas the lerp rate is 0.051; with no input and the same pedal factor
		// it doubles, so the car straightens twice as fast as it turns in. Collision push raises
		// it further.
		sideAcceleration = Mathf.Lerp(sideAcceleration, (horizontal * a + forceOther.x) * DataTransfer.Inst.control, 0.051f * (2 - Mathf.Abs(horizontal)) * speedForSideAcceleration * (1 + Mathf.Abs(forceOther.x)));
        // The sum telescopes, so sideVelocity changes by exactly as much as sideAcceleration does
        // each step.
        sideVelocity += sideAcceleration - oldSideAcceleration;

		//eto dla poloshenia steerwhola
		//vlianie na tr:
		deltaSideAcceleration = Mathf.Lerp(deltaSideAcceleration, (sideAcceleration - oldSideAcceleration) * 10, 0.24f);
        oldSideAcceleration = sideAcceleration;

        switch (control.camType)
        {
            case ControlManager.CameraView.FIRST_PERSON:
				// First-person yaw is 15 times side acceleration at 40 km/h and shrinks linearly
				// with speed, reaching zero at maxSpeed + 40.
				carAngle.y = Mathf.LerpAngle(carAngle.y, sideAcceleration * 15 * (1 - (velocity - 40) / engine.maxSpeed), 0.2f);
                
				break;

            case ControlManager.CameraView.THIRD_PERSON:
                // During side contact yaw is left to TurnUpdate, which eases it back to 0.
                if(!isRightCollision)
				    carAngle.y = sideAcceleration * 10;
                break;
        }
    }

	void TurnUpdate()
	{

        // Moves sideways by sideVelocity * 0.35 per fiftieth of a second, so at 50 fps
        // Time.deltaTime * 50 is 1; x is clamped to the lane bounds while y and z follow the
        // rigidbody.
        tr.position = new Vector3(Mathf.Clamp(tr.position.x + sideVelocity * 0.35f * Time.deltaTime * 50, LL, RL), rb.position.y, rb.position.z);

        //Rotate wheel and steeringWheel
        // Steering input scaled by 60 and clamped asymmetrically to -100 and 55 degrees.
        Quaternion q = Quaternion.Lerp(WheelRotationMesh.localRotation, Quaternion.Euler(Mathf.Clamp(-deltaSideAcceleration * (40 + 20), -100, 55), 0, 0), 0.1f);

        // Front wheels and steering-wheel mesh share one rotation, eased 10% per frame toward the
        // target.
        WheelRotationLeft.localRotation = q;
		WheelRotationRight.localRotation = q;
        WheelRotationMesh.localRotation = q;

        //по наклонам
        if (tr.localEulerAngles.z < 350 && tr.localEulerAngles.z > 10)
        {
			// localEulerAngles runs 0 to 360, so values between 10 and 350 mean roll beyond 10
			// degrees either way; they are pinned to 10 or 350, that is -10. Pitch below is held
			// to 5 degrees the same way.
			carAngle.z = tr.localEulerAngles.z > 180 ? 350 : 10;
        }
        else
        {
			carAngle.z = tr.localEulerAngles.z;
        }

        if (tr.localEulerAngles.x < 355 && tr.localEulerAngles.x > 5)
        {
			carAngle.x = tr.localEulerAngles.x > 180 ? 355 : 5;
        }
        else
        {
			carAngle.x = tr.localEulerAngles.x;
        }

        switch (control.camType)
        {
            case ControlManager.CameraView.FIRST_PERSON:
                
                break;

            case ControlManager.CameraView.THIRD_PERSON:
                if (isRightCollision)
                    carAngle.y = Mathf.Lerp(carAngle.y, 0, Time.deltaTime * 10);
                break;
        }

		// Overwrites the body's rotation every frame with the limited roll and pitch and the yaw
		// computed from steering.
		tr.localEulerAngles = carAngle;
	}

	void PhysicsWheel()
    {
        for(int i=0; i<wheel.Length; i++)
        {
			// Each wheel returns a force that is applied at its position, so uneven wheel forces
			// can rotate the body.
			rb.AddForceAtPosition(wheel[i].UpdateWheel(), wheel[i].transform.position);
        }
    }

    void MapFixedUpdate()
    {
		// The road scrolls at the car's speed; the car itself is not moved forward here.
		cs_roadsystem.Speed_road = velocity;
		distance += velocity / 3.6f * Time.fixedDeltaTime;

		if (isCanGo)
		{
			distForCenter += velocity * Time.fixedDeltaTime;
		}
			
    }

    public float GetAcceleration()
    {
        return acceleration;
    }

    public float GetSideAcceleration()
    {
        // Scaled by 0.35, the same factor TurnUpdate uses for sideways movement.
        return sideAcceleration * 0.35f;
    }
	
	public void DashboardUpdate()
	{
	    // Subtracts step times currentGear from speed and divides by 1.1 * stepDef; above gear 1
	    // the result is mapped as value * 0.6 + 0.4, so 0.5 becomes 0.7.
	    rpmPercent = (velocity - engine.transmission.step * engine.transmission.currentGear) / (engine.transmission.stepDef * 1.1f);
		if (engine.transmission.currentGear > 1)
		{
			rpmPercent = rpmPercent * 0.6f + 0.4f;
		}

		dashboard.tachometer.Update(rpmPercent);
		dashboard.speedometer.Update(velocity);
	}

	void OnTriggerEnter(Collider other)
	{
		// Traffic and Multiplayer contacts are tracked the same way; EnterPlayer is called on the
		// entry just added.
		if (other.tag == "Traffic")
		{
			otherColliders.Add(other.GetComponent<ColliderGS>());
			otherColliders[otherColliders.Count - 1].EnterPlayer();
		}

		if(other.tag == "Multiplayer")
		{
			otherColliders.Add(other.GetComponent<ColliderGS>());
			otherColliders[otherColliders.Count - 1].EnterPlayer();
		}


	}

	void OnTriggerExit(Collider other)
	{
		if (other.tag == "Traffic" || other.tag == "Multiplayer")
		{
			// ExitPlayer returning true scores: slot 0 gains 1 and the traffic sound plays, so
			// audio must already be set.
			if (other.GetComponent<ColliderGS>().ExitPlayer(velocity))
			{
                score.AddResult(0, 1);
                audioController.Traffic();
			}

			otherColliders.Remove(other.GetComponent<ColliderGS>());
		}
	}

    void UpdateColliderGS()
    {
		RL = 411;
        LL = 389;

        // Reset once per step, so any side contact with a tracked collider freezes the yaw.
        isRightCollision = false;
        for (int i = 0; i < otherColliders.Count; i++)
        {
            // A destroyed object compares equal to null under Unity's overloaded operator, so its
            // entry is dropped.
            if (otherColliders[i] == null)
			{
                otherColliders.RemoveAt(i);
				continue;
			}

            float directionCol = 0;
            float dist = 0;
			if (myCol.FutureCollisionCheck(otherColliders[i], out directionCol, out dist))
			{
                // End-on contact when the other's back plus its futureSpeedY is past our front, or
                // our back is within 0.02 of its front; otherwise the contact is treated as
                // side-on.
                if (otherColliders[i].back + otherColliders[i].futureSpeedY > myCol.forward || (myCol.back > otherColliders[i].forward - 0.02f))
                {
                    // Pushes back by the speed difference, skipped for a multiplayer car unless
                    // our back is behind its front.
                    if (!otherColliders[i].isMultiPlayer || myCol.back < otherColliders[i].forward)
                        AddForce(Vector3.back * (velocity - otherColliders[i].speedForward), otherColliders[i]);

                    // Overlap distance times 50 is taken off speed; a 0.1 overlap costs 5.
                    velocity -= dist * 50;

					// isHitForAudio keeps the hit sound to one play per contact; it is cleared
					// when FutureCollisionCheck returns false for a tracked collider.
					if (!isHitForAudio)
					{
                        audioController.Hit(velocity - otherColliders[i].speedForward);
						isHitForAudio = true;
					}

					// Running into a car that is stopped or moving backwards ends the run.
					if (otherColliders[i].speedForward <= 0)
					{
						Crash(otherColliders[i].GetComponent<cs_trafficset>());
					}

					if (velocity < 1)
						velocity = 1;
				}
				else
				{
					// Positive directionCol marks the other car on the right, so the right bound
					// becomes its left edge minus half our width, keeping our centre from crossing
					// into it.
					if (directionCol > 0)
					{
						//Right
						RL = otherColliders[i].left - myCol.widthHalf;
					}
					else
					{
						//Left
						LL = otherColliders[i].right + myCol.widthHalf;
					}

                    // Pushes against our own sideways motion, plus a backward part of 2% of the
                    // speed difference.
                    AddForce(Vector3.left * sideVelocity + Vector3.back * (velocity - otherColliders[i].speedForward) * 0.02f, otherColliders[i]);
					isRightCollision = true;

					//Блок звуков
					if (otherColliders[i].isDecoration)
					{
                        // Screech strength follows speed difference and side; decoration contacts
                        // add 0.3 so they screech even at matched speed.
                        audioController.Screech((velocity - otherColliders[i].speedForward) * directionCol * 0.1f + 0.3f, (velocity - otherColliders[i].speedForward) * 0.002f);
					}
					else
					{
                        audioController.Screech((velocity - otherColliders[i].speedForward) * directionCol * 0.1f, (velocity - otherColliders[i].speedForward) * 0.002f);
					}


                    if (!isHitForAudio)
					{
                        audioController.Hit(sideAcceleration);
						isHitForAudio = true;
					}
							
				}
            }
            else
            {
				isHitForAudio = false;
            }

        }
    }

    public void AddForce(Vector3 force, ColliderGS col)
    {
        // Ignored after a crash, so a stopped car takes no further pushes or damage.
        if (!isCrash)
        {
            forceOther += force;

            if (!col.isAI)
            {
				// Damage is the sum of the absolute push components, so a push of (3, 0, -30)
				// costs 33 of the starting 150 points.
				healthPoint -= Mathf.Abs(force.z) + Mathf.Abs(force.x);
            }

            // Both conditions are needed: health used up and this single hit larger than 5.
            if (healthPoint <= 0 && force.magnitude > 5)
            {
				if (col.isMultiPlayer)
				{
					Crash();
				}
				else
				{
                    Crash(col.GetComponent<cs_trafficset>());
				}
                
            }


            switch (control.camType)
            {
                case ControlManager.CameraView.FIRST_PERSON:
                    headControl.Shake(1, forceOther.magnitude);
                    break;

                case ControlManager.CameraView.THIRD_PERSON:
                    headControl.Clear();
                    break;
            }

            // Any hit resets the score's convergence counter.
            score.ConvergenceReset();
        }
    }

    void OtherForceFixedUpdate()
    {
        // Keeps 30% per physics step: a push of 10 falls to 3, then 0.9.
        forceOther = Vector3.Lerp(forceOther, Vector3.zero, 0.7f);
    }

	/// <summary>
	/// Raises OnCrash with acceleration and opens game over, but leaves the rigidbody simulated and
	/// the road moving at the current speed.
	/// </summary>
	public void CrashOnline()
	{
        if (!isCrash)
        {
            switch (control.camType)
            {
                case ControlManager.CameraView.FIRST_PERSON:
                    OnCrash(acceleration);
                    break;

                case ControlManager.CameraView.THIRD_PERSON:
                    OnCrash(acceleration);
                    control.thirdCam.Crash(velocity);
                    break;
            }

            isCrash = true;
            cs_roadsystem.Speed_road = velocity;
            GameObject.Find("MAIN").GetComponent<Main>().OpenWindow("gameOver");

        }
    }

    public void Crash(cs_trafficset col = null)
    {
        // The isCrash guard makes calls after the first do nothing.
        if (!isCrash)
        {
            print("crash");

            switch (control.camType)
            {
                case ControlManager.CameraView.FIRST_PERSON:
					if (col != null)
					{
						// Offline, the traffic car hit is deactivated and kept in objectWhenCrash;
						// online it is left alone.
						if (DataTransfer.Inst.modeType != ModeType.ONLINE)
						{
							col.GetCommand("deactive");
						}

						// Impact passed to subscribers is the relative speed, e.g. 120 against a
						// car at 80 gives 40.
						OnCrash(velocity - col.GetVelocity());
						audioController.PlayCrash();
					}
					else
					{
                        OnCrash(acceleration);
					}
                    break;

                case ControlManager.CameraView.THIRD_PERSON:
                    if (col != null)
                    {
						if (DataTransfer.Inst.modeType != ModeType.ONLINE)
						{
							col.GetCommand("deactive");
						}

                        OnCrash(velocity - col.GetVelocity() );
						audioController.PlayCrash();
                    }
                    else
                    {
                        OnCrash(acceleration);
                    }

                    control.thirdCam.Crash(velocity);
                    break;
            }

            isCrash = true;
            // Freezes the body and stops the road, then opens the game-over window through the
            // Main component on MAIN.
            rb.isKinematic = true;
            velocity = 0;
			cs_roadsystem.Speed_road = velocity;
			GameObject.Find("MAIN").GetComponent<Main>().OpenWindow("gameOver");

			if (col != null)
			{
				if (DataTransfer.Inst.modeType != ModeType.ONLINE)
				{
					objectWhenCrash = col.gameObject;
				}

			}
        }
    }

    //Score
    void UpdateScore()
    {
        // Called from FixedUpdate, where Time.deltaTime equals fixedDeltaTime; slot 2 counts
        // seconds spent above 100 km/h.
        if (velocity > 100)
        {
            score.AddResult(2, Time.deltaTime);
        }

        //EventTwo 
        if (tr.position.x < 398)
        {
            // Slot 3 counts metres driven while x is below 398, and slot 1 counts all metres.
            score.AddResult(3, velocity / 3.6f * Time.deltaTime);
        }

        score.AddResult(1, velocity / 3.6f * Time.deltaTime);

    }

	public void PauseClose()
	{
        // audioController stays null until SetAudio runs, hence the check.
        if (audioController)
        {
            audioController.PlayEngine();
        }
	}

    public void SetAudio(AudioController AC)
    {
        audioController = AC;
        // Passes the controller on to the engine's transmission as well, then starts the engine
        // sound.
        engine.SetAudioController(AC);
        audioController.PlayEngine();
    }

    void RoadRoughness()
    {
        // Runs down by a tenth of velocity per second: at 100 km/h the 5.8 reset lasts 0.58 s.
        timerForRoadRoughness -= Time.deltaTime * velocity * 0.1f;

        if (timerForRoadRoughness < 0)
        {
            timerForRoadRoughness = 5.8f;
            // Random.Range with integer arguments excludes the upper one, giving -1 or 0; the bump
            // is scaled by (maxSpeed - velocity + 20) / maxSpeed.
            plusAngle = Random.Range(-1, 1) * ((engine.maxSpeed - velocity + 20) / engine.maxSpeed);
        }

        // The bump is a cosine in the timer times 1.2^(1.2 t - 20), about 0.093 at t = 5.8 and
        // 0.026 at t = 0, so it dies away as the timer falls.
        angleForRoadRoughness = Mathf.LerpAngle(interier.localEulerAngles.x, plusAngle * Mathf.Pow(1.2f, 1.2f * timerForRoadRoughness - 20) * Mathf.Cos(timerForRoadRoughness * 3), 0.9f);

        interier.localEulerAngles = exterier.localEulerAngles = new Vector3(angleForRoadRoughness, 0, 0);

        // Converts the 0 to 360 angle to a signed value and lifts the head 0.05 units per degree.
        headForRoadRoughness.localPosition = new Vector3(0, 0.05f * (angleForRoadRoughness > 180 ? angleForRoadRoughness - 360 : angleForRoadRoughness), 0);
    }

    public ColliderGS GetColGS()
    {
        return myCol;
    }
}
