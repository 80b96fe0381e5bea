/*
 * Runs a day-night cycle in which DayTime goes from 0 to 1 across each half and wraps as isDay
 * flips. Start picks a random phase. In online rooms it follows the room's daytime setting
 * instead: "day" and "night" fix the phase and disable the component, so only the pass that Start
 * forces is applied. Update advances time, sets light intensity and moves the sun or moon.
 * ChangeDay swaps the lights and sky targets at each flip, and UpdateV2 turns the light and blends
 * the eight-entry palettes.
 */
using UnityEngine;

public class cs_WeatherSystem_v2 : MonoBehaviour {

    public GameObject Light;
    Light DirLight;
    public Vector3 VLight;
    [Range(0, 1)]
    public float DayTime;

    public bool isDay = true;

    public Color[] ColorSDir = new Color[8];
    public Color[] ColorSAmb = new Color[8];
    public Color[] ColorSFog = new Color[8];

    public Material mSky;
    public Color cSky = Color.white;
    float skya = 0.3f;

    public Material mStars;
    float stara = 0.2f;

    public bool editor_onlight;
    public bool editor_onsky;

    Transform Moon;
    Transform Sun;
    Vector3 Vmoon;

    int itime;
    float ttime;
    float delta;

    Vector2 CloudVector = new Vector2(0.00f, -2.06f);

    float   range00 = 1090, 
            range01 = 1440, 
            range11 = 350, 
            left = -585,
            right = 585;
   
    float   range10,
    koefright,
    koefleft;

    float segment = 0.25f;

    int timelenght;

    public Light LDay;
    public Light LNight;

    float py;
    float intensity;

    bool isOnline;

    void Start()
    {
        DayTime = Random.Range(0, 1f);
        // The int overload excludes 3, so night is chosen one time in three.
        isDay = Random.Range(0, 3) == 0 ? false : true;

        if(DataTransfer.Inst.modeType == ModeType.ONLINE)
        {
            isOnline = true;
            switch(PhotonNetwork.room.CustomProperties["daytime"].ToString())
            {
                case "day":
                    DayTime = 0.67f;
                    isDay = true;
                    enabled = false;
                    break;
                case "night":
                    isDay = false;
                    DayTime = 0.45f;
                    enabled = false;
                    break;
                case "auto":
                    enabled = true;
                    break;
            }
        }

        Moon = transform.Find("Moon");
        Sun = transform.Find("Sun");
        Vmoon = Moon.localPosition;

        koefright = right / range11;
        koefleft = left / (range00 - range01);

        timelenght = (int)range01 / ColorSDir.Length;

        cSky = mSky.color;

        VLight = Light.transform.localEulerAngles;

        // VLight was read from the assigned object above. Light now becomes Global Direction,
        // whose child 0 is the day light and child 1 the night light.
        Light = GameObject.Find("Global Direction");
        LDay = Light.transform.GetChild(0).GetComponent<Light>();
        LNight = Light.transform.GetChild(1).GetComponent<Light>();
        DirLight = isDay ? LDay : LNight;
        if(isDay)
        {
            stara = 1f;
        }
        // These are called directly so the scene is set even if the component was just disabled.
        ChangeDay();
        Update();
        UpdateV2();
    }

    void Update()
    {
        // A day half lasts 1 / 0.005 = 200 seconds, and a night half lasts 200 / 1.75, about 114
        // seconds.
        delta = Time.deltaTime * 0.005f * (isDay ? 1 : 1.75f);
        DayTime += delta;
        if(DayTime > 1)
        {
            DayTime = 0;

            isDay = !isDay;
            ChangeDay();
        }

        // py = 1 − (2t − 1)², which is 0 at both ends and 1 at t = 0.5. For example, t = 0.05
        // gives py 0.19 and intensity 0.57, and from about t = 0.092 the intensity stays at 1.
        py = Mathf.Pow((DayTime*2-1), 2) * -1 + 1;
        intensity = py*3;
        if(intensity > 1)
        {
            intensity = 1f;
        }
        LDay.intensity = LNight.intensity = intensity;

        if (Time.frameCount % 25 == 0)
        {
            UpdateV2();
        }

        // x runs from −250 to 250 over the half, and y peaks at 100 midway.
        Vmoon.x = -250 + 500 * DayTime;
        Vmoon.y = 100 * py;
        if (!isDay)
        {
            Moon.localPosition = Vmoon;
        }
        else
        {
            Sun.localPosition = Vmoon;
        }
    }

    public void ChangeDay()
    {
        LDay.enabled = isDay;
        LNight.enabled = !isDay;

        DirLight = isDay ? LDay : LNight;

        if(isDay)
        {
            buildingLight.SetFloat("_isEnabled", 1f);
            skya = Random.Range(0.3f, 0.8f);
            stara = 1f;
            cSky.a = skya;
            Vmoon.x = -500;
            Vmoon.y = -100;
            Moon.localPosition = Vmoon;
        }
        else
        {
            buildingLight.SetFloat("_isEnabled", 0f);
            Vmoon.x = -500;
            Vmoon.y = -100;
            Sun.localPosition = Vmoon;
            skya = Random.Range(0.100f, 0.22f);
            stara = Random.Range(0.1f,0.2f);
            cSky.a = skya;
        }
        UpdateV2();
    }

    public Material buildingLight;

    void UpdateV2()
    {
        VLight.y = 90 + (DayTime) * 180 + (isDay ? 0 : 180);
        Light.transform.localEulerAngles = VLight;

        // Each half has four segments of 0.25, with night using palette entries 4 to 7, and the
        // blend runs from final_number − 1 to final_number. Day t = 0.6 blends entries 1→2 at 0.4.
        // Day t = 0.1 gives current −1, which wraps to 7.
        int itime = (int)(DayTime / segment);
        int final_number = itime + (isDay ? 0 : 4);
        int current_number = final_number - 1;
        if(current_number == -1)
        {
            current_number = 7;
        }
        float ttime = (DayTime % segment) / segment;

        DirLight.color = Color.LerpUnclamped(ColorSDir[current_number], ColorSDir[final_number], ttime);

        RenderSettings.ambientLight = Color.LerpUnclamped(ColorSAmb[current_number], ColorSAmb[final_number], ttime);

        RenderSettings.fogColor = Color.LerpUnclamped(ColorSFog[current_number], ColorSFog[final_number], ttime);

        // Lerping by py makes the sky and stars snap to their targets midway through a half and
        // barely move near its ends.
        mSky.color = Color.Lerp(mSky.color, cSky, py);

        mStars.SetFloat("_alpha", Mathf.Lerp(mStars.GetFloat("_alpha"), stara, py));

        CloudVector += Vector2.right * Time.deltaTime / 100f;
        mSky.SetTextureOffset("_MainTex", CloudVector);

        
    }
}
