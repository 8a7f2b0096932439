using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace Tests.GameLogic
{
    /// <summary>
    /// Tests that change the working directory run alone.
    /// </summary>
    [CollectionDefinition("Working directory", DisableParallelization = true)]
    public class WorkingDirectoryCollection { }

    [Collection("Working directory")]
    public class TestSuiteTests
    {
        /// <summary>
        /// The project's own suite reads its data from "Assets", the client project's folder, so it
        /// runs from 001_BradeVik (found from this file's path). A failed check ends the process,
        /// which fails this test.
        /// </summary>
        [Fact]
        public void ProjectSuitePassesOnTheShippedData()
        {
            string saved = Environment.CurrentDirectory;
            Environment.CurrentDirectory = ClientFolder();
            try
            {
                new global::GameLogic.Tests.TestSuite().Run();
            }
            finally
            {
                Environment.CurrentDirectory = saved;
            }
        }

        static string ClientFolder([CallerFilePath] string path = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", "..", "001_BradeVik"));
        }
    }
}
