/*
 * Editor-created asset holding a server address, a port and a GameLift bypass flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ServerSettings", menuName = "Server/Settings", order = 1)]
public class ServerSettings : ScriptableObject
{
    public bool bypassGamelift;
    public string ipAddress;
    public ushort port;
}
