/*
 * Graph node for PathSearch's shortest-path search, in the road plane, where y holds world z.
 * SetInfo resets a node for reuse. SetLengthFromStart relaxes an edge, keeping the shorter
 * distance and its predecessor and deriving a target speed from the edge slope. PathSearch then
 * walks cameFrom back from the goal to fill cameTo.
 */
using System.Collections.Generic;
using UnityEngine;

public class Vertex
{
    public bool pos_forward = true;

    public int number = 0;
    /// <summary>
    /// This is an index into PathSearch's sorted traffic list, or −1 for the start and goal.
    /// </summary>
    public int parrentTraffic = 0;

    public float y = 0;
    public float x { get; set; }
    public float lengthFromStart { get; private set; }

    public Vertex cameFrom = null;
    public Vertex cameTo = null;
    public List<Vertex> neighbors = new List<Vertex>();

    public float lengthToEnd = 0;

    float targSpeed = 0;

    /// <summary>
    /// Values 0–3 pick a corner offset in GetPositionForWay, and any other value uses none.
    /// </summary>
    int indexSide = 0;
    float cornerOffset = 0.02f;

    public Vertex()
    {
    }

    public Vertex(Vector3 position, int indexTraffic, int index, int _indexSide, bool posForward = true, float startLength = 2000)
    {
        SetInfo(position, indexTraffic, index, _indexSide, posForward, startLength);
    }

    public float targetSpeed
    {
        get
        {
            return targSpeed;
        }
        set
        {
            // Values above PathSearch.maxSpeed are clamped, including the infinity that an edge
            // with dx = 0 produces.
            if (value > PathSearch.maxSpeed)
                targSpeed = PathSearch.maxSpeed;
            else
                targSpeed = value;
        }
    }
    public float fullLength
    {
        get
        {
            return lengthFromStart + lengthToEnd;
        }
    }

    public void SetLengthFromStart(Vertex from, bool isLast)
    {
        float distToPrev = Vector2.Distance(from.position2, position2);
        // The update happens only when the new path is shorter.
        if (distToPrev + from.lengthFromStart < lengthFromStart)
        {
            lengthFromStart = distToPrev + from.lengthFromStart;
            cameFrom = from;
            // With dy = 20 and dx = 2, the target speed is 40.
            targetSpeed = (y - from.y) * 4 / Mathf.Abs(x - from.x);
        }

        // Every predecessor offered is recorded, even when it is not the shorter one.
        neighbors.Add(from);
    }

    public void SetLengthToEnd(Vector3 end)
    {
        lengthToEnd = Vector3.Distance(position3, end);
    }

    public void SetInfo(Vector3 position, int indexTraffic, int index, int _indexSide, bool posForward = true, float startLength = 2000)
    {
        parrentTraffic = indexTraffic;
        number = index;

        x = position.x;
        y = position.z;

        // The default of 2000 lets the first real relaxation succeed.
        lengthFromStart = startLength;

        indexSide = _indexSide;

        cameFrom = null;
        cameTo = null;
        neighbors.Clear();

        pos_forward = posForward;
    }

    public Vector3 GetPositionForWay
    {
        get
        {
            switch (indexSide)
            {
                // Each corner is pushed 0.02 outward from its box, so a waypoint sits just outside
                // the car.
                case 0: return new Vector3(x + cornerOffset, 0, y - cornerOffset);
                case 1: return new Vector3(x - cornerOffset, 0, y - cornerOffset);
                case 2: return new Vector3(x + cornerOffset, 0, y + cornerOffset);
                case 3: return new Vector3(x - cornerOffset, 0, y + cornerOffset);

                default:
                    return new Vector3(x, 0, y);
            }
        }
    }

    public Vector3 position3 { get { return new Vector3(x, 0, y); } }

    public Vector2 position2 { get { return new Vector2(x, y); } }
}
