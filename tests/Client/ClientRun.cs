using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Tests.Client
{
    /// <summary>
    /// The client as its start opens it: the launch scene with the root object, run to its
    /// ownership check. The engine stand-in keeps one client per process, so tests share it.
    /// </summary>
    static class ClientRun
    {
        public const float FrameTime = ClientStart.Program.FrameTime;

        public static GameManager Started([CallerFilePath] string source = "")
        {
            if (GameManager.GMInstance == null)
            {
                Application.dataPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "BradeVik", "Assets"));
                ClientStart.Program.Open();
                Steps(60);
            }
            return GameManager.GMInstance;
        }

        public static void Steps(int frames)
        {
            for (int i = 0; i < frames; i++)
                EngineLoop.Step(FrameTime);
        }
    }
}
