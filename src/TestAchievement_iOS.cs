/*
 * Runs a scripted Game Center achievement check when the component starts. It signs in the local
 * user, lists the achievement descriptions, reports random progress ten times, then lists the
 * achievements the platform returns as reported. Start chains each step with yield return
 * StartCoroutine, so a step begins only after the previous one finishes. Callbacks from the Social
 * API set local flags, and the coroutines poll those flags once per frame. All output goes to
 * DebugWindow, which must be assigned in the Inspector.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SocialPlatforms;

public class TestAchievement_iOS : MonoBehaviour 
{
	public DebugWindowUI DebugWindow;

	public IEnumerator Start()
	{
		DebugWindow.Log ("Start ...");
		bool authenGameCenterSuccess = false;
		// The lambda copies the sign-in result into a local, since a coroutine cannot hand a value
		// back to its caller directly.
		yield return StartCoroutine(CheckAndAuthenWithGameCenter( (r) => {
			authenGameCenterSuccess = r;
		}));		
		if(!authenGameCenterSuccess) {
			DebugWindow.LogError("Authen with Game Center ... FAILED !!");
			// yield break ends Start here, so none of the achievement steps run without a
			// signed-in user.
			yield break;
		}
		DebugWindow.Log("=========================================");
		yield return StartCoroutine(Test_LoadAchievementList(null));
		DebugWindow.Log("=========================================");	

		for(int i=0; i<10; i++) {
			DebugWindow.Log("=========================================");
			yield return StartCoroutine(Test_RandomlyReportProgress());
			DebugWindow.Log("=========================================");				
		}
		
		DebugWindow.Log("=========================================");
		yield return StartCoroutine(Test_ViewAllReportedAchievement());
		DebugWindow.Log("=========================================");

		DebugWindow.Log("Done ...");
	}

	IEnumerator Test_LoadAchievementList(System.Action<IAchievementDescription[]> callback)
	{
		DebugWindow.Log("Begin Test LoadAchievementList");
		bool isWaitForData = true;
		IAchievementDescription[] allAchievements = null;
		DebugWindow.Log("Begin load ");
		Social.LoadAchievementDescriptions( (descriptions) => {
			allAchievements = descriptions;
			isWaitForData = false;
		});
		
		// Polls once per frame until the LoadAchievementDescriptions callback clears the flag; if
		// that callback never fires, this coroutine never finishes.
		while(isWaitForData) {
			yield return null;
		}		
		if(allAchievements!=null) {
			for(int i=0; i<allAchievements.Length; i++) {
				IAchievementDescription achievement = allAchievements[i];
				string msg = string.Format("Id: {0} Title: {1} Point: {2}\nAchieved Desc: {3}\nUnachieved Desc: {4}",
				                           achievement.id, achievement.title, achievement.points,
				                           achievement.achievedDescription, achievement.unachievedDescription);
				DebugWindow.Log(msg);
			}
			
			// The callback is optional; Start passes null because it only wants the logged
			// descriptions.
			if(callback!=null) {
				callback(allAchievements);
			}
		} else {
			DebugWindow.LogWarning("Cannot load Achievement data");		
			if(callback!=null) {
				callback(null);
			}
		}
	}

	IEnumerator Test_RandomlyReportProgress()
	{
		DebugWindow.Log("Begin Test Report progress");
		IAchievement[] achievements = null;

		// The callback turns each description into a new IAchievement with the same id and 0
		// percent, in the same order.
		yield return StartCoroutine(Test_LoadAchievementList( (result) => {
			achievements = new IAchievement[result.Length];
			for(int i=0; i<result.Length; i++) {
				IAchievementDescription ad = result[i];
				IAchievement archivement = Social.CreateAchievement();
				archivement.id = ad.id;
				archivement.percentCompleted = 0;
				achievements[i] = archivement;
			}
		}));

		// The integer Random.Range excludes its max, so index runs from 0 to Length-1, and the
		// percent on the next line is 40 to 59.
		int index = Random.Range(0, achievements.Length);
		IAchievement a = achievements[index];
		a.percentCompleted = Random.Range(40, 60);
		bool reportSuccess = false;
		bool isWaitForResponse = true;
		// Progress goes through AchievementManager rather than Social.ReportProgress, and this
		// coroutine ends without waiting for any reply.
		BellaRo.AchievementManager.Instance.ReportProgress(a.id, (float)a.percentCompleted);
	}

	IEnumerator Test_ViewAllReportedAchievement()
	{
		DebugWindow.Log("Begin Test view all reported achievements");
		IAchievement[] allReportedAchievements = null;
		bool isWaitForResponse = true;
		bool isLoadSuccess = false;
		Social.LoadAchievements( (result) => {
			allReportedAchievements = result;		
			isLoadSuccess = true;
			isWaitForResponse = false;
		});
		
		while(isWaitForResponse) {
			yield return null;
		}
		
		if(!isLoadSuccess) {
			DebugWindow.LogError("Load achievements ... Failed");
			yield break;
		}
		
		for(int i=0; i<allReportedAchievements.Length; i++) {
			IAchievement achievement = allReportedAchievements[i];
			// The line is wrapped in a bracketed hex colour tag that is closed by [-].
			string msg = string.Format("[00FFF0]Id: {0} Percent: {1} Is Completed: {2}[-]",
			                           achievement.id, achievement.percentCompleted, 
			                           achievement.completed);
			DebugWindow.Log(msg);
		}
	}

	IEnumerator CheckAndAuthenWithGameCenter(System.Action<bool> callback)
	{
		bool isWaiting = true;
		bool authenResult = false;
		// Authenticate reports through a bool callback; the loop below waits for it, then passes
		// the result to the caller's callback.
		Social.localUser.Authenticate( (result) => {
			isWaiting = false;
			authenResult = result;
		});
		while(isWaiting) {
			yield return null;
		}
		// callback is invoked without a null check; Start always supplies one.
		callback(authenResult);
		yield return null;
	}
}
