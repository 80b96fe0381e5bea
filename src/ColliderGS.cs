/*
 * Describes a vehicle or obstacle as a box on the road plane and predicts overlaps between such
 * boxes one physics step ahead. The box takes its width along X and its length along Z. Start
 * derives the extents for each type, and for the player and for traffic it also passes them to
 * PathTraffic.SetVar. The edge properties, the speed getters and FutureCollisionCheck all read
 * these cached values. Speed comes from a different component for each type, and ChangeCamera
 * adjusts the player's box when the view switches. EnterPlayer and ExitPlayer form a timed pair
 * that is checked on exit.
 */
using UnityEngine;

public class ColliderGS : MonoBehaviour
{
	public enum ColliderGSType
	{
		ME,
		MULTIPLAYER,
		TRAFFIC,
		DECORATION,
		AI
	}

	/// <summary>
	/// Extents are in world units. centerZ is the Z offset of the box center from the transform,
	/// negated for traffic whose pos_Forward is false.
	/// </summary>
	float width;
	float height;
	float centerZ;

	

	public ColliderGSType type;

	float enterTime = 0;
	float exitTime = 0;

	public BoxCollider colThirdCam;

	/// <summary>
	/// forThrid holds the third-person box length (x) and center offset (y) captured in Start;
	/// ChangeCamera uses them to restore the box for third person.
	/// </summary>
	Vector2 forFirst;
	Vector2 forThrid;

	cs_trafficset cs_tr;

	void Awake()
	{
		// Every position property reads tr, so it is cached before any Start runs.
		tr = transform;
		if (type == ColliderGSType.TRAFFIC)	cs_tr = GetComponent<cs_trafficset>();
	}
	Transform tr;

	void Start()
	{
		BoxCollider bc = GetComponent<BoxCollider>();
		switch (type)
		{
			case ColliderGSType.ME:
				// The player's extents come unscaled from colThirdCam, not from its own
				// BoxCollider. Its original length and center are saved before colThirdCam is
				// widened by 3, lengthened by 25 and recentered 11 units forward.
				width = colThirdCam.size.x;
				forThrid = new Vector2(colThirdCam.size.z, colThirdCam.center.z);
				colThirdCam.center = Vector3.forward * 11;
				colThirdCam.size = new Vector3(width + 3, colThirdCam.size.y, forThrid.x + 25);
				height = forThrid.x;
				centerZ = forThrid.y;
				// height must be set before this call because heightHalf reads it. The arguments
				// are the front and rear Z offsets of the box; e.g. height 4 and centerZ 0.5 give
				// 2.5 and -1.5.
				GetComponent<PathTraffic>().SetVar(width, heightHalf + centerZ, centerZ - heightHalf, true);
				break;
			case ColliderGSType.MULTIPLAYER:
				width = bc.size.x * tr.localScale.x;
				height = bc.size.z * tr.localScale.z;
				centerZ = bc.center.z * tr.localScale.z;
				break;
			case ColliderGSType.TRAFFIC:
				width = bc.size.x * tr.localScale.x;
				height = bc.size.z * tr.localScale.z;
				if (!cs_tr) cs_tr = GetComponent<cs_trafficset>();
				// Flipping the sign mirrors the center offset along Z when pos_Forward is false,
				// which keeps forward and back on the correct ends.
				centerZ = bc.center.z * tr.localScale.z * (cs_tr.pos_Forward ? 1 : -1);
				GetComponent<PathTraffic>().SetVar(width, heightHalf + centerZ, centerZ - heightHalf, cs_tr.pos_Forward);
				break;
			case ColliderGSType.AI:
				// For AI, speedForward reads PathSearch, which is fetched only here, so Start must
				// have run first.
				pathSearch = GetComponent<PathSearch>();
				width = bc.size.x * tr.localScale.x;
				height = bc.size.z * tr.localScale.z;
				centerZ = bc.center.z * tr.localScale.z;
				break;
			case ColliderGSType.DECORATION:
				width = bc.size.x * tr.localScale.x;
				height = bc.size.z * tr.localScale.z;
				centerZ = bc.center.z * tr.localScale.z;
				break;
		}
	}

	public void ChangeType(ColliderGSType newType)
	{
		type = newType;
		// Running Start again recomputes the extents and references for the new type.
		Start();
	}

	public void SetCenterZ()
	{
		// Recomputes only the center offset, using the same sign rule as Start.
		centerZ = GetComponent<BoxCollider>().center.z * tr.localScale.z * (type == ColliderGSType.TRAFFIC && !cs_tr.pos_Forward ? -1 : 1);

	}

