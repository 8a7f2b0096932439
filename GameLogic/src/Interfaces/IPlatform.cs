using System;
using System.IO;

using Newtonsoft.Json;

using NetLib;
using GameLogic.Interfaces;
using GameLogic.Stats;

namespace GameLogic.Interfaces
{
    /// <summary>
    /// Platform layer that the game logic calls for resources, connections, stats and shutdown.
    /// </summary>
    public interface IPlatform
    {
        void Init();
        /// <summary>
        /// prefixPath is prepended to name; the default leaves name unchanged.
        /// </summary>
        Stream LoadResource(string name, string prefixPath = "");
        Stream LoadMapResource(string name);
        void DebugBreak();
        /// <summary>
        /// message may be null; the tutorial constructor calls this with false when it meets an
        /// unknown objective.
        /// </summary>
        void Assert(bool condition, string message = null);
        byte[] LoadFile(string filePath);
        void AssignGame(Game _game);
        void AcceptPlayerConnections();
        void DisallowPlayerConnections();
        /// <summary>
        /// Ends one actor's connection and passes the error code on to it.
        /// </summary>
        void DisconnectActorWithError(int actorNr, NetChannelError error);
        /// <summary>
        /// Used for when calling the pid unit tests and we don't want to be calling exit on the test host.  For anything that the PID needs to do when shutting
        /// down that requires calling Exit().  Platforms that call Exit() should just call that, but any platform that doesn't call exit must implement this
        /// method and call it from it's pid.  Note that any particular platform is welcome to implement this in their Platform.Shutdown (e.g. ServerPlatform).
        /// </summary>
        void Shutdown();
        /// <summary>
        /// Like Shutdown, but records the channel error as the reason.
        /// </summary>
        void ShutdownWithReason(NetChannelError error);
        void UpdatePlayerStats(Stats.Tracker tracker);
        void UploadRandomSpectateRecording(string recordingId, string recordingFileName, Tracker tracker);
        /// <summary>
        /// Upload and stats calls are expected to be guarded by these capability checks.
        /// </summary>
        bool CanRecordMatches();
        bool CanUpdatePlayerStats();
        void RankedPlayerDisconnect(ReservedPlayer reservedPlayer);

        /// <summary>
        /// Force an actor to quit a match without explicitly disconnecting from the server.
        /// </summary>
        /// <param name="actorNr"></param>
        void ActorQuitMatch(int actorNr);
        /// <summary>
        /// The id is the player's external platform id, not the actor number.
        /// </summary>
        void ApplyTimeoutPunishment(string externalPlayerId);
    }

    public interface IStreamFactory
    {
        Stream CreateMemoryStreamFromFile(string path);
    }

    public interface IStringSanitizer
    {
        string SanitizeString(string value);
    }

    public interface IPlayerStatsUpdater
    {
        void UpdateStats(GameServer gameServer, Stats.Tracker tracker);
        void Stop();
    }

    public interface IRankedDataReporter
    {
        void Upload(Ranking.Data.MatchResults matchResults);
        void Stop();
    }

    public interface ISpectateManager
    {
        void CheckToRecord(GameServer gameServer, int playerCount);
        void UploadRecording(string recordingId, string recordingName, Stats.Tracker tracker);
        void Stop();
    }

    /// <summary>
    /// Used to turn log messages into JSON before they are sent.
    /// </summary>
    public interface ISplunkMessageFormatter
    {
        /// <summary>
        /// Serializes a given object to a Json string.
        /// </summary>
        /// <param name="value">Object to serialize.</param>
        /// <returns>What is and should only be the Json serialized string of the given value.</returns>
        string SerializeObject(object value);
    }

    public interface ITimeoutPunishmentManager
    {
        /// <summary>
        /// Puts a timeout on a player identified by external id within the given server.
        /// </summary>
        void SetTimeout(GameServer gameServer, string externalPlayerId);
        void Stop();
    }
}
