/*
 * Declares what a platform client must provide, along with the enums and delegates its members
 * use. IPlatformClient covers authentication status and its update event, friends and pending
 * invites with their own events, party and presence updates, profile fetching, save and load
 * storage, preferred role and ownership checks. The login flow and ownership validation return
 * IEnumerator, so callers iterate them step by step. Results from those and from most other
 * asynchronous members come back through success and failure callbacks rather than return values.
 */
using GameLogic;
using static GameLogic.GameSparksHelper;
using GameLogic.WebService.Model;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

namespace BradeVik.KillerQueenX
{
	using Profile = GameLogic.Profile;
	/// <summary>
	/// OnAuthStatusUpdated handlers receive this value, and authStatus reports the current one.
	/// </summary>
	public enum AuthStatus
	{
		NotAuthed,
		WaitingForAuth,
		Authed
	}

	public enum VoiceAccess {
		NotAvailable,
		Available,
		ParentalControlRestricted
	}

	public delegate void AuthenticationUpdateHandler(AuthStatus authStatus);
	public delegate void FriendListUpdateHandler(List<Profile> friends);

	public delegate void PendingInvitesUpdateHandler();

	/// <summary>
	/// Chosen per call by INetworkManager.SendCommand and SendCommands.
	/// </summary>
	public enum SendCommandFlags
	{
		Reliable,
		Unreliable
	}

	public enum SaveOpResult {
		Success,
		NotEnoughSpace,
		GenericFailure
	}

	/// <summary>
	/// Has the same three members as SaveOpResult but is a separate type, so save and load results
	/// cannot be mixed up.
	/// </summary>
	public enum LoadOpResult {
		Success,
		NotEnoughSpace,
		GenericFailure
	}

	public interface IPlatformClient
	{
		event AuthenticationUpdateHandler OnAuthStatusUpdated;
		event EventHandler<FriendListUpdatedEventArgs> OnFriendListUpdated;
		event PendingInvitesUpdateHandler OnPendingInvitesUpdated;

		AuthStatus authStatus { get; }
		Action<bool> OnFocusChanged { get; set; }

		VoiceAccess voiceAccess { get; }

		void Init();
		void Update();

		void CreatePlaceholderAccount();
		void AddAuthHeaders(Dictionary<string, string> headers);

		/// <summary>
		/// Both callbacks default to null, so callers may omit either one.
		/// </summary>
		void RefreshFriendsList(Action success = null, Action error = null);
		void DropPlayerFromParty(string userId, Action<bool> completion = null);
		void SetStatus(Profile.Status status);
		void SetPartyMemberCount(int partyMemberCount);

		/// <summary>
		/// processProfileCallback receives single profiles, successCallback the collected list, and
		/// errorCallback gets no details.
		/// </summary>
		void FetchProfiles(string idsKey, List<string> ids, bool includeRank, bool friendsList, Action<Profile> processProfileCallback, Action<List<Profile>> successCallback, Action errorCallback);
		void RotateSprite(Transform transform);
		void TryShowControllerApplet(int maxPlayer);
		void FriendListUpdated(FriendListUpdatedEventArgs e);
		IEnumerator DoLoginFlow(bool isStartup, Action onSuccess, Action onFailure, bool onlineServicePrompt = false);
		Profile FriendByUserId(string userId);
		List<Profile> GetFriends();
		List<GameSparksHelper.PendingInvitation> GetPendingInvitations();

		/// <summary>
		/// Outcomes arrive only through the callbacks; a failed save reports a SaveOpResult.
		/// </summary>
		void QueueSave(string fileName, byte[] saveData, Action onSuccess, Action<SaveOpResult> onFailure);
		void LoadSave(string fileName, Action<byte[]> onSuccess, Action<LoadOpResult> onFailure);

		Profile GetAccount();
		PreferredRole GetPreferredRole();
		void SetPreferredRole(PreferredRole preferredRole);

		IEnumerator ValidateOwnership(Action valid, Action invalid);
		void Dispose();

		void UpdateInGamePresence(GameState gameState);
		void RefreshProfile(Action<Profile> success);

		void AssignProfile(Profile profile);
	}
}