	public void ChangeCamera(ControlManager.CameraView _camType)
	{
		switch (_camType)
		{
			case ControlManager.CameraView.FIRST_PERSON:
				// First person adds to the current values, so repeated calls accumulate. Third
				// person restores the values saved in forThrid, which stay zero for types other
				// than ME.
				centerZ += 1.5f;
				height += 3;
				break;
			case ControlManager.CameraView.THIRD_PERSON:
				centerZ = forThrid.y;
				height = forThrid.x;
				break;
		}
	}

	#region Properties
	public float widthHalf { get { return width * 0.5f; } }
	public float heightHalf { get { return height * 0.5f; } }
	public float right { get { return tr.position.x + widthHalf; } }
	public float left { get { return tr.position.x - widthHalf; } }
	/// <summary>
	/// top and bottom are offsets relative to the transform; forward and back below add positionZ
	/// to give world Z edges.
	/// </summary>
	public float top { get { return (heightHalf + centerZ); } }
	public float bottom { get { return (heightHalf - centerZ); } }
	public float positionZ
	{
		get
		{
			if (type == ColliderGSType.TRAFFIC)
			{
				// Traffic reports its Z through cs_tr.positionFixed rather than the transform;
				// Start runs lazily if the component has not been fetched yet.
				if (!cs_tr) Start();
				return cs_tr.positionFixed();
			}
			else return tr.position.z;
		}
	}
	public float forward { get { return positionZ + (heightHalf + centerZ); } }
	public float back { get { return positionZ - (heightHalf - centerZ); } }
	public float centerVert { get { return positionZ + centerZ; } }
	public float x { get { return tr.position.x; } }
	public float y { get { return positionZ; } }
	public float speedForward
	{
		get
		{
			switch (type)
			{
				case ColliderGSType.ME:
					return Main.car.velocity;
				case ColliderGSType.MULTIPLAYER:
					return GetComponent<mCarController2>().velocity;
				case ColliderGSType.TRAFFIC:
					return cs_tr.GetVelocity();
				case ColliderGSType.AI:
					return pathSearch.currentSpeed;
				case ColliderGSType.DECORATION:
					return 0;
				default:
					return 0;
			}
		}
	}
	PathSearch pathSearch;
	public float speedRight
	{
		get
		{
			switch (type)
			{
				case ColliderGSType.ME:
					return Main.car.GetSideAcceleration();
				case ColliderGSType.MULTIPLAYER:
					return 0;
				case ColliderGSType.TRAFFIC:
					return cs_tr.GetSideVelocity();
				case ColliderGSType.AI:
					return 0;
				case ColliderGSType.DECORATION:
					return 0;
				default:
					return 0;
			}
		}
	}
	public float futureSpeedY { get { return speedForward * Time.fixedDeltaTime; } }
	public float futureSpeed { get { return back + speedForward * Time.fixedDeltaTime; } }
	/// <summary>
	/// The player's side value is used as is, while the other types scale it by fixedDeltaTime into
	/// a one-step displacement.
	/// </summary>
	public float futureSpeedX { get { return speedRight * (type == ColliderGSType.ME ? 1 : Time.fixedDeltaTime); } }
	public bool isMultiPlayer { get { return type == ColliderGSType.MULTIPLAYER; } }
	public bool isDecoration { get { return type == ColliderGSType.DECORATION; } }
	public bool isAI { get { return type == ColliderGSType.AI; } }
	#endregion
	#region Collision

	public float futureSpeedForPathSearch()
	{
		// Traffic with pos_Forward false looks ahead 0.4 of its speed; everything else looks ahead
		// 0.02.
		return speedForward * (type == ColliderGSType.TRAFFIC && !cs_tr.pos_Forward ? 0.4f : 0.02f);
	}

