/*
 * Moves this object down the road along a path through gaps in nearby traffic. Each physics step,
 * SearchWay builds a graph and finds the shortest route. The graph has vertex 0 at this object,
 * four corners for each nearby PathTraffic, and a goal vertex distanceForCheck ahead. FixedUpdate
 * then eases currentSpeed toward the next waypoint's target speed and advances fixedPosition.
 * Update slides the transform toward fixedPosition, and LateUpdate resets the step counter. If no
 * route exists, the object brakes for 0.1 s of real time. Nothing moves until isGo is set, or
 * while paused.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathSearch : MonoBehaviour
{
    public float maxSideSpeed = 4;
    public float currentSpeed = 20;
    public float brakeForce = 0.02f;
    public float accelerationForce = 0.002f;

	/// <summary>
	/// This value is static and shared by every instance, and Vertex.targetSpeed is clamped to it.
	/// </summary>
	public static float maxSpeed = 180;

    private float targetSpeed;
    public float tempDeltaSpeed;

    public bool isFollowMe;
    public Transform endPosition;

    public List<PathTraffic> traffics = new List<PathTraffic>();
    List<Vertex> vertices = new List<Vertex>();

    /// <summary>
    /// The goal vertex sits 150 ahead, and traffic counts only when it is between 5 behind and 110
    /// ahead.
    /// </summary>
    float distanceForCheck = 150;

    Transform tr;

    bool isBrake;
    float timeBrake;

    [HideInInspector] public Vector3 fixedPosition;
    /// <summary>
    /// sumSpeed is a ring buffer of 25 car-velocity samples. In follow mode the slot read before it
    /// is overwritten holds the velocity from 25 physics steps earlier.
    /// </summary>
    float[] sumSpeed = new float[25];

    bool isPause;

    int verticesCount = 0;
    float axis;

    /// <summary>
    /// This counts physics steps since the last LateUpdate, plus one, and Update divides by it.
    /// </summary>
    int deltaPositionCount = 1;
    float followSpeed;
    int iterSumSpeed = 0;

    Vertex nextVertex;

    [HideInInspector] public bool isGo = false;

	private void Awake()
	{
		Main.OnPause += Pause;
	}

	private void Start()
    {
        tr = transform;

        // 40 vertices are allocated up front, SearchWay reuses them through SetInfo, and it grows
        // the list if needed.
        for (int i = 0; i < 40; i++)
            vertices.Add(new Vertex());

        targetSpeed = maxSpeed;
        fixedPosition = tr.position;

        if (isFollowMe) endPosition = Main.car.transform;

        Main.OnResume += Resume;
    }

    public void AddTraffic(PathTraffic traffic)
    {
        traffics.Add(traffic);
    }

    public void RemoveTraffic(PathTraffic traffic)
    {
        traffics.Remove(traffic);
    }

    private void FixedUpdate()
    {
        if (!isPause && isGo)
        {
            if (!isBrake)
            {
                SearchWay();

                if (!isFollowMe)
                {
                    if (nextVertex.targetSpeed > currentSpeed)
                    {
                        // The target is scaled by (1 - z*0.001) and the rate by (1 + |z|*0.002).
                        // For z = 100 that gives 90% of the target at rate 0.0024. TO_FINISH uses
                        // the plain target at 0.9 times the rate.
                        if (DataTransfer.Inst.modeType != ModeType.TO_FINISH)
                            currentSpeed = Mathf.Lerp(currentSpeed, nextVertex.targetSpeed * (1f - fixedPosition.z * 0.001f), (accelerationForce * (1 + Mathf.Abs(fixedPosition.z) * 0.002f)));
                        else
                            currentSpeed = Mathf.Lerp(currentSpeed, nextVertex.targetSpeed, (accelerationForce * 0.9f));
                    }
                    else
                        currentSpeed = Mathf.Lerp(currentSpeed, nextVertex.targetSpeed, brakeForce);
                }
                else
                {
                    // tempDeltaSpeed is the speed that following the path alone would give.
                    tempDeltaSpeed = Mathf.Lerp(currentSpeed, nextVertex.targetSpeed * (1f - fixedPosition.z * 0.001f), (accelerationForce * (1 + Mathf.Abs(fixedPosition.z) * 0.002f)));

                    if (fixedPosition.z > -80)
                    {
                        // The delayed car velocity is scaled by 1 - (z-20)*0.1: equal at z = 20,
                        // zero at z = 30, double at z = 10. Slowing down uses a rate factor of
                        // 1+|z| instead of 1+|z|*0.002, so it reacts much harder.
                        if (currentSpeed < sumSpeed[iterSumSpeed] * (1f - (fixedPosition.z - 20f) * 0.1f))
                            followSpeed = Mathf.Lerp(currentSpeed, sumSpeed[iterSumSpeed] * (1f - (fixedPosition.z - 20f) * 0.1f), (accelerationForce * (1 + Mathf.Abs(fixedPosition.z) * 0.002f)));
                        else followSpeed = Mathf.Lerp(currentSpeed, sumSpeed[iterSumSpeed] * (1f - (fixedPosition.z - 20f) * 0.1f), (accelerationForce * (1 + Mathf.Abs(fixedPosition.z) * 1f)));

                        // The lower of the two candidates wins, but it may not fall below one
                        // braking step toward 10.
                        if (followSpeed < tempDeltaSpeed)
                        {
                            if (followSpeed > Mathf.Lerp(currentSpeed, 10, brakeForce))
                                currentSpeed = followSpeed;
                            else currentSpeed = Mathf.Lerp(currentSpeed, 10, brakeForce);
                        }
                        else
                            currentSpeed = tempDeltaSpeed;
                    }
                    else
                    {
                        if (nextVertex.targetSpeed > currentSpeed)
                            currentSpeed = tempDeltaSpeed;
                        else currentSpeed = Mathf.Lerp(currentSpeed, nextVertex.targetSpeed, brakeForce);
                    }
                    // The sample is written after it is read, so the buffer keeps a fixed 25-step
                    // delay.
                    sumSpeed[iterSumSpeed] = Main.car.velocity;
                    iterSumSpeed = (iterSumSpeed + 1) % sumSpeed.Length;
                }
            }
            else
            {
                Brake();
                // Brake clears the flag after 0.1 s, and meanwhile speed eases toward 8.
                currentSpeed = Mathf.Lerp(currentSpeed, 8, brakeForce);
            }

            // Lateral motion is the x/z slope to the next waypoint times currentSpeed * 0.02. In
            // follow mode, when the waypoint is the goal vertex, it is multiplied by 7 so the
            // object closes in faster.
            fixedPosition.x += currentSpeed * 0.02f * (nextVertex.GetPositionForWay.x - fixedPosition.x) / (nextVertex.GetPositionForWay.z - fixedPosition.z) * (isFollowMe && nextVertex.position3 == vertices[verticesCount - 1].position3 ? 7 : 1);
            // Forward motion is currentSpeed minus cs_roadsystem.speed_road_fixedUpdate, both
            // projected on tr.forward.z.
            fixedPosition.z += (currentSpeed - tr.forward.z * cs_roadsystem.speed_road_fixedUpdate) * Time.fixedDeltaTime * tr.forward.z;

            deltaPositionCount++;
        }
    }

    private void Update()
    {
        if (!isPause && isGo)
        {
            // Each frame covers deltaTime over the accumulated fixed time of the gap to
            // fixedPosition. It also shifts z by half the speed difference from the car.
            tr.position += (fixedPosition - tr.position) / (deltaPositionCount * Time.fixedDeltaTime) * 
                    (Time.deltaTime) - new Vector3(0, 0, (Main.car.velocity - currentSpeed) * 0.5f) * Time.deltaTime;
        }
    }

	private void LateUpdate()
	{
        // Resetting here makes the next frame's count start from the physics steps that follow it.
        deltaPositionCount = 1;
	}

	private void SearchWay()
    {
        verticesCount = 0;

        // The start vertex has length 0 so relaxation begins from it. Index -1 means it has no
        // traffic box.
        vertices[verticesCount++].SetInfo(tr.position, -1, 0, 0, true, 0);

        // Traffic is sorted by z on every search, so vertex parrentTraffic indices and IsInTraffic
        // refer to this sorted order.
        traffics.Sort((PathTraffic t1, PathTraffic t2) =>
        {
            return t1.GetZ().CompareTo(t2.GetZ());
        });

        for (int i = 0; i < traffics.Count; i++)
        {
            if (traffics[i].GetZ() - tr.position.z < distanceForCheck - 40 && traffics[i].GetZ() - tr.position.z > -5)
            {
                // isChecked marks the traffic in range, and only those boxes are tested as
                // obstacles below.
                traffics[i].isChecked = true;
                for (int j = 0; j < 4; j++)
                {
                    if (verticesCount >= vertices.Count)
                    {
                        vertices.Add(new Vertex());
                    }

                    // The indexer is evaluated before the arguments, so number gets the
                    // incremented count, one more than the vertex's own index. The corner index j
                    // becomes indexSide.
                    vertices[verticesCount++].SetInfo(traffics[i].GetVertex(j), i, verticesCount, j, traffics[i].pos_forward);
                }
            }
            else
            {
                traffics[i].isChecked = false;
            }
        }

        if (verticesCount >= vertices.Count)
        {
            vertices.Add(new Vertex());
        }

        // The goal gets indexSide 10, so it has no corner offset, and length 9999, so any route
        // found is shorter. Its x is clamped to 401–408 in follow mode and fixed at 406 otherwise.
        if (isFollowMe)
            vertices[verticesCount++].SetInfo(new Vector3(Mathf.Clamp(endPosition.position.x, 401f, 408f), 0, tr.position.z + distanceForCheck), -1, verticesCount, 10, true, 9999);
        else
            vertices[verticesCount++].SetInfo(new Vector3(406, 0, tr.position.z + distanceForCheck), -1, verticesCount, 10, true, 9999);

        for (int i = 0; i < verticesCount; i++)
        {
            // Each vertex is expanded once, in list order, and only if it is the start or has
            // already been reached.
            if (!(i == 0 || (vertices[i].cameFrom != null)))
                continue;

            for (int j = 0; j < verticesCount; j++)
            {
                // An edge needs j inside x 392–409, ahead of i, not past the goal, and steep
                // enough. With maxSideSpeed 4 and dx = 2, dy must exceed 10 beside forward traffic
                // or 30 otherwise. A dx of 0 always passes.
                if (i != j && vertices[j].x > 392 && vertices[j].x < 409 &&
                    vertices[i].y > vertices[0].y - 0.2f &&
                    vertices[j].y < vertices[verticesCount - 1].y + 0.1f &&
                    vertices[j].y > vertices[i].y &&
                    (vertices[j].y - vertices[i].y) * maxSideSpeed / Mathf.Abs(vertices[j].x - vertices[i].x) > (vertices[j].pos_forward ? 20 : 60))
                {
                    // From the start, the edge is accepted whenever the start is not inside j's
                    // box.
                    if (i == 0 && !IsInTraffic(vertices[j].parrentTraffic, vertices[i].position3))
                        vertices[j].SetLengthFromStart(vertices[i], j == verticesCount - 1);
                    else if (IsInTraffic(vertices[j].parrentTraffic, vertices[j].position3 + (vertices[i].position3 - vertices[j].position3).normalized * 0.2f))
                    {
                        if (IsInTraffic(vertices[i].parrentTraffic, vertices[i].position3 + (vertices[j].position3 - vertices[i].position3).normalized * 0.2f))
                        {
                            axis = 0;

                            for (int k = 0; k < traffics.Count; k++)
                            {
                                if (!traffics[k].isChecked) continue;

                                // The value -999 marks the edge as blocked. It is also blocked
                                // when vertex i lies inside any other checked box.
                                if (vertices[i].parrentTraffic != k && !IsInTraffic(k, vertices[i].position3))
                                {
                                    axis = -999;
                                    break;
                                }

                                if (vertices[j].position3.z > traffics[k].GetVertex(1).z)
                                {
                                    if (traffics[k].GetVertex(1).z > vertices[i].position3.z)
                                    {
                                        // This is the x where segment i→j crosses the box's bottom
                                        // z. The edge is blocked if that x falls between the
                                        // corner 1 and corner 0 x values.
                                        axis = -((vertices[j].x - vertices[i].x) * traffics[k].GetVertex(1).z + (vertices[i].x * vertices[j].y - vertices[j].x * vertices[i].y)) / (vertices[i].y - vertices[j].y);
                                        if (axis > traffics[k].GetVertex(1).x)
                                        {
                                            if (axis < traffics[k].GetVertex(0).x)
                                            {
                                                axis = -999;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (vertices[j].position3.x < traffics[k].GetVertex(0).x)
                                {
                                    if (traffics[k].GetVertex(0).x < vertices[i].position3.x)
                                    {
                                        // This is the z where the segment crosses the box's +x
                                        // side, at corner 0's x. The edge is blocked if that z is
                                        // between the bottom and top.
                                        axis = -((vertices[i].y - vertices[j].y) * traffics[k].GetVertex(0).x + (vertices[i].x * vertices[j].y - vertices[j].x * vertices[i].y)) / (vertices[j].x - vertices[i].x);
                                        if (axis > traffics[k].GetVertex(0).z)
                                        {
                                            if (axis < traffics[k].GetVertex(2).z)
                                            {
                                                axis = -999;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (vertices[j].position3.x > traffics[k].GetVertex(1).x)
                                {
                                    if (traffics[k].GetVertex(1).x > vertices[i].position3.x)
                                    {
                                        // The same test is done for the box's −x side, at corner
                                        // 1's x.
                                        axis = -((vertices[i].y - vertices[j].y) * traffics[k].GetVertex(1).x + (vertices[i].x * vertices[j].y - vertices[j].x * vertices[i].y)) / (vertices[j].x - vertices[i].x);
                                        if (axis > traffics[k].GetVertex(1).z)
                                        {
                                            if (axis < traffics[k].GetVertex(3).z)
                                            {
                                                axis = -999;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (axis != -999f)
                                vertices[j].SetLengthFromStart(vertices[i], j == verticesCount - 1);
                        }
                    }
                }
            }
        }

        int steps = 0;
        // Walking back from the goal, up to 80 steps, links each predecessor forward, so
        // vertices[0].cameTo becomes the first waypoint.
        Vertex last = vertices[verticesCount - 1];

        for (Vertex temp = last; temp.cameFrom != null && steps < 80; temp = temp.cameFrom)
        {
            steps++;
            temp.cameFrom.cameTo = temp;
        }

        // If the goal was never reached, the object brakes and heads straight for the goal vertex.
        if (vertices[0].cameTo == null)
        {
            isBrake = true;
            timeBrake = Time.realtimeSinceStartup;
            nextVertex = vertices[verticesCount - 1];
        }
        else nextVertex = vertices[0].cameTo;

    }

    void Brake()
    {
        if (Time.realtimeSinceStartup - timeBrake > 0.1f)
            isBrake = false;
    }

    bool IsInTraffic(int indexTraffic, Vector3 pos)
    {
        // This returns true for a negative index, or when pos is not strictly inside the box
        // spanned by corners 1 and 0 in x and corners 0 and 2 in z.
        return !(indexTraffic >= 0 && pos.x > traffics[indexTraffic].GetVertex(1).x && pos.x < traffics[indexTraffic].GetVertex(0).x &&
        pos.z > traffics[indexTraffic].GetVertex(0).z && pos.z < traffics[indexTraffic].GetVertex(2).z);
    }

	public void Pause()
	{
		isPause = true;
	}

	public void Resume()
	{
		isPause = false;
	}
}
