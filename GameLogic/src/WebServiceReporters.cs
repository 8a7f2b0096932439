using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GameLogic.WebService.Model;
using Newtonsoft.Json;

namespace GameLogic
{
    // The game server's reporters that post to the web service at GameServer.webserviceUrl; the
    // server's start uses them when it is given the web service's address (the time-outs always).
    public class PlayerStatsUpdater : GameLogic.Interfaces.IPlayerStatsUpdater
    {
        /// <summary>
        /// Posts each tracked player's result; the reply, or a failure, comes back to the server as
        /// its UpdatePlayerStats event.
        /// </summary>
        public void UpdateStats(GameLogic.GameServer gameServer, GameLogic.Stats.Tracker tracker)
        {
            Team.Color winner = tracker.redTeamScore > tracker.blueTeamScore ? Team.Red : Team.Blue;
            var request = new UpdatePlayerStats.Request
            {
                matchType = tracker.matchType,
                players = tracker.playerMatchStats.Select(s => new UpdatePlayerStats.PlayerStats
                {
                    externalPlayerId = s.externalPlayerId, playerCount = tracker.playerMatchStats.Count(o => o.externalPlayerId == s.externalPlayerId), dropped = s.dropped, winner = s.team == winner,
                    kills = s.kills, deaths = s.deaths, berries = s.berries, snailDistance = s.snail,
                    runnerSeconds = s.timeSpentAsRunnerSeconds, warriorSeconds = s.timeSpentAsWarriorSeconds, queenSeconds = s.timeSpentAsQueenSeconds,
                }).ToList(),
            };
            WebServicePost.Send(gameServer, "/updatePlayerStats", request).ContinueWith(t => gameServer.QueueEvent(GameServer.ServerEvent.Type.UpdatePlayerStats,
                t.IsCompletedSuccessfully && t.Result != null ? JsonConvert.DeserializeObject<UpdatePlayerStats.Response>(t.Result)
                    : new UpdatePlayerStats.Response { status = UpdatePlayerStats.Response.Status.FAILURE }));
        }

        public void Stop() { }
    }

    public class TimeoutPunishmentManager : GameLogic.Interfaces.ITimeoutPunishmentManager
    {
        /// <summary>
        /// The web service decides the time-out's length (the game configuration names none).
        /// </summary>
        public void SetTimeout(GameLogic.GameServer gameServer, string externalPlayerId)
        {
            WebServicePost.Send(gameServer, "/setTimeout", new { playerId = externalPlayerId });
        }

        public void Stop() { }
    }

    public class ServerSpectateManager : GameLogic.Interfaces.ISpectateManager
    {
        GameLogic.GameServer gameServer;

        /// <summary>
        /// Asks the web service whether to record the match; when it says so, the server records it
        /// under the id that the service gave.
        /// </summary>
        public void CheckToRecord(GameLogic.GameServer gameServer, int playerCount)
        {
            this.gameServer = gameServer;
            WebServicePost.Send(gameServer, "/recordMatch", new RecordMatch.Request { playerCount = playerCount }).ContinueWith(t =>
            {
                var response = t.IsCompletedSuccessfully && t.Result != null ? JsonConvert.DeserializeObject<RecordMatch.Response>(t.Result) : null;
                if (response != null && response.shouldRecord)
                    gameServer.QueueEvent(GameServer.ServerEvent.Type.StartRecording, response.recordingId);
            });
        }

        /// <summary>
        /// Zips the match stream with the description that the client's spectate screen reads (the
        /// first map; each player's team, and rating and league from the updated profiles) and puts
        /// the zip on the web service under the recording's id.
        /// </summary>
        public void UploadRecording(string recordingId, string recordingName, GameLogic.Stats.Tracker tracker)
        {
            var description = new
            {
                firstMapId = tracker.mapPool[0],
                playerData = tracker.playerMatchStats.Select(s =>
                {
                    var profile = tracker.profiles?.FirstOrDefault(p => p.playerId == s.externalPlayerId);
                    return new
                    {
                        playerID = s.externalPlayerId, s.nickname, team = s.team == Team.Blue ? "Blue" : "Red",
                        rankedRating = profile?.rankedRankingData.roundedRating.ToString(), league = profile == null ? null : ((int)profile.currentLeague).ToString(),
                    };
                }),
            };
            File.WriteAllText(recordingName + ".json", JsonConvert.SerializeObject(description));
            ZipUtility.CreateZip(recordingName + ".zip", new[] { new FileInfo(Utility.SpectateRecorder.PathWithExtension(recordingName)), new FileInfo(recordingName + ".json") });
            WebServicePost.Put(gameServer, "/recordings/" + recordingId, File.ReadAllBytes(recordingName + ".zip"));
        }

        public void Stop() { }
    }

    static class WebServicePost
    {
        static readonly HttpClient http = new HttpClient();

        // The reply's JSON, or null when the service refuses.
        public static async Task<string> Send(GameServer gameServer, string path, object body)
        {
            var reply = await http.PostAsync(gameServer.webserviceUrl + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
            return reply.IsSuccessStatusCode ? await reply.Content.ReadAsStringAsync() : null;
        }

        public static Task Put(GameServer gameServer, string path, byte[] body)
        {
            return http.PutAsync(gameServer.webserviceUrl + path, new ByteArrayContent(body));
        }
    }
}
