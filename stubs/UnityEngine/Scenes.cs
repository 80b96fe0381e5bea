// Stand-in for UnityEngine.SceneManagement, AsyncOperation and the WWW/WWWForm web requests.
// Scenes are the host's builders by name; WWW makes a real HTTP request (or reads a local file)
// and finishes before the constructor returns, so runs repeat frame for frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        static readonly List<AsyncOperation> running = new List<AsyncOperation>();
        internal string scene;
        float loaded;
        bool activated;
        public bool allowSceneActivation { get; set; } = true;
        public float progress { get { return activated ? 1f : Math.Min(loaded, 0.9f); } }
        public bool isDone { get { return activated; } }

        internal AsyncOperation(string scene) { this.scene = scene; running.Add(this); }

        /// <summary>Loading takes a few frames; the scene is switched in only once activation is allowed.</summary>
        internal static void StepAll()
        {
            foreach (AsyncOperation op in running.ToArray())
            {
                // Progress moves by a fixed 0.3 per frame whatever the scene, so an allowed load
                // activates on its third step (0.3, 0.6, 0.9).
                op.loaded = Math.Min(0.9f, op.loaded + 0.3f);
                if (op.loaded >= 0.9f && op.allowSceneActivation)
                {
                    running.Remove(op);
                    op.activated = true;
                    PlayerLoop.RequestLoad(op.scene);
                }
            }
        }
        internal static void Clear() { running.Clear(); }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public WWWForm() { }
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int value) { AddField(fieldName, value.ToString()); }
    }

    public class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        /// <summary>Every URL requested, in order (what the game asked the network for).</summary>
        public static readonly List<string> Requests = new List<string>();

        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text { get { return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes); } }

        public WWW(string url) : this(url, null) { }
        /// <summary>
        /// The request runs synchronously and blocks here; Unity's WWW is asynchronous, and isDone
        /// turns true on a later frame.
        /// </summary>
        public WWW(string url, WWWForm form)
        {
            Requests.Add(url);
            try
            {
                if (url.StartsWith("file://") || !url.Contains("://"))
                {
                    bytes = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
                }
                else
                {
                    HttpResponseMessage r = form == null
                        ? client.GetAsync(url).GetAwaiter().GetResult()
                        : client.PostAsync(url, new FormUrlEncodedContent(form.fields)).GetAwaiter().GetResult();
                    bytes = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.InnerException != null ? e.InnerException.Message : e.Message;
                bytes = new byte[0];
            }
            isDone = true;
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? string.Empty); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { name = PlayerLoop.activeScene }; }
        public static void LoadScene(string n) { PlayerLoop.RequestLoad(n); }
        /// <summary>
        /// The load mode is ignored, so an Additive load replaces the scene just as a Single one
        /// does.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string n, LoadSceneMode m) { return new AsyncOperation(n); }
    }
}
