// The host's helpers for building scenes and prefabs in code, as the engine loads them from
// scene files: named objects, UI controls wired to the methods the scene would call.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    static class B
    {
        /// <summary>
        /// With ui true the object is created with a RectTransform in place of a plain Transform,
        /// which Rect relies on when it casts. SetParent with worldPositionStays false keeps the
        /// local values, so a new child starts at its parent's origin; with a null parent the
        /// object stays at the root.
        /// </summary>
        public static GameObject Go(string name, Transform parent = null, bool ui = false)
        {
            GameObject g = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            if (parent != null) g.transform.SetParent(parent, false);
            return g;
        }

        /// <summary>
        /// The position is set after parenting, so it is local to parent; with a null parent it is
        /// also the world position.
        /// </summary>
        public static GameObject Go(string name, Transform parent, Vector3 localPosition)
        {
            GameObject g = Go(name, parent);
            g.transform.localPosition = localPosition;
            return g;
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component
        {
            // Always goes through the UI path, so every component added here sits on a
            // RectTransform; callers reach the object through the returned component's gameObject.
            return Go(name, parent, true).AddComponent<T>();
        }

        public static Text Text(string name, Transform parent, string text = "")
        {
            Text t = Add<Text>(name, parent);
            t.text = text;
            return t;
        }

        /// <summary>A text whose string comes from the language table, as the scene's LangText does.</summary>
        public static Text LangText(string name, Transform parent, string key)
        {
            // The text starts empty; the LangText added next only receives the key, and filling
            // the string from the table is left to that component.
            Text t = Text(name, parent);
            t.gameObject.AddComponent<LangText>().key = key;
            return t;
        }

        public static Image Image(string name, Transform parent) { return Add<Image>(name, parent); }

        public static Button Button(string name, Transform parent, UnityAction onClick = null)
        {
            Button b = Add<Button>(name, parent);
            // The extra Image gives the button a graphic; a null onClick leaves it with no
            // listener.
            b.gameObject.AddComponent<Image>();
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        public static RectTransform Rect(string name, Transform parent, float x = 0, float y = 0)
        {
            // The cast holds because Go was called with ui true.
            RectTransform r = (RectTransform)Go(name, parent, true).transform;
            r.anchoredPosition = new Vector2(x, y);
            return r;
        }

        /// <summary>
        /// Each call makes its own 4x4 texture and a sprite covering all of it, pivot at the
        /// centre, so no two sprites share a texture.
        /// </summary>
        public static Sprite Sprite() { return UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)); }

        public static Sprite[] Sprites(int n)
        {
            // An n of zero gives an empty array; a negative n throws.
            Sprite[] s = new Sprite[n];
            for (int i = 0; i < n; i++) s[i] = Sprite();
            return s;
        }

        public static AudioSource Audio(string name, Transform parent) { return Go(name, parent).AddComponent<AudioSource>(); }

        /// <summary>
        /// Only name and length are set; callers chain Event onto the clip for its events.
        /// </summary>
        public static AnimationClip Clip(string name, float length = 1) { return new AnimationClip { name = name, length = length }; }

        public static Material Material(string name) { return new Material { name = name }; }

        /// <summary>A prefab: an asset object outside the loop until instantiated.</summary>
        public static GameObject Prefab(string name, Action<GameObject> fill, bool ui = true)
        {
            // The object is created with no parent and made an asset before fill runs, so
            // everything fill adds belongs to the prefab; fill may be null.
            GameObject g = PlayerLoop.MakeAsset(Go(name, null, ui));
            fill?.Invoke(g);
            return g;
        }
    }
}
