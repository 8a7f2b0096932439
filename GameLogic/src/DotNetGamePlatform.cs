/*
 * Implements IPlatform outside the engine by reading resources from disk and handing network,
 * shutdown and stats calls to gameServer. Every server-facing method checks gameServer for null
 * first, so with no server attached they do nothing, and CanRecordMatches and CanUpdatePlayerStats
 * return false.
 */
using System;
using System.Diagnostics;
using System.IO;
using NetLib;
using GameLogic.Interfaces;
using GameLogic.Stats;

namespace GameLogic
{
    /// <summary>
    /// The platform of the headless server and the tests: resources are files under dataDir (the
    /// client project's Assets folder, JSON in Resources/JSON, maps in Resources/JSON/Maps), and
    /// the connection, shutdown and stats calls go to the GameServer it serves, when there is one.
    /// </summary>
    public class DotNetGamePlatform : IPlatform
    {
        /// <summary>
        /// This is a shared static instance, and its public fields are set on it directly, since no
        /// constructor or setter takes them.
        /// </summary>
        public static DotNetGamePlatform Instance = new DotNetGamePlatform();

        /// <summary>
        /// This is a relative path, so it resolves against the process's working directory.
        /// </summary>
        public string dataDir = "Assets";
        public Game game;
        public GameServer gameServer;

        public void Init()
        {
        }

        public virtual Stream LoadResource(string name, string prefixPath = "")
        {
            // The name is used as given, with no extension added, so LoadResource("items.json")
            // reads Assets/Resources/JSON/items.json. The prefix is joined by plain concatenation,
            // so it must end in a separator, as LoadMapResource's does.
            string path = Path.Combine(dataDir, "Resources", "JSON", prefixPath + name);
            // A missing file returns null instead of throwing, and an existing one is read whole
            // into memory so no file handle stays open.
            return File.Exists(path) ? new MemoryStream(File.ReadAllBytes(path)) : null;
        }

        public Stream LoadMapResource(string name)
        {
            return LoadResource(name, Game.mapsDirName + "/");
        }

        public void DebugBreak()
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        public void Assert(bool condition, string message = null)
        {
            if (!condition)
            {
                // A failure is only written to standard error with the current stack trace;
                // nothing is thrown, so the caller carries on.
                Console.Error.WriteLine("Assertion failed: " + message + Environment.NewLine + Environment.StackTrace);
                DebugBreak();
            }
        }

        public byte[] LoadFile(string filePath)
        {
            // The path is taken as is, not under dataDir, and unlike LoadResource a missing file
            // throws.
            return File.ReadAllBytes(filePath);
        }

        public void AssignGame(Game _game)
        {
            game = _game;
        }

        public void AcceptPlayerConnections()
        {
            gameServer?.AcceptPlayerConnections();
        }

        public void DisallowPlayerConnections()
        {
            gameServer?.DisallowPlayerConnections();
        }

        public void DisconnectActorWithError(int actorNr, NetChannelError error)
        {
            // If gameServer is null or no actor comes back, no error code is sent.
            var actor = gameServer?.GetActor(actorNr);
            if (actor != null)
                gameServer.SendErrorCode(actor, error);
        }

        public void Shutdown()
        {
            // Both shutdowns are queued as server events rather than performed here.
            gameServer?.QueueEvent(GameServer.ServerEvent.Type.Shutdown);
        }

        public void ShutdownWithReason(NetChannelError error)
        {
            gameServer?.QueueEvent(GameServer.ServerEvent.Type.ShutdownWithReason, error);
        }

        public void UpdatePlayerStats(Tracker tracker)
        {
            gameServer?.UpdatePlayerStats(tracker);
        }

        public void UploadRandomSpectateRecording(string recordingId, string recordingFileName, Tracker tracker)
        {
            gameServer?.UploadRandomSpectateRecording(recordingId, recordingFileName, tracker);
        }

        public bool CanRecordMatches()
        {
            return gameServer != null;
        }

        public bool CanUpdatePlayerStats()
        {
            return gameServer != null;
        }

        public void RankedPlayerDisconnect(ReservedPlayer reservedPlayer)
        {
            gameServer?.RankedPlayerDisconnect(reservedPlayer);
        }

        public void ActorQuitMatch(int actorNr)
        {
            gameServer?.QueueEvent(GameServer.ServerEvent.Type.ActorQuitMatch, actorNr);
        }

        public void ApplyTimeoutPunishment(string externalPlayerId)
        {
            gameServer?.ApplyTimeoutPunishment(externalPlayerId);
        }
    }
}
