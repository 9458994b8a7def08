// Stand-in of Unity's Social API (Game Center / Play Games): the local user never signs in, nothing is reported, lists come back empty.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	/// <summary>
	/// Social hands out one LocalUser and fresh Achievement objects. Their ReportProgress goes back
	/// through Social.ReportProgress and so always answers false.
	/// </summary>
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface IAchievement
	{
		void ReportProgress(Action<bool> callback);
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
	}

	public interface IAchievementDescription
	{
		string id { get; set; }
		string title { get; }
		string achievedDescription { get; }
		string unachievedDescription { get; }
		int points { get; }
	}

	// The user of a device that has no game service: answers "not signed in" to every sign-in.
	class LocalUser : ILocalUser
	{
		public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
		public bool authenticated { get { return false; } }
		public string userName { get { return "Lerpz"; } }
		public string id { get { return "0"; } }
	}

	class Achievement : IAchievement
	{
		public void ReportProgress(Action<bool> callback) { Social.ReportProgress(id, percentCompleted, callback); }
		public string id { get; set; } = "";
		public double percentCompleted { get; set; }
		public bool completed { get { return percentCompleted >= 100.0; } }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static ILocalUser sLocalUser = new LocalUser();

		public static ILocalUser localUser { get { return sLocalUser; } }

		public static IAchievement CreateAchievement() { return new Achievement(); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
		public static void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
		public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { if (callback != null) callback(new IAchievementDescription[0]); }
		public static void ShowAchievementsUI() { }
	}
}
