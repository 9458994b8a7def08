/*
 * Authenticates the local player with Game Center when the scene starts, then matches that Game
 * Center identity to a Parse-backed RemoteUser account. Start runs everything as a chain of
 * coroutines, and ManageAfterGameCenterLogin picks one of three paths. An anonymous user either
 * switches to the account already linked to the ID, or signs up a new account and copies the
 * anonymous save folder into it. A user already linked to the ID uploads progress and team data,
 * and any other user either takes on the ID or switches to the account that owns it. Each Parse
 * task is polled once per frame until IsCompleted, and results come back through callbacks that
 * write into locals captured by the caller.
 */
using UnityEngine;
using System.Collections;
using BellaRo;
using BellaRo.Entity.Online;
using Parse;

public class TestGameCenter_iOS : MonoBehaviour {

    /// <summary>
    /// One password is used both to sign up generated accounts and to log into linked ones, so the
    /// login in SwitchToOtherUser works only for accounts created with this same value.
    /// </summary>
    private const string SharedPassword = "YOUR_SHARED_PASSWORD";

    /// <summary>
    /// Assigned in the inspector; every step logs its progress and failures here, so it must be set
    /// before Start runs.
    /// </summary>
    public DebugWindowUI DebugWindow;

	// Use this for initialization
	IEnumerator Start () {
        DebugWindow.Log("[0000FF]##### Title scene #####[-]");

        bool authenSuccess = false;
        // The lambda writes into the captured local, and yielding on the nested coroutine ensures
        // the callback has run before authenSuccess is read below.
        yield return StartCoroutine(CheckAndAuthenWithGameCenter((r)=>
        {
            authenSuccess = r;
        }));

        if (authenSuccess)
        {
            DebugWindow.Log("Log in success!! as username: {0} GameCenter ID: {1}", Social.localUser.userName, Social.localUser.id);

            yield return StartCoroutine(ManageAfterGameCenterLogin());
        }
        else
        {
            DebugWindow.LogWarning("Log in failed!!");
        }
    }

    /// <summary>
    /// Turns the callback-based Authenticate into a coroutine: isWaiting is cleared inside the
    /// callback, and the loop yields one frame at a time until that happens. If the callback never
    /// fires, this coroutine and Start stay suspended.
    /// </summary>
    IEnumerator CheckAndAuthenWithGameCenter(System.Action<bool> callback)
    {
        bool isWaiting = true;
        bool authenResult = false;
        Social.localUser.Authenticate( (result) => 
        {
            isWaiting = false;
            authenResult = result;
        });

        while(isWaiting)
        {
            yield return null;
        }

        callback(authenResult);

        yield return null;
    }

    /// <summary>
    /// Builds a RemoteUser from the given credentials and Game Center ID, then waits on
    /// SignUpAsync. Nothing is returned: the outcome is only logged, so the caller checks
    /// ParseUser.CurrentUser afterwards. On failure it checks whether the username is taken; on
    /// success it makes sure local user data exists for the new account.
    /// </summary>
    IEnumerator SignUpNewUser(string username, string password, string gameCenterID)
    {
        RemoteUser newUser = new RemoteUser();
        newUser.Username = username;
        newUser.SetPassword(password);
        newUser.AppleGameCenterID = gameCenterID;

        System.Threading.Tasks.Task signupTask = newUser.SignUpAsync();
        while(!signupTask.IsCompleted ) yield return null;

        if(signupTask.IsCanceled)
        {
            string message =  "Sign up canceled";
            DebugWindow.LogWarning(message);
            yield break;
        }
        else if(signupTask.IsFaulted)
        {
            System.AggregateException ex = signupTask.Exception;
            string message = "Sign up failed!! Due to ...\n" + ExtractMessageFromException(ex);
            DebugWindow.LogWarning(message);

            //Make sure username duplicate case.
            var query = new ParseQuery<RemoteUser>().WhereEqualTo("username", newUser.Username);
            var queryUserTask =  query.FirstAsync();
            while(!queryUserTask.IsCompleted) yield return null;

            if(queryUserTask.IsFaulted || queryUserTask.IsCanceled)
            {
                DebugWindow.LogWarning("Query existing user failed");
                DebugWindow.LogWarning("Cannot find the reason why sign up with username {0} is failed.", username);
            }
            else
            {
                RemoteUser otherUser = queryUserTask.Result;
                DebugWindow.Log("Username [{0}] has already been used by user: {1}.", otherUser.Username, otherUser.ObjectId);
                
            }

            yield break;
        }
        else
        {
            string message = "Sign up success!!";
            FileManager.CreateBlankUserDataForRemoteUserIfNotExist(newUser);
            DebugWindow.Log(message);
        }
    }

