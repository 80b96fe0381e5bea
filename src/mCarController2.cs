/*
 * Moves remote copies of other players' cars from network updates. OnPhotonSerializeView sends the
 * local Main.car's state and, when reading, stores the sender's distance, lane x and speed.
 * FixedUpdate advances the distance and eases a target, fixedPosition, toward it. Update then
 * moves the transform to that target, spins the wheels and tilts the body. deltaPositionCount
 * spreads each frame's catch-up over the fixed steps since LateUpdate last reset it.
 */
using UnityEngine;

public class mCarController2 : Photon.MonoBehaviour
{
    #region video
    private float positionX = 404;
    private float distToNextPosition = 1;
    public float newDistance;
    public bool isMe;
    private Transform tr;
    public float velocity;
    private float sideVelocity;

    private float offsetTime = 1;
    private float newPositionX;

    private bool isPrint = false;
    public float lerpTemp = 0.01f;
    private float radius = 0.5f;


    /// <summary>
    /// False until Start sees FREE mode or Main.OnResume fires.
    /// </summary>
    private bool isCanGo = false;

    public int idCar;
    private void Awake()
    {
        tr = transform;
        if (!isMe)
        {
            // The exterier's angles become the rest pose that BodyUpdate adds tilt to.
            defaultRotate = exterier.localEulerAngles;
        }
    }

    // Use this for initialization
    void Start()
    {
        velocity = 20;
        newPositionX = tr.position.x;
        oldPositionX = newPositionX;
        fixedPosition = tr.position;
        oldFixedPositionZ = fixedPosition.z;

        // Unsubscribed in OnDestroy.
        Main.OnResume += Resume;

        if (DataTransfer.Inst.multiplayerMode == MultiplayerMode.FREE)
        {
            isCanGo = true;
        }
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // These values come from Main.car, the local car, whatever car this component is on; when
        // reading, they are overwritten with the received values.
        float _newDistance = Main.car.distForCenter;
        float _velocity = Main.car.velocity;
        float _newPositionX = tr.position.x;
        float _sideVelocity = Main.car.GetSideAcceleration();

        stream.Serialize(ref _newDistance);
        stream.Serialize(ref _velocity);
        stream.Serialize(ref _newPositionX);
        stream.Serialize(ref _sideVelocity);

        if (stream.isReading)
        {
            // Adds the distance covered during transit: 0.1 s of delay at speed 30 adds 3.
            double deltaTime = PhotonNetwork.time - info.timestamp;
            newDistance = _newDistance + (isCanGo ? (float)deltaTime * _velocity : 0);
            newPositionX = _newPositionX;
            // The previous speed feeds the lerp factor and body pitch.
            oldVelocity = velocity;
            velocity = _velocity;
            sideVelocity = _sideVelocity;
        }
    }

    private float oldVelocity;

    float temp = 0;
    private Vector3 fixedPosition;
    private float deltaPositionZ;
    private float oldFixedPositionZ;
    private float targetPosition;
    private int deltaPositionCount = 1;

    private void FixedUpdate()
    {

        if (!isMe)
        {
            if (isCanGo)
            {
                newDistance += velocity * Time.fixedDeltaTime;
            }
            else if (DataTransfer.Inst.multiplayerMode != MultiplayerMode.FREE)
            {
                // Before the start in race modes, the car's z drifts toward 0.
                fixedPosition.z = Mathf.Lerp(fixedPosition.z, 0, Time.fixedDeltaTime);
            }

            // The step scales with the gap plus 0.01, so large gaps close quickly and small ones
            // still finish.
            fixedPosition.x = Mathf.MoveTowards(fixedPosition.x, newPositionX, (Mathf.Abs(fixedPosition.x - newPositionX) + 0.01f) * Time.fixedDeltaTime * tempPosX);

            targetPosition = PhotonManagerGame.center.position.z + newDistance;



            if (DataTransfer.Inst.multiplayerMode == MultiplayerMode.FREE)
            {
                // Wraps the target by distanceCycle; with 500, a target of 300 becomes -200.
                if (targetPosition < - PhotonManagerGame.distanceCycle * 0.5f)
                {
                    targetPosition += PhotonManagerGame.distanceCycle;
                }
                else if (targetPosition > PhotonManagerGame.distanceCycle * 0.5f)
                {
                    targetPosition -= PhotonManagerGame.distanceCycle;
                }
                
                // The lerp factor grows with speed change; a change of 5 gives 5 × 0.04 + 0.03 =
                // 0.23.
                fixedPosition.z = Mathf.Lerp(fixedPosition.z, targetPosition - (Main.car.velocity + velocity) * Time.fixedDeltaTime, Mathf.Abs(oldVelocity - velocity) * 0.04f + 0.03f);
            
                deltaPositionCount++;
                // Snaps straight to the target if it is more than 500 away, for example after a
                // wrap.
                if (Mathf.Abs(fixedPosition.z - targetPosition) > 500)
                {
                    fixedPosition.z = targetPosition;
                    tr.position = fixedPosition;
                }
                
            }
            else
            {
                if (isCanGo)
                {
                    fixedPosition.z = Mathf.Lerp(fixedPosition.z, PhotonManagerGame.center.position.z + newDistance - (Main.car.velocity + velocity) * Time.fixedDeltaTime, Mathf.Abs(oldVelocity - velocity) * 0.04f + 0.03f);
                }

                deltaPositionCount++;
            }

        }
    }

