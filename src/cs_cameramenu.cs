/*
 * Tilts the menu camera with the device accelerometer, easing the rotation toward the tilt each
 * frame.
 */
using UnityEngine;

public class cs_cameramenu : MonoBehaviour
{
    public float Sensitivity = 10f;
    private bool inEditor;
    public int ScreenW;
    public int ScreenH;
    public float MouseX;
    public float MouseY;
    public float XX;
    public float YY;
    private Vector3 vector;

	// Use this for initialization
	void Start ()
    {
        inEditor = false;
        ScreenW = Screen.width;
        ScreenH = Screen.height;
    }
	
	// Update is called once per frame
	void Update ()
    {
        XX = Input.acceleration.y;
        YY = Input.acceleration.x;
        // Adding 0.5 makes an accelerometer y of -0.5 give zero pitch; both axes are scaled by
        // Sensitivity.
        vector.x = Mathf.Lerp(vector.x, (XX + 0.5f) * Sensitivity, Time.deltaTime);
        vector.y = Mathf.Lerp(vector.y, -YY * Sensitivity, Time.deltaTime);
        transform.eulerAngles = vector;
    }
}
