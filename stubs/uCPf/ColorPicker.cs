// Stand-in for the uCPf colour picker plug-in: the picker's colour kept as HSV, and the change event
// that the scene wires to whatever shows the colour. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace uCPf
{
    [Serializable]
    public struct HSV
    {
        public float h, s, v, a;
        public HSV(float h, float s, float v, float a) { this.h = h; this.s = s; this.v = v; this.a = a; }

        public static HSV ColorToHSV(Color c)
        {
            float max = Math.Max(c.r, Math.Max(c.g, c.b)), min = Math.Min(c.r, Math.Min(c.g, c.b)), d = max - min;
            float h = 0;
            if (d > 0)
            {
                if (max == c.r) h = ((c.g - c.b) / d) % 6f;
                else if (max == c.g) h = (c.b - c.r) / d + 2f;
                else h = (c.r - c.g) / d + 4f;
                h /= 6f;
                if (h < 0) h += 1f;
            }
            return new HSV(h, max > 0 ? d / max : 0, max, c.a);
        }

        public Color ToColor()
        {
            float hh = (h % 1f) * 6f;
            int i = (int)Math.Floor(hh);
            float f = hh - i, p = v * (1 - s), q = v * (1 - f * s), t = v * (1 - (1 - f) * s);
            switch (i)
            {
                case 0: return new Color(v, t, p, a);
                case 1: return new Color(q, v, p, a);
                case 2: return new Color(p, v, t, a);
                case 3: return new Color(p, q, v, a);
                case 4: return new Color(t, p, v, a);
                default: return new Color(v, p, q, a);
            }
        }
    }

    public class ColorPicker : MonoBehaviour
    {
        [Serializable]
        public class ColorChangedEvent : UnityEvent<Color> { }

        public HSV hsv = new HSV(0, 0, 1, 1);
        /// <summary>Raised when the player changes the colour (the scene wires it to the car's material).</summary>
        public ColorChangedEvent onValueChanged = new ColorChangedEvent();

        public Color color
        {
            get { return hsv.ToColor(); }
            set { hsv = HSV.ColorToHSV(value); onValueChanged.Invoke(value); }
        }

        /// <summary>Redraws the picker from hsv: the shown colour follows it, as on the player's change.</summary>
        public void UpdateUI() { onValueChanged.Invoke(color); }
    }
}