	/// <summary>
	/// Moves both boxes one physics step ahead and tests overlap on X, then on Z. It returns true
	/// only when both axes overlap, and then distanceX and distanceY hold the signed overlap
	/// depths.
	/// </summary>
	public bool FutureCollisionCheck(ColliderGS other, out float distanceX, out float distanceY)
	{
		bool b = false;
		distanceX = 100;
		distanceY = 100;
		distanceX = other.x + other.futureSpeedX - (x + futureSpeedX);
		if (Mathf.Abs(distanceX) < other.widthHalf + widthHalf)
		{
			// Turns the center gap into a signed overlap; e.g. half widths 1.2 and 1 with a gap of
			// 2 give (2.2 - 2) * +1 = 0.2.
			distanceX = ((other.widthHalf + widthHalf) - Mathf.Abs(distanceX)) * Mathf.Sign(distanceX);
			b = true;
		}
		else
		{
			b = false;
			// On an X miss, distanceX keeps the raw gap and distanceY stays 100.
			return false;
		}
		distanceY = other.centerVert + other.futureSpeedY - (centerVert + futureSpeedY);
		// These lines only draw the Z check in the editor and do not affect the result.
		Debug.DrawLine(new Vector3(tr.position.x + 0.6f, 5, centerVert + futureSpeedY), new Vector3(tr.position.x + 0.6f, 5, centerVert + futureSpeedY + distanceY));
		Debug.DrawLine(new Vector3(tr.position.x + 0.9f, 5, centerVert + futureSpeedY), new Vector3(tr.position.x + 0.9f, 5, centerVert + futureSpeedY + Mathf.Sign(distanceY) * (other.heightHalf + heightHalf + futureSpeedY - other.futureSpeedY)), Color.red);
		float temp;
		// Runs the same test along Z using the box centers; on a miss, distanceY keeps the raw
		// center gap.
		if ((temp = (other.heightHalf + heightHalf - Mathf.Abs(distanceY))) > 0)
		{
			distanceY = temp * Mathf.Sign(distanceY);
			Debug.DrawLine(new Vector3(tr.position.x + 1.2f, 5, other.forward + other.futureSpeedY), new Vector3(tr.position.x + 1.2f, 5, other.forward + other.futureSpeedY + distanceY), Color.green);
		}
		else
		{
			b = false;
			return false;
		}
		return b;
	}
	#endregion
	#region OnPlayerEnterExit
	public void EnterPlayer()
	{
		enterTime = Time.realtimeSinceStartup;
	}

	public bool ExitPlayer(float velocityPlayer)
	{
		// True only for non-decoration colliders whose Z is below zero and which the player
		// outruns by more than 40 within 0.6 real seconds of the last EnterPlayer.
		return type != ColliderGSType.DECORATION && (y < 0 && velocityPlayer - speedForward > 40 && Time.realtimeSinceStartup - enterTime < 0.6f);
	}
	#endregion

	#region For debug
	/// <summary>
	/// Awake may not have run in the editor, so references and traffic extents are fetched again.
	/// The method then draws the edges, the positions one step ahead (blue and yellow) and the box
	/// center (red).
	/// </summary>
	void OnDrawGizmos()
	{
		if (!tr) tr = transform;
		if (type == ColliderGSType.TRAFFIC)	cs_tr = GetComponent<cs_trafficset>();
		if (type == ColliderGSType.ME && !Main.car) Main.car = GetComponent<CarController11>();
		if (type == ColliderGSType.TRAFFIC)
		{
			BoxCollider bc = GetComponent<BoxCollider>();
			width = bc.size.x * tr.localScale.x;
			height = bc.size.z * tr.localScale.z;
			centerZ = bc.center.z * tr.localScale.z * (cs_tr.pos_Forward ? 1 : -1);
		}
		Gizmos.DrawSphere(Vector3.right * right + Vector3.up + Vector3.forward * y, 0.2f);
		Gizmos.DrawSphere(Vector3.right * left + Vector3.up + Vector3.forward * y, 0.2f);
		Gizmos.DrawSphere(Vector3.forward * forward + Vector3.up + Vector3.right * x, 0.2f);
		Gizmos.DrawSphere(Vector3.forward * back + Vector3.up + Vector3.right * x, 0.2f);
		Gizmos.color = Color.blue;
		// The speed getters can throw here, for example for AI before pathSearch is fetched below,
		// and in that case this sphere is skipped.
		try
		{
			Gizmos.DrawSphere(Vector3.forward * futureSpeed + Vector3.up + Vector3.right * tr.position.x, 0.2f);
		}
		catch (System.Exception) { }

		if (type == ColliderGSType.AI) pathSearch = GetComponent<PathSearch>();
		Vector3 future = new Vector3(futureSpeedX, 0, futureSpeedY);
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(Vector3.right * right + Vector3.up + Vector3.forward * y + future, 0.2f);
		Gizmos.DrawSphere(Vector3.right * left + Vector3.up + Vector3.forward * y + future, 0.2f);
		Gizmos.DrawSphere(Vector3.forward * forward + Vector3.up + Vector3.right * x + future, 0.2f);
		Gizmos.DrawSphere(Vector3.forward * back + Vector3.up + Vector3.right * x + future, 0.2f);
		Gizmos.DrawSphere(Vector3.forward * centerVert + Vector3.up + Vector3.right * x + future, 0.2f);

		Gizmos.color = Color.red;
		Gizmos.DrawSphere(tr.position + Vector3.forward * centerZ, 0.2f);
	}
	#endregion
}
