using System;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Utility;
using UnityEngine;
using Xunit;

namespace Tests.Client
{
    /// <summary>
    /// What the platform's services and the network answer when they can't be reached: Steam is
    /// not running and the backend gives errors, and no game server runs at the joined address.
    /// </summary>
    [Collection("Working directory")]
    public class PlatformClientTests
    {
        readonly GameManager gameManager = ClientRun.Started();

        static void StepUntil(Func<bool> done, float seconds)
        {
            for (int frame = 0; !done() && frame * ClientRun.FrameTime < seconds; frame++)
                EngineLoop.Step(ClientRun.FrameTime);
        }

        [Fact]
        public void TheSteamFriendsListEndsInItsErrorCallbackWhenTheBackendCantBeReached()
        {
            bool listed = false, failed = false;

            // As FriendsList asks for the list; the profiles of the Steam friends come from the backend.
            Assert.IsType<SteamClient>(gameManager.platformClient);
            gameManager.platformClient.RefreshFriendsList(() => listed = true, () => failed = true);
            StepUntil(() => failed, 1);

            Assert.True(failed);
            Assert.False(listed);
        }

        [Fact]
        public void AProfileAskedForAgainAfterItsFetchFailedEndsInTheErrorCallbackToo()
        {
            bool firstFailed = false, secondFailed = false;
            var ids = new System.Collections.Generic.List<string> { "profile-fetch-fails" };

            gameManager.profileCache.GetProfiles(ids, null, () => firstFailed = true);
            StepUntil(() => firstFailed, 1);
            // As PartyWidget asks for a member's profile, with a callback waiting for it.
            gameManager.profileCache.GetProfiles(ids, profiles => { }, () => secondFailed = true);
            StepUntil(() => secondFailed, 1);

            Assert.True(firstFailed);
            Assert.True(secondFailed);
        }

        [Fact]
        public void JoiningAnAddressWhereNoGameServerRunsFailsAfterTheConnectTimesOut()
        {
            gameManager.Reset();
            gameManager.platformClient.CreatePlaceholderAccount();
            // As the main menu's UIManager.Initialize sets up its match finder.
            var matchFinder = new GameObject("MatchFinder").AddComponent<MatchFinder>();
            matchFinder.Initialize(gameManager);
            MatchmakerClient.Error? failed = null;
            matchFinder.OnJoinedRoomFailure += e => failed = e;

            matchFinder.DirectConnectToServer("127.0.0.1", 5799, false);
            StepUntil(() => failed != null, global::NetLib.Constants.CONNECT_TOKEN_TIMEOUT + 2);
            UnityEngine.Object.Destroy(matchFinder.gameObject);

            Assert.Equal(MatchmakerClient.Error.NoGames, failed);
            Assert.Null(gameManager.currentClient);
        }
    }
}
