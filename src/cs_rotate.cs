using UnityEngine;

public class cs_rotate : MonoBehaviour {
	public float speed=1.0f;
	public cs_rotate () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Degrees per second around local z; speed 90 turns a quarter per second.
		transform.Rotate(Vector3.forward * Time.deltaTime * speed);
	}
}
