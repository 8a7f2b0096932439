/*
 * Stands in for a platform client with no online services: login succeeds after a short wait,
 * friend, invite and profile lookups come back null or empty, and saves always fail. Init raises
 * the not-authed status, CreatePlaceholderAccount builds a random local identity and caches it,
 * and DoLoginFlow later switches the status to authed through the same event. The preferred role
 * is the only setting kept between runs, through PlatformPlayerPrefs.
 */
using GameLogic;
using GameLogic.WebService.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BradeVik.KillerQueenX
{
    using Profile = GameLogic.Profile;
    // This is not a real platform, it's used for promo images and video renders.
	public class MockClient : IPlatformClient
	{
		/// <summary>
		/// Starts with an empty handler so Init and DoLoginFlow can raise it without a null check
		/// even when nobody has subscribed.
		/// </summary>
		public event AuthenticationUpdateHandler OnAuthStatusUpdated = new AuthenticationUpdateHandler((a) => { });

		private Profile account;
		private List<Profile> friends = new List<Profile>();

		public AuthStatus authStatus { get; private set; }

		public VoiceAccess voiceAccess { get; private set; }

        public event EventHandler<FriendListUpdatedEventArgs> OnFriendListUpdated;

        public event PendingInvitesUpdateHandler OnPendingInvitesUpdated;

        private Action<bool> onFocusChanged = new Action<bool>(a => {});
        public Action<bool> OnFocusChanged { get => onFocusChanged; set => onFocusChanged = value; }

        public void Init()
		{
			authStatus = AuthStatus.NotAuthed;
			voiceAccess = VoiceAccess.NotAvailable;
			OnAuthStatusUpdated(authStatus);
		}

		public void CreatePlaceholderAccount()
		{
			// The same GUID string serves as both id and display name, so each call yields a
			// distinct identity; this must run before AddAuthHeaders, which reads
			// account.playerId.
			account = new Profile();
			var uniqueString = Guid.NewGuid().ToString();
			account.playerId = uniqueString;
			account.displayName = uniqueString;
			GameManager.GMInstance.profileCache.AddProfileToCache(account);
		}

		public void Update()
		{
		}

		public void AddAuthHeaders(Dictionary<string, string> headers)
		{
			headers[Auth.gameSparksPlayerIdHeader] = account.playerId;
		}

		public Profile GetAccount()
		{
			return account;
		}

		public List<Profile> GetFriends()
		{
			// Null rather than an empty list, so callers must handle null.
			return null;
		}

		public List<GameSparksHelper.PendingInvitation> GetPendingInvitations()
		{
			return null;
		}

		public Profile FriendByUserId(string userId)
		{
			return null;
		}

		public Profile FriendByExternalId(string externalId)
		{
			return null;
		}

		public void GetAvatar(string url, Action<Sprite> success, System.Action error)
		{
			// Bots have no network or profile pics
		}

		public IEnumerator ValidateOwnership(Action valid, Action invalid)
		{
			// Runs only when the enumerator is first advanced, for example by StartCoroutine, not
			// when the method is called; invalid is never invoked.
			valid();
			yield break;
		}

		public void RefreshFriendsList(Action success, Action error)
		{
			// friends is never filled in this class, so this passes an empty list to the
			// overridable hook and then reports success.
			FriendListUpdated(new FriendListUpdatedEventArgs(friends));
			success?.Invoke();
		}

        public virtual void FriendListUpdated(FriendListUpdatedEventArgs e) { }

        public void FetchProfiles(string idsKey, List<string> ids, bool includeRank, bool includeLiquidFriends, Action<Profile> processProfileCallback, Action<List<Profile>> successCallback, Action errorCallback)
		{
		}

		public void DropPlayerFromParty(string userId, Action<bool> completion)
		{
			// No online parties
		}

		public void SetStatus(Profile.Status status)
		{
			// Mock won't make presence calls
		}

		public void SetPartyMemberCount(int partyMemberCount)
		{
		}

		public void RotateSprite(Transform transform)
		{
			// Should be unnecessary for video/promo render
		}

		public PreferredRole GetPreferredRole()
		{
			// Stored as an int under the same key SetPreferredRole writes, and defaults to Worker
			// when unset.
			return (PreferredRole)PlatformPlayerPrefs.GetInt("RoleSelectionControl.PreferredRole", (int)PreferredRole.Worker);
		}

		public void SetPreferredRole(PreferredRole role)
		{
			PlatformPlayerPrefs.SetInt("RoleSelectionControl.PreferredRole", (int)role);
		}

		public void TryShowControllerApplet(int maxPlayer)
		{
			// Not used during video render
		}

		public IEnumerator DoLoginFlow(bool isStartup, Action onSuccess, Action onFailure, bool onlineServicePrompt)
		{
			// Waits one second of scaled game time before reporting success; onFailure is never
			// called.
			yield return new WaitForSeconds(1.0f);
			authStatus = AuthStatus.Authed;
			OnAuthStatusUpdated(authStatus);
			onSuccess();
		}

		public virtual void QueueSave(string fileName, byte[] saveData, Action onSuccess, Action<SaveOpResult> onFailure)
		{
			Debug.Log("QueueSave not implemented on this platform!");
			// Reports GenericFailure for every save; the method is virtual so a subclass can
			// supply real storage.
			onFailure?.Invoke(SaveOpResult.GenericFailure);
		}

		public virtual void LoadSave(string fileName, Action<byte[]> onSuccess, Action<LoadOpResult> onFailure)
		{
			Debug.Log("LoadSave not implemented on this platform!");
			onFailure?.Invoke(LoadOpResult.GenericFailure);
		}

		public void Dispose()
		{
		}
		public void UpdateInGamePresence(GameState gameState)
		{
			// Don't make presence calls
		}

		public void RefreshProfile(Action<Profile> success)
		{
		}

		public void AssignProfile(Profile profile)
		{
		}
	}
}
