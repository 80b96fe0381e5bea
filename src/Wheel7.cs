/*
 * Raycast suspension: each UpdateWheel call measures the ground distance below the wheel and
 * returns a spring-plus-damper force along the wheel's up axis, while Update places the visual
 * wheel at the hit height.
 */
using UnityEngine;

public class Wheel7 : MonoBehaviour
{

	public float hitDistanse;
	public float maxDistanse;
	public float spring = 100f;
	public float damper = 100f;
	
	public LayerMask layer;
	public float radius;
	public float upLimit;
	public float downLimit;
	public Transform obj;
	
	float force;
	float forceSpring;
	float lastForceSpring;
	float forceDump;
	float forceWeight;
	
	RaycastHit hit;
	float shiftSpeed;
	float lastDistanceForDumpSpeed;
	
	public void Init(float weight) {
		maxDistanse = upLimit + downLimit + radius;
	}

	public Vector3 UpdateWheel() {

		if (Physics.Raycast(transform.position + transform.up * upLimit, -transform.up, out hit, maxDistanse, layer)) hitDistanse = hit.distance;
		else hitDistanse = maxDistanse;

		lastForceSpring = forceSpring;
		// The spring force grows as the hit gets closer; e.g. maxDistanse 1.5, a hit at 1.0 and
		// spring 100 give 50, and with no ground it is zero.
		forceSpring = (hitDistanse - maxDistanse) * -spring;

		// Damping uses the change in distance since the last call, not divided by time.
		shiftSpeed = lastDistanceForDumpSpeed - hitDistanse;
		lastDistanceForDumpSpeed = hitDistanse;
		forceDump = shiftSpeed * damper;
		force = forceSpring + forceDump;
		
		return force * transform.up;
	}
	
	public void AddForceWeight(float weight) {
		forceWeight = -weight;
	}
	
	void Update ()
	{
		obj.position = transform.position + transform.up * (upLimit - hitDistanse + radius);
	}
	
	public void SetMaxDistanse(float weight) {

		maxDistanse = upLimit + downLimit + radius;
		spring =  weight / downLimit;
	}
}
