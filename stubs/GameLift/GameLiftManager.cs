// Stands in for the hosting service's server side (Interfaces.IGameLiftManager): the game server
// registers with the web service stand-in, which places matchmaking tickets on it as a game
// session; the session starts the match with its MatchData (the matchmaker's teams "blue" and
// "gold" with their players' attributes), and only the session's player sessions may join.
// Backfilling does nothing.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GameLogic;
using GameLogic.Interfaces;
using GameLogic.WebService.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameLift
{
    public class GameLiftManager : IGameLiftManager
    {
        readonly HttpClient http = new HttpClient();
        readonly string baseUrl;
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        // The game session's player sessions by player id.
        readonly Dictionary<string, string> playerSessions = new Dictionary<string, string>();

        public GameLiftManager(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        /// <summary>
        /// Registers the server's address and waits, on another thread, for a game session placed
        /// on it, which starts the server.
        /// </summary>
        public bool Init(GameServer gameServer, ushort port)
        {
            var server = new { address = gameServer.startupConfig.ipAddress + ":" + port };
            Post("/registerGameServer", server);
            Task.Run(async () =>
            {
                string session;
                while ((session = Post("/gameSession", server)) == null)
                    await Task.Delay(500, stop.Token);
                gameServer.QueueEvent(GameServer.ServerEvent.Type.StartServer, MatchData(JObject.Parse(session)));
            });
            return true;
        }

        public void ActivateGameSession() { }

        /// <summary>
        /// Lets the actor's players join as their reserved players if each comes with its player
        /// session of this game session; otherwise the actor is refused.
        /// </summary>
        public void ProcessHandshake(GameServer gameServer, GameServer.Actor actor, ConnectionHandshake handshake)
        {
            var reserved = handshake.players.Select(p => gameServer.GetReservedPlayer(p.playerId.stringValue)).ToList();
            if (handshake.players.All(p => playerSessions.GetValueOrDefault(p.playerId.stringValue) == p.playerSessionId.stringValue) && !reserved.Contains(null))
                gameServer.QueueEvent(GameServer.ServerEvent.Type.ActorJoined, new GameServer.ActorJoinedServerEvent(actor, reserved));
            else
                gameServer.QueueEvent(GameServer.ServerEvent.Type.RemoveActorWithError, actor);
        }

        public void RemovePlayerSessionByPlayerId(string gameSessionId, string playerId) => RemovePlayerSession(playerSessions.GetValueOrDefault(playerId));

        public void RemovePlayerSession(string playerSessionId)
        {
            foreach (var session in playerSessions.Where(s => s.Value == playerSessionId).ToList())
                playerSessions.Remove(session.Key);
            Post("/removePlayerSession", new { playerSessionId });
        }

        public void CheckBackfilling(GameServer gameServer) { }
        public void CancelBackfilling(GameServer gameServer) { }
        public void ResetBackfilling() { }
        public void ResetBackfillingImmediate() { }

        public void Stop() => stop.Cancel();

        // The session's match data as the hosting service hands it to a game session's start.
        GameServer.MatchData MatchData(JObject session)
        {
            foreach (var p in session["players"])
                playerSessions[(string)p["playerId"]] = (string)p["playerSessionId"];
            var teams = session["players"].GroupBy(p => (string)p["team"]).Select(team => new JObject
            {
                ["name"] = team.Key,
                ["players"] = new JArray(team.Select(p => new JObject
                {
                    ["playerId"] = p["playerId"],
                    ["attributes"] = new JObject
                    {
                        ["preferredRole"] = Value(new JArray(PreferredRoleExtensions.ToString(p["preferredRole"].ToObject<PreferredRole>()))),
                        ["partyLeader"] = Value(p["partyLeader"].ToString()),
                        ["partyId"] = Value(p["partyId"]),
                        ["skill"] = Value(p["skill"]),
                    },
                })),
            });
            return new GameServer.MatchData
            {
                gameSessionId = (string)session["gameSessionId"],
                matchType = session["matchType"].ToObject<MatchType>(),
                matchmakingData = GameServer.MatchmakingData.Deserialize(new JObject { ["teams"] = new JArray(teams) }.ToString()),
            };
        }

        static JObject Value(JToken value) => new JObject { ["valueAttribute"] = value };

        // The reply's JSON, or null when the service has none.
        string Post(string path, object body)
        {
            var reply = http.PostAsync(baseUrl + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
            return reply.IsSuccessStatusCode ? reply.Content.ReadAsStringAsync().Result : null;
        }
    }
}
