/*
 * Encodes and decodes a connection handshake through one Serialize method that both reads and
 * writes an IBitStream, so the order of steps is the wire format: player count, each player's id
 * and session id, nickname, spectator flag, party flag, then version. Any failed step makes the
 * whole call return false.
 */
using GameLogic.Utility;
using System.Collections.Generic;
using GameLogic.ServerCommands;

namespace GameLogic
{
    public class ConnectionHandshake
    {
        public class Player
        {
            public ByteString playerId;
            public ByteString playerSessionId;
            public int inputId;

            /// <summary>
            /// Only the two strings travel on the stream; inputId is not serialized, and GetInputId
            /// derives a value from playerId instead.
            /// </summary>
            public bool Serialize(IBitStream bitStream)
            {
                if (!bitStream.SerializeByteString(ref playerId, 100)) return false;
                if (!bitStream.SerializeByteString(ref playerSessionId, 100)) return false;
                return true;
            }

            public int GetInputId()
            {
                return GameLogic.Player.GetInputId(playerId.stringValue);
            }
        }

        public List<Player> players = new List<Player>();
        public bool isSpectator;
        public bool inParty;
        public ByteString nickname;
        public ByteString version;

        public bool Serialize(IBitStream bitStream)
        {
            int playerCount;
            if (bitStream.IsReading())
            {
                playerCount = 0;
                if (!bitStream.SerializeInt(ref playerCount, 32)) return false;
                // A read count outside 1..8 fails before any players are created, while on write
                // players.Count is sent as is. On read the new Players are appended to whatever
                // the list already holds.
                if (playerCount <= 0 || playerCount > 8) return false;

                for (int i = 0; i < playerCount; ++i)
                    players.Add(new Player());
            }
            else
            {
                playerCount = players.Count;
                if (!bitStream.SerializeInt(ref playerCount, 32)) return false;
            }
            for (int i = 0; i < playerCount; ++i )
            {
                if (!players[i].Serialize(bitStream)) return false;
            }
            if (!bitStream.SerializeByteString(ref nickname, 100)) return false;
            if (!bitStream.SerializeBool(ref isSpectator)) return false;
            if (!bitStream.SerializeBool(ref inParty)) return false;
            if (!bitStream.SerializeByteString(ref version, 100)) return false;
            return true;
        }
    }
}
