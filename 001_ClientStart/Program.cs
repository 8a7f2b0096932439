using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using BradeVik.KillerQueenX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace ClientStart
{
    // The client's start: does the engine's part and no more. It opens the start scene by name with the objects
    // that scene holds, holds keys as the script says and steps the frames at the wall clock's pace.
    // Usage: ClientStart [scene] [--level ID] [--seconds S] [--fast] [KEY@FROM-TO ...]
    //   scene: LaunchLogic (default, the launch scene) or TiledScene (a local match, or a tutorial, on level ID);
    //   KEY@FROM-TO holds a key (Unity KeyCode name) from second FROM to second TO; --fast steps without waiting.
    //   In the MainMenu scene, --join ADDRESS:PORT or --find TYPE picks a menu item (MainMenu).
    public static class Program
    {
        public const float FrameTime = 1f / 60f;

        public static void Main(string[] args)
        {
            string scene = GameManager.SceneNameLaunchLogic;
            int level = -1;
            float seconds = float.MaxValue;
            bool fast = false;
            string[] menu = null;
            var keys = new List<(KeyCode key, float from, float to)>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--level") level = int.Parse(args[++i]);
                else if (args[i] == "--seconds") seconds = float.Parse(args[++i]);
                else if (args[i] == "--fast") fast = true;
                else if (args[i] == "--join" || args[i] == "--find") menu = new[] { args[i], args[++i] };
                else if (args[i].Contains('@'))
                {
                    string[] parts = args[i].Split('@', '-');
                    keys.Add((Enum.Parse<KeyCode>(parts[0], true), float.Parse(parts[1]), float.Parse(parts[2])));
                }
                else scene = args[i];
            }

            SceneManager.activeSceneChanged += (from, to) => Console.WriteLine("Scene: " + to.name);
            Open(scene, level);
            if (menu != null) MainMenu.Pick(menu[0], menu[1]);
            var clock = Stopwatch.StartNew();
            for (int frame = 0; !EngineLoop.quitRequested && frame * FrameTime < seconds; frame++)
            {
                float time = frame * FrameTime;
                foreach (var k in keys) EngineLoop.SetKey(k.key, time >= k.from && time < k.to);
                EngineLoop.Step(FrameTime);
                int wait = (int)((frame + 1) * FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (!fast && wait > 0) Thread.Sleep(wait);
            }
        }

        // Opens the start scene as the engine does: the scene is active before its objects wake, and an object
        // wakes with its references set. Every start scene holds the root object (Management, GameManager and
        // the GameManager's voice chat manager, the backend environment's pick, with the camera and the event
        // system under it); the launch scene also holds the first-launch check with its scene loader and the
        // hidden no-ownership alert.
        // Opened again, the scene's root object is a second copy, which removes itself.
        public static void Open(string scene, int level)
        {
            if (level >= 0) PlayerPrefs.SetInt("DEBUGLevelIDForDirectLaunch", level);
            SceneManager.LoadScene(scene);
            EngineLoop.Step(0f);
            var root = new GameObject("Management");
            root.SetActive(false);
            root.AddComponent<Management>();
            root.AddComponent<GameManager>().voiceChatManager = root.AddComponent<VoiceChatManager>();
            root.AddComponent<GameSparksCustomInitializer>();
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.transform.SetParent(root.transform);
            new GameObject("EventSystem", typeof(EventSystem)).transform.SetParent(root.transform);
            root.SetActive(true);
            if (scene != GameManager.SceneNameLaunchLogic) return;
            var alert = new GameObject("NoOwnership");
            alert.SetActive(false);
            var launch = new GameObject("LaunchLogic", typeof(LoadScene), typeof(CheckIfFirstLaunch));
            typeof(CheckIfFirstLaunch).GetField("noOwnershipAlert", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(launch.GetComponent<CheckIfFirstLaunch>(), alert.AddComponent<NoOwnership>());
        }
    }
}
