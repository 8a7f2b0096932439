/*
 * Declares the server's hooks into a GameLift-managed session: start-up on a port, session
 * activation, handshakes, removing player sessions, match backfill control, and stopping. The
 * calls take the GameServer they act on.
 */
using GameLogic.Interfaces;

namespace GameLogic.Interfaces
{
    public interface IGameLiftManager
    {
        /// <summary>
        /// Returns a bool so that callers can tell whether start-up on the given port succeeded.
        /// </summary>
        bool Init(GameServer gameServer, ushort port);
        void ActivateGameSession();
        void ProcessHandshake(GameServer gameServer, GameServer.Actor actor, ConnectionHandshake handshake);
        void RemovePlayerSessionByPlayerId(string gameSessionId, string playerId);
        void RemovePlayerSession(string playerSessionId);
        void CheckBackfilling(GameServer gameServer);
        void CancelBackfilling(GameServer gameServer);
        void ResetBackfilling();
        void ResetBackfillingImmediate();
        void Stop();
    }
}
