/*
 * Seeds the saved game. CreateJSON writes a default player, stats and settings document through
 * PrefsJSON and sets the default graphics, music and control prefs. UpdateJSON adds entries for
 * cars 0 to 9, with only car 3, the starting currentcarid, owned.
 */
using UnityEngine;
using SimpleJSON;

public class cs_updategame : MonoBehaviour 
{

	public void CreateJSON()
	{
		JSONClass Js = new JSONClass();
		// All values are stored as strings, numbers included.
		Js["player"]["name"] = string.Empty;
        Js["player"]["money"] = "0";
        Js["player"]["asset"] = string.Empty;
        Js["player"]["gold"] = "5";
        Js["player"]["currentcarid"] = "3";
        Js["player"]["googleid"] = string.Empty;
        Js["player"]["edb"] = "0";
        Js["player"]["bde"] = "0";
        Js["player"]["isOnline"] = string.Empty;

        Js["player"]["stats"]["totalDistance"] = "0";
        Js["player"]["stats"]["totalEarned"] = "0";
        Js["player"]["stats"]["amountFines"] = "0";
        Js["player"]["stats"]["sumHazardLevel"] = "0";
        Js["player"]["stats"]["countRuns"] = "1";
        Js["player"]["stats"]["modeFree"] = "0";
        Js["player"]["stats"]["modeTime"] = "0";
        Js["player"]["stats"]["modePolice"] = "0";
        Js["player"]["stats"]["modeRace"] = "0";

        Js["settings"]["hexcontrol"] = string.Empty;
        // Stores the device language's enum name in capitals, such as ENGLISH. Unlike LangLoad's
        // mapping, Chinese variants and other languages keep their own name here, and LangLoad
        // falls back to ENGLISH when no column matches.
        Js["settings"]["language"] = Application.systemLanguage.ToString().ToUpper();
		
		PrefsJSON.EncodeText(Js);

        // Money is written as 0, and the starting 1000 is then added through MoneyTransaction.
        MoneyTransaction.AddMoney(1000);

        PlayerPrefs.SetInt("_graphics", 4);
        PlayerPrefs.SetInt("_music", 1);
        PlayerPrefs.SetInt("_control", 1);

        print(PrefsJSON.GetJSON());
	}

    public void UpdateJSON()
    {
        AddCarToJSON(0, false, "FFFFFFFF", 0.6762035f);
        AddCarToJSON(1, false, "FF0B2CFF", 0.5756662f);
        AddCarToJSON(2, false, "FF0000FF", 0.6104985f);
        AddCarToJSON(3, true, "406EA6FF", 0.150509f);
        AddCarToJSON(4, false, "FF6600FF", 0.5589001f);
        AddCarToJSON(5, false, "FF6A00FF", 0.6106866f);
        AddCarToJSON(6, false, "FFB000FF", 0.58f);
        AddCarToJSON(7, false, "0035D2FF", 0.48f);
        AddCarToJSON(8, false, "C95300FF", 0.32f);
        AddCarToJSON(9, false, "FF9500FF", 0.72f);
    }

    void AddCarToJSON(int id, bool isBuy = false, string color = "", float metalic = 0.5f, int speed = 0, int acceleraion = 0, int control = 0)
    {
        // An empty colour is replaced by cs_main.RandomColorHEX().
        if(color == string.Empty)
        {
            color = cs_main.RandomColorHEX();
        }

        PrefsJSON.Add("cars", "" + id, "isBuy", isBuy.ToString());
        PrefsJSON.Add("cars", "" + id, "tunspeed", "" + speed);
        PrefsJSON.Add("cars", "" + id, "tunacceleration", "" + acceleraion);
        PrefsJSON.Add("cars", "" + id, "tuncontrol", "" + control);
        PrefsJSON.Add("cars", "" + id, "color", "" + color);
        PrefsJSON.Add("cars", "" + id, "colormetalic", "" + metalic);
        // Seven keys are written per car. countenter starts at 1 only for car 0, and the tuning
        // values default to 0.
        PrefsJSON.Add("cars", "" + id, "countenter", id == 0 ? "1" : "0");
    }
}
