using System;
using System.IO;
using System.Linq;
using GameLogic;
using MiteVik;
using UnityEngine;
using Xunit;

namespace Tests.Client
{
    /// <summary>
    /// The developer console, as the player uses it: the back-quote key opens it (unless the game
    /// is a beta) and a typed line runs the DevConCommands method of that name.
    /// </summary>
    [Collection("Working directory")]
    public class DevConTests : IDisposable
    {
        // The debug recorder writes its files to the working directory.
        readonly string workingDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// Field initializers run before the constructor, so the directory exists when the
        /// constructor switches into it.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("kq-devcon-").FullName;

        public DevConTests() => Environment.CurrentDirectory = dir;

        public void Dispose()
        {
            Environment.CurrentDirectory = workingDirectory;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The key is held for one frame and released over a second frame, so both its press and
        /// its release pass through a step.
        /// </summary>
        static void Press(KeyCode key)
        {
            EngineLoop.SetKey(key, true);
            ClientRun.Steps(1);
            EngineLoop.SetKey(key, false);
            ClientRun.Steps(1);
        }

        static void Type(string text, int frames = 2)
        {
            EngineLoop.TypeText(text);
            ClientRun.Steps(frames);
        }

        [Fact]
        public void TheBackQuoteOpensTheConsoleWhoseCommandsRecordALocalMatchAndReportAWrongName()
        {
            GameManager gameManager = ClientRun.Started();
            gameManager.Reset();
            // The beta flag is shared game configuration. The test leaves it false again further
            // down.
            Game.gameConfiguration.gameParams.beta = true;
            Press(KeyCode.BackQuote);
            Assert.False(DevConView.Instance.IsOpen);

            Game.gameConfiguration.gameParams.beta = false;
            Press(KeyCode.BackQuote);
            Assert.True(DevConView.Instance.IsOpen);
            // The 60 frames give the match time to start before recording is checked.
            Type("StartCustomMatch\nsr\n", 60);
            Assert.True(gameManager.localSim.game.debugGameRecorder.isRecording);
            Type("er\n", 10);
            Assert.False(gameManager.localSim.game.debugGameRecorder.isRecording);
            Assert.Single(Directory.GetFiles(dir, "*.dsm"));

            // The entries are counted first, so only the two new ones are compared. A wrong
            // argument and an unknown name each add one Error entry.
            int reported = DevCon.Instance.entries.Count;
            Type("BotPathInputID three\nNoSuchCommand 1\n");
            Assert.Equal(new[] { "Error", "Error" }, DevCon.Instance.entries.Skip(reported).Select(e => e.Type));
            Press(KeyCode.BackQuote);
            Assert.False(DevConView.Instance.IsOpen);
        }
    }
}
