using System;
using System.IO;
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
        /// runs from 001_BradeVik. A failed check ends the process, which fails this test.
        /// </summary>
        [Fact]
        public void ProjectSuitePassesOnTheShippedData()
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "001_BradeVik", "Assets")))
                dir = Path.GetDirectoryName(dir);
            string saved = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.Combine(dir, "001_BradeVik");
            try
            {
                new global::GameLogic.Tests.TestSuite().Run();
            }
            finally
            {
                Environment.CurrentDirectory = saved;
            }
        }
    }
}