    /// <summary>
    /// Finds the first RemoteUser whose apl_gamecenter_id equals the given ID. The callback gets
    /// null when the query fails or is cancelled, and because FirstAsync is used, "no matching
    /// user" arrives the same way. Callers read null as "no account linked to this ID". A null
    /// callback is allowed.
    /// </summary>
    IEnumerator QueryRemoteUserAssociateWithGameCenterID(string gameCenterID, System.Action<RemoteUser> callback )
    {
        RemoteUser otherUser = null;

        var query = new ParseQuery<RemoteUser>().WhereEqualTo("apl_gamecenter_id", gameCenterID);
        var queryUserTask =  query.FirstAsync();
        while(!queryUserTask.IsCompleted) yield return null;

        if(queryUserTask.IsCanceled || queryUserTask.IsFaulted)
        {
            DebugWindow.LogWarning("Query existing user failed.");
            if(callback != null) callback(null);
            yield break;
        }
        else
        {
            otherUser = queryUserTask.Result;
        }

        if(callback != null)
        {
            callback(otherUser);
        }
    }
    

    /// <summary>
    /// Compares the Game Center ID with the current RemoteUser: an anonymous user is linked or
    /// promoted, a user already holding the ID only syncs data, and any other user is relinked or
    /// replaced by the account that owns the ID.
    /// </summary>
    IEnumerator ManageAfterGameCenterLogin()
    {
        string gameCenterID = Social.localUser.id;

        if (Game.Current.CurrentRemoteUser.IsAnonymous())
        {
            RemoteUser associatedUser = null;
            yield return StartCoroutine(QueryRemoteUserAssociateWithGameCenterID(gameCenterID, (remoteUser) =>
            {
                associatedUser = remoteUser;
            }));

            if (associatedUser != null)
            {
                yield return StartCoroutine(SwitchToOtherUser(associatedUser, gameCenterID));
                yield break;
            }

            DebugWindow.Log("There is no other user associated with this GameCenterID: {0}", gameCenterID);

            // A GUID string gives the generated account a username that will not collide in
            // practice, for example a 36-character value such as 8-4-4-4-12 hex groups.
            string newUsername = System.Guid.NewGuid().ToString();
            yield return StartCoroutine(SignUpNewUser(newUsername, SharedPassword, gameCenterID));

            // SignUpNewUser reports nothing back; a successful SignUpAsync makes the new user
            // current, so a null CurrentUser is taken to mean the signup failed.
            if (ParseUser.CurrentUser == null)
            {
                DebugWindow.LogError("Sign up failed");
                yield break;
            }

            // Order matters: the anonymous user is captured before the reload replaces
            // CurrentRemoteUser, otherwise both folder paths would resolve to the signed-up user.
            RemoteUser anonymousUser = Game.Current.CurrentRemoteUser;
            Game.Current.ReloadCurrentRemoteUserWithParseAuthenUser();
            RemoteUser signedUpUser = Game.Current.CurrentRemoteUser;

            string anonymousUserDirectory = FileManager.GetUserDataFolder(anonymousUser);
            string newUserDirectory = FileManager.GetUserDataFolder(signedUpUser);
            DebugWindow.Log("Anonymous user UserData path: {0}", anonymousUserDirectory);
            DebugWindow.Log("New user UserData path: {0}", newUserDirectory);

            // Clears any folder already at the target, such as blank data SignUpNewUser may have
            // created, so that only the anonymous user's files end up there after the copy.
            if (System.IO.Directory.Exists(newUserDirectory))
            {
                DebugWindow.LogWarning("For some reason, why new user directory already exist. Remove it!!");
                System.IO.Directory.Delete(newUserDirectory, true);
            }

            FileManager.DirectoryCopy(anonymousUserDirectory, newUserDirectory, true);
            DebugWindow.Log("Copy anonymous's UserData to new user's Userdata folder");

            // Confirms that the copy actually produced the new user's folder before this user is
            // recorded as the one to continue with.
            if (!System.IO.Directory.Exists(newUserDirectory))
            {
                DebugWindow.LogError("Cannot create new user UserData");
                yield break;
            }

            // Stores the signed-up username so that the next launch continues with this account
            // instead of the anonymous one.
            PlayerPrefsWrapper.LastPlayedUsername = Game.Current.CurrentRemoteUser.Username;
            DebugWindow.Log("[AA1111]Continue Game with new User: {0}[-]", PlayerPrefsWrapper.LastPlayedUsername);
            yield break;
        }

        // The current user already owns this Game Center account: just sync data.
        if (gameCenterID == Game.Current.CurrentRemoteUser.AppleGameCenterID)
        {
            yield return StartCoroutine(UploadCurrentUserData());
            // The team file is uploaded only once the hangar is unlocked; progress, gold and gems
            // are always uploaded.
            if (Game.Current.CurrentPlayerProfile.IsUnlockHangar)
            {
                yield return StartCoroutine(UploadCurrentUserRemoteTeam());
            }
            yield break;
        }

        RemoteUser linkedUser = null;
        yield return StartCoroutine(QueryRemoteUserAssociateWithGameCenterID(gameCenterID, (remoteUser) =>
        {
            linkedUser = remoteUser;
        }));

        // No account owns this Game Center ID, so the current user takes it over; the previous ID
        // is overwritten and saved to the server.
        if (linkedUser == null)
        {
            string oldGameCenterID = Game.Current.CurrentRemoteUser.AppleGameCenterID;
            Game.Current.CurrentRemoteUser.AppleGameCenterID = gameCenterID;
            DebugWindow.Log("GameCenterID is changed, then update GameCenterID for the current user {0} from {1} to {2}",
                            Game.Current.CurrentRemoteUser.Username, oldGameCenterID, gameCenterID);

            yield return StartCoroutine(UpdateCurrentUserProperties());
            DebugWindow.Log("[00FF00]Update user properties ... success!![-]");
            yield break;
        }

        // Another account already owns this ID, so the session moves to that account and the
        // current account is left unchanged.
        yield return StartCoroutine(SwitchToOtherUser(linkedUser, gameCenterID));
    }

