using UnityEngine;

/// <summary>
/// The languages the game offers: name as in the save (ENGLISH) and the server's short code (en).
/// </summary>
public class cs_langsetting : MonoBehaviour
{
    [System.Serializable]
    public class Language
    {
        public string name;
        public string shortname;
    }

    public Language[] Languages;
}
