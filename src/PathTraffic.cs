/*
 * Keeps a rectangle around a traffic object so PathSearch can route around it. SetVar sizes the
 * rectangle with fixed padding and registers with PathSearch. In modes other than PURSUIT and
 * TO_FINISH, it removes this component instead. Every physics step, the four corners are rebuilt
 * around the current x and a projected z taken from ColliderGS. Corners 0 and 1 lie on the bottom
 * edge and corners 2 and 3 on the top, with even indices on the +x side.
 */
using UnityEngine;

public class PathTraffic : MonoBehaviour
{
    Vector2[] diagonals = new Vector2[4];
    Vector3[] vertices = new Vector3[4];

    Transform tr;
    ColliderGS colGS;

    PathSearch pathSearch;

    public bool isChecked;

    float futurePositionZ;

    public bool pos_forward = true;

    private void Start()
    {
        tr = transform;

        colGS = GetComponent<ColliderGS>();

        // Only traffic-type colliders copy their direction flag. PathSearch uses that flag to pick
        // the 20 or 60 slope threshold.
        if (colGS.type == ColliderGS.ColliderGSType.TRAFFIC)
            pos_forward = GetComponent<cs_trafficset>().pos_Forward;
    }

    public float GetZ()
    {
        // PathSearch may call this before Start has run, so Start is run here on demand.
        if (!colGS) Start();

        return colGS.positionZ;
    }

    public void SetVar(float width, float top, float bottom, bool isForward)
    {
        if (DataTransfer.Inst.modeType != ModeType.PURSUIT && DataTransfer.Inst.modeType != ModeType.TO_FINISH)
        {
            Destroy(this);
            return;
        }

        float height = 6.8091f;

        float width_bounds = 3.46582f;

        // With top = 1 and bottom = 0, the edges sit at 4.40455 and −3.40455. With width = 2, the
        // half-width is 2.73291.
        top = height * 0.5f + top;
        bottom = -(height * 0.5f - bottom);

        diagonals = new Vector2[]  {   
                                    new Vector2( (width_bounds + width) * 0.5f, bottom),
                                    new Vector2( (width_bounds + width) * -0.5f, bottom),
                                    new Vector2( (width_bounds + width) * 0.5f, top),
                                    new Vector2( (width_bounds + width) * -0.5f, top)
                                  };

        pathSearch = FindObjectOfType<PathSearch>();
        pathSearch.AddTraffic(this);
    }

    private void FixedUpdate()
    {
        // Only x and z are written, so every corner keeps y = 0, matching Vertex's plane.
        futurePositionZ = tr.position.z + colGS.futureSpeedForPathSearch();

        vertices[0].x = tr.position.x + diagonals[0].x;    // bottom side
        vertices[0].z = futurePositionZ + diagonals[0].y;

        vertices[1].x = tr.position.x + diagonals[1].x;    // bottom
        vertices[1].z = futurePositionZ + diagonals[1].y;

        vertices[2].x = tr.position.x + diagonals[2].x;    // top side
        vertices[2].z = futurePositionZ + diagonals[2].y;

        vertices[3].x = tr.position.x + diagonals[3].x;    // top
        vertices[3].z = futurePositionZ + diagonals[3].y;
    }

    public Vector3 GetVertex(int index)
    {
        return vertices[index];
    }

    private void OnDrawGizmos()
    {
        tr = transform;

        Gizmos.DrawSphere(GetVertex(0) + Vector3.up * 2, 0.3f);
        Gizmos.DrawSphere(GetVertex(1) + Vector3.up * 2, 0.3f);
        Gizmos.DrawSphere(GetVertex(2) + Vector3.up * 2, 0.3f);
        Gizmos.DrawSphere(GetVertex(3) + Vector3.up * 2, 0.3f);

    }

    private void OnDestroy()
    {
        // Only instances that SetVar registered unregister themselves.
        if (pathSearch != null)
            FindObjectOfType<PathSearch>().RemoveTraffic(this);
    }
}
