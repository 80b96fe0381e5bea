/*
 * Applies a bonus code. The Base64 text is read as ASCII JSON and Money is credited. Listed cars
 * are marked bought in prefs, in CarManager and on the drum, and a popup lists what was granted.
 */
using SimpleJSON;
using UnityEngine;


public class cs_bonus : MonoBehaviour
{
    public static void Get(string hash)
    {
        JSONClass data = JSON.Parse(System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(hash))) as JSONClass;
        int money = data["data"]["Money"].AsInt;
        var carList = data["data"]["Cars"].AsArray;
        int vip = data["data"]["Vip"].AsInt;
        int ads = data["data"]["Ads"].AsInt;

        // The Cars array is flattened to text and split on commas; an empty array leaves one empty
        // string, which skips the car branch below.
        var arraycar = carList.ToString().Replace("[", string.Empty).Replace(" ", string.Empty).Replace("\"", string.Empty).Replace("]", string.Empty).Split(","[0]);

        string text = string.Empty;

        if(money != 0)
        {
            text += Lang.Get("bonus_money", "" + money) + "\n";
            MoneyTransaction.AddMoney(money);
        }

        if (vip != 0)
        {
            // Vip and Ads only add a line to the message here.
            text += Lang.Get("bonus_vip") + "\n";                                     
        }

        if (ads != 0)
        {
            text += Lang.Get("bonus_ads") + "\n";
        }

        if (arraycar[0] != string.Empty)
        {
            string cars = string.Empty;

            for (int i = 0; i < arraycar.Length; i++)
            {
                cars += GameObject.Find("MAIN").GetComponent<CarManager>().carSettings[int.Parse(arraycar[i])].name;
                PrefsJSON.Set("cars", string.Empty + arraycar[i], "isBuy", "true");
                GameObject.Find("MAIN").GetComponent<CarManager>().carSettings[int.Parse(arraycar[i])].isBuy = true;
                GameObject.FindObjectOfType<SelectCars>().UnLockCar(int.Parse(arraycar[i]));
                if (i != arraycar.Length - 1)
                    cars += " , ";
            }

            // Refreshes menu cost, car manager and shown car once, after all cars are unlocked.
            GameObject.Find("MAIN").GetComponent<cs_menuui>().UpdateCost();
            GameObject.Find("MAIN").GetComponent<cs_menuui>().InitCarManager();
            GameObject.Find("MAIN").GetComponent<cs_menuui>().UpdateCar();

            text += Lang.Get("bonus_car", cars);
        }
        cs_PopUp.Show(Lang.Get("bonus_info"), text);
    }
}
