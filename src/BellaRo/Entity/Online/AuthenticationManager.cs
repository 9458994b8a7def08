/*
 * Keeps one persistent MonoBehaviour that signs the player in to Game Center and to a Parse
 * account, and moves local save folders between accounts. ManageParseUserAuthentication is the
 * entry point: it turns an anonymous player into a Parse user through SignUpNewUser, or logs a
 * known user back in through LoginParseUser, then may run a first backup and reports a numeric
 * result code. The coroutines poll Parse tasks once per frame and answer through callbacks, so
 * they have to be driven with StartCoroutine. RestoreAccount downloads a save, then logs in and
 * saves the device id with retries. Several members marked Obsolete throw NotSupportedException as
 * soon as they run.
 */
using Parse;
using BellaRo.Entity.AdventureBook;
using BellaRo.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace BellaRo.Entity.Online
{
	public class AuthenticationManager : MonoBehaviour
	{
		/// <summary>
		/// Outcome passed to RestoreAccount's callback; each value matches one exit of that
		/// coroutine.
		/// </summary>
		public enum RestoreResult
		{
			CancelByUser = 0,
			DownloadFailed = 1,
			UpdateUserInformationFailed = 2,
			Success = 3
		}

		/// <summary>
		/// Password shared by every account this class creates or logs into; SignUpNewUser callers,
		/// LoginParseUser callers and RestoreAccount all pass this same constant, so an account is
		/// only reachable again through it.
		/// </summary>
		private const string DEFAULT_USER_PASSWORD = "CHANGE_ME_PASSWORD";
		public static AuthenticationManager Instance;
		public GameObject ParseConnectorPrefab;
		private GameObject mCachedParseConnector;
		/// <summary>
		/// Written by the Game Center authenticate callback, even when that callback arrives after
		/// LoginGameCenter has already timed out.
		/// </summary>
		private bool mLoggedinGameCenter;
		/// <summary>
		/// Result codes for ManageParseUserAuthentication's callback, which passes the literals 1,
		/// 2 and 3 rather than these names.
		/// </summary>
		public const int AFTER_AUTHEN_RESULT_REQUIRE_RESTART = 1;

		public const int AFTER_AUTHEN_RESULT_FAILED = 2;

		public const int AFTER_AUTHEN_RESULT_CONTINUE = 3;

		private void Awake()
		{
			// The first instance wins; any later copy destroys its own GameObject so Instance
			// keeps pointing at the surviving one.
			if (Instance != null) {
				Debug.LogWarning("Authentication Manager already exist, destroy this one.");
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
			mLoggedinGameCenter = false;
			Instance = this;
			UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		}

		private void Start()
		{
		}

		public string CreateNewUsername()
		{
			// A fresh GUID string, used as the Parse username of each new account.
			return Guid.NewGuid().ToString();
		}

		public IEnumerator LoginGameCenter(Action<bool> callback, float timeout = 5f)
		{
			// Already signed in: reports true at once and leaves mLoggedinGameCenter unchanged.
			if (Social.localUser.authenticated) {
				callback(true);
				yield break;
			}
			else {
				// The Authenticate delegate writes these captured locals, and the loop below polls
				// them each frame.
				bool isWaiting = true;
				bool authenResult = false;
				Social.localUser.Authenticate(delegate(bool result) {
					isWaiting = false;
					authenResult = result;
					mLoggedinGameCenter = authenResult;
					return;
				});
				while (isWaiting) {
					// Unscaled time keeps the countdown running while Time.timeScale is 0; with
					// the default 5 seconds at 60 frames per second the loop gives up after about
					// 300 frames.
					timeout -= Time.unscaledDeltaTime;
					// On timeout the callback gets false; a later result from Authenticate still
					// sets mLoggedinGameCenter, but no second callback is made.
					if (timeout <= 0f) {
						authenResult = false;
						callback(authenResult);
						yield break;
					}
					yield return null;
				}
				callback(authenResult);
			}
			yield return null;
		}

		public bool LoggedInGameCenter {
			get {
				return mLoggedinGameCenter;
			}
		}

		[Obsolete("Not support since version 1.6.0")]
		public IEnumerator SignUpNewUser(string username, string displayName, string password, string gameCenterID, Action<bool, string> callback)
		{
			RemoteUser newUser = new RemoteUser();
			newUser.Username = username;
			newUser.DisplayName = displayName;
			newUser.SetPassword(password);
			newUser.AppleGameCenterID = gameCenterID;
			FileManager.CreateBlankUserDataForRemoteUserIfNotExist(newUser);
			System.Threading.Tasks.Task signupTask = newUser.SignUpAsync();
			// Polls the Parse task once per frame instead of blocking the main thread.
			while (!signupTask.IsCompleted) {
				yield return null;
			}
			if (signupTask.IsCanceled) {
				string message = "Sign up canceled";
				Debug.LogWarning(message);
				if (callback != null) {
					callback(false, message);
				}
				yield break;
			}
			// A faulted sign-up is treated as a taken username: the server is asked for a user
			// with the same name to build the message.
			if (signupTask.IsFaulted) {
				AggregateException exception = signupTask.Exception;
				string message3 = "Sign up failed!!";
				Debug.LogWarning(message3);
				ParseQuery<RemoteUser> query = new ParseQuery<RemoteUser>().WhereEqualTo("username", newUser.Username);
				Task<RemoteUser> queryUserTask = null;
				try {
					queryUserTask = query.FirstAsync();
				}
				catch (Exception e) {
					Debug.Log("[AuthenticationManager] exception: " + e.Message);
				}
				while (!queryUserTask.IsCompleted) {
					yield return null;
				}
				// If that lookup fails the coroutine ends without calling callback, so callers
				// keep their flags' initial values; ManageParseUserAuthentication therefore sees a
				// failed sign-up, because its flag starts false.
				if (queryUserTask.IsCanceled || queryUserTask.IsFaulted) {
					message3 = $"Cannot find the reason why sign up with username {username} is failed.";
					Debug.LogWarning("Query existing user failed");
					Debug.LogWarning(message3);
					yield break;
				}
				RemoteUser duplicatedUser = queryUserTask.Result;
				message3 = $"Username [{duplicatedUser.Username}] has already been used by user: {duplicatedUser.ObjectId}.";
				Debug.Log(message3);
				if (callback != null) {
					callback(false, message3);
				}
				yield break;
			}
			string doneMessage = "Sign up success!!";
			FileManager.CreateBlankUserDataForRemoteUserIfNotExist(newUser);
			Debug.Log(doneMessage);
			if (callback != null) {
				callback(true, string.Empty);
			}
		}

		[Obsolete("Not support since version 1.6.0")]
		public IEnumerator LoginParseUser(string username, string password, Action<bool, string> callback)
		{
			System.Threading.Tasks.Task loginTask = ParseUser.LogInAsync(username, password);
			while (!loginTask.IsCompleted) {
				yield return null;
			}
			if (loginTask.IsCanceled || loginTask.IsFaulted) {
				string message = "Login failed or was canceled";
				Debug.LogWarning(message);
				if (callback != null) {
					callback(false, message);
				}
				yield break;
			}
			Debug.Log("Login success with user: " + RemoteUser.GetCurrentLoggedInUser().Username);
			// Makes sure local user data exists for the user now logged in.
			FileManager.CreateBlankUserDataForRemoteUserIfNotExist(RemoteUser.GetCurrentLoggedInUser());
			if (callback != null) {
				callback(true, string.Empty);
			}
			yield return null;
		}

		[Obsolete("Not support since version 1.6.0")]
		public Coroutine UploadCurrentUserData(Action<bool, string> callback)
		{
			throw new NotSupportedException("Not support since version 1.6.0");
		}

		[Obsolete("Not support since version 1.6.0")]
		public IEnumerator UploadUserData(string username, float overallProgress, int gold, int gems, Action<bool, string> callback)
		{
			throw new NotSupportedException("Not support since version 1.6.0");
			yield break;
		}

		[Obsolete("Not support since version 1.6.0")]
		public IEnumerator UpdateCurrentUserProperties(Action<bool, string> callback)
		{
			throw new NotSupportedException("Not support since version 1.6.0");
			yield break;
		}

		[Obsolete("Not support since version 1.6.0")]
		public IEnumerator UploadCurrentUserRemoteTeam(Action<bool, string> callback)
		{
			throw new NotSupportedException("Not support since version 1.6.0");
			yield break;
		}

		[Obsolete("Not support since version 1.6.0")]
		public IEnumerator UploadUserDataFileToParse(RemoteUser user, Action<bool, string> callback)
		{
			throw new NotSupportedException("Not support since version 1.6.0");
			yield break;
		}

		[Obsolete("Not support since version 1.6.0")]
		public IEnumerator DownloadUserDataFileFromParse(RemoteUser user, Action<bool, string> callback)
		{
			throw new NotSupportedException("Not support since version 1.6.0");
			yield break;
		}

		/// <summary>
		/// Answers through callback with 3 to continue, 2 when sign-up fails and 1 when the new
		/// user's folder cannot be made; progressUpdateCallback gets 5 for every user and 5 again
		/// for an anonymous one.
		/// </summary>
		public IEnumerator ManageParseUserAuthentication(Action<int, string> callback, Action<float> progressUpdateCallback = null)
		{
			ConfirmDialogUI.ConfirmDialogResult loginGameCenterProgressionConfirmResult;
			loginGameCenterProgressionConfirmResult.Answer = false;
			if (progressUpdateCallback != null) {
				progressUpdateCallback(5f);
			}
			if (Game.Current.CurrentRemoteUser.IsAnonymous()) {
				Debug.Log("Is Anonymous");
				if (progressUpdateCallback != null) {
					progressUpdateCallback(5f);
				}
				// An anonymous player becomes a Parse user named by a new GUID, keeping the
				// current display name.
				string username = Instance.CreateNewUsername();
				string password = DEFAULT_USER_PASSWORD;
				bool signupSuccess = false;
				string errMsg = string.Empty;
				yield return StartCoroutine(Instance.SignUpNewUser(username, Game.Current.CurrentRemoteUser.DisplayName, password, string.Empty, delegate(bool r, string msg) {
					signupSuccess = r;
					errMsg = msg;
					return;
				}));
				if (!signupSuccess) {
					if (callback != null) {
						callback(2, "Sign up failed");
					}
					yield break;
				}
				// The anonymous user is captured before the reload replaces
				// Game.Current.CurrentRemoteUser, because its folder is the copy source.
				RemoteUser anonymousUser = Game.Current.CurrentRemoteUser;
				Game.Current.ReloadCurrentRemoteUserWithParseAuthenUser();
				RemoteUser newUser = Game.Current.CurrentRemoteUser;
				string anonymousUserDirectory = FileManager.GetUserDataFolder(anonymousUser);
				string newUserDirectory = FileManager.GetUserDataFolder(newUser);
				Debug.Log($"Anonymous user UserData path: {anonymousUserDirectory}");
				Debug.Log($"New user UserData path: {newUserDirectory}");
				// A folder already at the target is deleted first so the copy does not mix with
				// leftover files.
				if (Directory.Exists(newUserDirectory)) {
					Debug.LogWarning("For some reason, why new user directory already exist. Remove it!!");
					Directory.Delete(newUserDirectory, true);
				}
				FileManager.DirectoryCopy(anonymousUserDirectory, newUserDirectory, true);
				Debug.Log("Copy anonymous's UserData to new user's Userdata folder");
				// If the copy left no target folder, the player sees an error dialog and callback
				// gets 1.
				if (!Directory.Exists(newUserDirectory)) {
					Debug.LogError("Cannot create new user UserData folder");
					yield return ConfirmDialogUI.Instance.Show("Create UserData folder failed! Please try again later", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
					if (callback != null) {
						callback(1, "Cannot create new user UserData folder");
					}
					yield break;
				}
			}
			else if (!Game.Current.CurrentRemoteUser.IsAuthenticated) {
				// A known but unauthenticated user logs in under its stored username; the login
				// result is ignored and the user is reloaded either way.
				yield return StartCoroutine(Instance.LoginParseUser(Game.Current.CurrentRemoteUser.Username, DEFAULT_USER_PASSWORD, delegate(bool r, string msg) {
					return;
				}));
				Game.Current.ReloadCurrentRemoteUserWithParseAuthenUser();
			}
			// Callback 3 is sent only when the user is no longer anonymous here; otherwise the
			// coroutine ends without calling it.
			if (!Game.Current.CurrentRemoteUser.IsAnonymous()) {
				// First backup only when LastBackupTime still equals DateTime.MinValue and
				// OverallProgress is at least 3: no backup time with progress 3.0 triggers it,
				// progress 2.9 does not.
				if (Game.Current.CurrentPlayerProfile.LastBackupTime.Subtract(DateTime.MinValue).TotalSeconds == 0.0 && Game.Current.CurrentPlayerProfile.OverallProgress >= 3f) {
					Debug.Log("Doing first Backup");
					yield return StartCoroutine(Instance.UploadUserDataFileToParse(Game.Current.CurrentRemoteUser, delegate(bool success, string err) {
						if (!success) {
							Debug.LogErrorFormat("Doing first Backup failed due to error: {0}", new object[1] {
								err
							});
						}
						return;
					}));
					Debug.Log("Backup Adventure Book Data");
					yield return StartCoroutine(AdventureBookBackupManager.Instance.BackupAdventureBookToServer());
					Debug.Log("Update Backup timestamp in Profile");
					// Timestamp and flag are set and saved after both uploads whatever the upload
					// callback reported, so later runs skip this branch.
					Game.Current.CurrentPlayerProfile.LastBackupTime = DateTime.Now;
					Game.Current.CurrentPlayerProfile.HasAlreadyBackup = true;
					Game.Current.SavePlayerProfile("player_default.prof");
				}
				// Remembers this account as the last one played, then adds 10 to the preparation
				// progress.
				PlayerPrefsWrapper.LastPlayedUsername = Game.Current.CurrentRemoteUser.Username;
				PlayerPrefsWrapper.Save();
				PreparationUI.Current.AddProgress(10);
				Debug.Log($"[AA1111]Continue Game with User: {PlayerPrefsWrapper.LastPlayedUsername}[-]");
				if (callback != null) {
					callback(3, "Fine");
				}
			}
			yield return null;
		}

		public IEnumerator UploadUserDataAndTeamData()
		{
			// Only logs a warning; nothing is uploaded.
			Debug.LogWarningFormat("[AuthenticationManager::UploadUserDataAndTeamData] {0}", Settings.OBSOLETE_FEATURE_SINCE_V_1_6);
			yield break;
		}

		[Obsolete("Not support since version 1.6.0")]
		public IEnumerator RestoreAccount(RemoteUser user, Action<RestoreResult> callback)
		{
			// Waits for the yes/no dialog; answering No ends with CancelByUser before anything is
			// downloaded.
			yield return ConfirmDialogUI.Instance.Show("Save progress will be lost. Are you sure to continue?", ConfirmDialogUI.ConfirmTemplate.Warning, null, ConfirmDialogUI.ButtonOptions.YesNo);
			if (!ConfirmDialogUI.Instance.Result.Answer) {
				if (callback != null) {
					callback(RestoreResult.CancelByUser);
				}
				yield break;
			}
			ProgressDialogUI.Show(0f, "Downloading", "Please wait while system downloading your save file ...");
			// Starts true, so the download counts as successful unless its callback reports false.
			bool downloadResult = true;
			string errMessage = string.Empty;
			yield return StartCoroutine(Instance.DownloadUserDataFileFromParse(user, delegate(bool _result, string _errMsg) {
				downloadResult = _result;
				errMessage = _errMsg;
				return;
			}));
			ProgressDialogUI.Hide();
			yield return new WaitForSeconds(0.5f);
			if (!downloadResult) {
				yield return ConfirmDialogUI.Instance.Show("Download failed: Due to " + errMessage, ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
				if (callback != null) {
					callback(RestoreResult.DownloadFailed);
				}
				yield break;
			}
			// Each failed login or failed save uses up one try; with a limit of 3, a failed login
			// followed by a successful login and save ends the loop after two tries.
			int tryLimit = Settings.INTERNET_VERIFIT_MAXIMUM_RETRY_TIME;
			bool updateUserInfoComplete = false;
			while (tryLimit > 0) {
				Task<ParseUser> task = ParseUser.LogInAsync(user.Username, DEFAULT_USER_PASSWORD);
				while (!task.IsCompleted) {
					yield return null;
				}
				if (task.IsFaulted || task.IsCanceled) {
					Debug.LogWarning("Cannot sign in the restored user: " + task.Exception.Message);
					tryLimit--;
					continue;
				}
				Game.Current.ReloadCurrentRemoteUserWithParseAuthenUser();
				// After a successful login the reloaded user is tagged with this device's backup
				// id and saved to the server.
				Game.Current.CurrentRemoteUser.BackupDeviceID = Game.GetBackupDeviceID();
				System.Threading.Tasks.Task t = Game.Current.CurrentRemoteUser.SaveAsync();
				while (!t.IsCompleted) {
					yield return null;
				}
				if (!t.IsFaulted && !t.IsCanceled) {
					updateUserInfoComplete = true;
					break;
				}
				Debug.LogWarning("Update user information failed: " + t.Exception.Message);
				tryLimit--;
			}
			if (!updateUserInfoComplete) {
				yield return ConfirmDialogUI.Instance.Show("Update user information failed. Please try again", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
				if (callback != null) {
					callback(RestoreResult.UpdateUserInformationFailed);
				}
				yield break;
			}
			yield return ConfirmDialogUI.Instance.Show("Restore save file from server completed. Restart Game to change effect.", ConfirmDialogUI.ConfirmTemplate.Regular, null, ConfirmDialogUI.ButtonOptions.Ok);
			PlayerPrefsWrapper.LastPlayedUsername = user.Username;
			PlayerPrefsWrapper.Save();
			if (callback != null) {
				callback(RestoreResult.Success);
			}
			// Notifications are cleared only after the Success callback has run.
			AdventureBookManager.Instance.ClearAllNotifications();
		}
	}
}