    /// <summary>
    /// Logs out only when the current user is authenticated, logs into the other account with the
    /// shared password, and reloads CurrentRemoteUser. LoginParseUser returns no result, so success
    /// is checked by comparing the username and the IsAuthenticated flag.
    /// </summary>
    IEnumerator SwitchToOtherUser(RemoteUser otherUser, string gameCenterID)
    {
        DebugWindow.LogWarning("Found other user:[00FF00]{0}[-] that associated with the gameCenterID: [00FF00]{1}[-]", otherUser.Username, gameCenterID);

        if (RemoteUser.GetCurrentLoggedInUser().IsAuthenticated)
        {
            ParseUser.LogOut();
        }
        DebugWindow.Log("Logout from current user");

        yield return StartCoroutine(LoginParseUser(otherUser.Username, SharedPassword));
        // The reload runs even when the login failed; the username check below is what detects
        // that case.
        Game.Current.ReloadCurrentRemoteUserWithParseAuthenUser();

        RemoteUser currentUser = Game.Current.CurrentRemoteUser;
        if (currentUser.Username == otherUser.Username && currentUser.IsAuthenticated)
        {
            DebugWindow.Log("Login as user: {0} [00FF00]success[-]", currentUser.Username);
            PlayerPrefsWrapper.LastPlayedUsername = currentUser.Username;
            DebugWindow.Log("[AA1111]Restart Game with new user: {0}[-]", currentUser.Username);
        }
        else
        {
            DebugWindow.LogError("Cannot login as user: {0}", otherUser.Username);
        }
    }

