// Stands in for the game's web service's matchmaker: tickets and custom matches kept in memory.
// A ticket moves on one step each time it is polled (SEARCHING, PLACING, COMPLETED); a completed
// ticket or a custom match hands out the one game server given as a setting, with a connect token
// signed with the insecure key that server uses. Once game servers have registered (the hosting
// service's stand-in, stubs/GameLift), a ticket waits in PLACING until the placing tickets of its
// match type fill a match (two teams of four for Ranked), and they are placed together as a game
// session on a free registered server: each ticket's players on one team, each player with a
// player session. A player in a ranked time-out gets no ticket. A player whose player sessions
// in a ranked game session the game server still holds can reconnect to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using GameLogic.WebService.Model;
using NetCode.IO;
using NetLib;
using Connection = GameLogic.WebService.Model.Connection;
using MatchType = GameLogic.MatchType;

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
            public StartMatchmaking.Request request;
            public GameSession session;
        }

        // A game session as the hosting service starts it on a game server.
        public class GameSession
        {
            public string gameSessionId = Guid.NewGuid().ToString();
            public string address;
            public MatchType matchType;
            public List<SessionPlayer> players = new List<SessionPlayer>();
        }

        public class SessionPlayer
        {
            public string playerId, playerSessionId = Guid.NewGuid().ToString(), team, partyId;
            public PreferredRole preferredRole;
            public bool partyLeader;
            public double skill;
        }

        // In the order made, so the latest custom match of a user is the last one found.
        readonly Dictionary<string, Ticket> tickets = new Dictionary<string, Ticket>();
        readonly string[] gameServer;
        // Where NetLib.Server's netcode layer listens, behind the game server's UDP port: the
        // address the server finds in the token's private part.
        static readonly string[] netcodeAddress = { "127.0.0.1:40000" };
        readonly Random random = new Random();
        readonly Profiles profiles;
        // Registered game servers by address, with the game session placed on each.
        readonly Dictionary<string, GameSession> servers = new Dictionary<string, GameSession>();

        public Matchmaker(string gameServer, Profiles profiles)
        {
            this.gameServer = new[] { gameServer };
            this.profiles = profiles;
        }

        public object RegisterGameServer(GameServerRequest request)
        {
            lock (tickets)
                servers[request.address] = null;
            return new object();
        }

        public GameSession GameSessionOf(GameServerRequest request)
        {
            lock (tickets)
                return servers.GetValueOrDefault(request.address);
        }

        public class GameServerRequest
        {
            public string address;
        }

        public StartMatchmaking.Response StartMatchmaking(StartMatchmaking.Request request)
        {
            var inTimeout = profiles.InTimeout(request.players);
            if (inTimeout.Count > 0)
                return new StartMatchmaking.Response { status = GameLogic.WebService.Model.StartMatchmaking.Status.InTimeout, profilesInTimeout = inTimeout };
            lock (tickets)
            {
                string id = Add(new Ticket { status = "SEARCHING", request = request });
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
                else if (ticket.status == "PLACING" && (servers.Count == 0 || Place(ticket.request.matchType)))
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

                string server = ticket.session != null ? ticket.session.address : gameServer[0];
                var players = request.players.Select(p => new Player(p.playerId, ticket.session?.players.Single(s => s.playerId == p.playerId).playerSessionId ?? p.playerSessionId, p.preferredRole, p.partyLeader, p.latencyInfo)).ToList();
                return new GetMatchConnectionInfo.Response { connection = Connect(server, players) };
            }
        }

        /// <summary>
        /// The caller's ranked game session while it holds the caller's player sessions: a
        /// connection to it for the caller's players.
        /// </summary>
        public CheckForReconnect.Response CheckForReconnect(string caller)
        {
            lock (tickets)
            {
                var session = servers.Values.FirstOrDefault(s => s?.matchType == MatchType.Ranked && s.players.Any(p => GameLogic.Player.GetUserId(p.playerId) == caller));
                if (session == null)
                    return new CheckForReconnect.Response { status = GameLogic.WebService.Model.CheckForReconnect.Status.GameUnavalble };
                var players = session.players.Where(p => GameLogic.Player.GetUserId(p.playerId) == caller)
                    .Select(p => new Player(p.playerId, p.playerSessionId, p.preferredRole, p.partyLeader, new List<LatencyInfo>())).ToList();
                return new CheckForReconnect.Response { status = GameLogic.WebService.Model.CheckForReconnect.Status.GameAvailable, connection = Connect(session.address, players) };
            }
        }

        /// <summary>
        /// The game server has let the player session go: its player is out of the game session.
        /// </summary>
        public object RemovePlayerSession(Player request)
        {
            lock (tickets)
                foreach (var session in servers.Values.Where(s => s != null))
                    session.players.RemoveAll(p => p.playerSessionId == request.playerSessionId);
            return new object();
        }

        // A connection to the game server at the address, with a connect token for it.
        Connection Connect(string server, List<Player> players)
        {
            ulong clientId = (ulong)random.NextInt64(1, long.MaxValue);
            string token = Token.Generate(new[] { server }, netcodeAddress, Constants.CONNECT_TOKEN_EXPIRY, Constants.CONNECT_TOKEN_TIMEOUT,
                clientId, Constants.PROTOCOL_ID, 0, Constants.NetCodeInsecurePrivateKey, false).TokenString;
            var endPoint = IPEndPoint.Parse(server);
            return new Connection { token = token, ipAddress = endPoint.Address.ToString(), port = (ushort)endPoint.Port, players = players };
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

        /// <summary>
        /// Places the placing tickets of the match type on a free registered server if they fill a
        /// match: in the order made, each ticket's players on the first team with room for them.
        /// </summary>
        bool Place(MatchType matchType)
        {
            string address = servers.Keys.FirstOrDefault(a => servers[a] == null);
            var session = new GameSession { address = address, matchType = matchType };
            var placed = new List<Ticket>();
            foreach (var ticket in tickets.Values.Where(t => t.status == "PLACING" && t.request.matchType == matchType))
            {
                string team = new[] { "blue", "gold" }.FirstOrDefault(name => session.players.Count(p => p.team == name) + ticket.request.players.Count <= 4);
                if (team == null)
                    continue;
                placed.Add(ticket);
                session.players.AddRange(ticket.request.players.Select(p => new SessionPlayer { playerId = p.playerId, team = team, partyId = ticket.request.partyId,
                    preferredRole = p.preferredRole, partyLeader = p.partyLeader, skill = profiles.Rating(GameLogic.Player.GetUserId(p.playerId), matchType) }));
            }
            if (address == null || session.players.Count < (matchType == MatchType.Ranked ? 8 : 1))
                return false;
            servers[address] = session;
            foreach (var ticket in placed)
            {
                ticket.session = session;
                ticket.status = "COMPLETED";
            }
            return true;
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
