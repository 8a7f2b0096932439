// Stand-in for the Steamworks API: the client's SteamClient starts Steam, asks whether the account owns the game,
// signs in with the Steam account and lists its friends through it. No Steam client runs on this machine, so
// starting the API fails, as it does when Steam cannot be reached; nothing is owned and there is no Steam account.
using System;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public override string ToString() => m_SteamID.ToString();
    }

    public static class SteamAPI
    {
        // False: the Steam client is not running.
        public static bool Init() => false;

        public static void RunCallbacks()
        {
        }

        public static void Shutdown()
        {
        }
    }

    public static class SteamApps
    {
        // The store cannot be reached: the game is not owned.
        public static bool BIsSubscribed() => false;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => throw new InvalidOperationException("Steam is not running");
    }

    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04,
    }

    public static class SteamFriends
    {
        public static int GetFriendCount(EFriendFlags iFriendFlags) => throw new InvalidOperationException("Steam is not running");

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) => throw new InvalidOperationException("Steam is not running");
    }
}
