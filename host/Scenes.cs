// The host's scene builders: each makes the objects the game's scripts look up (by name, path or
// component), sets the fields the scene would set, and wires the controls as the scene wires them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    static partial class Scenes
    {
        public static void Register()
        {
            PlayerLoop.RegisterScene("scene_First", First);
            PlayerLoop.RegisterScene("scene_Load", Load);
            PlayerLoop.RegisterScene("MainMenu", MainMenu);
            PlayerLoop.RegisterScene("scene_Game", Game);
            gameCars = null;
        }

        /// <summary>The cars' game prefabs, made once per process like the project's assets.</summary>
        static GameObject[] gameCars;

        // ---- scene_First ----
        static void First()
        {
            GameObject main = B.Go("FirstScene");
            main.AddComponent<sc_FisrtScene>();
            main.AddComponent<cs_updategame>();
            main.AddComponent<LangLoad>();

            GameObject music = B.Go("Music");
            music.AddComponent<AudioSource>();
            cs_musicsystem ms = music.AddComponent<cs_musicsystem>();
            ms.MenuMusic = new[] { new AudioClip { name = "menu_1" }, new AudioClip { name = "menu_2" } };
            ms.GameMusic = new[] { new AudioClip { name = "game_1" }, new AudioClip { name = "game_2" } };
        }

        // ---- scene_Load ----
        static void Load()
        {
            Transform canvas = B.Go("Canvas", null, true).transform;
            cs_loadscene load = canvas.gameObject.AddComponent<cs_loadscene>();
            load.BackGround = B.Image("BackGround", canvas);
            load.ui_loadpoints = B.Text("LoadPoints", canvas);
            load.ui_text = B.Text("LoadText", canvas);
            load.loadtext = new[] { "loadtext_1", "loadtext_2", "loadtext_3" };
            load.butload = B.Button("ButtonLoad", canvas, load.Click);
            load.butload.interactable = false;
        }
    }
}
