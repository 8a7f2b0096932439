// Stands in for the game's web service: the matchmaking calls the client makes through
// GameLogic.AWS.CreateUrl, answered on this machine by Matchmaker. JSON both ways, read and written
// with Newtonsoft.Json as the client does.
// Usage: WebService --urls http://127.0.0.1:5080 --gameServer 127.0.0.1:5000
using System;
using System.IO;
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
            var matchmaker = new Matchmaker(app.Configuration["gameServer"] ?? "127.0.0.1:5000");
            Post<StartMatchmaking.Request>(app, "/startMatchmaking", (r, caller) => matchmaker.StartMatchmaking(r));
            Post<MatchmakingStatus.Request>(app, "/matchmakingStatus", (r, caller) => matchmaker.MatchmakingStatus(r));
            Post<GetMatchConnectionInfo.Request>(app, "/getMatchConnectionInfo", (r, caller) => matchmaker.GetMatchConnectionInfo(r));
            Post<CancelMatchmaking.Request>(app, "/cancelMatchmaking", (r, caller) => matchmaker.CancelMatchmaking(r));
            Post<StartCustomMatch.Request>(app, "/startCustomMatch", (r, caller) => matchmaker.StartCustomMatch(r));
            Post<AddToCustomMatch.Request>(app, "/addToCustomMatch", matchmaker.AddToCustomMatch);
            Post<CheckForReconnect.Request>(app, "/checkForReconnect", (r, caller) => new CheckForReconnect.Response { status = CheckForReconnect.Status.GameUnavalble });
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
