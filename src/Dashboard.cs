/*
 * Drives the speedometer and tachometer needles: the car controller calls each gauge's Update
 * every frame, and each gauge turns its needle about z in proportion to the value. Start must run
 * first, since it computes the degrees-per-unit step the speedometer uses.
 */
using UnityEngine;

public class Dashboard : MonoBehaviour {
    public Speedometer speedometer;
    public Tachometer tachometer;

    void Start()
    {
        speedometer.Start();
        tachometer.Start();
    }

    public void OnDrawGizmos()
    {
    }

    void Update(){

    }

    [System.Serializable]
    public struct Speedometer
    {
        public float startRotation, endRotation;
        public float maxSpeedOnSpeedometer;
        public Transform arrow;
        public bool isMile;
        float step;

        public void Start()
        {
            // Degrees per unit of speed: start 120, end -120 and a 240 scale give 1 degree per
            // unit.
            step = (Mathf.Abs(startRotation) + Mathf.Abs(endRotation)) / maxSpeedOnSpeedometer;
        }

        public void Update(float velocity)
        {
            // In mile mode the km/h value is multiplied by 0.621371 before it moves the needle.
            if(arrow)
            arrow.localRotation = Quaternion.Euler(0f, 0f, startRotation - step * velocity * (isMile ? 0.621371f : 1));
        }
    }

    [System.Serializable]
    public struct Tachometer
    {
        public float startRotation, endRotation;
        public Transform arrow;
        float step;
        float RPM;
        public float rpmPercentLocal;

        public void Start()
        {
            step = Mathf.Abs(startRotation) + Mathf.Abs(endRotation);
        }

        public void Update(float rpmPercent)
        {
            if (arrow)
            {
                // The needle value eases 4% per call toward rpmPercent on gas and back toward 0
                // otherwise, then sits at that fraction between start and end rotation.
                if(ControlManager.isGas)
                {
                    rpmPercentLocal = Mathf.Lerp(rpmPercentLocal, rpmPercent, 0.04f);
                }
                else
                {
                    rpmPercentLocal = Mathf.Lerp(rpmPercentLocal, 0, 0.04f);
                }

                arrow.localRotation = Quaternion.Euler(0f, 0f, startRotation + (endRotation - startRotation) * (rpmPercentLocal));
            }
        }
    }
}
