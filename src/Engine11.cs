/*
 * Engine11 turns the configured top speed and acceleration time into a per-step speed change and
 * hands gear tracking to its Transmission11. The Transmission class alongside it models a gearbox
 * whose gears each cover an equal slice of maxSpeed, shifting up near the top of a slice and down
 * below 80% of the previous one, with a short timed gap in which no gear is engaged. Init must run
 * before any force or idle call.
 */
using UnityEngine;
using System;


[Serializable]
public class Engine11
{
    [HideInInspector]
    public float maxSpeed;
    [HideInInspector]
    public float minSpeed;

    float seconds;
    float acceleration;

    public Transmission11 transmission;

    float[] a;

    public void Init(ControlManager _control, Dashboard _dashboard)
    {
        maxSpeed = DataTransfer.Inst.maxSpeed;
        seconds = DataTransfer.Inst.acceleration;

        // Fixed minimum, read by the car controller for its starting speed and idle target.
        minSpeed = 20;

        transmission.Init(maxSpeed, minSpeed);
        a = new float[transmission.Count];

        float[] percentGear = new float[a.Length];
        float percentGearSum = 0;

        for (int i = 0; i < percentGear.Length; i++)
        {
            percentGear[i] = (percentGear.Length - i) * (i + 1) + (percentGear.Length - i) * 5;
            percentGearSum += percentGear[i];
        }

        for (int i = 0; i < percentGear.Length; i++)
        {
            percentGear[i] /= percentGearSum;
        }
        for (int i = 0; i < a.Length; i++)
        {
            // Same gain for every gear: maxSpeed 154 and seconds 10 give sqrt(10) / 10, about
            // 0.316 per step.
            a[i] = Mathf.Sqrt(1540 / maxSpeed) / seconds;
        }
    }

    public float GetForce(float velocity)
    {
        int currentGear = transmission.GetCurrentGear(velocity);

        if (transmission.isChangeGear)
        {
            // Gain minus a share growing with speed: at half maxSpeed with equal gains the result
            // is half the gain.
            acceleration = a[currentGear] - a[transmission.Count - 1] * velocity / maxSpeed;
        }
        else
        {
            // When transmission.isChangeGear is false the result is minus half of GetIdling, so
            // the car slows.
            acceleration = -GetIdling(velocity) * 0.5f;
        }

        return acceleration;
    }

    public float GetIdling(float velocity)
    {
        // Proportional to speed: at maxSpeed it is 60% of the top gear's gain.
        return a[transmission.Count - 1] * velocity / maxSpeed * 0.6f;
    }

    public void NoGaz(float velocity)
    {
        transmission.CheckGear(velocity);
    }

    public void SetAudioController(AudioController AC)
    {
        transmission.SetAudioController(AC);
    }
}


[Serializable]
public class Transmission
{
    public float[] gears;
    public float topGear;

    public int currentGear;

    public float maxSpeedForCurrentGear;
    public float maxSpeedForPreviousGear;

    private float maxSpeed;
    private float minSpeed;


    float switchingTime;	//Time to switching - sc	[s]
    float timer;

    public bool isChangeGear;

    public int Count
    {
        get { return gears.Length; }
    }


    public void Init(float _maxSpeed, float _minSpeed)
    {
        currentGear = 0;

        maxSpeed = _maxSpeed;
        minSpeed = _minSpeed;

        ChangeMaxSpeedFCG();
    }

    public float gearRatio
    {
        get
        {
            return gears[currentGear] * topGear;
        }
    }

    public float GetGearRatio(int index)
    {
        return gears[index] * topGear;
    }

    public void Next()
    {
        // At the top gear nothing changes; otherwise the gear moves up, the old limit is
        // remembered and the new gear stays disengaged until Update re-engages it.
        if (currentGear < gears.Length - 1)
        {
            currentGear++;
            maxSpeedForPreviousGear = maxSpeedForCurrentGear;
            maxSpeedForCurrentGear = 0;
            isChangeGear = false;
        }
    }

    public void Back()
    {
        if (currentGear > 0)
        {
            currentGear--;
            ChangeMaxSpeedFCG();
        }
    }

    public void Update(float velocity)
    {
        if (isChangeGear)
        {
            // With maxSpeed 180 and five gears, gear 0's limit is 36, so the upshift happens above
            // 35.64.
            if (velocity > maxSpeedForCurrentGear * 0.99f)
            {
                Next();
            }

            // Time gained during the shift gap must run back down before a downshift is allowed; a
            // downshift then needs speed below 80% of the previous gear's limit, 28.8 for 36.
            if (timer <= 0)//first go
            {
                if (velocity < maxSpeedForPreviousGear * 0.8f)
                {
                    Back();
                }
            }
            else
            {
                timer -= Time.fixedDeltaTime;
            }
        }
        else
        {
            timer += Time.fixedDeltaTime;
            // Re-engages after just over 0.1 s of gap.
            if (timer > 0.1f)
            {
                ChangeMaxSpeedFCG();
            }
        }
    }

    public void ChangeMaxSpeedFCG()
    {
        // Gear limits are equal slices: gear index 1 of five at maxSpeed 180 gets 72.
        maxSpeedForCurrentGear = maxSpeed / Count * (currentGear + 1);
        isChangeGear = true;
    }
}
