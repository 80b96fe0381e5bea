/*
 * Keeps one shared table of localized strings, keyed by tag, in the static Lang class. LangLoad
 * fills it on the first Awake that finds it empty. It reads a pipe-separated text resource whose
 * first line names the language columns. Lang.Get then looks tags up, and one overload also
 * formats them. The language comes from saved settings, or from the device language when no save
 * exists yet, and that choice is then stored.
 */
using UnityEngine;
using System.Collections;

public static class Lang
{
    /// <summary>
    /// Up to four values fill the {0} to {3} placeholders, and any that are not passed default to
    /// empty strings.
    /// </summary>
    public static string Get(string tag, string arg0 = "", string arg1 = "", string arg2 = "", string arg3 = "")
    {
        if(hs[tag] != null)
        {
            return string.Format((string)hs[tag], new object[] {arg0, arg1, arg2, arg3});
        }
        // A missing tag reads as null from the Hashtable, so the caller gets "#_" plus the tag
        // instead of an exception.
        return "#_" + tag;
    }

    public static string Get(string tag)
    {
        if (hs[tag] != null)
        {
            return (string)hs[tag];
        }
        return "#_" + tag;
    }

    public static Hashtable hs = new Hashtable();
}

public class LangLoad : MonoBehaviour
{
    public LangLoad(){}

    public void Awake()
    {
        // The table is static and survives scene loads, so later LangLoad instances skip the
        // reload.
        if(Lang.hs.Count == 0)
        {
            WriteHashtable();
        }
    }

    public static void WriteHashtable(string language = "system")
    {
        Lang.hs.Clear();

        if(language == "system")
        {
            // With no saved data yet, the language is picked from the device language and saved.
            // Every language not listed falls back to ENGLISH.
            if (!PlayerPrefs.HasKey("data") || PlayerPrefs.GetString("data", null) == null)
            {
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.Chinese:
                    case SystemLanguage.ChineseSimplified:
                    case SystemLanguage.ChineseTraditional:
                        language = "CHINESE";
                        break;
                    case SystemLanguage.English:
                        language = "ENGLISH";
                        break;
                    case SystemLanguage.Russian:
                    case SystemLanguage.Belarusian:
                    case SystemLanguage.Ukrainian:
                        language = "RUSSIAN";
                        break;
                    case SystemLanguage.German:
                        language = "GERMAN";
                        break;
                    case SystemLanguage.Spanish:
                        language = "SPANISH";
                        break;
                    case SystemLanguage.Unknown:
                        language = "ENGLISH";
                        break;
                    default:
                        language = "ENGLISH";
                        break;
                }
                PrefsJSON.Set("settings", "language", language);
            }
            else language = PrefsJSON.GetString("settings", "language");
        }

        Debug.Log("System language: " + language);

        TextAsset localization = (TextAsset)Resources.Load("System/Languages", typeof(TextAsset));
        string context = localization.text;
        Resources.UnloadAsset(localization);

        string[] lines = context.Split("\n"[0]);

        int languageid = -1;

        // Row 0 is the header, with language names separated by |.
        string[] languages = lines[0].Split("|"[0]);

        // The loop has no break, so if a name appears twice the last matching column wins.
        for(int i = 0; i < languages.Length; i++)
        {
            if(languages[i] == language)
            {
                languageid = i;   
            }
        }

        if(languageid != -1)
        {
            for (int i = 1; i < lines.Length; i++)
            {
                // A trailing newline leaves an empty last line with no key.
                if (lines[i] == string.Empty) continue;
                string[] column = lines[i].Split("|"[0]);
                // Column 0 is the key. Hashtable.Add throws on a key that is already present, so
                // keys must be unique in the file.
                Lang.hs.Add(column[0], column[languageid]);
            }
        }
        else
        {
            print(languageid);
            // An unknown language name retries the load with ENGLISH.
            WriteHashtable("ENGLISH");

        }
    }
}
