/*
 * Moves one AI traffic car along the road. FixedUpdate advances a target position, fixedPosition,
 * from the car's speed and the road's scroll speed and runs the state machine. Update eases the
 * transform toward that target, and LateUpdate resets the step count used for the easing. On every
 * other physics step a forward raycast makes the car brake, match traffic ahead and, offline, ask
 * that car to change lane, which it does only once side raycasts find room. Offline, cars that
 * leave the z range are destroyed; online, positions wrap around a cycle of distanceCycle centred
 * on PhotonManagerGame.center.
 */
using UnityEngine;
using SimpleJSON;

public class cs_trafficset : MonoBehaviour
{
    public enum State { Drive, Brake, ChangePosition, Acceleration }

    public float Speed;
    public float SideSpeed;

    /// <summary>
    /// Upper z limit, taken from cs_roadsystem.maxz, beyond which an offline car is destroyed.
    /// </summary>
    float posmaxz;
    public float NormSpeed;

    public float CarLenght;
    public Vector3 CarCenter;
    public float ForwardDistance;
    public GameObject ForwardGO;
    /// <summary>
    /// Sign of travel: GetVelocity and GetSideVelocity negate when this is false. It also picks
    /// PointRight or PointLeft as the lane targets.
    /// </summary>
    public bool pos_Forward;
    /// <summary>
    /// Current lane, 1 or 2, flipped when a lane change finishes.
    /// </summary>
    public int pos_number;
    public float pos_posx;
    /// <summary>
    /// In ChangePosition this becomes true once a free side and a target x are found, and Drive
    /// clears it.
    /// </summary>
    bool action;
    public State Status;
    public float timerchange;
    Animator anim;
    public cs_roadsystem csRoadSystem;

    bool isMP;

    public Vector3 fixedPosition;
    Transform tr;
    public int prefabId = -1;
    /// <summary>
    /// Toggled on every active physics step, so Distance raycasts only every other step.
    /// </summary>
    bool wait = true;
    public bool isActive = true;
    /// <summary>
    /// Set for online races with a multiplayer mode, where it widens the forward wrap bound until
    /// the first wrap clears it.
    /// </summary>
    private bool isStartOfRace;

    void Awake()
    {
        tr = transform;

        if (DataTransfer.Inst.modeType == ModeType.ONLINE)
        {
            isMP = true;
            if (DataTransfer.Inst.multiplayerMode != MultiplayerMode.null_value)
            {
                isStartOfRace = true;
            }
        }
    }

    void Start()
    {
        GameMode.OnChangePositionCenter += OnChangedPosCenter;
        if (Speed == 0)
        {
            // The int overload of Random.Range gives 18 to 31.
            Speed = Random.Range(18, 32);
        }

        csRoadSystem = GameObject.Find("ROAD_SYSTEM").GetComponent<cs_roadsystem>();
        anim = GetComponent<Animator>();
        pos_posx = tr.position.x;
        NormSpeed = Speed;
        posmaxz = cs_roadsystem.maxz;
        CarCenter = GetComponent<BoxCollider>().center;
        CarLenght = GetComponent<BoxCollider>().size.z;
        Main.OnPause += Pause;
        Main.OnResume += Resume;
        fixedPosition = tr.position;
    }

    Vector3 deltaPosition = Vector3.zero;
    /// <summary>
    /// Starts at 1 after each LateUpdate and grows by one per moving physics step; Update divides
    /// by it.
    /// </summary>
    int deltaPositionCount = 1;

