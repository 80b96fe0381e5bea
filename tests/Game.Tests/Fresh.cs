using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test starts as a new process on a new device: empty prefs folder, a reset engine and
    /// the game's static state back to its initial values.
    /// </summary>
    public abstract class Fresh : IDisposable
    {
        protected readonly string DataPath;

        protected Fresh()
        {
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Restart();
        }

        /// <summary>Starts the game through the host, as a new process over the same prefs folder.</summary>
        protected void Boot()
        {
            Restart();
            Host.GameHost.Start(DataPath);
        }

        /// <summary>Boots and passes the loading screen to the main menu.</summary>
        protected void BootToMenu()
        {
            Boot();
            Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("ButtonLoad") != null, 100));
            PlayerLoop.Run(5);
            Exec("click ButtonLoad");
            Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 100));
            PlayerLoop.Run(300);
        }

        protected static void Exec(string command) { Host.GameHost.Exec(command); }
        protected static string Show(string name) { return Host.GameHost.Print(name).Trim(); }

        /// <summary>Starts the game's process again over the same prefs folder.</summary>
        protected void Restart()
        {
            PlayerLoop.Reset();
            Application.persistentDataPath = DataPath;
            ResetStatics(typeof(PrefsJSON).Assembly);
        }

        static Dictionary<FieldInfo, object> initial;

        /// <summary>
        /// Sets every static field of the game back to its value at the first start: immutable
        /// values as they were, collections and other objects as new empty instances.
        /// </summary>
        public static void ResetStatics(Assembly assembly)
        {
            if (initial == null)
            {
                initial = new Dictionary<FieldInfo, object>();
                foreach (Type t in assembly.GetTypes())
                {
                    if (t.IsGenericTypeDefinition) continue;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsInitOnly)
                            initial[f] = typeof(Delegate).IsAssignableFrom(f.FieldType) ? null : f.GetValue(null);
                }
            }
            foreach (KeyValuePair<FieldInfo, object> kv in initial)
            {
                object v = kv.Value;
                if (v is Array) v = ((Array)v).Clone();
                else if (v != null && !(v is string) && !v.GetType().IsValueType) v = Activator.CreateInstance(v.GetType(), true);
                kv.Key.SetValue(null, v);
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
