/*
 * Logs a development build into the GameSparks backend with a test account read from a local JSON
 * file, registering the account when authentication fails, and keeps saves as files on disk.
 * DoLoginFlow picks the account name, loads TestData, seeds the friends list and profile cache,
 * then sends the request and polls a shared nullable flag each frame until a callback sets it.
 * RefreshFriendsList later refetches only the test-type friends, and QueueSave and LoadSave share
 * the Saves folder under persistentDataPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiteVik;
using GameLogic;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Newtonsoft.Json;
using UnityEngine;

namespace BradeVik.KillerQueenX
{
	using Profile = GameLogic.Profile;
	/// <summary>
	/// Shape of the JSON test file; each TestAccount is a Profile plus login credentials and seed
	/// data sent during authentication.
	/// </summary>
	public class TestData
	{
		public class TestAccount : Profile
		{
			public string username;
			public string password;
			public int role;
			public string avatarUrl;
			public float rankedMMR;
			public List<TestFriend> friends;
		}

		public class TestFriend
		{
			public Profile profile;
		}

		public List<TestAccount> accounts;

		public TestAccount FindAccount(string username)
		{
			foreach (var account in accounts)
			{
				// Matches on displayName, not the username field, and returns the first hit or
				// null.
				if (account.displayName == username)
				{
					return account;
				}
			}
			return null;
		}
	}

	public class TestClient : GameSparksBasePlatformClient
	{
		public override void Init()
		{
			Debug.Log("---- USING TEST CLIENT ----");
		}

		public override void RefreshFriendsList(Action successCallback, Action errorCallback)
		{
			var playerIds = new List<string>();
			for (var i = 0; i < friends.Count; ++i)
			{
				var friend = friends[i];
				if (friend.type == Profile.Type.Test)
				{
					playerIds.Add(friend.playerId);
				}
			}
			// On success the whole list is replaced by the fetched profiles, so only Test-type
			// entries survive.
			FetchProfiles("playerIds", playerIds, true, true, (Profile profile) => UpdateFriendFromProfile(profile), (profiles) => { friends = profiles; successCallback?.Invoke(); }, errorCallback);
		}

		public void SetAccount(TestData.TestAccount account)
		{
			this.account = account;
		}

		public override IEnumerator DoLoginFlow(bool isStartup, Action onSuccess, Action onFailure, bool onlineServicePrompt)
		{
			// Needed to reset the instance after disconnect
			GS.Instance.Reconnect();
			GameManager.GMInstance.partyManager.isTestAccount = true;

			UpdateAuthStatus(AuthStatus.WaitingForAuth);

			// Three states: null while the request is in flight, then true or false once a
			// callback fires; the loop further down waits on it.
			bool? loginSuccess = null;

			var gm = GameManager.GMInstance;
			// A blank cvar is filled from the USER environment variable, falling back to a fixed
			// name, so the name is never null past this block.
			if (gm.cvars.testAccountName.IsNullOrWhitespace())
			{
				var user = Environment.GetEnvironmentVariable("USER");
				if (user == "devuser1")
				{
					gm.cvars.testAccountName = "dev1-test-1";
				}
				else if (user == "devuser2")
				{
					gm.cvars.testAccountName = "dev2-test-1";
				}
				else
				{
					gm.cvars.testAccountName = "default-test-1";
				}
			}
			var usingTestAccount = gm.cvars.testAccountName;
			if (usingTestAccount != null)
			{
				string dataPath;
				// A relative path, resolved against the process working directory; the sample file
				// is the fallback.
				if (System.IO.File.Exists("TestData.json"))
				{
					dataPath = "TestData.json";
				}
				else
				{
					dataPath = "TestData.json.sample";
				}
				var testData = JsonConvert.DeserializeObject<TestData>(System.IO.File.ReadAllText(dataPath));
				var testAccount = testData.FindAccount(usingTestAccount);

				// Cleared before the account lookup, so an unknown account leaves the list empty.
				// Each friend's full profile goes into the cache, while the list holds only a stub
				// carrying the player id and test external id.
				friends.Clear();
				foreach (var friend in testAccount?.friends ?? new List<TestData.TestFriend>())
				{
					var account = friend.profile;
					GameManager.GMInstance.profileCache.AddProfileToCache(account);

					var liquidFriend = new Profile();
					liquidFriend.playerId = account.playerId;
					liquidFriend.externalIds.test = account.playerId;
					friends.Add(liquidFriend);
				}

				if (testAccount != null)
				{
					appId = "test-app-id";
					var username = testAccount.displayName;
					var password = testAccount.password;
					Debug.Log("Using test account: " + username);

					var scriptData = new GSRequestData();
					scriptData.AddString("avatarUrl", testAccount.avatarUrl);
					// Zero, which is also the value when the JSON omits the field, is not sent.
					if (testAccount.rankedMMR > 0)
					{
						scriptData.AddNumber("rankedMMR", testAccount.rankedMMR);
					}

					new AuthenticationRequest()
						.SetUserName(username)
						.SetPassword(password)
						.SetScriptData(scriptData)
						.SetMaxResponseTimeInMillis(5000)
						.Send((GameSparks.Api.Responses.AuthenticationResponse success) =>
						{
							var profile = CreateProfileFromGSData(success.ScriptData);
							account = profile;
							SuccessfulLogin(success.AuthToken, profile);
							loginSuccess = true;
						},
						(GameSparks.Api.Responses.AuthenticationResponse error) =>
						{
							Debug.Log("---- AUTH FAILURE, CREATE ACCOUNT ----");
							// An authentication failure is treated as a missing account: register
							// with the same credentials and the username as display name.
							var regiReq = new RegistrationRequest()
								.SetUserName(username)
								.SetPassword(password)
								.SetDisplayName(username)
								.SetMaxResponseTimeInMillis(2000);

							regiReq.Send((RegistrationResponse success) =>
							{
								Debug.Log("--- REGISTER SUCCESS ----");
								var profile = CreateProfileFromGSData(success.ScriptData);
								SuccessfulLogin(success.AuthToken, profile);
								loginSuccess = true;
							},
							(RegistrationResponse regError) =>
							{
								Debug.Log("--- REGISTER FAILURE ----");
								loginSuccess = false;
							});
						});
				}
				else
				{
					Debug.LogError("Could not locate test account: " + usingTestAccount);
					loginSuccess = false;
				}
			}
			else
			{
				Debug.LogError("No account name");
				loginSuccess = false;
			}

			// Yields one frame at a time; the Send callbacks set the flag, which ends the loop.
			while (loginSuccess == null)
			{
				yield return null;
			}
			if (loginSuccess.Value)
			{
				onSuccess();
			}
			else
			{
				UpdateAuthStatus(AuthStatus.NotAuthed);
				onFailure();
			}
		}

		public override void QueueSave(string fileName, byte[] saveData, Action onSuccess, Action<SaveOpResult> onFailure)
		{
			try
			{
				var savesDir = Application.persistentDataPath + "/Saves/";
				if (!System.IO.Directory.Exists(savesDir))
				{
					System.IO.Directory.CreateDirectory(savesDir);
				}
				// The folder is created on first use and WriteAllBytes replaces any existing file.
				// Any exception, including one thrown by onSuccess, is reported as GenericFailure.
				System.IO.File.WriteAllBytes(savesDir + fileName, saveData);
				onSuccess?.Invoke();
			}
			catch (Exception e)
			{
				Debug.LogError("QueueSave Exception: " + e.Message);
				onFailure(SaveOpResult.GenericFailure);
			}
		}

		public override void LoadSave(string fileName, Action<byte[]> onSuccess, Action<LoadOpResult> onFailure)
		{
			try
			{
				var filePath = Application.persistentDataPath + "/Saves/" + fileName;
				byte[] bytes = null;
				// A missing file is not an error: onSuccess gets null, so callers must treat null
				// as no save.
				if (System.IO.File.Exists(filePath))
				{
					bytes = System.IO.File.ReadAllBytes(filePath);
				}
				onSuccess(bytes);
			}
			catch (Exception e)
			{
				Debug.LogError("LoadSave Exception: " + e.Message);
				onFailure(LoadOpResult.GenericFailure);
			}
		}

	}
}