    /// <summary>
    /// Position relative to the centre on the wrapped track. Outside race start, the setter wraps
    /// center + value into ±distanceCycle/2 by one cycle. For example, cycle 1000, center 400 and
    /// value 200 give 600, which is stored as −400.
    /// </summary>
    public float distance
    {
        get{return fixedPosition.z - PhotonManagerGame.center.position.z;}
        set
        {
            if (!isStartOfRace)
            {
                if (PhotonManagerGame.center.position.z + value > PhotonManagerGame.distanceCycle * 0.5f)
                {
                    fixedPosition.z = PhotonManagerGame.center.position.z + value - PhotonManagerGame.distanceCycle;
                }
                else if (PhotonManagerGame.center.position.z + value < -PhotonManagerGame.distanceCycle * 0.5f)
                {
                    fixedPosition.z = PhotonManagerGame.center.position.z + value + PhotonManagerGame.distanceCycle;
                }
                else
                {
                    fixedPosition.z = PhotonManagerGame.center.position.z + value;
                }
            }
            else
            {
                if (pos_Forward)
                {
                    isStartOfRace = false;
                    fixedPosition.z = PhotonManagerGame.center.position.z + value - PhotonManagerGame.distanceCycle;
                }

                if (PhotonManagerGame.center.position.z + value < -PhotonManagerGame.distanceCycle * 0.5f)
                {
                    isStartOfRace = false;
                    fixedPosition.z = PhotonManagerGame.center.position.z + value + PhotonManagerGame.distanceCycle;
                }
                // This overrides both branches above, so at race start z is the plain sum and
                // those branches only clear isStartOfRace.
                fixedPosition.z = PhotonManagerGame.center.position.z + value;
            }
        }
    }

    public float positionFixed()
    {
        return fixedPosition.z;
    }

