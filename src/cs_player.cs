/*
 * Runs the player's profile screen. It fills the name, stats and medal counts from PrefsJSON and
 * PlayerPrefs, loads and uploads the avatar, renames the player and redeems coupon and referral
 * codes. It also shows other users' profiles with friend requests and saves or restores progress
 * on the server. Server calls are WWW requests built from cs_main.url_server and
 * cs_main.Identifier; most replies are awaited by coroutines that poll isDone on a short delay
 * before updating the UI or stored data. Prompts go through cs_PopUp, whose callbacks here read
 * the typed text from its InputText.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;   

public class cs_player : MonoBehaviour
{
	/// <summary>
	/// These three are found by scene object name in Awake, so renaming those objects breaks the
	/// lookups.
	/// </summary>
	private Text ui_head_playername;
	private Text ui_profile_id;
	private InputField ui_profile_playername;

	public string player_name;
	public Image ProfileAvatar;
	public Transform ProfileGold;
	public Image HeaderProfileAvatar;
	public CarManager Manager;
	public Transform tr_edit;
	public Sprite icon_edit;
	public Sprite icon_load;
	public GameObject UserProfile;
	public GameObject UserProfileLoad;
	public Sprite UserNoAvatar;
	public Text UserProfileText;
	public Image UserProfileAvatar;
	public Transform UserProfileGold;
	public Button UserProfileButFriend;

	/// <summary>
	/// Avatar download started in Start and polled by LoadAvatar.
	/// </summary>
	private WWW www_loadavatar;

	public bool isOpenUserProfile;

	/// <summary>
	/// Id and name of the profile opened by OpenProfile, used by SendFriendTo and
	/// OpenFriendInventory; CloseProfile resets them to these placeholder values.
	/// </summary>
	private string UserIDbase = "nullid";
	private string UserName = "nullname";

	private void Awake()
	{
		ui_head_playername = GameObject.Find("ui_playername").GetComponent<Text>();
		ui_profile_playername = GameObject.Find("profile_nickname_field").GetComponent<InputField>();
		ui_profile_id = GameObject.Find("profile_id").GetComponent<Text>();
		// UpdatePlayer uses the three fields found above, so it must run after them.
		UpdatePlayer();
		// Picks the car with the highest countenter; the strict comparison keeps the earlier index
		// on ties, so counts 2, 5, 5 give index 1.
		int favoriteIndex = -1;
		int maxEnter = 0;
		for (int i = 0; i < Manager.carSettings.Count; i++)
		{
			if (maxEnter < PrefsJSON.GetInt("cars", "" + i, "countenter"))
			{
				maxEnter = PrefsJSON.GetInt("cars", "" + i, "countenter");
				favoriteIndex = i;
			}
		}
		GameObject.Find("ui_favorite_car").GetComponent<Image>().sprite = Manager.carSettings[favoriteIndex].sprite;
		// Total distance is cast to int, so 12.9 shows as 12.
		GameObject.Find("ui_all_km").GetComponent<Text>().text = Lang.Get("profile_score_allkm", "" + (int)PrefsJSON.GetFloat("player", "stats", "totalDistance"));
		GameObject.Find("ui_all_money").GetComponent<Text>().text = Lang.Get("profile_score_allmoney", PrefsJSON.GetString("player", "stats", "totalEarned"));
		// Aggressor score is the average hazard level per run times 10, shown with up to two
		// decimals; a sum of 3 over 4 runs gives 7.5.
		GameObject.Find("ui_level_aggressor").GetComponent<Text>().text = Lang.Get("profile_score_aggressor", "" + (PrefsJSON.GetFloat("player", "stats", "sumHazardLevel") / PrefsJSON.GetFloat("player", "stats", "countRuns") * 10f).ToString("##.##"));
		GameObject.Find("ui_cost_fines").GetComponent<Text>().text = Lang.Get("profile_score_costfine", PrefsJSON.GetString("player", "stats", "amountFines"));
	}

	private void Start()
	{
		// The request starts here, and LoadAvatar polls it until it is done.
		www_loadavatar = new WWW(cs_main.url_server + "RTDO_getAvatar.php?deviceid=" + cs_main.Identifier);
		StartCoroutine(LoadAvatar());
        // The launch count defaults to 1 when it was never stored.
        int launchCount = PlayerPrefs.GetInt("launch", 1);
        // At most one prompt per launch. A name still containing "Player #" gets the nickname
        // input (16 characters max, 3 min); otherwise every fourth launch (4, 8, 12…) asks for a
        // rating until isRateGP is set. Clearing isLaunch stops Start from prompting again while
        // the flag stays false.
        if (sc_FisrtScene.isLaunch && player_name.Contains("Player #"))
        {
            sc_FisrtScene.isLaunch = false;
            cs_PopUp.Show_Input(EnterNickName, 16, Lang.Get("popup_hifriend"), Lang.Get("popup_enternick"), Lang.Get("popup_whatyourname"), Lang.Get("popup_later"), Lang.Get("popup_enter"), 3);
        }
        else if (sc_FisrtScene.isLaunch && launchCount % 4 == 0 && !PlayerPrefs.HasKey("isRateGP"))
        {
            sc_FisrtScene.isLaunch = false;
            cs_PopUp.Show(OpenGP, Lang.Get("popup_rategame_title"), Lang.Get("popup_rategame_message"), Lang.Get("popup_rategame_later"), Lang.Get("popup_rategame_ok"));
        }
	}

	private void OpenGP()
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.zennerex.rtdonline");
		// Marks rating as done, so the rate prompt condition in Start fails on later launches.
		PlayerPrefs.SetInt("isRateGP", 1);
	}

	public void EnterNickName()
	{
		// cs_PopUp copies the field into InputText before calling back, so this holds the
		// confirmed text.
		string inputText = FindObjectOfType<cs_PopUp>().InputText;
		StopCoroutine("ChangeNickName");
		StartCoroutine(ChangeNickName(inputText));
	}

	public void UpdatePlayer()
	{
		// Takes the edit icon out of the loading-spinner state that ChangeNickName sets.
		tr_edit.GetComponent<cs_rotate>().enabled = false;
		tr_edit.localRotation = Quaternion.Euler(0f, 0f, 0f);
		tr_edit.GetComponent<Image>().sprite = icon_edit;
		// The stored name wins over the field, so calling this after a rejected or failed rename
		// reverts the field.
		player_name = PrefsJSON.GetString("player", "name");
		// Entry 0 of the lobby user list is written as the local player.
		PhotonManagerLobby.usersList[0].nickName = player_name;
		ui_head_playername.text = player_name;
		ui_profile_playername.text = player_name;
		ui_profile_id.text = Lang.Get("coupone_you") + ":";
		ui_profile_id.transform.GetChild(0).GetComponent<InputField>().text = PlayerPrefs.GetString("_refkey");
		ProfileGold.Find("place_1_text").GetComponent<Text>().text = "x" + PlayerPrefs.GetString("_gold");
		ProfileGold.Find("place_2_text").GetComponent<Text>().text = "x" + PlayerPrefs.GetString("_silver");
		ProfileGold.Find("place_3_text").GetComponent<Text>().text = "x" + PlayerPrefs.GetString("_bronze");
	}

	public void ChangeNick()
	{
		// Names containing "Player #" or shorter than 3 characters are rejected, and UpdatePlayer
		// restores the saved name.
		player_name = ui_profile_playername.text;
		if (player_name.Contains("Player #"))
		{
			UpdatePlayer();
			cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_nicknameisuse"));
		}
		else if (player_name.Length < 3)
		{
			UpdatePlayer();
			cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_nicknamelenght"));
		}
		else
		{
			StopCoroutine("ChangeNickName");
			StartCoroutine(ChangeNickName(player_name));
		}
	}

	private IEnumerator ChangeNickName(string name)
	{
		bool isload = false;
		// The spinner is on while the request runs; every path then calls UpdatePlayer, which
		// switches it off.
		tr_edit.GetComponent<cs_rotate>().enabled = true;
		tr_edit.GetComponent<Image>().sprite = icon_load;
		// The name is URL-escaped so spaces and symbols survive in the query string.
		string query = cs_main.url_server + "RTDO_changenick.php?deviceid=" + cs_main.Identifier + "&playernick=" + WWW.EscapeURL(name);
		WWW WWWchangenick = new WWW(query);
		while (!isload)
		{
			if (WWWchangenick.isDone)
			{
				if (WWWchangenick.error == null)
				{
					// A reply longer than one character means the name is taken; otherwise the
					// name is saved locally before the refresh.
					if (WWWchangenick.text.Length > 1)
					{
						cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_nicknameisuse"));
						UpdatePlayer();
					}
					else
					{
						PrefsJSON.Set("player", "name", name);
						UpdatePlayer();
					}
					yield return null;
				}
				else
				{
					// On a network error nothing is saved, and the field reverts.
					UpdatePlayer();
					yield return null;
				}
				// The loop ends after one more 0.05 s wait.
				isload = true;
			}
			yield return new WaitForSeconds(0.05f);
		}
		yield return null;
	}

	private IEnumerator GetRefBonusCode(string code)
	{
		bool isload = false;
		// Referral redemption is sent together with this device's identifier.
		string query = cs_main.url_server + "RTDO_getrefbonus.php?deviceid=" + cs_main.Identifier + "&code=" + code;
		WWW WWW_bonus = new WWW(query);
		while (!isload)
		{
			if (WWW_bonus.isDone)
			{
				if (WWW_bonus.error == null)
				{
					// Two known error replies get their own messages; any other non-empty reply is
					// a bonus passed to cs_bonus.Get, and an empty reply does nothing.
					if (WWW_bonus.text == "RefActive")
					{
						cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_ref_reactive"));
					}
					else if (WWW_bonus.text == "KeyIsNotCorrect")
					{
						cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_ref_error"));
					}
					else if (WWW_bonus.text.Length > 0)
					{
						cs_bonus.Get(WWW_bonus.text);
					}
					yield return null;
				}
				else
				{
					yield return null;
				}
				isload = true;
			}
			yield return new WaitForSeconds(0.1f);
		}
		yield return null;
	}

	private IEnumerator GetBonusCode(string code)
	{
		bool isload = false;
		string query = cs_main.url_server + "RTDO_getcouponbonus.php?code=" + code;
		WWW WWW_bonus = new WWW(query);
		while (!isload)
		{
			if (WWW_bonus.isDone)
			{
				if (WWW_bonus.error == null)
				{
					// A "null" reply means the coupon is invalid.
					if (WWW_bonus.text == "null")
					{
						cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_coupon_error"));
					}
					else if (WWW_bonus.text.Length > 0)
					{
						cs_bonus.Get(WWW_bonus.text);
						// Successful codes are appended with a ";" terminator, so "" becomes
						// "ABCD;" and then "ABCD;EFGH;", which EnterBonusCode checks for reuse.
						PlayerPrefs.SetString("_hidecoup", PlayerPrefs.GetString("_hidecoup") + code + ";");
					}
					yield return null;
				}
				else
				{
					yield return null;
				}
				isload = true;
			}
			yield return new WaitForSeconds(0.1f);
		}
		yield return null;
	}

	public void AvatarPick()
	{
		// Skips opening a second picker while one is already open.
		if (NativeGallery.IsMediaPickerBusy())
		{
			return;
		}
		PickImage();
	}

	private void PickImage()
	{
		NativeGallery.Permission permission = NativeGallery.GetImageFromGallery(delegate (string path)
		{
			// A null path means nothing was picked.
			if (path != null)
			{
				Texture2D texture = NativeGallery.LoadImageAtPath(path, -1, true, true, false);
				if (texture == null)
				{
					Debug.Log("Couldn't load texture from " + path);
					return;
				}
				// Resizing to 128x128 matches the sprite rect on the next line and sets the size
				// of the uploaded image.
				texture = TextureScale.Resize(texture, 128, 128);
				Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f));
				HeaderProfileAvatar.sprite = ProfileAvatar.sprite = sprite;
				// The local UI and the lobby entry update right away; the upload's reply is never
				// read.
				PhotonManagerLobby.usersList[0].avatar = sprite;
				string str = TextureScale.Texture2DToBase64(texture);
				WWWForm form = new WWWForm();
				form.AddField("deviceid", cs_main.Identifier);
				form.AddField("avatar", str);
				string url = cs_main.url_server + "RTDO_sendAvatar.php";
				new WWW(url, form);
			}
		}, string.Empty, "image/*", -1);
	}

	private IEnumerator LoadAvatar()
	{
		bool isload = false;
		while (!isload)
		{
			if (www_loadavatar.isDone)
			{
				if (www_loadavatar.error == null)
				{
					try
					{
						// A reply that fails to decode throws into the catch, which only logs and
						// leaves the current avatar in place.
						Texture2D texture = TextureScale.Base64ToTexture2D(www_loadavatar.text);
						Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f));
						HeaderProfileAvatar.sprite = ProfileAvatar.sprite = sprite;
						PhotonManagerLobby.usersList[0].avatar = sprite;
					}
					catch
					{
						Debug.Log("Avatar is null");
					}
					yield return null;
				}
				else
				{
					Debug.Log("Avatar load error");
					yield return null;
				}
				isload = true;
			}
			yield return new WaitForSeconds(0.2f);
		}
		yield return null;
	}

	public void OpenInputPopUp()
	{
		// The 5-character limit fits 4-character coupons, and any other length up to 5 goes to the
		// referral check; no minimum length is set.
		cs_PopUp.Show_Input(EnterBonusCode, 5, Lang.Get("coupin_popup_title"), "XXXX / XXXXX", Lang.Get("coupin_popup_message", "\n"), Lang.Get("popup_back"), Lang.Get("popup_enter"));
	}

	public void EnterBonusCode()
	{
		// Uppercasing makes "abcd" and "ABCD" the same code.
		string code = FindObjectOfType<cs_PopUp>().InputText.ToUpper();
		if (code.Length == 4)
		{
			print(">>" + PlayerPrefs.GetString("_hidecoup"));
			bool isNew = true;
			// Splitting "ABCD;EFGH;" gives "ABCD", "EFGH" and a trailing empty entry, which never
			// equals a 4-character code.
			string[] usedCodes = PlayerPrefs.GetString("_hidecoup").Split(";"[0]);
			foreach (string usedCode in usedCodes)
			{
				if (usedCode == code)
				{
					isNew = false;
					break;
				}
			}
			if (isNew)
			{
				StartCoroutine(GetBonusCode(code));
			}
			else
			{
				cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_coupon_reuse", code));
			}
		}
		else
		{
			// Any other length, including 0 to 3 and 5, is sent as a referral code.
			StartCoroutine(GetRefBonusCode(code));
		}
	}

	public void OpenProfile(string id, string name)
	{
		isOpenUserProfile = true;
		UserIDbase = id;
		UserName = name;
		StopCoroutine("LoadUserInfo");
		// Placeholders and the loading block show until the reply from LoadUserInfo reaches
		// UpdateProfile.
		UserProfileLoad.SetActive(true);
		UserProfile.SetActive(true);
		UserProfileAvatar.sprite = UserNoAvatar;
		UserProfileText.text = Lang.Get("mp_lobby_topic_nick") + ": " + name + Environment.NewLine + Lang.Get("status_online") + ": -" + Environment.NewLine + Lang.Get("friend_title_status") + ": -";
		string gold = "-";
		string silver = "-";
		string bronze = "-";
		UserProfileGold.Find("place_1_text").GetComponent<Text>().text = "x" + gold;
		UserProfileGold.Find("place_2_text").GetComponent<Text>().text = "x" + silver;
		UserProfileGold.Find("place_3_text").GetComponent<Text>().text = "x" + bronze;
		// Started by name, so StopCoroutine("LoadUserInfo") stops an earlier request.
		StartCoroutine("LoadUserInfo", id);
	}

	public void CloseProfile()
	{
		isOpenUserProfile = false;
		UserProfile.SetActive(false);
		UserIDbase = "nullid";
		UserName = "nullname";
		// Stopping LoadUserInfo keeps a late reply from refilling the closed panel.
		StopCoroutine("LoadUserInfo");
	}

	public void SendFriendTo()
	{
		// Sends the request with event 0 without reading the reply, then disables the button so it
		// can't be sent twice from this view.
		new WWW(cs_main.url_server + "RTDO_friend.php?deviceid=" + cs_main.Identifier + "&friendid=" + UserIDbase + "&event=0");
		cs_PopUp.Show(Lang.Get("popup_info_title"), Lang.Get("popup_sendfriend", "<color=#ff0000>" + UserName + "</color>"));
		UserProfileButFriend.transform.GetChild(1).GetComponent<Text>().text = Lang.Get("friend_sendtext");
		UserProfileButFriend.interactable = false;
	}

	public void OpenFriendInventory()
	{
		cs_Inventory inventory = FindObjectOfType<cs_Inventory>();
		// int.Parse needs a numeric id, so this works only after OpenProfile has set one; the
		// placeholder "nullid" would throw.
		inventory.inventorySet.id = int.Parse(UserIDbase);
		inventory.Open();
	}

	private void UpdateProfile(string str)
	{
		UserProfileLoad.SetActive(false);
		Hashtable info = cs_main.LsToHashTable(str);
		// A "null" avatar leaves the placeholder set in OpenProfile.
		if (info["base64"].ToString() != "null")
		{
			UserProfileAvatar.sprite = cs_main.Base64ToSprite(info["base64"].ToString());
		}
		// datelast is in seconds: under 300 shows online, and under a day shows hours and minutes,
		// so 5000 gives 1 h 23 min and 1800 gives 30 min only. At a day or more it shows days, so
		// 700000 gives 8 days, shown as "7+".
		int secondsAgo = int.Parse(info["datelast"].ToString());
		string status = string.Empty;
		if (secondsAgo < 300)
		{
			status = "<color=#00FFB2>" + Lang.Get("status_online") + "</color>";
		}
		else if (secondsAgo < 86400)
		{
			int hours = secondsAgo / 3600;
			int minutes = secondsAgo % 3600 / 60;
			if (hours != 0)
			{
				status = "<color=#FFFFFF>" + Lang.Get("time_later", "" + hours, "" + minutes) + "</color>";
			}
			else
			{
				status = "<color=#FFFFFF>" + Lang.Get("time_minut_later", "" + minutes) + "</color>";
			}
		}
		else
		{
			string days = "" + secondsAgo / 86400;
			if (int.Parse(days) > 7)
			{
				days = "7+";
			}
			status = "<color=#FFFFFF>" + Lang.Get("time_day_later", "" + days) + "</color>";
		}
		// Registration seconds become a 1-based day count, so 100000 gives day 2.
		string daysText = Lang.Get("profile_day", "" + (int.Parse(info["registration"].ToString()) / 86400 + 1));
		UserProfileText.text = Lang.Get("mp_lobby_topic_nick") + ": " + info["nickname"].ToString() + Environment.NewLine + Lang.Get("status_online") + ": " + daysText + Environment.NewLine + Lang.Get("friend_title_status") + ": " + status;
		string gold = info["gold"].ToString();
		string silver = info["silver"].ToString();
		string bronze = info["bronze"].ToString();
		UserProfileGold.Find("place_1_text").GetComponent<Text>().text = "x" + gold;
		UserProfileGold.Find("place_2_text").GetComponent<Text>().text = "x" + silver;
		UserProfileGold.Find("place_3_text").GetComponent<Text>().text = "x" + bronze;
		// Only "-1", which shows the add text, enables the friend button; an unexpected value
		// leaves the button disabled with an empty label.
		UserProfileButFriend.interactable = ((info["friend"].ToString() == "-1") ? true : false);
		string friendText = string.Empty;
		switch (info["friend"].ToString())
		{
			case "-1":
				friendText = Lang.Get("friend_addtext");
				break;
			case "0":
				friendText = Lang.Get("friend_sendtext");
				break;
			case "1":
				friendText = Lang.Get("friend_ok");
				break;
		}
		UserProfileButFriend.transform.GetChild(1).GetComponent<Text>().text = friendText;
	}

	private IEnumerator LoadUserInfo(string id)
	{
		WWWForm Data = new WWWForm();
		Data.AddField("deviceid", cs_main.Identifier);
		Data.AddField("userid", id);
		// Posted as a form with the device and target ids; OpenProfile starts this by name, so it
		// can be stopped by name.
		WWW www_loaduserinfo = new WWW(cs_main.url_server + "RTDO_GetUserInfo.php", Data);
		bool isload = false;
		while (!isload)
		{
			if (www_loaduserinfo.isDone)
			{
				if (www_loaduserinfo.error == null)
				{
					UpdateProfile(www_loaduserinfo.text);
					yield return null;
				}
				else
				{
					Debug.Log("Load user info error!");
					yield return null;
				}
				isload = true;
			}
			yield return new WaitForSeconds(0.1f);
		}
		yield return null;
	}

	public void JsonSave()
	{
		// Save and load run only after the user confirms, with the default no and yes labels.
		cs_PopUp.Show(_JsonSave, Lang.Get("cloud_save_title"), Lang.Get("cloud_save_message"));
	}

	public void JsonLoad()
	{
		cs_PopUp.Show(_JsonLoad, Lang.Get("cloud_load_title"), Lang.Get("cloud_load_message"));
	}

	public void _JsonLoad()
	{
		StartCoroutine("LoadJsonBase");
	}

	public void _JsonSave()
	{
		WWWForm form = new WWWForm();
		form.AddField("deviceid", cs_main.Identifier);
		form.AddField("event", "save");
		// Sends the whole compressed prefs store; the reply is not read.
		form.AddField("message", PrefsJSON.GetCompressed());
		WWW request = new WWW(cs_main.url_server + "RTDO_save.php", form);
	}

	private IEnumerator LoadJsonBase()
	{
		WWWForm form = new WWWForm();
		form.AddField("deviceid", cs_main.Identifier);
		form.AddField("event", "load");
		WWW request = new WWW(cs_main.url_server + "RTDO_save.php", form);

		bool isload = false;
		while (!isload)
		{
			if (request.isDone)
			{
				if (request.error == null)
				{
					// A "Null" reply means no save exists. Any other reply replaces the local
					// prefs, then money and game data are refreshed and MainMenu reloads so
					// everything reads the restored values.
					if (request.text == "Null")
					{
						cs_PopUp.Show(Lang.Get("popup_sorry"), Lang.Get("cloud_load_null"));
					}
					else
					{
						PrefsJSON.SetJsonInPrefs(request.text);
						MoneyTransaction.Refresh();
						GetComponent<cs_updategame>().UpdateJSON();
						cs_main.LoadLevel("MainMenu", false);
					}
					yield return null;
				}
				else
				{
					Debug.Log("Load user info error!");
					yield return null;
				}
				isload = true;
			}
			yield return new WaitForSeconds(0.1f);
		}
		yield return null;
	}
}
