/*
 * At Awake, reads the "_mirror" preference (default 1, meaning on). When on, the mirror material
 * shows the render texture; when off, it shows a static texture and the "CameraRear" object is
 * destroyed.
 */
using UnityEngine;


public class cs_MirrorSetting : MonoBehaviour {

	GameObject cameraMirror;

	public Material materialMirror;
	public RenderTexture renderTextureMirror;
	public Texture liteTextureMirror;

	// Use this for initialization
	void Awake () {

		bool mirrorOn = PlayerPrefs.GetInt ("_mirror", 1) == 1 ? true : false;

		cameraMirror = GameObject.Find ("CameraRear");

		if (mirrorOn) {
			materialMirror.SetTexture ("_MainTex", renderTextureMirror);
		} else {
			materialMirror.SetTexture ("_MainTex", liteTextureMirror);
			Destroy (cameraMirror);
		}


	}
}
