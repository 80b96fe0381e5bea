/*
 * Stores the player's settings and stats as one JSON tree, kept in PlayerPrefs under "data" as
 * compressed Base64 and cached in a static field. The first call that needs the tree loads it
 * through DecodeText, and later reads come from that cached copy. Getters walk one to three nested
 * keys and fall back to an empty string, 0 or false. Set, Add and Remove change the cached tree
 * and at once write the whole tree back. Md5Check keeps a separate "hash" entry, and none of the
 * writers update it.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System;
using System.Security.Cryptography;
using System.Text;

public class PrefsJSON {

    /// <summary>
    /// Root tree that every method shares. It stays null until DecodeText, RefreshJSON, EncodeText,
    /// EncodeTextMD5 or SetJsonInPrefs assigns it; after that, reads no longer touch PlayerPrefs.
    /// </summary>
    private static JSONClass json;

    /// <summary>
    /// DecodeText always returns true, so only the node check decides whether the stored text or
    /// string.Empty comes back.
    /// </summary>
    public static string GetString(string value_1)
    {
        if (DecodeText() && json[value_1] != null)
        {
            return json[value_1].AsString;
        }
        return string.Empty;
    }
    public static string GetString(string value_1, string value_2)
    {
        if (DecodeText() && json[value_1][value_2] != null)
        {
            return json[value_1][value_2].AsString;
        }
        return string.Empty;
    }
    public static string GetString(string value_1, string value_2, string value_3)
    {
        if (DecodeText() && json[value_1][value_2][value_3] != null)
        {
            return json[value_1][value_2][value_3].AsString;
        }
        return string.Empty;
    }

    /// <summary>
    /// The number and bool getters follow the same pattern: they convert the stored text with
    /// SimpleJSON's As* accessors and return 0 or false when the node check fails.
    /// </summary>
    public static int GetInt(string value_1, string value_2)
    {
        if (DecodeText() && json[value_1][value_2] != null)
        {
            return json[value_1][value_2].AsInt;
        }
        return 0;
    }
    public static int GetInt(string value_1, string value_2, string value_3)
    {
        if (DecodeText() && json[value_1][value_2][value_3] != null)
        {
            return json[value_1][value_2][value_3].AsInt;
        }
        return 0;
    }
    public static float GetFloat(string value_1, string value_2)
    {
        if (DecodeText() && json[value_1][value_2] != null)
        {
            return json[value_1][value_2].AsFloat;
        }
        return 0;
    }
    public static float GetFloat(string value_1, string value_2, string value_3)
    {
        if (DecodeText() && json[value_1][value_2][value_3] != null)
        {
            return json[value_1][value_2][value_3].AsFloat;
        }
        return 0;
    }
    public static double GetDouble(string value_1, string value_2)
    {
        if (DecodeText() && json[value_1][value_2] != null)
        {
            return json[value_1][value_2].AsDouble;
        }
        return 0;
    }
    public static double GetDouble(string value_1, string value_2, string value_3)
    {
        if (DecodeText() && json[value_1][value_2][value_3] != null)
        {
            return json[value_1][value_2][value_3].AsDouble;
        }
        return 0;
    }
    public static bool GetBool(string value_1, string value_2)
    {
        if (DecodeText() && json[value_1][value_2] != null)
        {
            return json[value_1][value_2].AsBool;
        }
        return false;
    }
    public static bool GetBool(string value_1, string value_2, string value_3)
    {
        if (DecodeText() && json[value_1][value_2][value_3] != null)
        {
            return json[value_1][value_2][value_3].AsBool;
        }
        return false;
    }
    /// <summary>
    /// Joining with string.Empty stores the value as text and turns a null main_value into "". Each
    /// call serializes and writes the whole tree, not just this key.
    /// </summary>
    public static void Set(string value_1, string value_2, string main_value)
    {
        DecodeText();
        json[value_1][value_2] = string.Empty + main_value;
        Save();
    }
    public static void Set(string value_1, string value_2, string value_3, string main_value)
    {
        DecodeText();
        json[value_1][value_2][value_3] = string.Empty + main_value;
        Save();
    }
    public static void Add(string value_1, string main_value)
    {
        DecodeText();
        // Wraps the raw string in a JSONData node before it is attached under the key.
        JSONData data = new JSONData(main_value);
        json.AddGSerge(value_1, data);
        Save();
    }
    public static void Add(string value_1, string value_2, string main_value)
    {
        DecodeText();
        JSONData data = new JSONData(main_value);
        json[value_1].AddGSerge(value_2, data);
        Save();
    }
    public static void Add(string value_1, string value_2, string value_3, string main_value)
    {
        if (json == null) DecodeText();
        JSONData data = new JSONData(main_value);
        json[value_1][value_2].AddGSerge(value_3, data);
        Save();
    }
    /// <summary>
    /// Removal changes the cached tree, and Save then persists the tree without that key.
    /// </summary>
    public static void Remove(string value_1)
    {
        DecodeText();
        json.Remove(value_1);
        Save();
    }
    public static void Remove(string value_1, string value_2)
    {
        DecodeText();
        json[value_1].Remove(value_2);
        Save();
    }

    public static void Remove(string value_1, string value_2, string value_3)
    {
        DecodeText();
        json[value_1][value_2].Remove(value_3);
        Save();
    }

    /// <summary>
    /// Returns the cached tree as plain JSON text, not the compressed form kept in PlayerPrefs.
    /// </summary>
    public static string GetJSON()
    {
        DecodeText();
        return json.ToString();
    }

    /// <summary>
    /// Reads PlayerPrefs only while the cache is null. The cast gives null when the stored root is
    /// not a JSON object.
    /// </summary>
    private static bool DecodeText()
    {
        if (json == null)
        {
            json = JSONNode.LoadFromCompressedBase64(GetData()) as JSONClass;
        }
        return true;
    }

    /// <summary>
    /// Replaces the cache and writes it straight away. EncodeTextMD5 below replaces it without
    /// writing.
    /// </summary>
    public static void EncodeText(JSONClass _json)
    {
        json = _json;
        Save();
    }
    public static void EncodeTextMD5(JSONClass _json)
    {
        json = _json;
    }
    private static void SaveMD5()
    {
        PlayerPrefs.SetString("data", json.SaveToCompressedBase64());
    }

    /// <summary>
    /// Reloads from PlayerPrefs even when the cache is already set, dropping any tree placed by
    /// EncodeTextMD5 that was never written.
    /// </summary>
    public static void RefreshJSON()
    {
        json = JSONNode.LoadFromCompressedBase64(GetData()) as JSONClass;
    }

    /// <summary>
    /// Decodes a compressed string into a tree without touching the cache or PlayerPrefs.
    /// </summary>
    public static JSONClass DeCompressBase64(string _json)
    {
        return JSONNode.LoadFromCompressedBase64(_json) as JSONClass;
    }

    /// <summary>
    /// Neither Save nor any setter refreshes "hash", so Md5Check("check") compares against whatever
    /// Md5Check("save") last stored.
    /// </summary>
    private static void Save()
    {
        PlayerPrefs.SetString("data", json.SaveToCompressedBase64());
    }

    private static string GetData()
    {
        return PlayerPrefs.GetString("data");
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the stored "data" text with MD5. With "check", a mismatch wipes
    /// every PlayerPrefs key, asks the app to quit and returns false, while a match rewrites the
    /// same hash. With "save", it stores the hash. Any other type changes nothing and returns true.
    /// </summary>
    public static bool Md5Check(string type)
    {
        string _data = PlayerPrefs.GetString("data");
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(_data);

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        string hashString = string.Empty;
        // Each byte becomes lowercase hex padded to two digits, e.g. 10 → "a" → "0a". Sixteen
        // bytes give 32 characters, so the PadLeft(32) below leaves the string unchanged.
        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        string _data_md5 = hashString.PadLeft(32, '0');
        switch (type)
        {
            case "check":
                if (PlayerPrefs.GetString("hash") != _data_md5)
                {
                    PlayerPrefs.DeleteAll();
                    Application.Quit();
                    return false;
                }
                else
                {
                    PlayerPrefs.SetString("hash", _data_md5);
                }
                break;

            case "save":
                PlayerPrefs.SetString("hash", string.Empty + _data_md5);
                break;
        }

        return true;
    }

    /// <summary>
    /// Reads the cache directly without DecodeText, so the tree must already be loaded.
    /// </summary>
    public static string GetCompressed()
    {
        return json.SaveToCompressedBase64();
    }
    /// <summary>
    /// The cache and the stored text come from the same string, so they match without
    /// re-serializing.
    /// </summary>
    public static void SetJsonInPrefs(string compressed)
    {
        json = JSONNode.LoadFromCompressedBase64(compressed) as JSONClass;
        PlayerPrefs.SetString("data", compressed);
    }
}