    /// <summary>
    /// Waits on LogInAsync and logs the outcome. Only on success does it make sure local user data
    /// exists for the account now logged in.
    /// </summary>
    IEnumerator LoginParseUser(string username, string password)
    {
        var loginTask = ParseUser.LogInAsync(username, password);
        while(!loginTask.IsCompleted) yield return null;

        if(loginTask.IsCanceled)
        {
            string message = "Login canceled";
            DebugWindow.LogWarning(message);
        }
        else if(loginTask.IsFaulted)
        {
            string message = "Login failed!! Due to ...\n";
            message += ExtractMessageFromException(loginTask.Exception);
            DebugWindow.LogWarning(message);
        }
        else
        {
            DebugWindow.Log("Login success with user: " + ParseUser.CurrentUser.Username);
            FileManager.CreateBlankUserDataForRemoteUserIfNotExist(ParseUser.CurrentUser as RemoteUser);
            yield return null;
        }
    }

    /// <summary>
    /// Takes a snapshot of the current profile's progress, gold and gems and passes it on, keyed by
    /// the current username.
    /// </summary>
    IEnumerator UploadCurrentUserData()
    {
        yield return StartCoroutine( UploadUserData(Game.Current.CurrentRemoteUser.Username,
                                                    Game.Current.CurrentPlayerProfile.OverallProgress,
                                                    Game.Current.CurrentPlayerProfile.Gold,
                                                    Game.Current.CurrentPlayerProfile.Gem));

    }

    /// <summary>
    /// Works as an upsert: FirstOrDefaultAsync yields null when no row exists, and a new object is
    /// then made. Every field is overwritten from the arguments, so the local values always replace
    /// the server's. For example, server gold 500 and local gold 120 saves 120.
    /// </summary>
    IEnumerator UploadUserData(string username, float overallProgress, int gold, int gems )
    {
        RemoteUserSaveData remoteUserSaveData = null;

        ParseQuery<RemoteUserSaveData> saveDataQuery = new ParseQuery<RemoteUserSaveData>().WhereEqualTo("username", username);
        var queryTask =  saveDataQuery.FirstOrDefaultAsync();
        while(!queryTask.IsCompleted) yield return null;

        if(queryTask.IsCanceled || queryTask.IsFaulted)
        {
            DebugWindow.LogError("Load Save data for username: {0} failed!! Due to exception:", username);
            string message = ExtractMessageFromException(queryTask.Exception);
            DebugWindow.LogError(message);

            yield break;
        }
        else
        {
            remoteUserSaveData = queryTask.Result as RemoteUserSaveData;
        }

        if(remoteUserSaveData == null)
        {
            DebugWindow.Log("User save data for User {0} do not found on server.", username);
        }

        if(remoteUserSaveData == null)
        {
            remoteUserSaveData = new RemoteUserSaveData();
        }

        remoteUserSaveData.Username = username;
        remoteUserSaveData.GameProgress = overallProgress;
        remoteUserSaveData.Gold = gold;
        remoteUserSaveData.Gems = gems;

        System.Threading.Tasks.Task saveTask =  remoteUserSaveData.SaveAsync();
        while(!saveTask.IsCompleted) yield return null;

        if(saveTask.IsCanceled || saveTask.IsFaulted )
        {
            DebugWindow.LogError("Save user save data for username: {0} failed!! Due to exception:", username);
            string message = ExtractMessageFromException(saveTask.Exception);
            DebugWindow.LogError(message);

            yield break;
        }
        else
        {
            DebugWindow.Log("[00FF00]Save user save data for User {0} sucess!![-]", username);
            DebugWindow.Log("Save data detail: progress={0} gold={1} gems={2}", remoteUserSaveData.GameProgress, remoteUserSaveData.Gold, remoteUserSaveData.Gems);

        }


        yield return null;
    }

