/*
 * Drives an older day-night cycle on a 0–1439 minute clock that advances two minutes per second,
 * so a full day takes 720 seconds. Update moves the moon during the night span and calls
 * UpdateWeather every 20th frame. UpdateWeather turns the light a quarter degree per minute,
 * blends the eight-entry palettes, swaps the day and night lights once per transition, and drifts
 * the sky, stars and clouds. TimeGetString formats the clock as HH:MM.
 */
using UnityEngine;

public class cs_weathersystem : MonoBehaviour {

	public GameObject Light;
	Light DirLight;
	public Vector3 VLight;
	[Range(0, 1439)]
	public float DayTime;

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
	bool changesky;

	Transform Moon;
	Vector3 Vmoon;

	int itime;
	float ttime;
	float delta;

	Vector2 CloudVector = new Vector2(0.00f, -2.06f);

	void Start()
	{
        // The int overload gives a whole minute from 30 to 1429.
        DayTime = Random.Range(30, 1430);

		Moon = transform.Find("Moon");
		Vmoon = Moon.localPosition;

		range10 = range00 - range01;
		koefright = right / range11;
		koefleft = left / range10;

		timelenght = (int)range01 / ColorSDir.Length;

		cSky = Color.white;

		Light = GameObject.Find("Global Direction");
		DirLight = Light.transform.GetChild(0).GetComponent<Light>();
		VLight = Light.transform.localEulerAngles;
		UpdateWeather();
	}

	public Color cstar = new Color(0.3f, 0.3f, 0.3f);

	void Update () 
	{
		delta = Time.deltaTime * 2;
		DayTime += delta;
		if(DayTime > 1439)
		{
			DayTime = 0;
		}

        if (DayTime > range00)
        {
            // koefleft = −585 / (1090 − 1440) ≈ 1.67, so x runs from −585 at minute 1090 to 0 at
            // 1440, then via koefright to 585 at minute 350. y = 210 − x²/1000 drops to about −132
            // at both ends.
            Vmoon.x = (DayTime - range01) * koefleft;
            Vmoon.y = 210 - Vmoon.x * Vmoon.x / 1000;
            Moon.localPosition = Vmoon;
        }
        else if (DayTime < range11)
        {
            Vmoon.x = DayTime * koefright;
            Vmoon.y = 210 - Vmoon.x * Vmoon.x / 1000;
            Moon.localPosition = Vmoon;
        }
        if (Time.frameCount % 20 == 0)
        {
            UpdateWeather();
        }
	}

    float range10;

    float range00 = 1090;
    float range01 = 1440;

    float range11 = 350;

    float left = -585;
    float right = 585;

    float koefright;
    float koefleft;

	int timelenght;

	void UpdateWeather()
	{
		VLight.y = (DayTime/4);
		Light.transform.localEulerAngles = VLight;

		// With the eight-entry palettes, timelenght is 1440 / 8 = 180. Minute 400 gives itime 2
		// and ttime 40/180 ≈ 0.22, and entry 7 blends back into entry 0.
		itime = (int)(DayTime / timelenght);

		ttime = (DayTime - itime * timelenght) / timelenght;	

		DirLight.color = Color.LerpUnclamped(ColorSDir[itime], (itime+1) < 8 ? ColorSDir[itime+1] : ColorSDir[0] , ttime);

		RenderSettings.ambientLight = Color.LerpUnclamped(ColorSAmb[itime], (itime+1) < 8 ? ColorSAmb[itime+1] : ColorSAmb[0], ttime);

		RenderSettings.fogColor = Color.LerpUnclamped(ColorSFog[itime], (itime+1) < 8 ? ColorSFog[itime+1] : ColorSFog[0] , ttime);
		
		if((int)DayTime > 1134 || (int)DayTime < 350)
		{
			// changesky holds the night state, so the light swap and the new random targets happen
			// once per transition.
			if(!changesky)
			{
				DirLight.enabled = false;
				DirLight = Light.transform.GetChild(1).GetComponent<Light>();
				DirLight.enabled = true;
				skya = Random.Range(0.047f, 0.22f);
                stara = skya;
				cSky = mSky.color;
				cSky.a = skya;
				changesky = true;
				print("NIGHT! Cloud: " + skya + "; Stars: " + stara);
			}
		}
		else
		{
			if(changesky)
			{
				DirLight.enabled = false;
				DirLight = Light.transform.GetChild(0).GetComponent<Light>();
				DirLight.enabled = true;
				skya = Random.Range(0.3f, 0.8f);
				stara = 1f;
				cSky = mSky.color;
				cSky.a = skya;
				changesky = false;
				print("DAY! Cloud: " + skya + "; Stars: " + stara);
			}
		}
		mSky.color = Color.Lerp(mSky.color, cSky, Time.deltaTime/30);
		
		mStars.SetFloat("_alpha", Mathf.Lerp(mStars.GetFloat("_alpha"), stara, delta/30));
		
		CloudVector += Vector2.right * delta / 1000f;
		mSky.SetTextureOffset("_MainTex", CloudVector);
	}

	public string TimeGetString()
	{
		return ((int)DayTime/60).ToString("00") + ":" + ((int)DayTime%60).ToString("00");
	}
	
}
