/*
 * Scrolls a material's main texture each frame by adding x and y per second to its starting
 * offset, so the motion does not depend on frame rate.
 */
using UnityEngine;

public class cs_movetexture : MonoBehaviour {

	public float x;
	public float y;
	private float mx;
	private float my;
	public Material _material;

	void Awake(){
		var offs = _material.GetTextureOffset ("_MainTex");
		mx = offs.x;
		my = offs.y;
	}
	// Update is called once per frame
	void Update () {
		mx += Time.deltaTime * x;
		my += Time.deltaTime * y;

		_material.SetTextureOffset ("_MainTex", new Vector2 (mx, my));
	}
}
