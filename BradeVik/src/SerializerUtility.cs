/*
 * Copies a resource loaded through the platform interface into a file on disk, with a default JSON
 * folder under Assets/Resources.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.IO;

public static class SerializerUtility
{
    public static string jsonOutputPath = "./Assets/Resources/JSON/";

    /// <summary>
    /// This assumes you are exporting a text file
    /// </summary>
    public static void ExportResourceToFile(GameLogic.Interfaces.IPlatform platform, String fromResource, String toPath)
    {
        // FileMode.Create truncates any existing destination before the resource is read.
        using (FileStream fileSource = new FileStream(toPath, FileMode.Create))
        {
            var source = platform.LoadResource(fromResource, "");
            byte[] content = new byte[source.Length];
            source.Read(content, 0, content.Length);
            fileSource.Write(content, 0, content.Length);
            fileSource.Flush();
        }
    }
}
