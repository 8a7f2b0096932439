/*
 * Gives a build revision string and a Resources path for a version file; GetCurrentRevision
 * returns an empty string, and a private helper reads the git commit hash via bash.
 */
using UnityEngine;
using System.Diagnostics;

public static class RevisionUtility
{
    public static string versionFileName = "BuildHash";
    public static string versionFilePath = "Assets/Resources/" + versionFileName + ".txt";

    public static string GetCurrentRevision()
    {
        return "";
    }

    private static string GetRevisionFromGit()
    {
        Process proc = Process.Start(
            new ProcessStartInfo()
            {
                FileName = "/bin/bash",
                Arguments = "-c \"git rev-parse HEAD\"",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            }
        );
        proc.WaitForExit();

        // Keeps the first six characters of the hash that git prints.
        string rev = proc.StandardOutput.ReadToEnd().Substring(0, 6);
        proc.Close();

        return rev;
    }
}
