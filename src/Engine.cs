/*
 * Builds a time-driven acceleration table for a gearbox: Init splits a target acceleration time
 * into per-gear spans counted in physics steps, gives each gear a gain so the gains over that time
 * add up to 100, and stores a flat line per gear. GetForce then shifts up as elapsed physics steps
 * pass each span's end and scales the gear's gain down as speed nears maxSpeed. Init must run
 * before GetForce, and the shift schedule counts from the moment Init is called.
 */
using UnityEngine;
using System;

[Serializable]
public class Engine
{
    [HideInInspector]
    public float minSpeed;

    //Temporal:
    public float acceleration;

    public float rpm;//Percent

    private ControlManager control;

	public AnimationCurve curve;

    public float maxSpeed = 180;
    public float seconds = 10;
    public float step;

	float[] a;
	float[] a1;
	float[] an;
	float[] d;
    public float testA1;
	float[] percentForSteps;

	float maxIteration;

	float[] k;
	float[] b;
	float[] steps;

    //Test
    float testForFixedTime;

    int currentGear;


    public void Init(ControlManager _control, Dashboard dashboard, Transmission transmission)
    {
        control = _control;
        transmission.Init(maxSpeed, minSpeed);

        float step = maxSpeed / transmission.gears.Length;
		a = new float[transmission.gears.Length];

        float percentGearSum = 0;

        float[] percentGear = new float[a.Length];

        for (int i = 0; i < percentGear.Length; i++)
        {
            // Weight (n - i)(i + 6) per gear, later normalised: five gears give 30, 28, 24, 18, 10
            // out of 110.
            percentGear[i] = (percentGear.Length - i) * (i + 1) + (percentGear.Length - i) * 5;
            percentGearSum += percentGear[i];
        }

        for (int i = 0; i < percentGear.Length; i++)
        {
            percentGear[i] /= percentGearSum;
            Debug.Log("percentGear " + i + " = " + percentGear[i]);
        }

        Debug.Log("percentGearSum " + percentGearSum);

        // step here is the local maxSpeed / gear count; with 180 and five gears it is 36, so count
        // is ceil(100 / 36) = 3 top gears.
        int count = Mathf.CeilToInt(100 / step);
        percentGearSum = 0;
        for (int i = percentGear.Length - 1; i > percentGear.Length - 1 - count; i--)
        {
            percentGearSum += percentGear[i];
        }
        float forSum = percentGearSum / (step * count) * 100;
        Debug.Log("percentGearSum " + percentGearSum);
        Debug.Log("step " + step);
        Debug.Log("countSum " + count);
        Debug.Log("forSum " + forSum);
        // With those numbers the last three weights sum to 52/110, forSum is about 0.438, and with
        // seconds 10 and a 0.02 s fixed step maxIteration is 500 / 0.438 * 1.5, roughly 1713
        // steps.
        maxIteration = seconds / UnityEngine.Time.fixedDeltaTime / forSum * 1.5f;
        Debug.Log("maxIteration " + maxIteration);

        float sumForSteps = 0;
        percentForSteps = new float[percentGear.Length];
        for (int i = percentForSteps.Length - 1; i >= 0; i--)
        {
            sumForSteps += transmission.gears[i];
        }
        Debug.Log("sumForSteps " + sumForSteps);

        steps = new float[a.Length + 1];
        for (int i = (steps.Length - 1); i > 0; i--)
        {
            // Spans are assigned in reverse: steps[1] takes the last gear's ratio and steps[n] the
            // first's, each as its share of the ratio sum times maxIteration.
            steps[steps.Length - i] = (transmission.gears[i - 1] / sumForSteps) * maxIteration;
        }

        steps[0] = 0;
        // Shifts count fixed steps from this start, not from the game's start.
        testForFixedTime = steps[1] + UnityEngine.Time.time / UnityEngine.Time.fixedDeltaTime;

        float elapsedSteps = 0;
        float gainScale = 0;

        // Adds weight times span until the spans pass seconds worth of physics steps, counting
        // only the part of the last span inside that window.
        for (int i = 0; i < a.Length; i++)
        {
            elapsedSteps += steps[i + 1];
            if(elapsedSteps <= seconds / UnityEngine.Time.fixedDeltaTime)
            {
                gainScale += (percentGear[i] * steps[i + 1]);
            }
            else
            {
                gainScale += (percentGear[i] * (steps[i + 1] - (elapsedSteps - seconds / UnityEngine.Time.fixedDeltaTime)));
                break;
            }
        }

        // Normalises so the gains a[i], applied for their spans within the window, add up to 100.
        gainScale = 100 / gainScale;

        for (int i = 0; i < a.Length; i++)
        {
            a[i] = percentGear[i] * gainScale;
            Debug.Log("steps[" + i + "] = " + steps[i]);
        }
        Debug.Log("steps[" + (steps.Length - 1) + "] = " + steps[steps.Length - 1]);

        float weightedSteps = 0;
        for (int i = 0; i < a.Length; i++)
        {
            weightedSteps += steps[i + 1] * percentGear[i];
        }

        Debug.Log("*** X = " + maxSpeed / weightedSteps + " # " + weightedSteps);

        testA1 = 0;
        for (int i = 0; i < transmission.gears.Length; i++)
        {
            testA1 += transmission.gears[i];
        }

        // Mean gear ratio divided by 100.
        testA1 /= transmission.gears.Length * 100;

        k = new float[a.Length];
        b = new float[a.Length];

        float currentStep = 0;
        for (int i = 0; i < a.Length; i++)
        {
            // Both end points share height a[i], so each line has slope 0 and intercept a[i];
            // GetForce reads only b.
            EquationLine(currentStep, a[i] + a[i] * 0, steps[i + 1] + currentStep, a[i] - a[i] * 0, out k[i], out b[i]);
            currentStep += steps[i + 1];
            Debug.Log("kb[" + i + "]  = " + k[i] + " " + b[i]);
        }
        Debug.Log("kb[" + (a.Length - 1) + "]  = " + k[k.Length - 1] + " " + b[k.Length - 1]);
    }

    public float GetForce(float velocity)
    {	
        // Shifts on elapsed fixed steps rather than speed, capped at the top gear.
        if (UnityEngine.Time.time / UnityEngine.Time.fixedDeltaTime > testForFixedTime && currentGear < a.Length - 1)
        {
            currentGear++;
            Debug.Log("Velocity = " + velocity + " # " + UnityEngine.Time.time / UnityEngine.Time.fixedDeltaTime + " # " + currentGear);
            // The next shift comes after the new gear's span.
            testForFixedTime += steps[currentGear + 1];
        }

        // Gain falls off as sqrt(1 - (v/maxSpeed)^2): at half maxSpeed it keeps about 0.866, at
        // maxSpeed 0; above maxSpeed Math.Sqrt of a negative returns NaN.
        acceleration = b[currentGear] * ((float)Math.Sqrt(1 - velocity / maxSpeed * velocity / maxSpeed));
        // Records each value in the curve keyed by physics-step count.
        curve.AddKey(Time.time / UnityEngine.Time.fixedDeltaTime, acceleration);


        return acceleration;
    }

    void CalculateRPM(float velocity)
    {
        
    }

    private void EquationLine(float x1, float y1, float x2, float y2, out float k, out float b)
    {
        // Slope and y-intercept of the line through both points; equal x values divide by zero.
        k = (y2 - y1) / (x2 - x1);
        b = (x2 * y1 - x1 * y2) / (x2 - x1);
        Debug.Log(x1 + " - " + x2);
    }
    
}
