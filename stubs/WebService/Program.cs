// Stands in for the game's web service: the matchmaking calls the client makes through
// GameLogic.AWS.CreateUrl, answered on this machine by Matchmaker, the game server's stats and
// time-outs, answered by Profiles, the hosting service's game sessions that the game servers'
// hosting stand-in (stubs/GameLift) registers for and polls, with the reconnect check, and the
// spectate recordings (Recordings). JSON both ways, read and written with Newtonsoft.Json as the
// client does.
// Usage: WebService --urls http://127.0.0.1:5080 --gameServer 127.0.0.1:5000
using System;
using System.IO;
using System.Linq;
using GameLogic.WebService.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace WebService
{
    public static class Program
    {
        public static void Main(string[] args) => Create(args).Run();

        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var profiles = new Profiles();
            var matchmaker = new Matchmaker(app.Configuration["gameServer"] ?? "127.0.0.1:5000", profiles);
            Post<StartMatchmaking.Request>(app, "/startMatchmaking", (r, caller) => matchmaker.StartMatchmaking(r));
            Post<MatchmakingStatus.Request>(app, "/matchmakingStatus", (r, caller) => matchmaker.MatchmakingStatus(r));
            Post<GetMatchConnectionInfo.Request>(app, "/getMatchConnectionInfo", (r, caller) => matchmaker.GetMatchConnectionInfo(r));
            Post<CancelMatchmaking.Request>(app, "/cancelMatchmaking", (r, caller) => matchmaker.CancelMatchmaking(r));
            Post<StartCustomMatch.Request>(app, "/startCustomMatch", (r, caller) => matchmaker.StartCustomMatch(r));
            Post<AddToCustomMatch.Request>(app, "/addToCustomMatch", matchmaker.AddToCustomMatch);
            Post<UpdatePlayerStats.Request>(app, "/updatePlayerStats", (r, caller) => profiles.UpdatePlayerStats(r));
            Post<Player>(app, "/setTimeout", (r, caller) => profiles.SetTimeout(r.playerId));
            Post<Matchmaker.GameServerRequest>(app, "/registerGameServer", (r, caller) => matchmaker.RegisterGameServer(r));
            Post<Matchmaker.GameServerRequest>(app, "/gameSession", (r, caller) => matchmaker.GameSessionOf(r));
            Post<Player>(app, "/removePlayerSession", (r, caller) => matchmaker.RemovePlayerSession(r));
            Post<CheckForReconnect.Request>(app, "/checkForReconnect", (r, caller) => matchmaker.CheckForReconnect(caller));
            var recordings = new Recordings();
            Post<RecordMatch.Request>(app, "/recordMatch", (r, caller) => recordings.RecordMatch(r));
            Post<SpectateRandom.Request>(app, "/spectateRandom", (r, caller) => recordings.SpectateRandom(app.Urls.First()));
            app.MapPut("/recordings/{id}", async (string id, HttpContext context) =>
            {
                var zip = new MemoryStream();
                await context.Request.Body.CopyToAsync(zip);
                recordings.Put(id, zip.ToArray());
            });
            app.MapGet("/recordings/{id}", (string id) => recordings.Get(id) is byte[] zip ? Results.Bytes(zip, "application/zip") : Results.NotFound());
            return app;
        }

        // Answers a POST of T with the handler's reply; no reply is 404. The caller is the player id
        // the client sends in its auth headers.
        static void Post<T>(WebApplication app, string path, Func<T, string, object> handler)
        {
            app.MapPost(path, async (HttpContext context) =>
            {
                string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                object reply = handler(JsonConvert.DeserializeObject<T>(body), context.Request.Headers[Auth.gameSparksPlayerIdHeader]);
                return reply == null ? Results.NotFound() : Results.Content(JsonConvert.SerializeObject(reply), "application/json");
            });
        }
    }
}
