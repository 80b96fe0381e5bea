/*
 * Keeps the player's currency in a static cache, loaded lazily from PrefsJSON "player/money".
 * Every change is written back together with a check value in "settings/hexcontrolGS" derived from
 * the balance. Before each add or subtract, CheckPercent compares the balance with that value. On
 * a mismatch it rebuilds the balance from the stored value minus a random 1000 to 4999. Saving
 * also refreshes any cs_menuui currency counter and raises OnUpdateText.
 */
using UnityEngine;

public class MoneyTransaction
{
    public static event MethodPause OnUpdateText;

    /// <summary>
    /// A value of -1 means not loaded yet; Initialization reads the saved balance on first use.
    /// </summary>
    private static int Money = -1;
    private static int tempMoney;
    public static float vipFactor = 2.1f;

    /// <summary>
    /// Returns false only when an exception is thrown while loading, checking or saving.
    /// </summary>
    public static bool AddMoney(int val)
    {
        try
        {
            Initialization();

            if (CheckPercent())
            {
                Money += val;
                SaveMoney();
                tempMoney = val;
            }
        }
        catch (System.Exception)
        {
            return false;
        }
        return true;
    }

    public static void Refresh()
    {
        // Reloads the balance without running the check.
        Money = PrefsJSON.GetInt("player", "money");
    }

    public static int GetMoney()
    {
        Initialization();
        return Money;
    }

    public static bool DeleteMoney(int val)
    {
        Initialization();

        // A subtraction that would go negative is refused, leaving nothing saved. For example, a
        // balance of 50 and val of 80 returns false.
        if (CheckPercent() && Money - val >= 0)
        {
            Money -= val;
            SaveMoney();
            tempMoney = -val;
            return true;
        }

        return false;
    }

    static void Initialization()
    {
        if (Money < 0)
        {
            Money = PrefsJSON.GetInt("player", "money");
        }
    }

    static void SaveMoney()
    {
        PrefsJSON.Set("player", "money", Money + "");
        cs_menuui currencyCounter = Object.FindObjectOfType<cs_menuui>();
        if (currencyCounter != null)
        {
            currencyCounter.UpdateCurrency();
        }
        ChangePercent();

        if (OnUpdateText != null)
        {
            OnUpdateText();
        }
    }

    static string ToString(int val)
    {
        string s = string.Format("" + int.Parse(val.ToString()));
        s = s.Replace(',', '.');
        return "" + s;
    }

    static bool CheckPercent()
    {
        // The two values are compared as formatted strings. Any difference triggers a rebuild of
        // Money followed by a fresh check value, and both branches return true.
        if ((double)(Money / (98989f)) + "" != PrefsJSON.GetDouble("settings", "hexcontrolGS") + "")
        {
            Money = (int)(PrefsJSON.GetDouble("settings", "hexcontrolGS") * 98989) - Random.Range(1000, 5000);
            ChangePercent();
            return true;
        }
        return true;
    }

    static void ChangePercent()
    {
        // The check value is the balance divided by 98989, rewritten on every save so it stays in
        // step.
        PrefsJSON.Set("settings", "hexcontrolGS", (double)(Money / (98989f)) + "");
    }
}
