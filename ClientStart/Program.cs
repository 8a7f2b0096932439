using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using BradeVik.KillerQueenX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace ClientStart
{
    // The client's start: does the engine's part and no more. It opens the launch scene, as a built game opens its
    // first scene, with the objects that scene holds, and steps the frames at the wall clock's pace.
    // Usage: ClientStart [--seconds S] [--fast]
    //   --seconds S stops after S seconds; --fast steps without waiting.
    public static class Program
    {
        public const float FrameTime = 1f / 60f;

        public static void Main(string[] args)
        {
            float seconds = float.MaxValue;
            bool fast = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seconds") seconds = float.Parse(args[++i]);
                else if (args[i] == "--fast") fast = true;
            }

            SceneManager.activeSceneChanged += (from, to) => Console.WriteLine("Scene: " + to.name);
            Open();
            var clock = Stopwatch.StartNew();
            for (int frame = 0; !EngineLoop.quitRequested && frame * FrameTime < seconds; frame++)
            {
                EngineLoop.Step(FrameTime);
                int wait = (int)((frame + 1) * FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (!fast && wait > 0) Thread.Sleep(wait);
            }
        }

        // Opens the launch scene as the engine does: the scene is active before its objects wake, and an object
        // wakes with its references set. The scene holds the root object (Management, GameManager and the
        // GameManager's voice chat manager, the backend environment's pick, with the camera and the event
        // system under it) and the first-launch check with its scene loader and the hidden no-ownership alert.
        // Opened again, the scene's root object is a second copy, which removes itself.
        public static void Open()
        {
            SceneManager.LoadScene(GameManager.SceneNameLaunchLogic);
            EngineLoop.Step(0f);
            var root = new GameObject("Management");
            root.SetActive(false);
            root.AddComponent<Management>();
            root.AddComponent<GameManager>().voiceChatManager = root.AddComponent<VoiceChatManager>();
            root.AddComponent<GameSparksCustomInitializer>();
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.transform.SetParent(root.transform);
            new GameObject("EventSystem", typeof(EventSystem)).transform.SetParent(root.transform);
            root.SetActive(true);
            var alert = new GameObject("NoOwnership");
            alert.SetActive(false);
            var launch = new GameObject("LaunchLogic", typeof(LoadScene), typeof(CheckIfFirstLaunch));
            typeof(CheckIfFirstLaunch).GetField("noOwnershipAlert", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(launch.GetComponent<CheckIfFirstLaunch>(), alert.AddComponent<NoOwnership>());
        }
    }
}
