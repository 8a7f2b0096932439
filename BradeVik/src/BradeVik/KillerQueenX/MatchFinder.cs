using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BradeVik.KillerQueenX.Utility;
using GameLogic.WebService.Model;
using NetCode.IO;
using UnityEngine;
using MatchType = GameLogic.MatchType;
using Player = GameLogic.WebService.Model.Player;

namespace BradeVik.KillerQueenX
{
    /// <summary>
    /// Finds a game server for the party and connects RemoteNetworkManager to it: through the
    /// matchmaker (the party leader's ticket; the other members connect to the ticket the leader
    /// passes on), straight to an address, or to the game server running on this client. The
    /// players sent are the party's inputs, one each.
    /// </summary>
    public class MatchFinder : MonoBehaviour
    {
        public MatchmakerClient matchmakerClient = new MatchmakerClient();

        public event Action OnJoinedRoomSuccess = () => { };
        public event Action<MatchmakerClient.Error> OnJoinedRoomFailure = e => { };
        public event Action<MatchmakerClient.State> OnStateUpdate = s => { };

        private GameManager gameManager;
        private Coroutine search;
        /// <summary>
        /// Set while this finder waits for its connection, so only its own joins are reported.
        /// </summary>
        private bool connecting;

        public void Initialize(GameManager gameManager)
        {
            this.gameManager = gameManager;
            matchmakerClient.OnStateUpdate += StateUpdated;
            gameManager.remoteNetworkManager.OnConnectedToServer += ConnectedToServer;
            gameManager.partyManager.OnReceivedTicketIdToConnectTo += ConnectToTicket;
            gameManager.partyManager.OnReceivedCustomMatchReady += JoinCustomMatch;
        }

        void OnDestroy()
        {
            if (gameManager != null)
            {
                gameManager.remoteNetworkManager.OnConnectedToServer -= ConnectedToServer;
                gameManager.partyManager.OnReceivedTicketIdToConnectTo -= ConnectToTicket;
                gameManager.partyManager.OnReceivedCustomMatchReady -= JoinCustomMatch;
            }
        }

        void Update()
        {
            // A connection that fails before the handshake leaves its error on the network manager.
            if (connecting && gameManager.remoteNetworkManager.PeekLastError() != NetLib.NetChannelError.None)
            {
                connecting = false;
                OnJoinedRoomFailure(MatchmakerClient.Error.NoGames);
            }
        }

        /// <summary>
        /// With the server settings' bypassGamelift the matchmaker is skipped for their address.
        /// </summary>
        public void StartMatchmaking(MatchType matchType)
        {
            gameManager.lastMatchType = matchType;
            var settings = gameManager.serverSettings;
            if (settings != null && settings.bypassGamelift)
            {
                DirectConnectToServer(settings.ipAddress, settings.port, false);
                return;
            }

            var partyManager = gameManager.partyManager;
            var party = partyManager.GetActiveParty();
            var players = party.partyMembers.Select(CreatePlayer).ToList();
            search = StartCoroutine(matchmakerClient.FindMatch(players, matchType, party.teamId,
                ticketId => partyManager.NotifyPartyStartedMatchmaking(matchmakerClient.estimatedWaitTimeInSeconds, matchmakerClient.activeGames, matchmakerClient.currentTickets),
                ticketId =>
                {
                    partyManager.NotifyPartyOfTicketIdToConnectTo(ticketId, matchType);
                    search = StartCoroutine(matchmakerClient.GetConnection(LocalPlayers(), ticketId, matchType, ConnectToServer, Failed));
                },
                Failed));
        }

        public void Cancel()
        {
            if (search != null)
            {
                StopCoroutine(search);
                search = null;
            }
            connecting = false;
            StartCoroutine(matchmakerClient.Cancel());
        }

        /// <summary>
        /// Joins the game server of the connection with its connect token.
        /// </summary>
        public void ConnectToServer(Connection connection)
        {
            connecting = true;
            gameManager.remoteNetworkManager.ConnectToServer(connection, gameManager.isSpectator);
        }