    void FixedUpdate()
    {
        if (isActive)
        {
            switch (Status)
            {
                case State.Drive:
                    action = false;
                    // Facing +z, z changes by (Speed − road speed)·dt; facing −z, it changes by
                    // −(Speed + road speed)·dt. With Speed 25, road speed 30 and dt 0.02, a car
                    // moving with traffic drifts back 0.1 while an oncoming one closes 1.1.
                    fixedPosition += (Vector3.forward * Speed - tr.forward * cs_roadsystem.speed_road_fixedUpdate) * Time.fixedDeltaTime * tr.forward.z;
                    deltaPositionCount++;
                    if(!wait)
                    {
                        Distance();
                    }
                    break;

                case State.Brake:
                    fixedPosition += (Vector3.forward * Speed - tr.forward * cs_roadsystem.speed_road_fixedUpdate) * Time.fixedDeltaTime * tr.forward.z;
                    deltaPositionCount++;
                    if(!wait)
                    {
                        Distance();
                    }
                    break;

                case State.ChangePosition:
                    fixedPosition += (Vector3.forward * Speed - tr.forward * cs_roadsystem.speed_road_fixedUpdate) * Time.fixedDeltaTime * tr.forward.z;
                    deltaPositionCount++;
                    // Turn is −1 when leaving lane 2 and +1 when leaving lane 1.
                    if (pos_number == 2)
                    {
                        anim.SetInteger("Turn", -1);
                    }
                    else
                    {
                        anim.SetInteger("Turn", 1);
                    }
                    // Until room is found, the sides are rechecked every 3 seconds of physics
                    // time.
                    if (!action)
                    {
                        timerchange += Time.fixedDeltaTime;
                        if (timerchange > 3f)
                        {
                            isSideBlocked();
                            timerchange = 0;
                        }
                    }
                    else
                    {
                        if (fixedPosition.x != pos_posx)
                        {
                            // The sideways step is Speed·dt/10, for example 25 · 0.02 / 10 = 0.05
                            // per step. MoveTowards lands exactly on the target, so the equality
                            // test ends the move.
                            SideSpeed = (Speed * Time.fixedDeltaTime / 10f);
                            Vector3 pos_v = fixedPosition;
                            pos_v.x = pos_posx;
                            fixedPosition = Vector3.MoveTowards(fixedPosition, pos_v, SideSpeed);
                        }
                        else
                        {
                            if (pos_number == 2)
                            {
                                pos_number = 1;
                            }
                            else
                            {
                                pos_number = 2;
                            }
                            SideSpeed = 0f;
                            Status = State.Drive;
                            action = true;
                            anim.SetInteger("Turn", 0);
                            pos_posx = 0;
                        }
                    }
                    break;

                case State.Acceleration:
                    // Speed is reset to 1.25 × NormSpeed on every step this state lasts.
                    Speed = NormSpeed * 1.25f;
                    if(!wait)
                    {
                        Distance();
                    }
                    fixedPosition += (Vector3.forward * Speed - tr.forward * cs_roadsystem.speed_road_fixedUpdate) * Time.fixedDeltaTime * tr.forward.z;
                    deltaPositionCount++;
                    break;
            }

            if(DataTransfer.Inst.modeType != ModeType.ONLINE)
            {
                if (tr.position.z < -200f || tr.position.z > posmaxz)
                {
                    // Destroy takes effect at the end of the frame, so the rest of this step still
                    // runs.
                    Destroy(gameObject);
                    csRoadSystem.trafficcount--;
                }
            }
            else
            {
                if (!isStartOfRace)
                {
                    // Snapping the transform together with fixedPosition keeps Update from easing
                    // the car across the whole track.
                    if (fixedPosition.z > PhotonManagerGame.distanceCycle * 0.5f)
                    {
                        fixedPosition.z -= PhotonManagerGame.distanceCycle;
                        tr.position = new Vector3(tr.position.x, tr.position.y, fixedPosition.z);
                    }
                    else if (fixedPosition.z < -PhotonManagerGame.distanceCycle * 0.5f)
                    {
                        fixedPosition.z += PhotonManagerGame.distanceCycle;
                        tr.position = new Vector3(tr.position.x, tr.position.y, fixedPosition.z);
                    }
                }
                else
                {
                    // At race start the forward bound is 1.5 cycles and two cycles are removed, so
                    // with cycle 1000 a z of 1600 becomes −400.
                    if (fixedPosition.z > PhotonManagerGame.distanceCycle * 1.5f)
                    {
                        isStartOfRace = false;
                        fixedPosition.z -= PhotonManagerGame.distanceCycle * 2f;
                        tr.position = new Vector3(tr.position.x, tr.position.y, fixedPosition.z);
                    }
                    if (fixedPosition.z < -PhotonManagerGame.distanceCycle * 0.5f)
                    {
                        isStartOfRace = false;
                        fixedPosition.z += PhotonManagerGame.distanceCycle;
                        tr.position = new Vector3(tr.position.x, tr.position.y, fixedPosition.z);
                    }
                }
            }

            wait = !wait;
        }
    }

    void Update()
    {
        if (isActive)
        {
            // Eases toward fixedPosition at the rate that would close the gap over the counted
            // steps, then subtracts half of the player's velocity minus this car's. For example, a
            // gap of 0.1 over a count of 2 steps of 0.02 s gives 2.5 units/s, or 0.04 in a 0.016 s
            // frame.
            tr.position += (fixedPosition - tr.position) / (deltaPositionCount * Time.fixedDeltaTime) * Time.deltaTime - new Vector3(0, 0, (Main.car.velocity - GetVelocity()) / 2f) * Time.deltaTime;
        }
    }

    void LateUpdate()
    {
        if (isActive)
        {
            deltaPositionCount = 1;
        }
    }

