/*
 * Serializable struct holding a controller's editor name, name and guid as three strings.
 */
using System;
using Rewired;

[Serializable]
public struct RewiredController
{
    public string editorName;
    public string name;
    public string guid;
}