    public float tempDist = 1;
    public float tempPosX = 5;
    public float tempLerpRace = 0.7f;

    void Update()
    {
        if (!isMe)
        {
            positionX = Mathf.MoveTowards(tr.position.x, newPositionX, (Mathf.Abs(tr.position.x - newPositionX) + 0.01f) * Time.deltaTime * tempPosX);
            
            if (DataTransfer.Inst.multiplayerMode == MultiplayerMode.FREE)
            {
                // Divides the gap by the time of the fixed steps in this frame. With two 0.02 s
                // steps and a 0.04 s frame, the whole gap closes in one frame.
                tr.position += Vector3.forward * (fixedPosition.z - tr.position.z) / (deltaPositionCount * Time.fixedDeltaTime) * Time.deltaTime
                                + Vector3.right * (fixedPosition.x - tr.position.x) / (deltaPositionCount * Time.fixedDeltaTime) * Time.deltaTime;
            }
            else
            {
                tr.position += Vector3.forward * (fixedPosition.z - tr.position.z) / (deltaPositionCount * Time.fixedDeltaTime) * Time.deltaTime
                                + Vector3.right * (fixedPosition.x - tr.position.x) / (deltaPositionCount * Time.fixedDeltaTime) * Time.deltaTime;
            }

            WheelUpdate();
            BodyUpdate();
        }
    }

    void LateUpdate()
    {
        // Reset each frame so the next Update divides only by its own steps. Because FixedUpdate
        // only increments it from here, the divisor is never zero.
        deltaPositionCount = 1;
    }

    public Transform[] wheels;
    private void WheelUpdate()
    {
        for (int i = 0; i < wheels.Length; i++)
        {
            // Scaled by deltaTime times 50, so the spin matches a 50 Hz step at any frame rate.
            wheels[i].Rotate(velocity / (Mathf.PI * radius) * Time.deltaTime * 50, 0, 0);
        }
    }

    [SerializeField] Transform exterier;
    public Vector3 defaultRotate;

    float acceleration;
    float sideAcceleration;
    float oldPositionX;
    private void BodyUpdate()
    {
        // Pitch comes from the speed drop and is clamped to plus or minus 3 degrees.
        acceleration = Mathf.Clamp(Mathf.Lerp(acceleration, (oldVelocity - velocity) * 1.1f, 0.2f), -3, 3);
        // Roll and yaw follow the sideways movement since the last frame.
        sideAcceleration = Mathf.Lerp(sideAcceleration, oldPositionX - tr.position.x, 0.15f);

        exterier.localEulerAngles = defaultRotate  + new Vector3(acceleration , 0, sideAcceleration * -30);
        tr.localEulerAngles = new Vector3(tr.localEulerAngles.x, sideAcceleration * -40, tr.localEulerAngles.z);

        oldPositionX = tr.position.x;
    }

    private void Resume()
    {
        isCanGo = true;
    }
    #endregion

    void OnDestroy()
    {
        Main.OnResume -= Resume;
        // Only online cars are removed from MapLine, by their view ID.
        if (DataTransfer.Inst.modeType == ModeType.ONLINE)
        {
            MapLine mapLine;
            if (mapLine = FindObjectOfType<MapLine>())
            {
                mapLine.RemovePlayer(photonView.viewID);
            }
        }
    }
}