        /// <summary>
        /// Joins the server at the address with this client's local players. Over loopback the
        /// game server runs in this process; otherwise a connect token is made for the address
        /// with the insecure key the servers started here use, listing the address where the
        /// server's netcode layer listens behind its UDP port.
        /// </summary>
        public void DirectConnectToServer(string ipAddress, ushort port, bool loopback)
        {
            var connection = new Connection { ipAddress = ipAddress, port = port, players = LocalPlayers() };
            if (loopback)
            {
                connecting = true;
                gameManager.remoteNetworkManager.ConnectToLoopback(connection);
                return;
            }

            string[] addresses = { ipAddress + ":" + port }, netcodeAddresses = { "127.0.0.1:40000" };
            ulong clientId = (ulong)new System.Random().NextInt64(1, long.MaxValue);
            connection.token = Token.Generate(addresses, netcodeAddresses, NetLib.Constants.CONNECT_TOKEN_EXPIRY, NetLib.Constants.CONNECT_TOKEN_TIMEOUT,
                clientId, NetLib.Constants.PROTOCOL_ID, 0, NetLib.Constants.NetCodeInsecurePrivateKey, false).TokenString;
            ConnectToServer(connection);
        }

        /// <summary>
        /// Asks the web service to let the user into the party leader's custom match.
        /// </summary>
        public void AddUserToCustomMatch(string userId, Action<bool> completion)
        {
            bool added = true;
            this.Chain(
                MatchmakerClient.Post<object>("/addToCustomMatch", new AddToCustomMatch.Request { userId = userId }, r => { }, e => added = false),
                CoroutineUtility.Do(() => completion(added)));
        }

        /// <summary>
        /// Asks the web service whether the player's ranked game is still going. Waits delay
        /// seconds first; any of the callbacks may be null.
        /// </summary>
        public IEnumerator CheckForRankedReconnect(Action<Connection> available, Action unavailable, Action webServiceError, float delay = 0f)
        {
            yield return new WaitForSecondsRealtime(delay);

            CheckForReconnect.Response response = null;
            yield return MatchmakerClient.Post<CheckForReconnect.Response>("/checkForReconnect", new CheckForReconnect.Request(), r => response = r, e => { });

            if (response == null)
            {
                webServiceError?.Invoke();
            }
            else if (response.status == CheckForReconnect.Status.GameAvailable)
            {
                available?.Invoke(response.connection);
            }
            else
            {
                unavailable?.Invoke();
            }
        }

        private void ConnectToTicket(string ticketId, MatchType matchType)
        {
            gameManager.lastMatchType = matchType;
            search = StartCoroutine(matchmakerClient.GetConnection(LocalPlayers(), ticketId, matchType, ConnectToServer, Failed));
        }

        /// <summary>
        /// The party leader added this user to its custom match; the service knows which one.
        /// </summary>
        private void JoinCustomMatch()
        {
            ConnectToTicket(null, MatchType.Custom);
        }

        private void ConnectedToServer()
        {
            if (connecting)
            {
                connecting = false;
                OnJoinedRoomSuccess();
            }
        }

        private void Failed(MatchmakerClient.Error error)
        {
            search = null;
            OnJoinedRoomFailure(error);
        }

        private void StateUpdated(MatchmakerClient.State state)
        {
            OnStateUpdate(state);
        }

        /// <summary>
        /// The party's inputs that play on this client.
        /// </summary>
        private List<Player> LocalPlayers()
        {
            string playerId = gameManager.platformClient.GetAccount().playerId;
            return gameManager.partyManager.GetActiveParty().partyMembers.Where(m => m.playerId == playerId).Select(CreatePlayer).ToList();
        }

        private static Player CreatePlayer(PartyMember member)
        {
            return new Player(member.combinedId, "", member.preferredRole, member.isPartyLeader, member.GetLatencyInfo());
        }
    }
}
