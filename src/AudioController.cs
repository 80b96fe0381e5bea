/*
 * Drives the car's engine, wind, screech and one-shot sounds from game state. Start subscribes to
 * the car's crash event and to Main's pause, resume and reset events, and each handler only flips
 * a flag. Update reads those flags every frame and picks one of three modes: follow the
 * tachometer, drift slowly toward it while paused, or fade everything out after a crash. A reset
 * is deferred, because ResetPlayer only sets isResetPlayer and the next unpaused, uncrashed Update
 * restarts the engine and restores volumes.
 */
using UnityEngine;

public class AudioController : MonoBehaviour
{
    public AudioSource engine, traffic, wind, hit_1, hit_2, gear, screech, crash;
    /// <summary>
    /// For both ranges, x is the value at zero rpm and y the value at full rpm, and Update maps
    /// rpmPercentLocal linearly between them.
    /// </summary>
    public Vector2 pitchRange = new Vector2(0.7f, 1.3f);
    public Vector2 volumeRange = new Vector2(0.5f, 1.3f);

    /// <summary>
    /// Wind volume is car velocity / 100 * noise, so at velocity 50 with noise 1 it is 0.5.
    /// </summary>
    public float noise = 1f;

    Dashboard dashboard;

    /// <summary>
    /// The volume field is a 0..1 throttle factor, not an AudioSource volume, and it closes 3% of
    /// its gap to 1 or 0 each frame.
    /// </summary>
    float pitch;
    float volume;
    bool isCrash;

    bool isPause;
    bool isResetPlayer;

    private void Start()
    {
        dashboard = Main.car.GetComponent<Dashboard>();

        Main.car.SetAudio(this);
        Main.car.OnCrash += Crash;

        Main.OnPause += Pause;
        Main.OnResume += Resume;
        Main.OnResetPlayer += ResetPlayer;
    }

    private void Update()
    {
        if (!isCrash)
        {
            if (!isPause)
            {
                if (isResetPlayer)
                {
                    ResetAudio();
                    isResetPlayer = false;
                }

                if (ControlManager.isGas)
                    volume = Mathf.Lerp(volume, 1f, 0.03f);
                else
                    volume = Mathf.Lerp(volume, 0, 0.03f);

                // Example with range 0.5..1.3, throttle factor 1 and rpm 0.5: 0.8 * 1 * 0.5 + 0.5
                // = 0.9. With the throttle released the factor falls to 0, so the engine settles
                // at 0.5 whatever the rpm.
                engine.volume = (volumeRange.y - volumeRange.x) * volume * dashboard.tachometer.rpmPercentLocal + volumeRange.x;
                engine.pitch = (pitchRange.y - pitchRange.x) * dashboard.tachometer.rpmPercentLocal + pitchRange.x;

                // The screech falls by 0.04 per frame unless Screech keeps raising it.
                screech.volume = Mathf.MoveTowards(screech.volume, 0, 0.04f);
            }
            else
            {
                // While paused the steps scale with throttle and rpm, so if either is 0 the engine
                // values stay where they are.
                engine.volume = Mathf.MoveTowards(engine.volume, (volumeRange.y - volumeRange.x) * volume * dashboard.tachometer.rpmPercentLocal + volumeRange.x, 0.002f * volume * dashboard.tachometer.rpmPercentLocal);
                engine.pitch = Mathf.MoveTowards(engine.pitch, (pitchRange.y - pitchRange.x) * dashboard.tachometer.rpmPercentLocal + pitchRange.x, 0.015f * dashboard.tachometer.rpmPercentLocal);
            }
        }
        else
        {
            Attenuation();
        }

        // Wind is updated in every state, including crash and pause.
        wind.volume = Main.car.velocity / 100f * noise;
    }

    public void Traffic()
    {
        traffic.Play();
    }

    void Crash(float velocity)
    {
        isCrash = true;
    }

    void Pause()
    {
        isPause = true;
        engine.Pause();
    }

    void Resume()
    {
        isPause = false;
        engine.UnPause();
    }

    void ResetPlayer()
    {
        isPause = false;
        isCrash = false;
        isResetPlayer = true;
    }

    void ResetAudio()
    {
        // PlayEngine leaves the pitch at 0, so it is set back to 1 after the call. The crash clip
        // goes back to full because Attenuation faded it toward 0.
        PlayEngine();
        engine.volume = 0;
        engine.pitch = 1f;
        screech.volume = 0;
        screech.pitch = 1f;
        crash.volume = 1f;
        crash.pitch = 1f;
    }

    public void PlayEngine()
    {
        engine.volume = 0;
        engine.pitch = 0;
        engine.Play();
    }

    public void Gear()
    {
        gear.Play();
    }

    public void Hit(float force)
    {
        // A force of 10 gives 10/33 + 0.4 ≈ 0.70 on hit_1, and a force of 20 gives ≈ 1.01. A force
        // above 20 plays hit_2 at its own set volume.
        if (force <= 20)
        {
            hit_1.volume = force / 33f + 0.4f;
            hit_1.Play();
        }
        else
        {
            hit_2.Play();
        }
    }

	private void LateUpdate()
	{
    }

    public void Screech(float volume, float pitch)
    {
        // Inputs of 0.1 and 0.5 give a volume of |0.05| * 4 = 0.2 and a pitch of 1.2.
        screech.volume = Mathf.Abs(volume * pitch) * 4f;
        screech.pitch = pitch + 0.7f;
    }

    public void PlayCrash()
    {
        crash.Play();
    }

    void Attenuation()
    {
        // This is a linear per-frame fade: engine volume at 1 takes 1000 frames to reach 0, while
        // the crash clip fades five times faster.
        engine.volume = Mathf.MoveTowards(engine.volume, 0, 0.001f);
        engine.pitch = Mathf.MoveTowards(engine.pitch, 0f, 0.009f);

        screech.volume = Mathf.MoveTowards(screech.volume, 0, 0.001f);
        screech.pitch = Mathf.MoveTowards(screech.pitch, 0f, 0.011f);

        crash.volume = Mathf.MoveTowards(crash.volume, 0, 0.005f);
        crash.pitch = Mathf.MoveTowards(crash.pitch, 0f, 0.009f);
    }
}
