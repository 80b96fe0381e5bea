/// <summary>
/// cs_objectposition.cs
/// </summary>
using UnityEngine;

public class cs_objectposition : MonoBehaviour {

	private bool isPause;

	void Update () {

		// Moves the object along local -Z by cs_roadsystem.Speed_road units per second while it is
		// not paused.
		if(!isPause) transform.Translate (-Vector3.forward * Time.deltaTime * cs_roadsystem.Speed_road);
	}

	void Start(){
		Main.OnPause += new MethodPause (Pause);
		Main.OnResume += new MethodPause (Resume);
	}

	/// <summary>
	/// Unsubscribes from the static pause events so that they stop calling into a destroyed object.
	/// </summary>
	void OnDestroy(){
		Main.OnPause -= Pause;
		Main.OnResume -= Resume;
	}

	public void Pause(){
		// In online mode the pause is ignored and the object keeps moving.
		if (DataTransfer.Inst.modeType != ModeType.ONLINE) {
			isPause = true;
		}
	}
	public void Resume(){
		isPause = false;
	}
}
