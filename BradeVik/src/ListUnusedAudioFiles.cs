/*
 * Declares an empty class that imports the Unity engine and editor namespaces.
 */
using UnityEngine;
using UnityEditor;


public class ListUnusedAudioFiles
{
    
}
