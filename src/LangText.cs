/*
 * Puts the localized string for key into the sibling UI Text once, at Start. Up to three arguments
 * go to the placeholder overload of Lang.Get, and a non-empty mask wraps the result through
 * string.Format as its {0}.
 */
using UnityEngine;
using UnityEngine.UI;


public class LangText : MonoBehaviour {

    public string key;
    private string text;
    public string mask = string.Empty;
    public string[] arguments = new string[0];

    void Start()
    {
        // A missing key still returns the "#_" marker, so only a key that maps to an empty string
        // is skipped.
        if(Lang.Get(key) != string.Empty)
        {
            switch (arguments.Length)
            {
                case 0:
                    text = Lang.Get(key);
                    break;
                case 1:
                    text = Lang.Get(key, arguments[0], string.Empty, string.Empty, string.Empty);
                    break;
                case 2:
                    text = Lang.Get(key, arguments[0], arguments[1], string.Empty, string.Empty);
                    break;
                case 3:
                    text = Lang.Get(key, arguments[0], arguments[1], arguments[2], string.Empty);
                    break;
            }

            if (mask == string.Empty)
            {
                GetComponent<Text>().text = text;
            }
            else
            {
                GetComponent<Text>().text = string.Format(mask, text);
            }
        }
    }
}
