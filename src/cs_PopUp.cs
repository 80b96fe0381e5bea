/*
 * Drives a single modal popup that is shown as a one-button message, a two-button confirmation or
 * a text-input prompt. The static Show, Show_Input and Hide methods find the scene's cs_PopUp with
 * FindObjectOfType on every call and forward to the instance methods. Those methods fill the
 * texts, switch between the message and input blocks, and make the CanvasGroup visible and
 * clickable. The chosen callback is kept in totalMethod and is run only from OnButton(true). The
 * static isShow and isInput flags let other code see the current state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public delegate void MethodPopUp();

public class cs_PopUp : MonoBehaviour
{
    /// <summary>
    /// Callback stored by the two-button and input variants; the one-button variant leaves it
    /// untouched.
    /// </summary>
    private MethodPopUp totalMethod;

    public Text ui_title;

    public Text ui_message;

    public Text ui_butleft;

    public Text ui_butright;

    public GameObject go_Input;

    public InputField ui_input;

    public Text ui_input_message;

    public Text ui_input_placeholder;

    /// <summary>
    /// Set true by every Private_Show variant and false by Private_Hide, so other code can check
    /// whether a popup is open.
    /// </summary>
    public static bool isShow = false;

    /// <summary>
    /// True only while the input variant was the last one shown; Private_Hide leaves it unchanged,
    /// and OnButton uses it to decide whether the minimum length applies.
    /// </summary>
    public static bool isInput;

    public int minl;

    /// <summary>
    /// OnButton(true) copies the input field here before the callback runs, so callbacks read the
    /// typed text from this field.
    /// </summary>
    public string InputText = string.Empty;

    public static void Show(string title, string message, string button = "")
    {
        // An empty label is replaced by the localized OK text; the two-button methods do the same
        // with localized no and yes labels.
        if (button == string.Empty)
        {
            button = Lang.Get("popup_ok");
        }
        FindObjectOfType<cs_PopUp>().Private_Show(title, message, button);
    }

    public static void Show(MethodPopUp method, string title, string message, string left = "", string right = "")
    {
        if (left == string.Empty)
        {
            left = Lang.Get("popup_no");
        }
        if (right == string.Empty)
        {
            right = Lang.Get("popup_yes");
        }
        FindObjectOfType<cs_PopUp>().Private_Show(method, title, message, left, right);
    }

    public static void Show_Input(MethodPopUp method, int lenght, string title, string placeholder = "", string message = "", string left = "", string right = "", int minlenght = 0)
    {
        if (left == string.Empty)
        {
            left = Lang.Get("popup_no");
        }
        if (right == string.Empty)
        {
            right = Lang.Get("popup_yes");
        }
        FindObjectOfType<cs_PopUp>().Private_Show_Input(method, lenght, title, placeholder, message, left, right, minlenght);
    }

    public static void Hide()
    {
        FindObjectOfType<cs_PopUp>().Private_Hide();
    }

    public void Private_Show_Input(MethodPopUp method, int lenght, string title, string placeholder = "", string message = "", string left = "", string right = "", int minlenght = 0)
    {
        // Both the stored text and the field are cleared, so a previous answer doesn't reach this
        // prompt's callback.
        InputText = string.Empty;
        ui_input.text = string.Empty;
        isInput = true;
        isShow = true;
        GetComponent<CanvasGroup>().alpha = 1f;
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        ui_butright.transform.parent.gameObject.SetActive(true);
        totalMethod = method;
        ui_title.text = title;
        minl = minlenght;
        ui_input_placeholder.text = placeholder;
        ui_input_message.text = message;
        // Caps typing at lenght characters; minlenght is checked only when the user confirms.
        ui_input.characterLimit = lenght;
        ui_butleft.text = left;
        ui_butright.text = right;
        go_Input.SetActive(true);
        ui_message.gameObject.SetActive(false);
    }

    public void Private_Show(string title, string message, string button = "")
    {
        isShow = true;
        isInput = false;
        GetComponent<CanvasGroup>().alpha = 1f;
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        ui_title.text = title;
        ui_message.text = message;
        ui_butleft.text = button;
        // Deactivates the right button's parent, so only one button remains.
        ui_butright.transform.parent.gameObject.SetActive(false);
        go_Input.SetActive(false);
        ui_message.gameObject.SetActive(true);
    }

    public void Private_Show(MethodPopUp method, string title, string message, string left = "", string right = "")
    {
        isShow = true;
        isInput = false;
        GetComponent<CanvasGroup>().alpha = 1f;
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        ui_butright.transform.parent.gameObject.SetActive(true);
        totalMethod = method;
        ui_title.text = title;
        ui_message.text = message;
        ui_butleft.text = left;
        ui_butright.text = right;
        go_Input.SetActive(false);
        ui_message.gameObject.SetActive(true);
    }

    public void Private_Hide()
    {
        isShow = false;
        // Alpha 0 hides the panel, and turning off blocksRaycasts lets clicks pass through to the
        // UI beneath.
        GetComponent<CanvasGroup>().alpha = 0f;
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    public void OnButton(bool isTrue)
    {
        if (isTrue)
        {
            InputText = ui_input.text;
            // In input mode, text shorter than minl returns without hiding, so the user can keep
            // typing; with minl 3 and "ab" typed, nothing happens.
            if (isInput && InputText.Length < minl)
            {
                return;
            }
            // Hiding comes first, so a callback that opens another popup isn't hidden again
            // straight away.
            Private_Hide();
            totalMethod();
        }
        else
        {
            Private_Hide();
        }
    }
}
