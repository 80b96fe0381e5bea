// Stand-in for UnityEngine.UI and UnityEngine.Events: the controls keep their values and their
// events run their listeners; nothing is drawn. Click, Set and the like are how the host and tests
// play the player's part.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray())
            {
                try { a(); }
                catch (Exception e) { PlayerLoop.LogException(e); }
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 v)
        {
            foreach (UnityAction<T0> a in listeners.ToArray())
            {
                try { a(v); }
                catch (Exception e) { PlayerLoop.LogException(e); }
            }
        }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
        public float alpha { get; set; } = 1;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(1920, 1080);
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
    }

    public class Graphic : Behaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = string.Empty;
        public int fontSize { get; set; } = 14;
    }

    public class Image : Graphic
    {
        public float fillAmount { get; set; } = 1;
        public Sprite sprite { get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        /// <summary>A press by the player: only an active, enabled, interactable button under no closed CanvasGroup answers.</summary>
        public bool Click()
        {
            // A CanvasGroup anywhere up the parent chain is checked, with no support for a group
            // that ignores its parent groups.
            if (!isActiveAndEnabled || !interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
            }
            onClick.Invoke();
            return true;
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        bool on;
        /// <summary>Toggles of one group: turning one on turns the others off.</summary>
        ToggleGroup g;
        public ToggleGroup group { get { return g; } set { g?.toggles.Remove(this); g = value; g?.toggles.Add(this); } }
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                if (value && g != null)
                    foreach (Toggle t in g.toggles.ToArray()) if (t != this) t.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : Behaviour { internal readonly List<Toggle> toggles = new List<Toggle>(); }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        float v;
        /// <summary>
        /// Changing minValue or maxValue here does not re-clamp the current value, as Unity's
        /// Slider does.
        /// </summary>
        public float maxValue { get; set; } = 1;
        public float minValue { get; set; }
        public float value { get { return v; } set { float n = Mathf.Clamp(value, minValue, maxValue); if (n == v) return; v = n; onValueChanged.Invoke(n); } }
    }

    public class InputField : Selectable
    {
        public int characterLimit { get; set; }
        string t = string.Empty;
        public string text
        {
            get { return t; }
            set { t = value ?? string.Empty; if (characterLimit > 0 && t.Length > characterLimit) t = t.Substring(0, characterLimit); }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        int v;
        /// <summary>
        /// The value is not clamped to the range of the options, as it is in Unity's Dropdown, and
        /// nothing else is refreshed.
        /// </summary>
        public int value { get { return v; } set { if (v == value) return; v = value; onValueChanged.Invoke(value); } }
        public List<OptionData> options { get; set; } = new List<OptionData>();
    }
}
