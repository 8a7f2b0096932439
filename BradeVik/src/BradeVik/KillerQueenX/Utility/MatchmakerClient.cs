using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GameLogic;
using GameLogic.WebService.Model;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using MatchType = GameLogic.MatchType;
using Player = GameLogic.WebService.Model.Player;

namespace BradeVik.KillerQueenX.Utility
{
    /// <summary>
    /// The matchmaking client of the game's web service (GameLogic.AWS): it asks for a ticket, or a
    /// custom match, polls the ticket until a game session is placed, and fetches the connection to
    /// that session. The methods are coroutines for a MonoBehaviour to run.
    /// </summary>
    public class MatchmakerClient
    {
        public enum State
        {
            Searching,
            Placing,
            Found
        }

        public enum Error
        {
            Cancelled,
            NoGames,
            TimedOut,
            WebServiceError,
            InvalidClientVersion,
            InRankedTimeout,
            ExistingRankedGame,
            OutsideTimeWindow,
            TooManyControllers
        }

        /// <summary>
        /// Seconds between two status requests for a ticket or a connection.
        /// </summary>
        public const float PollIntervalSeconds = 2f;

        public State state;
        public int activeGames;
        public int currentTickets;
        public int estimatedWaitTimeInSeconds;

        public event Action<State> OnStateUpdate = s => { };

        private string ticketId;
        private bool cancelled;

        /// <summary>
        /// Gets a ticket for the players (a placement for a custom match) and follows it until its
        /// game session is placed. onTicket runs once the ticket exists, onPlaced when the session
        /// is placed; a refusal or a failed ticket goes to onError. Cancel ends it quietly.
        /// </summary>
        public IEnumerator FindMatch(List<Player> players, MatchType matchType, string partyId, Action<string> onTicket, Action<string> onPlaced, Action<Error> onError)
        {
            cancelled = false;
            ticketId = null;
            SetState(State.Searching);

            if (matchType == MatchType.Custom)
            {
                StartCustomMatch.Response placement = null;
                yield return Post<StartCustomMatch.Response>("/startCustomMatch", new StartCustomMatch.Request { players = players }, r => placement = r, onError);
                if (placement == null || cancelled)
                {
                    yield break;
                }

                ticketId = placement.placementId;
                onTicket(ticketId);
                SetState(State.Placing);
                onPlaced(ticketId);
                yield break;
            }

            StartMatchmaking.Response response = null;
            var request = new StartMatchmaking.Request { players = players, matchType = matchType, partyId = partyId };
            yield return Post<StartMatchmaking.Response>("/startMatchmaking", request, r => response = r, onError);
            if (response == null || cancelled)
            {
                yield break;
            }

            switch (response.status)
            {
                case StartMatchmaking.Status.InTimeout:
                    onError(Error.InRankedTimeout);
                    yield break;
                case StartMatchmaking.Status.ExistingRankedGame:
                    onError(Error.ExistingRankedGame);
                    yield break;
                case StartMatchmaking.Status.TooManyControllers:
                    onError(Error.TooManyControllers);
                    yield break;
            }

            ticketId = response.ticketId;
            estimatedWaitTimeInSeconds = response.estimatedWaitTimeInSeconds;
            activeGames = response.activeGames;
            currentTickets = response.currentTickets;
            onTicket(ticketId);
            SetState(State.Searching);

            while (true)
            {
                yield return new WaitForSecondsRealtime(PollIntervalSeconds);
                if (cancelled)
                {
                    yield break;
                }

                MatchmakingStatus.Response status = null;
                yield return Post<MatchmakingStatus.Response>("/matchmakingStatus", new MatchmakingStatus.Request { ticketId = ticketId, matchType = matchType }, r => status = r, onError);
                if (status == null || cancelled)
                {
                    yield break;
                }

                activeGames = status.activeGames;
                currentTickets = status.currentTickets;
                // The ticket states of the service's matchmaker.
                switch (status.status)
                {
                    case "QUEUED":
                    case "SEARCHING":
                        SetState(State.Searching);
                        break;
                    case "REQUIRES_ACCEPTANCE":
                    case "PLACING":
                        SetState(State.Placing);
                        break;
                    case "COMPLETED":
                        onPlaced(ticketId);
                        yield break;
                    case "CANCELLED":
                        onError(Error.Cancelled);
                        yield break;
                    case "TIMED_OUT":
                        onError(Error.TimedOut);
                        yield break;
                    default:
                        onError(Error.NoGames);
                        yield break;
                }
            }
        }

        /// <summary>
        /// Asks for the connection of these players to the session placed for the ticket, until
        /// the service has one.
        /// </summary>
        public IEnumerator GetConnection(List<Player> players, string ticketId, MatchType matchType, Action<Connection> onFound, Action<Error> onError)
        {
            cancelled = false;
            var request = new GetMatchConnectionInfo.Request { players = players, ticketId = ticketId, matchType = matchType };
            while (true)
            {
                GetMatchConnectionInfo.Response response = null;
                yield return Post<GetMatchConnectionInfo.Response>("/getMatchConnectionInfo", request, r => response = r, onError);
                if (response == null || cancelled)
                {
                    yield break;
                }

                if (response.connection != null)
                {
                    SetState(State.Found);
                    onFound(response.connection);
                    yield break;
                }

                yield return new WaitForSecondsRealtime(PollIntervalSeconds);
                if (cancelled)
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Stops the running search and withdraws its ticket from the service.
        /// </summary>
        public IEnumerator Cancel()
        {
            cancelled = true;
            if (ticketId == null)
            {
                yield break;
            }

            var request = new CancelMatchmaking.Request { ticketId = ticketId };
            ticketId = null;
            yield return Post<CancelMatchmaking.Response>("/cancelMatchmaking", request, r => { }, e => { });
        }

        /// <summary>
        /// Posts the request as JSON to the web service path, with the player's auth headers, and
        /// hands on the JSON answer. A refused client version or a closed time window is told apart
        /// from other failures by the service's error text.
        /// </summary>
        public static IEnumerator Post<T>(string path, object body, Action<T> onResponse, Action<Error> onError)
        {
            var request = new UnityWebRequest(AWS.CreateUrl(GameSparksCustomInitializer.Instance.environment, path));
            request.method = UnityWebRequest.kHttpVerbPOST;
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
            request.downloadHandler = new DownloadHandlerBuffer();

            var headers = new Dictionary<string, string>(AWS.defaultHeaders);
            GameManager.GMInstance.AddAuthHeaders(headers);
            foreach (KeyValuePair<string, string> header in headers)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }

            yield return request.SendWebRequest();

            string text = request.downloadHandler.text ?? "";
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log("Web service error on " + path + ": " + request.error + " " + text);
                if (text.Contains(Auth.InvalidClientVersionError))
                {
                    onError(Error.InvalidClientVersion);
                }
                else if (text.Contains(Auth.OutsideTimeWindowError))
                {
                    onError(Error.OutsideTimeWindow);
                }
                else
                {
                    onError(Error.WebServiceError);
                }
            }
            else
            {
                onResponse(JsonConvert.DeserializeObject<T>(text));
            }
        }

        private void SetState(State state)
        {
            this.state = state;
            OnStateUpdate(state);
        }
    }
}