    public bool isSideBlocked()
    {
        int nextnumber;
        Vector3 v1;
        Vector3 v2;
        if (pos_number == 1)
        {
            
            nextnumber = 2;
            // The probe points sit 4.5 units to the side, 1.5 high, and 1.5 car lengths behind and
            // ahead of the collider centre. They are on the right for lane 1 to 2 and on the left
            // otherwise, mirrored by tr.right.x.
            v1 = new Vector3(4.5f * tr.right.x, 1.5f, CarCenter.z - (CarLenght * 1.5f) * tr.forward.z);
            v2 = new Vector3(4.5f * tr.right.x, 1.5f, CarCenter.z + (CarLenght * 1.5f) * tr.forward.z);
        }
        else
        {
            
            nextnumber = 1;
            v1 = new Vector3(- 4.5f * tr.right.x, 1.5f, CarCenter.z - (CarLenght * 1.5f) * tr.forward.z);
            v2 = new Vector3(- 4.5f * tr.right.x, 1.5f, CarCenter.z + (CarLenght * 1.5f) * tr.forward.z);
        } 
        // The rear ray casts forward and the front ray backward, each up to 4 car lengths, and any
        // hit blocks the change. With a car length of 4, they start 6 behind and 6 ahead and each
        // reach 16.
        if (Physics.Raycast(v1 + tr.position, tr.forward * (CarLenght * 2) * 1.5f, (CarLenght * 2 * 2)) || Physics.Raycast(v2 + tr.position, -tr.forward * (CarLenght*2) * 1.5f, (CarLenght * 2 * 2)))
        {
            return true;
        }
        // The target x is read from scene object Points/PointRight or Points/PointLeft, using the
        // child named after the next lane number.
        pos_posx = GameObject.Find("Points/" + (pos_Forward ? "PointRight" : "PointLeft") + "/" + nextnumber).transform.position.x;
        action = true;
        return false;
    }
    public void Distance()
    {
        ForwardDistance = -1;
        RaycastHit hit; 
        // A 45-unit ray is cast from one unit above the pivot. A hit only acts while driving or
        // accelerating, so in Brake a hit simply keeps the car braking.
        if (Physics.Raycast(tr.position + Vector3.up, tr.forward, out hit, 45f))
        {
            if (Status == State.Drive || Status == State.Acceleration)
            {
                ForwardDistance = hit.distance;
                ForwardGO = hit.transform.gameObject;
                GiveCommand(ForwardGO);
                if (ForwardGO.tag == "Traffic")
                {
                    // The car follows traffic ahead at 96% of its speed, and Brake keeps that
                    // speed until the ray clears.
                    Speed = ForwardGO.GetComponent<cs_trafficset>().Speed * 0.96f;
                }
                // A player ahead does not trigger braking.
                if(ForwardGO.tag != "Player")
                {
                    Status = State.Brake;
                    anim.SetBool("Stop", true);
                }
            }
        }
        else
        {
            if (Status == State.Brake)
            {
                Speed = NormSpeed;
                Status = State.Drive;
                anim.SetBool("Stop", false);
            }
        } 
    }

    public void GetCommand(string command)
    {
        switch (command)
        {
            case "changeposition":
                // Lane-change commands are ignored in multiplayer.
                if (!isMP)
                {
                    Status = State.ChangePosition;
                } break;
            case "active":
                isActive = true;
                break;
            case "deactive":
                isActive = false;
                break;
        }
    }

    public void Pause()
    {
        // When online, pausing leaves the traffic moving.
        if(DataTransfer.Inst.modeType != ModeType.ONLINE)
        {
            GetCommand("deactive");
        }
    }

    public void Resume()
    {
        GetCommand("active");
    }

    public void GiveCommand(GameObject go)
    {
        if(go.tag == "Traffic" && !isMP)
        {
            go.GetComponent<cs_trafficset>().GetCommand("changeposition");
        }
    }

    public float GetVelocity()
    {
        return (pos_Forward ? 1 : -1 ) * Speed;
    }

    public float GetSideVelocity()
    {
        return (pos_Forward ? 1 : -1) * SideSpeed;
    }

    void OnChangedPosCenter()
    {

    }

    void OnDestroy()
    {
        // The events are static, so unsubscribing stops them from calling a destroyed car.
        GameMode.OnChangePositionCenter -= OnChangedPosCenter;
        Main.OnPause -= Pause;
        Main.OnResume -= Resume;
    }
}
