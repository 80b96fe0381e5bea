/*
 * Drives a car menu: each frame it keeps the buy button, price label and paint material in step
 * with the selected car, and animates a car swap by sliding the current model away, swapping in
 * the child matching SelectCars.indexCurrentCar, and sliding it back. Per-car tuning levels,
 * colour and metallic value are saved in PrefsJSON under "cars" and the car index. UpdateCar
 * copies them into Manager.carSettings and refreshes the UI, and ClickBuy saves a raised level and
 * then calls UpdateCar. COST is shared: ui_clicktuning, UpdateCar and the colour tab in Update set
 * it, while UpdateButtonBuy and ClickBuy read it. Static helpers convert colours to and from hex,
 * load scenes through a loading scene, and send requests to the game server that either block for
 * the reply or ignore it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Text;

public class cs_main : MonoBehaviour {
	/// <summary>
	/// Current menu screen; UpdateCar zeroes COST for an owned car only when this is Garage.
	/// </summary>
	public Windows window  = Windows.Main;
	public Windows oldWin = Windows.Main;
	public enum Windows{
		Main,
		Garage,
		Tuning,
		Options,
		Shop
	}

	/// <summary>
	/// Index into Manager.carSettings and also into this object's children, so child order must
	/// match the car list.
	/// </summary>
	public int SelectCar;
	/// <summary>
	/// The visible car model; Update hides it and replaces it with child SelectCar during a swap.
	/// </summary>
	public GameObject GOCar;

	public Color CarColor;
	public Text ui_headname;
	public Text ui_cost;
	public Text ui_Money;
	public Text ui_Gold;
	public Button ui_BuyButton;
	public ColorBlock[] ui_cb;
	/// <summary>
	/// Price shown and charged by ClickBuy; zero disables the buy button. oldCOST holds the last
	/// value written to ui_cost, so the label is rebuilt only on change.
	/// </summary>
	public int COST;
	private int oldCOST;
	
	public RectTransform ColorPointer;
	public RectTransform ColorCross;
	public RectTransform Footer;
	public uCPf.ColorPicker AreaUI;

	/// <summary>
	/// isChangeCar runs the swap animation; isfirst marks its outgoing phase, before the model is
	/// replaced.
	/// </summary>
	public bool isChangeCar;
	public bool isfirst = true;


	public bool isMoveCam;
	public bool isMoveTuning;

	Vector3 CamPosNew;
	Vector3 CamRotNew;



	public Transform PositionDummy;
	/// <summary>
	/// Metallic amount mirrored from MetalicSlider; UpdateCar sets it to 100 so that Update
	/// re-applies the slider's value.
	/// </summary>
	public float MetalicFloat = 100;
	public Transform trBarabanm;
	public Transform trTuning;
	public Transform CenterTuning;
	public RectTransform trStatTuningMain;
	private float xbaraban;
	private float xtuning;
	private float xTuning;
	public Button buttuning;
	public Button butstart;
public CarManager Manager;

	public Slider MetalicSlider;
	public Material Paint;


	/// <summary>
	/// Active tuning tab; "Color" makes Update price paint changes.
	/// </summary>
	public string TuningStr = "Tuning";

	public CanvasGroup BG_mode;
	public CanvasGroup modecanvas;
	/// <summary>
	/// Scans every car for the ranges UpdateTuning normalizes against. Acceleration is inverted:
	/// minAcceleration takes the largest default and maxAcceleration the smallest max.
	/// </summary>
	void TuningCalculate(){
		for(int i=0;i<Manager.carSettings.Count;i++){
			if(Manager.carSettings[i].tuning.defaultMaxSpeed < minSpeed){
				minSpeed = Manager.carSettings[i].tuning.defaultMaxSpeed;
			}
			if(Manager.carSettings[i].tuning.defaultControl < minContol){
				minContol = Manager.carSettings[i].tuning.defaultControl;
			}
			if(Manager.carSettings[i].tuning.defaultAcceleration > minAcceleration){
				minAcceleration = Manager.carSettings[i].tuning.defaultAcceleration;
			}
			if(Manager.carSettings[i].tuning.maxMaxSpeed > maxSpeed){
				maxSpeed = Manager.carSettings[i].tuning.maxMaxSpeed;
			}
			if(Manager.carSettings[i].tuning.maxControl > maxControl){
				maxControl = Manager.carSettings[i].tuning.maxControl;
			}
			if(Manager.carSettings[i].tuning.maxAcceleration < maxAcceleration){
				maxAcceleration = Manager.carSettings[i].tuning.maxAcceleration;
			}
		}
	}
	/// <summary>
	/// Zero cost disables the button; otherwise ui_cb[0] is used when the player can afford it and
	/// ui_cb[1] when not, so ui_cb needs two entries.
	/// </summary>
	void UpdateButtonBuy(){
		if(COST==0){
			ui_BuyButton.interactable = false;
			return;
		}
		ui_BuyButton.interactable = true;
		if(COST <= MoneyTransaction.GetMoney()){
			ui_BuyButton.colors = ui_cb[0];
		}else{
			ui_BuyButton.colors = ui_cb[1];
		}
	}

	void Update () {
		UpdateButtonBuy();
		// In the colour tab a price is set only when the picker or slider differs from the saved
		// paint; otherwise COST keeps its last value.
		if(TuningStr == "Color" ){
			if(AreaUI.color != Manager.carSettings[SelectCar].Color || Manager.carSettings[SelectCar].ColorMetalic != MetalicFloat){
				// Integer division rounds down to hundreds before the base 500 is added: 0.25
				// gives 2500 + 500 = 3000, and 0.5 gives 5500.
				COST = (int)(10000f * MetalicFloat) / 100 * 100 + 500;
			}
		}
		if(oldCOST != COST){
			oldCOST = COST;
			// N0 adds group separators, which are then turned into dots; with comma grouping,
			// 12345 shows as 12.345.
			ui_cost.text = COST.ToString("N0").Replace(",",".");
		}
		if(MetalicFloat!=MetalicSlider.value){
			MetalicFloat = MetalicSlider.value;
			// The two shader properties scale the same value by 1.2 and 3.
			Paint.SetFloat("_FresnelScale",MetalicFloat*1.2f);
			Paint.SetFloat("_MetalicScale",MetalicFloat*3);
		}

		isMoveCam = false;
		// Eases the tuning panel toward xTuning; at 60 fps the factor is 0.25, closing a quarter
		// of the gap each frame.
		CenterTuning.localPosition = new Vector3(Mathf.Lerp(CenterTuning.localPosition.x,xTuning,Time.deltaTime * 15f),CenterTuning.localPosition.y,CenterTuning.localPosition.z);

		if(isChangeCar){
				// Outgoing phase: the model slides away along z toward 4.06.
				if(isfirst){
					GOCar.transform.localPosition = new Vector3(0f,GOCar.transform.localPosition.y,Mathf.Lerp(GOCar.transform.localPosition.z,4.06f,Time.deltaTime * 15f));
					// Lerp only approaches 4.06, so the swap triggers at 4.01 instead of waiting
					// for the exact target.
					if(GOCar.transform.localPosition.z>4.01f){
						SelectCar = SelectCars.indexCurrentCar;
						isfirst = false;
						GOCar.SetActive(false);
						// The new model starts where the old one stopped, so it slides back in
						// from the far position.
						transform.GetChild(SelectCar).localPosition = GOCar.transform.localPosition;
						GOCar = transform.GetChild(SelectCar).gameObject;
						GOCar.SetActive(true);
						UpdateCar();
					}

				}else{
					// Incoming phase slides back to z 0; the flags reset once the model is within
					// 0.02.
					GOCar.transform.localPosition = new Vector3(0f,GOCar.transform.localPosition.y,Mathf.Lerp(GOCar.transform.localPosition.z,0f,Time.deltaTime * 15f));
					if(GOCar.transform.localPosition.z<0.02f){
						isfirst = true;
						isChangeCar = false;
					}
				}
		 	
		}
	}

	/// <summary>
	/// Reloads the selected car's saved tuning levels, colour and metallic value from PrefsJSON
	/// into carSettings, then refreshes price, controls and stat bars. ClickBuy relies on this to
	/// pick up a level it has just saved.
	/// </summary>
	public void UpdateCar(){
		Manager.carSettings[SelectCar].tuning.currentAcceleration = PrefsJSON.GetInt("cars",""+SelectCar,"tunacceleration");
		Manager.carSettings[SelectCar].tuning.currentControl = PrefsJSON.GetInt("cars",""+SelectCar,"tuncontrol");
		Manager.carSettings[SelectCar].tuning.currentMaxSpeed = PrefsJSON.GetInt("cars",""+SelectCar,"tunspeed");
		Manager.carSettings[SelectCar].Color = hexToColor(PrefsJSON.GetString("cars",""+SelectCar,"color"));
		Manager.carSettings[SelectCar].ColorMetalic = PrefsJSON.GetFloat("cars",""+SelectCar,"colormetalic");
		// An unowned car shows its purchase price; an owned one zeroes the price in the garage and
		// otherwise leaves COST as it was.
		if(!Manager.carSettings[SelectCar].isBuy){
			COST = Manager.carSettings[SelectCar].cost;
		}else{
			if(window == Windows.Garage){
				COST = 0;
			}
		}
		buttuning.interactable = Manager.carSettings[SelectCar].isBuy;
		// Setting 100 first makes Update see a mismatch with the slider on the next frame and push
		// the car's metallic value into Paint, unless that value is itself 100.
		MetalicFloat = 100;
			MetalicSlider.value = Manager.carSettings[SelectCar].ColorMetalic;
		AreaUI.hsv = uCPf.HSV.ColorToHSV(Manager.carSettings[SelectCar].Color);
		AreaUI.UpdateUI();
		ui_headname.text = Manager.carSettings[SelectCar].name;
		UpdateTuning();
	}
	void UpdateCurrency(){
		ui_Money.text = MoneyTransaction.GetMoney().ToString();
		ui_Gold.text = MoneyTransaction.GetMoney().ToString();
	}
	/// <summary>
	/// Only starts the swap; Update reads the target index from SelectCars.indexCurrentCar when the
	/// outgoing slide ends.
	/// </summary>
	public void ChangeCar(){
		isfirst = true;
		isChangeCar = true;
	}

	public void ChangeTuning(string str){
		// Setting TuningCheck to 3 before ui_clicktuning(3) takes its toggle-off branch, which
		// clears the selection, zeroes COST and resets every row's colours. Strings other than the
		// two cases keep the previous panel target.
		TuningCheck = 3;
		ui_clicktuning(3);
		TuningStr = str;
		switch (str){
			case "Color":
				xTuning = 186.27f;
				break;
			case "Tuning":
			xTuning = 0;
				break;
		}
	}

	/// <summary>
	/// The minimums start at 10000 and the maximums at 0, so any smaller or larger car value
	/// replaces them.
	/// </summary>
	private float minSpeed = 10000f;
	private float minContol = 10000f;
	private float maxAcceleration = 10000f;
	private float maxSpeed;
	private float maxControl;
	private float minAcceleration;


	public Transform sliderMaxSpeed;
	public Transform sliderMaxControl;
	public Transform sliderMaxAcceleration;

	private Image slMaxSpeed;
	private Image slMaxSpeedNext;
	private Image slMaxControl;
	private Image slMaxControlNext;
	private Image slMaxAcceleration;
	private Image slMaxAccelerationNext;

	private Image slmainspeed;
	private Image slmainacceleration;
	private Image slmaincontrol;

	private Transform trModeSelect;
	/// <summary>
	/// Fills each stat's bars: the current bar and the main stat show the saved level, and the Next
	/// bar shows one level more. Each level adds a tenth of the gap between default and max.
	/// Example: default 100, max 200 and level 3 give 130; with a range of 90 to 250 the fill is
	/// 40/160 = 0.25, and the next level, 140, gives 0.3125, both then passed through
	/// GetFillAmount.
	/// </summary>
	void UpdateTuning(){
		for(int i=0;i<3;i++){
			float defaultCharacter = 0;
			float defaultCharacter2 = 0;
			float defaultCurrent = 0;
			float minChar = 0;
			float maxChar = 0;
			Image sliderCurrent = null;
			Image sliderCurrentAfter = null;
			Image stat = null;
			switch (i){
				case 0:
				defaultCharacter = Manager.carSettings[SelectCar].tuning.defaultMaxSpeed ;
				minChar = minSpeed;
				defaultCharacter2 = Manager.carSettings[SelectCar].tuning.maxMaxSpeed ;
				maxChar = maxSpeed;
				defaultCurrent = Manager.carSettings[SelectCar].tuning.currentMaxSpeed;
				sliderCurrent = slMaxSpeed;
				sliderCurrentAfter = slMaxSpeedNext;
				stat = slmainspeed;
				//max max speed
					break;
				case 1:
				defaultCharacter = Manager.carSettings[SelectCar].tuning.defaultControl ;
				minChar = minContol;
				defaultCharacter2 = Manager.carSettings[SelectCar].tuning.maxControl ;
				maxChar = maxControl;
				defaultCurrent = Manager.carSettings[SelectCar].tuning.currentControl ;
				sliderCurrent = slMaxControl;
				sliderCurrentAfter = slMaxControlNext;
				stat = slmaincontrol;
				//max control
					break;
				// Acceleration runs from max back to default with the level flipped to 10 minus
				// it, so level 0 gives defaultAcceleration and level 10 gives maxAcceleration; LS
				// of -1 still previews the level plus one.
				case 2:
				defaultCharacter = Manager.carSettings[SelectCar].tuning.maxAcceleration ;
				minChar = minAcceleration;
				defaultCharacter2 = Manager.carSettings[SelectCar].tuning.defaultAcceleration ;
				maxChar = maxAcceleration;
				
				defaultCurrent = 10-Manager.carSettings[SelectCar].tuning.currentAcceleration ;
				sliderCurrent = slMaxAcceleration;
				sliderCurrentAfter = slMaxAccelerationNext;
				stat = slmainacceleration;
				//max acceleration
					break;
			}
			int LS = 1;
			if(i==2){
				LS = -1;
			}
			float Increment = (defaultCharacter2 - defaultCharacter) /10;
			float val = defaultCharacter + (Increment)*(defaultCurrent);		
			float fillAmountCar =  (val-minChar)/(maxChar -  minChar);
			sliderCurrent.fillAmount = stat.fillAmount = GetFillAmount(fillAmountCar);
			val = defaultCharacter + (Increment)*(defaultCurrent+LS);		
			fillAmountCar =  (val-minChar)/(maxChar -  minChar);
			sliderCurrentAfter.fillAmount =GetFillAmount(fillAmountCar);
			
		}
	}

    /// <summary>
    /// Squeezes 0..1 into 0.025..0.925, then blends 76% of it with 24% of it floored to hundredths
    /// and adds 0.015. Example: 0.25 gives 0.19 + 0.06 + 0.015 = 0.265; 0 gives about 0.039 and 1
    /// about 0.939.
    /// </summary>
    private float GetFillAmount(float calc)
    {
        return (0.76f * (calc * 0.9f + 0.025f) + 0.24f * Mathf.Floor(100f * (calc * 0.9f + 0.025f)) / 100f) + 0.015f;
    }

    public int gamemode = -1;

	public Slider SliderGraphics;

	#region Tuning
		private Color ColorTuning = new Color(0.48f,1f,0.43f);
		private int TuningCheck = -1;
		/// <summary>
		/// ui_clicktuning uses three rows: columns 0 to 2 take the highlight colour, and column 3
		/// is a marker shown only on the selected row.
		/// </summary>
		Image[,] TunColor = new Image[6,4];
	#endregion

	/// <summary>
	/// Selects tuning row i, or clears the selection and zeroes COST when i is already selected;
	/// passing -1 deselects every row.
	/// </summary>
	public void ui_clicktuning(int i){
		
		if(TuningCheck != i){
			TuningCheck = i;
		}else{
			TuningCheck = -1;
			COST = 0;
		}
		for(int t = 0;t<3;t++){
			if(t==TuningCheck){
				
				for(int cl = 0;cl<3;cl++){
					TunColor[t,cl].color = ColorTuning;
				}
				switch (TuningCheck){
					case 0:
					if(Manager.carSettings[SelectCar].tuning.currentMaxSpeed > 9){
						COST = 0;
					}else{
						// Prices are 100, 200 and 300 for rows 0, 1 and 2; a level above 9 prices
						// at 0, which disables the buy button.
						COST = 100+t*100;
					}
					
					break;
					case 1:
					if(Manager.carSettings[SelectCar].tuning.currentAcceleration > 9){
						COST = 0;
					}else{
						COST = 100+t*100;
					}
					break;
					case 2:
					if(Manager.carSettings[SelectCar].tuning.currentControl > 9){
						COST = 0;
					}else{
						COST = 100+t*100;
					}
					break;
				}
				TunColor[t,3].color = Color.white;
			}else{
				for(int cl = 0;cl<3;cl++){
					TunColor[t,cl].color = Color.white;
				}
				TunColor[t,3].color = Color.clear;
			}
		}
	}
	

	/// <summary>
	/// Acts only with a row selected and only if DeleteMoney returns true; it saves the loaded
	/// level plus one, then UpdateCar reloads it into carSettings.
	/// </summary>
	public void ClickBuy(){
		if(TuningCheck!=-1){
			if(MoneyTransaction.DeleteMoney(COST)){
				switch (TuningCheck){
					case 0:
						PrefsJSON.Set("cars",""+SelectCar,"tunspeed",""+(Manager.carSettings[SelectCar].tuning.currentMaxSpeed + 1));
						break;
					case 1:
						PrefsJSON.Set("cars",""+SelectCar,"tunacceleration",""+(Manager.carSettings[SelectCar].tuning.currentAcceleration + 1));
						break;
					case 2:
						PrefsJSON.Set("cars",""+SelectCar,"tuncontrol",""+(Manager.carSettings[SelectCar].tuning.currentControl + 1));
						break;
				}
				UpdateCurrency();
				UpdateCar();
				// Deselecting first stops the second call from toggling the row off, so the row is
				// reselected and its price recomputed for the new level.
				int tmp = TuningCheck;
				ui_clicktuning(-1);
				ui_clicktuning(tmp);
			}
		}
	}

	/// <summary>
	/// Six uppercase hex digits without alpha; for example, (255,128,0) gives FF8000.
	/// </summary>
	public static string colorToHex(Color32 color)
	 {
		  return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
	 }
	/// <summary>
	/// Strips the 0x and # prefixes, then reads RRGGBB plus an optional AA, otherwise alpha is 255;
	/// "#FF8000" gives (255,128,0,255). Fewer than six characters make Substring throw, and non-hex
	/// digits make byte.Parse throw.
	/// </summary>
	public static Color hexToColor(string hex)
	 {
		  hex = hex.Replace ("0x", string.Empty);
		  hex = hex.Replace ("#", string.Empty);
		  byte a = 255;
		  byte r = byte.Parse(hex.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
		  byte g = byte.Parse(hex.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
		  byte b = byte.Parse(hex.Substring(4,2), System.Globalization.NumberStyles.HexNumber);
		  if (hex.Length == 8){
		   a = byte.Parse(hex.Substring(6,2), System.Globalization.NumberStyles.HexNumber);
		  }
		  return new Color32(r,g,b,a);
	 }

	/// <summary>
	/// Address of the game server, from the text resource System/Server; callers append the
	/// request's file name.
	/// </summary>
	public static string url_server = ((TextAsset)Resources.Load("System/Server", typeof(TextAsset))).text.Trim();
	/// <summary>
	/// Store page link built from the app's own identifier.
	/// </summary>
	public static string url_googleplay { get { return "https://play.google.com/store/apps/details?id=" + Application.identifier; } }
	public static string Identifier { get { return SystemInfo.deviceUniqueIdentifier; } }
	/// <summary>
	/// Set by LoadLevel to the last level requested.
	/// </summary>
	public static string lastloadlevel;
	public static int adscountloader;

	/// <summary>
	/// Every level goes through the loading scene, which reads "_loadlevel" and "_ismp".
	/// </summary>
	public static void LoadLevel(string level, bool isMultiplayer)
	{
		PlayerPrefs.SetString("_loadlevel", level);
		// Stored as "True" or "False" through bool.ToString.
		PlayerPrefs.SetString("_ismp", isMultiplayer.ToString());
		lastloadlevel = level;
		SceneManager.LoadScene("scene_Load");
	}

	/// <summary>
	/// A random HSV colour in the six-digit form that hexToColor reads back.
	/// </summary>
	public static string RandomColorHEX()
	{
		return colorToHex(UnityEngine.Random.ColorHSV());
	}

	/// <summary>
	/// The server's reply format: key→value pairs joined by ↔.
	/// </summary>
	public static System.Collections.Hashtable LsToHashTable(string line)
	{
		System.Collections.Hashtable hs = new System.Collections.Hashtable();
		// Items without exactly one → are skipped, and a repeated key keeps its last value;
		// "a→1↔b→2" gives a=1 and b=2, and an empty string gives an empty table.
		foreach (string item in line.Split('↔'))
		{
			string[] sub = item.Split('→');
			if (sub.Length == 2)
				hs[sub[0]] = sub[1];
		}
		return hs;
	}

	/// <summary>
	/// Tells the server the player is online and waits for the reply, as ShareGame waits for its
	/// file. The reply gives the player's server id, nickname, referral key, medals and, on the
	/// first request of a day, the daily-bonus state.
	/// </summary>
	public static void SendOnline()
	{
		WWW www = new WWW(url_server + "RTDO_online.php?deviceid=" + Identifier);
		// Spins until the request finishes, blocking the calling thread for the whole round trip.
		while (!www.isDone)
		{
			//do nothing
		}
		// On failure only the online flag changes; earlier stored player values stay.
		if (www.error != null)
		{
			PrefsJSON.Set("player", "isOnline", "False");
			return;
		}
		System.Collections.Hashtable info = LsToHashTable(www.text);
		PrefsJSON.Set("player", "asset", (string)info["asset"]);
		PrefsJSON.Set("player", "name", (string)info["nickname"]);
		// bde is stored only when the reply carries it, so the previous value survives other
		// requests.
		if (info["bde"] != null)
		{
			PrefsJSON.Set("player", "bde", (string)info["bde"]);
		}
		PrefsJSON.Set("player", "isOnline", "True");
		PlayerPrefs.SetString("_refkey", (string)info["refkey"]);
		PlayerPrefs.SetString("_gold", (string)info["gold"]);
		PlayerPrefs.SetString("_silver", (string)info["silver"]);
		PlayerPrefs.SetString("_bronze", (string)info["bronze"]);
	}

	/// <summary>
	/// A free-ride score for the leaderboard.
	/// </summary>
	public static void SendScoreFreeride(int score)
	{
		// Starts the request and drops it; the reply is never read.
		new WWW(url_server + "RTDO_sendscore.php?deviceid=" + Identifier + "&mode=free&score=" + score);
	}

	/// <summary>
	/// Race points for the leaderboard and medals: 3 for first place down to 1 for third.
	/// </summary>
	public static void SendScoreRace(int points)
	{
		// Same endpoint as free ride, told apart by mode=race.
		new WWW(url_server + "RTDO_sendscore.php?deviceid=" + Identifier + "&mode=race&score=" + points);
	}

	public static Sprite Base64ToSprite(string base64)
	{
		Texture2D texture = TextureScale.Base64ToTexture2D(base64);
		// The sprite covers the whole texture, with its pivot at the centre.
		return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
	}
}
