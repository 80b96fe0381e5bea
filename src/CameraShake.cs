/*
 * Shakes two camera transforms by the same random angle offset, which shrinks linearly to zero
 * over the requested duration. Shake saves the base angles only when no shake is running, so a
 * call made during a shake restarts the timer and power around the same baseline. Once the car
 * crashes, Update stops changing the cameras.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public Transform cameraCar;
    public Transform cameraOther;

    private float elapsed;
    private float i_Duration;
    private float i_Power;
    private float percentComplete;

    private Vector3 originalAnglesCar;
    private Vector3 originalAnglesOther;

	private bool isCrash;

    private void Start()
    {
        elapsed = 0f;
        i_Duration = 0f;
        i_Power = 0f;
        // Starting at 1 makes the first Shake capture the base angles.
        percentComplete = 1f;

        FindObjectOfType<CarController11>().OnCrash += Crash;
    }

    public void Shake(float duration, float power)
    {
        // The value is exactly 1 only after Clamp01 has hit the end of a shake, so a call made
        // mid-shake keeps the earlier baseline.
        if (percentComplete == 1f)
        {
			originalAnglesCar = cameraCar.localEulerAngles;
            originalAnglesOther = cameraOther.localEulerAngles;
        }
        
        elapsed = 0f;
        i_Duration = duration;
        i_Power = power;
    }

    private void Update()
    {
        if (!isCrash)
            if (elapsed < i_Duration)
            {
                elapsed += Time.deltaTime;
                percentComplete = elapsed / i_Duration;

                percentComplete = Mathf.Clamp01(percentComplete);

                // With power 4 at the halfway point, each axis is offset by up to 2 degrees, and
                // at the end the offset is 0.
                Vector3 deltaAngles = Random.insideUnitSphere * i_Power * (1f - percentComplete);

				cameraCar.localEulerAngles = originalAnglesCar + deltaAngles;
                cameraOther.localEulerAngles = originalAnglesOther + deltaAngles;
            }
    }

	private void Crash(float _velocity)
	{
		isCrash = true;
	}

}
