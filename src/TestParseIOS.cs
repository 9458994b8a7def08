/*
 * Runs a sequence of manual checks against the Parse backend from a Unity scene, driven by four
 * inspector toggles that Start reads once after a one-second delay. Each check is a coroutine that
 * starts a Parse task, polls IsCompleted once per frame, then branches on IsCanceled, IsFaulted or
 * success and writes the outcome to DebugWindow. SequentialTest chains the checks so that later
 * steps depend on state left by earlier ones: the signed-up and logged-in current user, uploaded
 * team records and save-data records, all looked up by their "username" field. Team files travel
 * as raw bytes converted to a string field and back, passing through a temporary file on disk
 * before Utility.LoadTeam reads them.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Parse;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using BellaRo;
using BellaRo.Entity.Online;
using BellaRo.Utilities;

/// <summary>
/// Every check writes through the DebugWindow field, so it must be assigned in the inspector before
/// the scene starts.
/// </summary>
public class TestParseIOS : MonoBehaviour
{
    /// <summary>
    /// Shared by every sign-up and login here, so the login in step 4 and the re-login in the
    /// upload-and-download check use the same password the earlier sign-up set.
    /// </summary>
    const string DEFAULT_PASSWORD = "YOUR_TEST_PASSWORD";
    public DebugWindowUI DebugWindow;
    /// <summary>
    /// Start reads these toggles once, in declared order. Several can be set at once; each enabled
    /// block then runs to completion before the next one begins.
    /// </summary>
    public bool Step01_Test_Full;
    public bool Step02_Test_CompressFile;
	public bool Step03_Test_GetRandomRemoteUsersFromServer;
    public bool Step04_Test_DownloadFileFromParse;

    /// <summary>
    /// Runs twelve numbered steps in order. Each step is awaited with yield return StartCoroutine,
    /// so it starts only after the previous one ends. A failing step only logs and ends itself, and
    /// the sequence carries on to the next step.
    /// </summary>
    IEnumerator SequentialTest () {
        string sampleUsername = "TestUsername";		            
        DebugWindow.Log("(1) Test - sign up");
        yield return StartCoroutine(Test_SignUpNewUser(sampleUsername, DEFAULT_PASSWORD));
        DebugWindowAddSeperateLine();

        // The repeated sign-up is expected to fail because the name is taken. Test_SignUpNewUser
        // then queries for the existing user and logs its ObjectId.
        DebugWindow.Log("(2) Test - sign up with the same username");
        yield return StartCoroutine(Test_SignUpNewUser(sampleUsername, DEFAULT_PASSWORD));
        DebugWindowAddSeperateLine();

        // Step 1 leaves the new user as the current user, which is what this logout step removes
        // and step 4 restores.
        DebugWindow.Log("(3) Test - log out.");
        yield return StartCoroutine(Test_Logout());
        DebugWindowAddSeperateLine();

        DebugWindow.Log("(4) Test - log in with just signed in user.");
        yield return StartCoroutine(Test_Login(sampleUsername, DEFAULT_PASSWORD));
        DebugWindowAddSeperateLine();

        DebugWindow.Log("(5) Test - Edit some user's properties.");
        yield return StartCoroutine(Test_EditUserProperties());
        DebugWindowAddSeperateLine();

        // From here on the code reads the current user directly, so steps 1 to 4 must end with a
        // user logged in. The name read here is reused in the logs for steps 6 and 10.
        string username = RemoteUser.GetCurrentLoggedInUser().Username;
        
        // Hangar has to be loaded before GetTeamFileName(0) can supply the path of the team file
        // at index 0.
        Hangar.Current.Load();
        string pathToTeamFile = Hangar.Current.GetTeamFileName(0);

        DebugWindow.Log("(6) Test - Upload Team for user: {0}, with File: {1}", username, pathToTeamFile);
        yield return StartCoroutine(Test_UploadRemoteTeam(username, pathToTeamFile));
        DebugWindowAddSeperateLine();

        // The two arrays are paired by index. Step 7 reads pathToTeamFiles with the username loop
        // counter, so both arrays must keep the same length.
        string[] otherUsernames = new string[] { "TestUserAlpha", "TestUserBeta" };
        string[] pathToTeamFiles = new string[] { "E-1-6", "E-1-7"};
        // Rewrites each bare name in place into a full path. For example, "E-1-6" becomes the ship
        // data folder combined with "E-1-6.team".
        for (int i = 0; i < pathToTeamFiles.Length; i++)
        {
            string pathToFolder = FileManager.GetGameDataShipDataFolder();
            pathToTeamFiles[i] = Path.Combine(pathToFolder, string.Format("{0}.team", pathToTeamFiles[i]));
        }

        DebugWindow.Log("(7) Test - Sign up with Many users and then upload thier team");
        yield return StartCoroutine(Test_SignupWithOtherUsernamesAndUploadTheirTeams(otherUsernames, pathToTeamFiles));
        DebugWindowAddSeperateLine();

        DebugWindow.Log("(8) Test - Load and show Current log in user's remote team from Servers");
        // Loads the team uploaded in step 6 into Game.Current.EnemyTeam.
        yield return StartCoroutine(Test_LoadingRemoteTeamByUsername(RemoteUser.GetCurrentLoggedInUser().Username));
        DebugWindowAddSeperateLine();

        DebugWindow.Log("(9) Test - Load and show other user's remote team from Servers");
        // Each load resets and refills Game.Current.EnemyTeam. The three-second wait gives time to
        // view each loaded team before the next load replaces it.
        for (int i = 0; i < otherUsernames.Length; i++)
        {
            yield return StartCoroutine(Test_LoadingRemoteTeamByUsername(otherUsernames[i]));
            DebugWindow.Log("-------------------------");
            yield return new WaitForSeconds(3.0f);
        }
        DebugWindowAddSeperateLine();

        DebugWindow.Log("(10) Test - Save user save data for user {0} to Server.", username);
        // Uses fixed values for the current user: progress 9.5, gold 5000 and gems 14.
        yield return StartCoroutine(Test_UploadUserData(RemoteUser.GetCurrentLoggedInUser().Username, 9.5f, 5000, 14));
        DebugWindowAddSeperateLine();

        DebugWindow.Log("(11) Test - Save user save data for other users");
        for (int i = 0; i < otherUsernames.Length; i++)
        {
            // Random.value lies in [0,1], so progress falls in [0,10.5]. The int overload of
            // Random.Range excludes its maximum, so gold falls between 4000 and 7999 and gems
            // between 10 and 49.
            yield return StartCoroutine(Test_UploadUserData( otherUsernames[i], Random.value * 10.5f, Random.Range(4000, 8000), Random.Range(10, 50)));
            DebugWindow.Log("-------------------------");
        }
        DebugWindowAddSeperateLine();

        // Reads back the records step 11 just wrote for each other user and changes them by random
        // amounts.
        DebugWindow.Log("(12) Test - Save user save data for other users");
        for (int i = 0; i < otherUsernames.Length; i++)
        {
            yield return StartCoroutine(Test_RetrieveAndUpdateRemoteUserSaveData(otherUsernames[i]));
            DebugWindow.Log("-------------------------");
        }
        DebugWindowAddSeperateLine();
    }

    /// <summary>
    /// Unity runs Start as a coroutine because it returns IEnumerator. The toggle blocks below run
    /// in fixed order, and each yield lets the block finish before the next check is made.
    /// </summary>
    IEnumerator Start()
    {        
        // Wait for shared materials loading
        ModuleDrawer.LoadSharedMaterials();
        yield return new WaitForSeconds(1f);

        if (Step01_Test_Full)
        {
            yield return StartCoroutine(SequentialTest());
        }

        if (Step02_Test_CompressFile)
        {
            // Writes the current time through PlayerPrefsWrapper, saves it, and reads it back
            // before the compression check runs.
            System.DateTime dt = PlayerPrefsWrapper.LastDownloadRandomRemoteTeamDateTime;
            PlayerPrefsWrapper.LastDownloadRandomRemoteTeamDateTime = System.DateTime.Now;
            PlayerPrefsWrapper.Save();
            dt = PlayerPrefsWrapper.LastDownloadRandomRemoteTeamDateTime;
            yield return StartCoroutine(Test_CompressFile());
        }

		if ( Step03_Test_GetRandomRemoteUsersFromServer )
		{
			yield return StartCoroutine( Test_GetRandomRemoteUsersFromServer() );
		}

        if (Step04_Test_DownloadFileFromParse)
        {
            // Yielding a WWW request suspends the coroutine until the download finishes or fails.
            WWW req = new WWW("http://files.parsetfss.com/YOUR_APP_ID/YOUR_FILE_NAME.zip");
            yield return req;
            // The done and error checks are independent, so a failed request can log both lines.
            // The byte length is logged only when bytes is not null.
            if (req.isDone)
            {
                DebugWindow.Log("Download ... Done");
            }
            if (req.error != null)
            {
                DebugWindow.Log("Download ... Error: {0}", req.error);
            }
            DebugWindow.Log("Download ... {0} total bytes", req.bytesDownloaded);
            if (req.bytes != null)
            {
                DebugWindow.Log("File length {0} bytes", req.bytes.Length);
            }
        }
		
		yield return null;		
	}

    void DebugWindowAddSeperateLine()
    {
        DebugWindow.Log("=========================");
    }
		    
    /// <summary>
    /// SaveAsync is started but its task is neither awaited nor inspected, so this method returns
    /// before the save completes.
    /// </summary>
    void Test_CreateDummyParseObject()
    {		
		ParseObject gameScore = new ParseObject("TestObject");
        gameScore["foo"] = "bar";
        gameScore["source"] = "wp8";
        gameScore.SaveAsync();
    }

    /// <summary>
    /// Builds a RemoteUser with the given name and password and waits for SignUpAsync. On success
    /// it creates the user's local UserData folder; on failure it tries to explain why by looking
    /// up the name.
    /// </summary>
    IEnumerator Test_SignUpNewUser (string username, string password)
    {
        RemoteUser newUSer = new RemoteUser();
        newUSer.Username = username;
        newUSer.SetPassword(password);

        System.Threading.Tasks.Task signupTask = newUSer.SignUpAsync();
        // Polls once per frame instead of calling Wait on the task, which would block the Unity
        // main thread. Every coroutine in this class uses the same pattern.
        while (!signupTask.IsCompleted)
        {
            yield return null;
        }

        // Cancel is checked before fault. A task that is neither cancelled nor faulted falls
        // through to the success block at the end.
        if (signupTask.IsCanceled)
        {
            string errorMsg = "Sign up canceled";
            DebugWindow.LogWarning(errorMsg);
            yield break;
        }
        if (signupTask.IsFaulted)
        {
            System.AggregateException error = signupTask.Exception;            
            string errorMsg = "Sign up failed!! Due to ...\n" + ExtractMessageFromException(error);
            DebugWindow.LogWarning(errorMsg);

            // Looks up any user who already holds this username, to tell a taken name apart from
            // other errors. If this lookup also fails, only a generic warning is logged.
            ParseQuery<RemoteUser> query = new ParseQuery<RemoteUser>().WhereEqualTo("username", newUSer.Username);
            Task<RemoteUser> queryUserTask = query.FirstAsync();
            while (!queryUserTask.IsCompleted)
            {
                yield return null;
            }
            
            if (queryUserTask.IsCanceled || queryUserTask.IsFaulted)
            {
                DebugWindow.LogWarning("Query existing user failed");
                DebugWindow.LogWarning("Cannot find the reason why sign up with username {0} is failed.", username);
                yield break;
            }
            else
            {
                RemoteUser existingUser = queryUserTask.Result;
                DebugWindow.Log("Username [{0}] has already been used by user: {1}.", existingUser.Username, existingUser.ObjectId);
            }

            yield break;
        }

        {
            // Reached only when the sign-up task completed without being cancelled or faulting.
            string btnText = "Sign up success!!";
            // Auto create UserData folder of sign up user
            FileManager.CreateBlankUserDataForRemoteUserIfNotExist(newUSer);        
            DebugWindow.Log(btnText);            
        }
    }
	
    IEnumerator Test_Login (string username, string password)
    {
        // The task is held as a plain Task, so after success the logged-in user is read from
        // ParseUser.CurrentUser rather than from a task result.
        System.Threading.Tasks.Task loginTask = ParseUser.LogInAsync(username, password);        
        while (!loginTask.IsCompleted)
        {
            yield return null;
        }
        if (loginTask.IsCanceled)
        {
            string msg = "Login canceled";
            DebugWindow.LogWarning(msg);
            yield break;
        }
        if (loginTask.IsFaulted)
        {
            string msg = "Login failed!! Due to ...\n";
            msg += ExtractMessageFromException(loginTask.Exception);            
            DebugWindow.LogWarning(msg);
            yield break;
        }
        DebugWindow.Log("Login success with user: " + ParseUser.CurrentUser.Username);        
        // The as cast yields null when CurrentUser is not a RemoteUser.
        FileManager.CreateBlankUserDataForRemoteUserIfNotExist(ParseUser.CurrentUser as RemoteUser);                  
        yield return null;
    }

    IEnumerator Test_Logout ()
    {
        // A user counts as logged in only when it is non-null and IsAuthenticated. The same test
        // is applied before and after LogOut.
        RemoteUser currentUser = RemoteUser.GetCurrentLoggedInUser();
        bool hasUserLoggedIn = currentUser != null && currentUser.IsAuthenticated;
        
        if (!hasUserLoggedIn)
        {
            DebugWindow.Log("There is no user logged in.");
            yield break;
        }

        ParseUser.LogOut();

        // Re-reads the current user so the check sees the state after LogOut, not the reference
        // taken before it.
        currentUser = RemoteUser.GetCurrentLoggedInUser();
        hasUserLoggedIn = currentUser != null && currentUser.IsAuthenticated;
        if (hasUserLoggedIn)
        {
            DebugWindow.LogError("There is still logged in user, after logging out.");
            yield break;
        }
        DebugWindow.Log("Log out success!!");
        yield return null;
    }

    IEnumerator Test_EditUserProperties ()
    {        
        // Requires a logged-in user. The three fields below are set and then written in a single
        // SaveAsync call.
        RemoteUser user = RemoteUser.GetCurrentLoggedInUser();
        // Formats a new Guid as a one-element JSON array of strings, such as ["<guid>"], so each
        // run stores a different value.
        user.FriendListAsJson = string.Format("[\"{0}\"]", System.Guid.NewGuid().ToString());
        user.FacebookID = "tester@mail.example";
        user.DisplayName = "Tester";
        System.Threading.Tasks.Task saveUserTask = user.SaveAsync();
        while (!saveUserTask.IsCompleted)
        {
            yield return null;
        }
        if (saveUserTask.IsCanceled)
        {
            string errorMsg = "Save user canceled";
            DebugWindow.Log(errorMsg);
        }
        else if (saveUserTask.IsFaulted)
        {
            System.AggregateException error = saveUserTask.Exception;                        
            string errorMsg = "Sign up failed!! Due to ...\n" + ExtractMessageFromException(error);
            DebugWindow.LogWarning(errorMsg);           
        }
        else
        {
            string btnText = "Save user success!!";            
            DebugWindow.Log(btnText);
        }
    }

    /// <summary>
    /// Finds or creates the user, then finds or creates that user's RemoteTeam by username. It then
    /// replaces the team's RawData with the bytes of the file at pathToTeamFile and saves it.
    /// </summary>
    IEnumerator Test_UploadRemoteTeam(string username, string pathToTeamFile)
    {        
        byte[] teamData = null;

        // Check username
        RemoteUser teamOwnerUser = null;

        // Caps the find-or-sign-up loop at five passes. A pass that finds no user signs one up,
        // and the next pass queries for that user again.
        int tryAllow = 5;
        
        while(teamOwnerUser == null)
        {
            ParseQuery<RemoteUser> query = new ParseQuery<RemoteUser>().WhereEqualTo("username", username);
            Task<RemoteUser> queryUserTask = query.FirstAsync();
            while (!queryUserTask.IsCompleted)
            {
                yield return null;
            }

            // A failed or cancelled query ends the upload at once, with no retry.
            if (queryUserTask.IsCanceled || queryUserTask.IsFaulted)
            {
                DebugWindow.LogWarning("Query existing user failed.");                
                yield break;
            }
            teamOwnerUser = queryUserTask.Result;

            if (teamOwnerUser == null)
            {
                DebugWindow.Log("Sign up new user with username: " + username);
                yield return StartCoroutine(Test_SignUpNewUser(username, DEFAULT_PASSWORD));
                                    
                // Continue next looping ...
            }                        

            // The counter drops on every pass, whether or not a user was found. If the user is
            // found on the first pass, the loop ends by its own condition with tryAllow at 4.
            // Otherwise it stops after the fifth pass and the null check below decides what
            // happens.
            tryAllow--;
            if (tryAllow <= 0)
            {
                break;
            }
        }           

        if (teamOwnerUser == null)
        {
            DebugWindow.LogError("Cannot create or find user for username: {0}", username);
            yield break;
        }

        // Check username's RemoteTeam 
        RemoteTeam remoteTeam = null;

        ParseQuery<RemoteTeam> remoteTeamQuery = new ParseQuery<RemoteTeam>().WhereEqualTo("username", username);
        // FirstOrDefaultAsync completes with a null result when no team matches, which is the case
        // the null branch below handles; only a real failure takes the fault branch.
        Task<RemoteTeam> queryTask = remoteTeamQuery.FirstOrDefaultAsync();
        while (!queryTask.IsCompleted)
        {
            yield return null;
        }
        
        if (queryTask.IsFaulted || queryTask.IsCanceled)
        {
            string exceptionMsg = ExtractMessageFromException(queryTask.Exception);
            DebugWindow.LogError(
                "Remote team query failed!! Due to exception: {0}", 
                exceptionMsg);            

            DebugWindow.LogError("Cannot continue to upload remote team data.");
            
            yield break;
        }
        
        if (queryTask.Result == null)
        {
            DebugWindow.Log("Team for user {0} does not exist.", username);
            remoteTeam = null;
        }         
        else
        {
            remoteTeam = queryTask.Result;            
        }
        
		// A new team starts with its Name set and RawData null. Both are overwritten before the
		// save.
		if (remoteTeam == null)
        {
            DebugWindow.Log("Remote team for User {0} is not exist. Create a new one.", username);
            remoteTeam = new RemoteTeam();
            remoteTeam.Username = username;            
            remoteTeam.Name = string.Format("{0}'s ship", username);
            remoteTeam.RawData = null;
        }

        // Get teamData for sending to Server
        try
        {
            // Reads the whole file in one call. The stream length is cast to int, so the file must
            // be under 2 GB.
            using (BinaryReader input = new BinaryReader(File.OpenRead(pathToTeamFile)))
            {
                teamData = input.ReadBytes((int)input.BaseStream.Length);
            }            
        }
        catch (System.Exception ex)
        {
            DebugWindow.LogError("Cannot read Team data from file: {0}", pathToTeamFile);
            DebugWindow.LogError("Due to exception: {0}", ex.Message);
            yield break;
        }
        DebugWindow.Log("Finish reading data from Team file, total bytes: {0}", teamData.LongLength);        
        // Send data to server        
        remoteTeam.Name = string.Format("{0}'s ship", username);
        // Stores the bytes as a string through Utility.ConvertByteArrayToStringWithoutEncoding.
        // Test_LoadingRemoteTeamByUsername reverses this with
        // ConvertStringToByteArrayWithoutEncoding, so the two conversions must stay paired.
        remoteTeam.RawData = Utility.ConvertByteArrayToStringWithoutEncoding(teamData);
        System.Threading.Tasks.Task saveTask = remoteTeam.SaveAsync();
        while (!saveTask.IsCompleted)
        {
            yield return null;
        }

        if (saveTask.IsCanceled || saveTask.IsFaulted)
        {
            DebugWindow.LogError("Save Remote team failed!!");
            yield break;
        }
        // Logged only after the save succeeds, when a newly created team has received its ObjectId
        // from the server.
        DebugWindow.Log("Save Team for User {0} ... success!!", teamOwnerUser.Username);
        DebugWindow.Log("Team ObjectID: {0}", remoteTeam.ObjectId);
        
        yield return null;
    }
   
    // Sign up with users lead them to have thier own remote team
    IEnumerator Test_SignupWithOtherUsernamesAndUploadTheirTeams(string[] usernames, string[] pathToTeamFiles)
    {        
        // Each user is signed up and then has a team uploaded. If sign-up fails because the name
        // already exists, the upload still runs, and Test_UploadRemoteTeam finds that existing
        // user by name.
        for (int i = 0; i < usernames.Length; i++)
        {
            string username = usernames[i];
            string pathToTeamFile = pathToTeamFiles[i];            

            DebugWindow.Log("Sign up for User: {0}", username);
            yield return StartCoroutine(Test_SignUpNewUser(username, DEFAULT_PASSWORD));
            DebugWindow.Log("[00FF00]Done[-]");
            DebugWindow.Log("Upload Team data for User: {0}, with file: {1}", username, pathToTeamFile);
            yield return StartCoroutine(Test_UploadRemoteTeam(username, pathToTeamFile));
            DebugWindow.Log("[00FF00]Done[-]");
            yield return null;
        }
    }

    /// <summary>
    /// Fetches the RemoteTeam by username and converts its RawData back to bytes in a temporary
    /// file. It then loads that file into Game.Current.EnemyTeam through Utility.LoadTeam, moves
    /// the ship, and deletes the file.
    /// </summary>
    IEnumerator Test_LoadingRemoteTeamByUsername(string username)
    {        
        RemoteTeam remoteTeam = null;

        ParseQuery<RemoteTeam> remoteTeamQuery = new ParseQuery<RemoteTeam>().WhereEqualTo("username", username);
        Task<RemoteTeam> queryTask = remoteTeamQuery.FirstOrDefaultAsync();
        
        while (!queryTask.IsCompleted)
        {
            yield return null;
        }        
        
        if (queryTask.IsCanceled || queryTask.IsFaulted)
        {
            DebugWindow.LogError("Load remote team for username: {0} failed!! Due to exception:", username);
            string exceptionMsg = ExtractMessageFromException(queryTask.Exception);
            DebugWindow.LogError(exceptionMsg);
            yield break;
        }
        
        if (queryTask.Result == null)
        {
            DebugWindow.LogWarning("Cannot find remote team for username: {0}", username);
            yield break;
        }        

        remoteTeam = queryTask.Result;
        DebugWindow.Log("Remote team ObjectID: {0}", remoteTeam.ObjectId);
        
        // Write a remote team temp file to disk
        string pathToTempFolder = Path.Combine(FileManager.GetGameDataFolder(), "__temp__");
        // Creates the __temp__ folder under the game data folder the first time it is needed.
        if (!Directory.Exists(pathToTempFolder))
        {
            Directory.CreateDirectory(pathToTempFolder);
        }
        // The first ten characters of a new Guid give a file name without an extension that
        // differs on each call. For example, a Guid starting "3f2504e0-4b" gives "3f2504e0-4".
        string pathToTempRemoteTeamFilename = Path.Combine(pathToTempFolder, System.Guid.NewGuid().ToString().Substring(0, 10));
        DebugWindow.Log("Temp path to write remote team for user {0} file: {1}", username, pathToTempRemoteTeamFilename);
        try
        {
            // FileMode.Create overwrites any existing file with the same name.
            using (BinaryWriter output = new BinaryWriter(File.Open(pathToTempRemoteTeamFilename, FileMode.Create)))
            {                
                output.Write(Utility.ConvertStringToByteArrayWithoutEncoding(remoteTeam.RawData));
            }
            DebugWindow.Log("Write Remote team file success!!");
        }
        catch (System.Exception ex)
        {
            DebugWindow.LogError("Write Remote team file failed!! Due to exception: {0}", ex.Message);
            yield break;
        }

        // The enemy team is reset first, so LoadTeam starts from reset data rather than from a
        // previous load.
        Game.Current.EnemyTeam.ResetData();
        Utility.LoadTeam(Game.Current.EnemyTeam, pathToTempRemoteTeamFilename);
        DebugWindow.Log("[00FF00]Load Remote team from file {0} success!![-]", pathToTempRemoteTeamFilename);
        Game.Current.EnemyTeam.Ship.transform.position = new Vector3(-10.0f, 0.0f, 0.0f);

        // Remove remote team file
        try
        {
            // The file is deleted only after LoadTeam returns, so the loader has finished reading
            // it. A failed delete leaves the file in __temp__ and ends the coroutine.
            File.Delete(pathToTempRemoteTeamFilename);
        }
        catch (System.Exception ex)
        {
            DebugWindow.LogError("Remove temp Remote team file failed!! Due to exception: {0}", ex.Message);
            yield break;
        }
        DebugWindow.Log("Remove temp Remote team file success!!");
        yield return null;
    }

    /// <summary>
    /// Upserts the RemoteUserSaveData for username. An existing record found by the query is
    /// updated; otherwise a new one is created. In both cases all four fields are set before
    /// saving.
    /// </summary>
    IEnumerator Test_UploadUserData(string username, float overallProgress, int gold, int gems)
    {
        RemoteUserSaveData remoteUserSaveData = null;

        ParseQuery<RemoteUserSaveData> saveDataQuery = new ParseQuery<RemoteUserSaveData>().WhereEqualTo("username", username);
        Task<RemoteUserSaveData> queryTask = saveDataQuery.FirstOrDefaultAsync();
        
        while (!queryTask.IsCompleted)
        {
            yield return null;
        }        
        
        if (queryTask.IsCanceled || queryTask.IsFaulted)
        {
            DebugWindow.LogError("Load Save data for username: {0} failed!! Due to exception:", username);
            string exceptionMsg = ExtractMessageFromException(queryTask.Exception);
            DebugWindow.LogError(exceptionMsg);
            yield break;
        }
        
        if (queryTask.Result == null)
        {
            DebugWindow.Log("User save data for User {0} do not found on server.", username);
        }
        else
        {
            remoteUserSaveData = queryTask.Result;
        }

        if (remoteUserSaveData == null)
        {
            remoteUserSaveData = new RemoteUserSaveData();
        }
        // Username is set on both paths, so a newly created record matches the same username query
        // in later steps.
        remoteUserSaveData.Username = username;
        remoteUserSaveData.GameProgress = overallProgress;
        remoteUserSaveData.Gold = gold;
        remoteUserSaveData.Gems = gems;
        System.Threading.Tasks.Task saveTask = remoteUserSaveData.SaveAsync();
        while (!saveTask.IsCompleted)
        {
            yield return null;
        }

        if (saveTask.IsCanceled || saveTask.IsFaulted)
        {
            DebugWindow.LogError("Save user save data for username: {0} failed!! Due to exception:", username);
            string exceptionMsg = ExtractMessageFromException(saveTask.Exception);
            DebugWindow.LogError(exceptionMsg);
            yield break;
        }
        DebugWindow.Log("[00FF00]Save user save data for User {0} sucess!![-]", username);
        DebugWindow.Log("Save data detail: progress={0} gold={1} gems={2}", remoteUserSaveData.GameProgress, remoteUserSaveData.Gold, remoteUserSaveData.Gems);        
        yield return null;
    }

    IEnumerator Test_RetrieveAndUpdateRemoteUserSaveData(string username)
    {
        // Unlike Test_UploadUserData, a missing record ends this check with a warning instead of
        // creating a new one.
        RemoteUserSaveData remoteUserSaveData = null;

        ParseQuery<RemoteUserSaveData> userSaveDataQuery = new ParseQuery<RemoteUserSaveData>().WhereEqualTo("username", username);
        Task<RemoteUserSaveData> queryTask = userSaveDataQuery.FirstOrDefaultAsync();
        
        while (!queryTask.IsCompleted)
        {
            yield return null;
        }        
        
        if (queryTask.IsCanceled || queryTask.IsFaulted)
        {
            DebugWindow.LogError("Query user save data for username: {0} failed!! Due to exception:", username);
            string exceptionMsg = ExtractMessageFromException(queryTask.Exception);
            DebugWindow.LogError(exceptionMsg);
            yield break;
        }
        
        if (queryTask.Result == null)
        {
            DebugWindow.LogWarning("Cannot find user save data for User: {0}", username);
            yield break;
        }        

        remoteUserSaveData = queryTask.Result;
        DebugWindow.Log("Retrive User Save data for {0}, Progress={1}, Gold={2}, Gems={3}", 
            remoteUserSaveData.Username,
            remoteUserSaveData.GameProgress, 
            remoteUserSaveData.Gold,
            remoteUserSaveData.Gems);
        
        // Progress can only rise, by 0 to 2. Gold changes by -500 to 499 and gems by -10 to 9,
        // because the int Random.Range excludes its maximum. Gold and gems are then clamped at
        // zero: for example, gold 300 plus -450 gives -150, which is stored as 0.
        float newProgress = remoteUserSaveData.GameProgress + Random.value * 2.0f;
        int gold = remoteUserSaveData.Gold + Random.Range( -500, 500);
        int gems = remoteUserSaveData.Gems + Random.Range(-10, 10);
        if (gold < 0)
            gold = 0;
        if (gems < 0)
            gems = 0;
        DebugWindow.Log("Update Game progress: {0} => {1}", remoteUserSaveData.GameProgress, newProgress);
        DebugWindow.Log("Update Gold: {0} => {1}", remoteUserSaveData.Gold, gold);
        DebugWindow.Log("Update Gems: {0} => {1}", remoteUserSaveData.Gems, gems);

        remoteUserSaveData.GameProgress = newProgress;
        remoteUserSaveData.Gold = gold;
        remoteUserSaveData.Gems = gems;
        System.Threading.Tasks.Task saveTask = remoteUserSaveData.SaveAsync();
        while (!saveTask.IsCompleted)
        {
            yield return null;
        }

        if (saveTask.IsCanceled || saveTask.IsFaulted)
        {
            DebugWindow.LogError("Query user save data for username: {0} failed!! Due to exception:", username);
            string exceptionMsg = ExtractMessageFromException(saveTask.Exception);
            DebugWindow.LogError(exceptionMsg);
            yield break;
        }
        DebugWindow.Log("Update User Save data for user {0} success", username);
    }    
	
	IEnumerator Test_CompressFile() {
		yield return null;
        // Yields one frame first. It then zips the UserData folder of the user returned by
        // RemoteUser.CreateAnonymousUser into the temp folder, naming the zip after that username.
        RemoteUser currentUser = RemoteUser.CreateAnonymousUser();
        string gameTempFolder = FileManager.GetGameTempFolder(true);
        string tempPath = Path.Combine(gameTempFolder, currentUser.Username + ".zip");
        // Deletes any zip left by an earlier run, so the archive is written to a fresh path.
        if (File.Exists(tempPath))
        {
            File.Delete(tempPath);
        }
        DebugWindow.Log("Begin compress current user {0} save file to path {1}", currentUser.DisplayName, tempPath);
        FileManager.CompressUserDataFolderForRemoteUser(currentUser, tempPath);        
        DebugWindow.Log("Finish Compress UserData: {0}", tempPath);

        // List the files of the compressed UserData folder
        List<string> allFilenames = new List<string>();
        FileManager.GetAllFilesNameInDirectory(FileManager.GetUserDataFolder(currentUser), allFilenames);
        // Joins the names with a newline after each one, so the whole list appears as a single
        // Unity console entry.
        string containtLog = string.Empty;        
        foreach (string filename in allFilenames)
        {
            containtLog += filename + "\n";
        }
        Debug.Log(containtLog);
	} 

    /// <summary>
    /// Round-trips a user's UserData through Parse. It signs up a user, zips and uploads that
    /// user's folder as a ParseFile, attaches the file to the user, then logs out and back in.
    /// Finally it downloads the file and replaces the local folder with the unzipped copy, keeping
    /// a backup until the unzip result is known.
    /// </summary>
    IEnumerator Test_DownloadAndUploadUserDataFileToParse()
    {
        string gameTempFolder = FileManager.GetGameTempFolder(true);

        // A fresh Guid as the username means each run creates a new account, so the sign-up does
        // not clash with earlier runs.
        string username = System.Guid.NewGuid().ToString();        
        yield return StartCoroutine(Test_SignUpNewUser(username, DEFAULT_PASSWORD));
        // Success is judged by ParseUser.CurrentUser, which the sign-up leaves as the new user.
        if (ParseUser.CurrentUser.IsAuthenticated)
        {
            DebugWindow.Log("Signup Success");
        }
        else
        {
            DebugWindow.LogError("Signup failed ... abort");
            yield break;
        }
        RemoteUser currentUser = ParseUser.CurrentUser as RemoteUser;        
        FileManager.CreateBlankUserDataForRemoteUserIfNotExist(currentUser);
        DebugWindow.Log("Create UserData folder for {0}", currentUser.Username);

        string tempPath = Path.Combine(gameTempFolder, currentUser.Username + ".zip");
        if (File.Exists(tempPath))
        {
            File.Delete(tempPath);
        }
        FileManager.CompressUserDataFolderForRemoteUser(currentUser, tempPath);        
        DebugWindow.Log("Finish Compress UserData: {0}", tempPath);

        byte[] compressedUserDataFileBytes;
        using (FileStream fs = new FileStream(tempPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
        {
            compressedUserDataFileBytes = new byte[fs.Length];
            // ReadByte returns -1 at the end of the stream, which ends the loop. The buffer is
            // sized to fs.Length beforehand.
            int b = fs.ReadByte();            
            for (int i = 0; b >= 0; i++  )
            {                
                compressedUserDataFileBytes[i] = ( byte )b;
                b = fs.ReadByte();
            }
        }

        ParseFile pFile = new ParseFile(Path.GetFileName(tempPath), compressedUserDataFileBytes, null);
        double uploadFileProgresss = 0;
        // The progress callback stores the latest fraction in uploadFileProgresss. The loop below
        // logs it as a percentage every half second; for example, 0.25 is logged as 25.
        System.Threading.Tasks.Task saveUserDataFileTask = pFile.SaveAsync((new System.Progress<ParseUploadProgressEventArgs>(e => { uploadFileProgresss = e.Progress; })));
        while (!saveUserDataFileTask.IsCompleted)
        {
            DebugWindow.Log("Uploading ... {0}", uploadFileProgresss * 100);
            yield return new WaitForSeconds(0.5f);
        }

        if (saveUserDataFileTask.IsFaulted || saveUserDataFileTask.IsCanceled)
        {
            DebugWindow.LogError("Upload UserData file for {0} failed!!!", currentUser.DisplayName);
            yield break;
        }
        DebugWindow.Log("[00FF00]Done[-]");       

        // The user is saved only after the file upload has succeeded, so CloudUserDataFile refers
        // to a file that is already stored.
        currentUser.CloudUserDataFile = pFile;
        System.Threading.Tasks.Task saveUserTask = currentUser.SaveAsync();
        DebugWindow.Log("Begin save user {0} with associate UserData file", currentUser.Username);
        while (!saveUserTask.IsCompleted)
        {
            yield return null;
        }
        if (saveUserTask.IsFaulted || saveUserTask.IsCanceled)
        {
            DebugWindow.LogError("Save user {0} failed", currentUser.Username);
            if (!currentUser.IsAuthenticated)
            {
                DebugWindow.LogError("User {0} has not authenticated.", currentUser.Username);
            }
            yield break;
        }
        DebugWindow.Log("[00FF00]Done[-]");        

        yield return StartCoroutine(Test_Logout());
        // Logout success is checked here by CurrentUser being null, not by the IsAuthenticated
        // test used inside Test_Logout.
        if (ParseUser.CurrentUser != null)
        {
            DebugWindow.LogError("Cannot logout current user: {0}", currentUser.Username);
            yield break;
        }

        yield return StartCoroutine(Test_Login(username, DEFAULT_PASSWORD));
        if (ParseUser.CurrentUser == null)
        {
            DebugWindow.LogError("Cannot login with username: {0}", username);
            yield break;
        }
        // Re-reads the user that the login returned, so CloudUserDataFile comes from that record
        // rather than from the object saved earlier.
        currentUser = ParseUser.CurrentUser as RemoteUser;

        if (currentUser.CloudUserDataFile == null)
        {
            DebugWindow.LogError("UserData file is null ... Abort", username);
            yield break;
        }
        // Yielding the WWW request waits for the download to finish before its bytes are read.
        WWW downloadCloudUserDataFileRequest = new WWW(currentUser.CloudUserDataFile.Url.AbsoluteUri);        
        yield return downloadCloudUserDataFileRequest;                  
        int totalBytesDownload = downloadCloudUserDataFileRequest.bytesDownloaded;
        DebugWindow.Log("[00FF00]Download completed[-] ... Total {0} bytes", totalBytesDownload);        

        // Write temp UserData to disk
        DebugWindow.Log("Save Temp UserData file: {0}", tempPath);
        // The downloaded archive gets a "_downloaded.zip" name, so it sits beside the uploaded zip
        // instead of overwriting it.
        tempPath = Path.Combine(gameTempFolder, currentUser.Username + "_downloaded.zip");
        if (File.Exists(tempPath))
        {
            File.Delete(tempPath);
        }
        using (BinaryWriter output = new BinaryWriter(File.Open(tempPath, FileMode.Create)))
        {
            output.Write(downloadCloudUserDataFileRequest.bytes);
        }
        DebugWindow.Log("[00FF00]Done[-]");
        
        // Open userData folder
        string userDataFolder = FileManager.GetUserDataFolder(currentUser);
        if (!Directory.Exists(userDataFolder))
        {
            DebugWindow.LogWarning("There is no UserData folder for user {0}", currentUser.Username);
            FileManager.CreateBlankUserDataForRemoteUserIfNotExist(currentUser);
        }
        string backupUserDataPath = userDataFolder + "_backup";
        DebugWindow.Log("Backup old UserData folder to {0}", backupUserDataPath);
        // Copies the existing folder recursively to a path ending in "_backup" before anything is
        // deleted, so the folder can be restored if unzipping fails.
        FileManager.DirectoryCopy(userDataFolder, backupUserDataPath, true);
        DebugWindow.Log("[00FF00]Done[-]");

        // The folder is removed before decompressing, so the result holds only the files from the
        // archive.
        Directory.Delete(userDataFolder, true);
        DebugWindow.Log("Remove UserData folder {0}", userDataFolder);
        // decompress file
        bool result = FileManager.DecomporessZipFile(tempPath, userDataFolder);
        // On failure, any partial output is deleted and the backup is copied back. The backup is
        // deleted afterwards in both cases.
        if (!result)
        {         
            if (Directory.Exists(userDataFolder))
            {
                Directory.Delete(userDataFolder, true);
            }
            DebugWindow.LogWarning("Decompress file failed !!!, revert to backup UserData folder");
            FileManager.DirectoryCopy(backupUserDataPath, userDataFolder, true);
        }
        DebugWindow.Log("Remove backup file");
        if (Directory.Exists(backupUserDataPath))
        {
            Directory.Delete(backupUserDataPath, true);
        }        
        DebugWindow.Log("[00FF00]Done[-]");

        yield return null;
    }

	IEnumerator Test_GetRandomRemoteUsersFromServer()
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		// Calls the cloud function "hello" and only waits for it to finish; its result and any
		// failure are not inspected.
		Task<string> testCloudFuncTask = ParseCloud.CallFunctionAsync<string>( "hello", parameters );

		while( !testCloudFuncTask.IsCompleted )
		{
			yield return null;
		}

		// Fills CacheRemoteTeamStorage by passing 10 and the current remote username, then prints
		// the cache metadata.
		yield return StartCoroutine( CacheRemoteTeamStorage.Instance.DownloadRandomRemoteUserFromServer( 10, Game.Current.CurrentRemoteUser.Username ) );
		CacheRemoteTeamStorage.Instance.PrintAllCacheMetaData();

		// Draws three usernames from the cache five times and logs each set.
		for ( int i = 0; i < 5; i++ )
		{
			DebugWindow.Log( "Random Remote username: #" + i );
			string[] usernames = CacheRemoteTeamStorage.Instance.GetRandomTeamUsernames( 3 );
			string usernamesDivideByComma = string.Empty;
			foreach ( string username in usernames ) {
				// A separator follows every name, so each logged list ends with a trailing comma
				// and space, for example "a, b, c, ".
				usernamesDivideByComma += username + ", ";
			}
			DebugWindow.Log( string.Format( "Random usernames: {0}", usernamesDivideByComma ) );
		}

		yield return null;
	}

    private string ExtractMessageFromException(System.AggregateException exception)
    {
        // Wraps the ExtractParseExceptionMessage extension method on AggregateException, which
        // every error branch here uses to build its message.
        return exception.ExtractParseExceptionMessage();
    }

    /// <summary>
    /// Waits one second, then calls the cloud function reassignAllUserSequenceNumber with an empty
    /// parameter dictionary. It logs the string result, or the extracted error, to the Unity
    /// console rather than to DebugWindow.
    /// </summary>
    public IEnumerator TestReassignUserSequenceNumber()
    {
        yield return new WaitForSeconds(1.0f);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        Task<string> cloudFuncTask = ParseCloud.CallFunctionAsync<string>("reassignAllUserSequenceNumber", parameters);
        while(!cloudFuncTask.IsCompleted)
        {
            yield return null;
        }        
        Debug.Log("Finish call Parse Cloud Code function");
        if(cloudFuncTask.IsFaulted || cloudFuncTask.IsCanceled)
        {
            // Calls the same message helper statically through Utility instead of through
            // ExtractMessageFromException.
            Debug.LogError(Utility.ExtractParseExceptionMessage(cloudFuncTask.Exception));
        }
        else
        {
            Debug.Log("Result from Cloud function: " + cloudFuncTask.Result);
        }
    }

    /// <summary>
    /// Follows the same pattern as TestReassignUserSequenceNumber: a one-second wait, a cloud call
    /// to assignFakeGameProgresToAllUsers with no parameters, and the outcome logged to the Unity
    /// console.
    /// </summary>
    public IEnumerator TestAssignProgressToUser()
    {
        yield return new WaitForSeconds(1.0f);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        Task<string> cloudFuncTask = ParseCloud.CallFunctionAsync<string>("assignFakeGameProgresToAllUsers", parameters);
        while(!cloudFuncTask.IsCompleted)
        {
            yield return null;
        }        
        Debug.Log("Finish call Parse Cloud Code function");
        if(cloudFuncTask.IsFaulted || cloudFuncTask.IsCanceled)
        {
            Debug.LogError(Utility.ExtractParseExceptionMessage(cloudFuncTask.Exception));
        }
        else
        {
            Debug.Log("Result from Cloud function: " + cloudFuncTask.Result);
        }
    }

}
