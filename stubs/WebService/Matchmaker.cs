// Stands in for the game's web service's matchmaker: tickets and custom matches kept in memory.
// A ticket moves on one step each time it is polled (SEARCHING, PLACING, COMPLETED); a completed
// ticket or a custom match hands out the one game server given as a setting, with a connect token
// signed with the insecure key that server uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using GameLogic.WebService.Model;
using NetCode.IO;
using NetLib;
using Connection = GameLogic.WebService.Model.Connection;

namespace WebService
{
    public class Matchmaker
    {
        class Ticket
        {
            public string status;
            public bool custom;
            // Users (GameLogic.Player.GetUserId) let into a custom match.
            public HashSet<string> users;
        }

        // In the order made, so the latest custom match of a user is the last one found.
        readonly Dictionary<string, Ticket> tickets = new Dictionary<string, Ticket>();
        readonly string[] gameServer;
        // Where NetLib.Server's netcode layer listens, behind the game server's UDP port: the
        // address the server finds in the token's private part.
        static readonly string[] netcodeAddress = { "127.0.0.1:40000" };
        readonly Random random = new Random();

        public Matchmaker(string gameServer)
        {
            this.gameServer = new[] { gameServer };
        }

        public StartMatchmaking.Response StartMatchmaking(StartMatchmaking.Request request)
        {
            lock (tickets)
            {
                string id = Add(new Ticket { status = "SEARCHING" });
                return new StartMatchmaking.Response { status = GameLogic.WebService.Model.StartMatchmaking.Status.Success, ticketId = id, activeGames = ActiveGames(), currentTickets = CurrentTickets() };
            }
        }

        public MatchmakingStatus.Response MatchmakingStatus(MatchmakingStatus.Request request)
        {
            lock (tickets)
            {
                if (!tickets.TryGetValue(request.ticketId ?? "", out Ticket ticket))
                    return null;
                if (ticket.status == "SEARCHING")
                    ticket.status = "PLACING";
                else if (ticket.status == "PLACING")
                    ticket.status = "COMPLETED";
                return new MatchmakingStatus.Response { status = ticket.status, activeGames = ActiveGames(), currentTickets = CurrentTickets() };
            }
        }

        /// <summary>
        /// With no ticket id, the custom match the players' user was last let into. Until the ticket
        /// is completed the connection is null, and the client asks again.
        /// </summary>
        public GetMatchConnectionInfo.Response GetMatchConnectionInfo(GetMatchConnectionInfo.Request request)
        {
            lock (tickets)
            {
                Ticket ticket = request.ticketId != null ? tickets.GetValueOrDefault(request.ticketId)
                    : tickets.Values.LastOrDefault(t => t.custom && request.players.Any(p => t.users.Contains(GameLogic.Player.GetUserId(p.playerId))));
                if (ticket == null || ticket.status == "CANCELLED")
                    return null;
                if (ticket.status != "COMPLETED")
                    return new GetMatchConnectionInfo.Response();

                ulong clientId = (ulong)random.NextInt64(1, long.MaxValue);
                string token = Token.Generate(gameServer, netcodeAddress, Constants.CONNECT_TOKEN_EXPIRY, Constants.CONNECT_TOKEN_TIMEOUT,
                    clientId, Constants.PROTOCOL_ID, 0, Constants.NetCodeInsecurePrivateKey, false).TokenString;
                var endPoint = IPEndPoint.Parse(gameServer[0]);
                var connection = new Connection { token = token, ipAddress = endPoint.Address.ToString(), port = (ushort)endPoint.Port, players = request.players };
                return new GetMatchConnectionInfo.Response { connection = connection };
            }
        }

        public CancelMatchmaking.Response CancelMatchmaking(CancelMatchmaking.Request request)
        {
            lock (tickets)
            {
                if (!tickets.TryGetValue(request.ticketId ?? "", out Ticket ticket))
                    return null;
                ticket.status = "CANCELLED";
                return new CancelMatchmaking.Response { status = HttpStatusCode.OK };
            }
        }

        /// <summary>
        /// A custom match is placed at once; its id is the placement id.
        /// </summary>
        public StartCustomMatch.Response StartCustomMatch(StartCustomMatch.Request request)
        {
            lock (tickets)
            {
                var users = new HashSet<string>(request.players.Select(p => GameLogic.Player.GetUserId(p.playerId)));
                return new StartCustomMatch.Response { placementId = Add(new Ticket { status = "COMPLETED", custom = true, users = users }) };
            }
        }

        /// <summary>
        /// Lets the user into the caller's latest custom match.
        /// </summary>
        public object AddToCustomMatch(AddToCustomMatch.Request request, string caller)
        {
            lock (tickets)
            {
                Ticket ticket = tickets.Values.LastOrDefault(t => t.custom && t.users.Contains(caller ?? ""));
                if (ticket == null)
                    return null;
                ticket.users.Add(request.userId);
                return new object();
            }
        }

        string Add(Ticket ticket)
        {
            string id = Guid.NewGuid().ToString();
            tickets[id] = ticket;
            return id;
        }

        int ActiveGames() => tickets.Values.Count(t => t.status == "COMPLETED");

        int CurrentTickets() => tickets.Values.Count(t => t.status == "SEARCHING" || t.status == "PLACING");
    }
}
