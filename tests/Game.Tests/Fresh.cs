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
            UnityEngine.Purchasing.Store.Reset();
            AppodealAds.Unity.Api.Appodeal.Reset();
            NativeShare.Shared.Clear();
            WWW.Requests.Clear();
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

        /// <summary>From the menu's start button into scene_Game, past the camera intro and countdown.</summary>
        protected void StartRun(int mode = -1, bool boot = true, int frames = 270)
        {
            if (boot) BootToMenu();
            Exec("click ui_button_start");
            if (mode > 0) Exec("click mode_" + mode);
            Exec("click ui_button_startgame");
            PlayerLoop.Run(10);
            Exec("click ButtonLoad");
            Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "scene_Game", 50));
            PlayerLoop.Run(frames);
        }

        protected static ControlManager Control { get { return GameObject.Find("MAIN").GetComponent<ControlManager>(); } }

        /// <summary>Holds gas and steers into the oncoming lane until the run ends (a car on the way may end it sooner).</summary>
        protected static void DriveIntoOncomingTraffic()
        {
            Control.Gas(true);
            Control.Left(true);
            Assert.True(PlayerLoop.RunUntil(() => Main.car.transform.position.x < 396.5f || Results(), 300));
            Control.Left(false);
            WaitForResults(6000);
        }

        /// <summary>Holds gas and steers onto the centre line (x 399), where no lane's traffic reaches.</summary>
        protected static void DriveOnTheCentreLine()
        {
            Control.Gas(true);
            for (int i = 0; i < 400; i++)
            {
                float x = Main.car.transform.position.x;
                Control.Left(x > 400.6f);
                Control.Right(x < 398.4f && !Control.isLeft);
                PlayerLoop.Run(1);
            }
            Control.Left(false);
            Control.Right(false);
            Assert.InRange(Main.car.transform.position.x, 398f, 400.2f);
        }

        static bool Results() { return GameObject.Find("Rows") != null && GameObject.Find("Rows").transform.childCount > 0; }

        /// <summary>Runs until the results rows are shown.</summary>
        protected static void WaitForResults(int frames)
        {
            Assert.True(PlayerLoop.RunUntil(Results, frames));
        }

        protected static void Exec(string command) { Host.GameHost.Exec(command); }
        protected static string Show(string name) { return Host.GameHost.Print(name).Trim(); }

        /// <summary>Starts the game's process again over the same prefs folder.</summary>
        protected void Restart()
        {
            PlayerLoop.Reset();
            Application.persistentDataPath = DataPath;
            ResetStatics(typeof(PrefsJSON).Assembly);
            if (server != null) cs_main.url_server = ServerUrl;
        }

        protected GameServer.Server server;
        protected string ServerUrl;

        /// <summary>Starts the game server stand-in on a free port, seeded from its seed file, and points the game at it.</summary>
        protected void StartServer()
        {
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new GameServer.Server(port, Path.Combine(AppContext.BaseDirectory, "seed.txt"));
            server.Start();
            ServerUrl = "http://127.0.0.1:" + port + "/";
            cs_main.url_server = ServerUrl;
        }

        protected PhotonCloud.Cloud cloud;

        /// <summary>Starts the Photon cloud stand-in on a free port and points the game's Photon client at it.</summary>
        protected void StartCloud()
        {
            cloud = new PhotonCloud.Cloud(0);
            cloud.Start();
            PhotonServerSettings.Address = "127.0.0.1:" + cloud.Port;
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
            if (server != null) server.Stop();
            if (cloud != null) { PlayerLoop.Reset(); cloud.Stop(); }
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