    /// <summary>
    /// Saves whatever pending changes CurrentRemoteUser carries; in this class that is the
    /// reassigned AppleGameCenterID.
    /// </summary>
    IEnumerator UpdateCurrentUserProperties()
    {
        RemoteUser user = Game.Current.CurrentRemoteUser;

        System.Threading.Tasks.Task saveUserTask = user.SaveAsync();
        while (!saveUserTask.IsCompleted) yield return null;

        if (saveUserTask.IsCanceled)
        {
            string message = "Save user canceled";
            DebugWindow.Log(message);
        }
        else if (saveUserTask.IsFaulted)
        {

            System.AggregateException ex = saveUserTask.Exception;
            string message = "Sign up failed!! Due to ...\n" + ExtractMessageFromException(ex);
            DebugWindow.LogWarning(message);
        }
        else
        {
            string message = "Save user success!!";
            DebugWindow.Log(message);
        }
    }

    /// <summary>
    /// Reads team file slot 0 in full, finds the RemoteTeam keyed by username or creates one,
    /// stores the bytes as a string in RawData, and saves it. A read failure stops the method
    /// before any server call.
    /// </summary>
    IEnumerator UploadCurrentUserRemoteTeam()
    {
        // Read raw content of Team for given User.
        string pathToTeamFile = Hangar.Current.GetTeamFileName(0);
        byte[] teamData = null;
        try
        {
            using (System.IO.FileStream fileStream  = System.IO.File.OpenRead(pathToTeamFile))
            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(fileStream))
            {
                // ReadBytes takes an int count, so the stream length is narrowed and the whole
                // file is read in one call.
                teamData = reader.ReadBytes((int)reader.BaseStream.Length);
            }
        }
        catch (System.Exception ex)
        {
            DebugWindow.LogError("Cannot read Team data from file: {0}", pathToTeamFile);
            DebugWindow.LogError("Due to exception: {0}", ex.Message);
            yield break;
        }

        DebugWindow.Log("Finish reading data from Team file, total bytes: {0}", teamData.LongLength);

        // Query RemoteTeam from server.
        string username = Game.Current.CurrentRemoteUser.Username;

        RemoteTeam remoteTeam = null;

        var remoteTeamQuery = new ParseQuery<RemoteTeam>().WhereEqualTo("username", username);
        var queryTask = remoteTeamQuery.FirstOrDefaultAsync();
        while (!queryTask.IsCompleted) yield return null;

        if (queryTask.IsFaulted || queryTask.IsCanceled )
        {
            string message = ExtractMessageFromException(queryTask.Exception);
            DebugWindow.LogError("Remote team query failed!! Due to exception: {0}", message);
            DebugWindow.LogError("Cannot continue to upload remote team data.");
            yield break;
        }
        else
        {
            remoteTeam = queryTask.Result as RemoteTeam;
        }

        if (remoteTeam == null)
        {
            DebugWindow.Log("Team for user {0} does not exist.", username);
            remoteTeam = null;
        }

        // If remote team null, create a new one.

        if (remoteTeam == null)
        {
            DebugWindow.Log("Remote team for User {0} is not exist. Create a new one.", username);
            remoteTeam = new RemoteTeam();
            remoteTeam.Username = username;
            remoteTeam.RawData = null;
        }

        // Upload.

        remoteTeam.Name = string.Format("{0}'s ship", username);
        // RawData holds a string, so the raw file bytes go through this conversion before the
        // save.
        remoteTeam.RawData = BellaRo.Utilities.Utility.ConvertByteArrayToStringWithoutEncoding(teamData);
        

        System.Threading.Tasks.Task saveTask =  remoteTeam.SaveAsync();
        while (!saveTask.IsCompleted) yield return null;

        if (saveTask.IsCanceled || saveTask.IsFaulted)
        {
            DebugWindow.LogError("Save Remote team failed!!");
            yield break;
        }
        else
        {
            DebugWindow.Log("Save Team for User {0} ... success!!", username);
            DebugWindow.Log("Team ObjectID: {0}", remoteTeam.ObjectId);
        }

        yield return null;
    }


    /// <summary>
    /// Keeps in one place how Parse task exceptions are turned into log text.
    /// </summary>
    string ExtractMessageFromException(System.AggregateException exception)
    {
        return BellaRo.Utilities.Utility.ExtractParseExceptionMessage(exception);
    }
}
