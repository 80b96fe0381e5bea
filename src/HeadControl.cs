/*
 * Moves the driver's body, hand and camera in response to the car's motion. FixedUpdate smooths
 * forward and side acceleration into a body vector, derives a target field of view and advances a
 * camera shake; Update applies these to the transforms. After a crash the body is instead lifted
 * and tilted toward 45 degrees while the shake power decays. Main's pause, resume and reset events
 * pause the motion or restore the default pose.
 */
using UnityEngine;

public class HeadControl : MonoBehaviour
{
    public Transform bodyRight;
    public Transform bodyLeft;
    public Transform child;
    public Camera cameraTransformCar;
    public Transform cameraTransformOther;
    public Transform handRight;
    public CarController11 car;
    public Transform emptyCameraOnCar;
    public float mainAngle = 20;
    public float childAngle = 15;
    public float cameraAngle = 13;
    public float speed = 3;
    /// <summary>
    /// Filled in Start: index 0 is the body rotation, 1 the child rotation, 2 the camera rotation
    /// and 3 the body position. Only indices 0 and 3 are read back.
    /// </summary>
    Vector3[] defaultPosition = new Vector3[4];
    Vector3 handDefaultPosition;
    bool isCrash;
    bool isPause;
    float forCrash;
    float deltaVel;
    Transform parent;
    Vector3 body;
    Vector3 rnd;
    uint iterationCount;
    float fieldOfView;
    float elapsed;
    float i_Duration;
    private float i_Power;
    Vector3 originalPosCar;
    Vector3 originalPosOther;

    private void Awake()
    {
        Main.OnPause += Pause;
    }

    void Start()
    {
        parent = cameraTransformCar.transform.parent;

        defaultPosition[0] = bodyRight.localEulerAngles;
        defaultPosition[1] = child.localEulerAngles;
        defaultPosition[2] = cameraTransformCar.transform.localEulerAngles;
        defaultPosition[3] = bodyRight.localPosition;
        handDefaultPosition = handRight.localPosition;

        car.OnCrash += Crash;

        Main.OnResume += Resume;
        Main.OnResetPlayer += ResetPosition;
    }

    void FixedUpdate()
    {
        if (isPause) return;
        if (!isCrash)
        {
            // Braking, meaning negative acceleration, leans the body harder and faster: factor 1.3
            // with blend 0.25, against 0.7 with blend 0.07 when speeding up.
            if (car.GetAcceleration() >= 0)
                body = new Vector3(Mathf.Lerp(body.x, -car.GetAcceleration() * 0.7f, 0.07f), 0, Mathf.Lerp(body.z, car.sideAcceleration, 0.12f));
            else
                body = new Vector3(Mathf.Lerp(body.x, -car.GetAcceleration() * 1.3f, 0.25f), 0, Mathf.Lerp(body.z, car.sideAcceleration, 0.12f));

            // At velocity 0 and acceleration 0 this gives (0 + 1400) / 20 = 70; Update eases the
            // camera toward it by 2% each frame.
            fieldOfView = (car.velocity + 1400) /20 + car.GetAcceleration() * 5;

            parent.rotation = Quaternion.Lerp(parent.rotation, Quaternion.LookRotation(Vector3.forward), 0.15f);
            cameraTransformOther.localEulerAngles = new Vector3(body.x * -0.3f, 0, 0);

            // The shake continues while its duration has not elapsed or its power is still above
            // 0.02. A new random direction is drawn every third step.
            if (elapsed < i_Duration || i_Power > 0.02f)
            {
                //Reducing the shake over time
                i_Power = Mathf.Lerp(i_Power, 0, i_Duration * 0.05f);

                if (iterationCount % 3 == 0)
                {
                    rnd = Random.insideUnitSphere;
                }

                //Increasing the elapsed count and the iteration count
                elapsed += Time.fixedDeltaTime;
                iterationCount++;
            }
        }
        else
        {
            // After a crash the shake power falls toward zero by 0.1 per physics step. Update
            // scales the body's lift and tilt by this power, so the motion slows as it fades.
            i_Power = Mathf.MoveTowards(i_Power, 0, 0.1f);
        }
    }
    
    void Update()
    {
        if (isPause) return;
        if (!isCrash)
        {
            bodyRight.localEulerAngles = new Vector3(defaultPosition[0].x + body.x * 6, defaultPosition[0].y, defaultPosition[0].z + body.z * 9);
            handRight.localPosition = new Vector3(handDefaultPosition.x, handDefaultPosition.y, handDefaultPosition.z + body.x / 20) ;
            cameraTransformCar.fieldOfView = Mathf.Lerp(cameraTransformCar.fieldOfView, fieldOfView,0.02f);

            if (i_Power > 0.0001f)
            {
                parent.localEulerAngles += rnd * i_Power * 0.2f;
            }

        }
        else
        {
            bodyRight.Translate(Vector3.up * i_Power * 0.0003f);
            bodyRight.localEulerAngles = new Vector3(Mathf.LerpAngle(bodyRight.localEulerAngles.x, 45, i_Power * 0.003f), 0, 0);
        }
    }

    void UnevenUpdate()
    {

    }

    void Crash(float deltaVelocity)
    {
        deltaVel = deltaVelocity;
        isCrash = true;
    }

    void Pause()
    {
        // In online mode a pause leaves the head moving.
        if (DataTransfer.Inst.modeType != ModeType.ONLINE)
            isPause = true;
        else
            isPause = false;
    }

    void Resume()
    {
        if (DataTransfer.Inst.modeType != ModeType.ONLINE)
            isPause = false;
        else
            isPause = false;
    }

    private void OnDestroy()
    {
        Main.OnPause -= Pause;
        Main.OnResume -= Resume;
        Main.OnResetPlayer -= ResetPosition;
        car.OnCrash -= Crash;
    }

    public void ResetPosition()
    {
        // Restores only the body pose; the camera rotation, field of view and shake stay as they
        // are.
        bodyRight.localPosition = defaultPosition[3];
        bodyRight.localEulerAngles = defaultPosition[0];

        isPause = false;
        isCrash = false;
    }

    void ResetPlayer()
    {
    }

    public void Shake(float duration, float power)
    {
        elapsed = 0f;
        i_Duration = duration;
        // Power adds up across calls, while the duration and elapsed time restart. Two Shake(1, 2)
        // calls in a row add 0.1 each, giving 0.2 plus whatever power remained.
        i_Power += power * 0.05f;
    }

    public void Clear()
    {
        elapsed = 0f;
        i_Duration = 0f;
        i_Power = 0f;
    }
}
