// Stands in for the Google Play Games plugin: only the types missing from src/GooglePlayGames; sign-in stays with Social.
using UnityEngine;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
	/// <summary>
	/// Takes the configuration and logs it; it does not replace Social.Active, so the engine's
	/// Social (never signed in) keeps answering.
	/// </summary>
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform sInstance;

		public static PlayGamesPlatform Instance { get { return sInstance ?? (sInstance = new PlayGamesPlatform()); } }

		public static PlayGamesPlatform Activate()
		{
			Debug.Log("[PlayGamesPlatform] Activate: no Play Games here, sign-in stays with Social");
			return Instance;
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			Debug.Log("[PlayGamesPlatform] InitializeInstance");
		}
	}

	public interface TokenClient
	{
	}
}

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

		public class Builder
		{
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}

	public enum CommonStatusCodes
	{
		SuccessCached = -1,
		Success = 0,
		SignInRequired = 4,
		NetworkError = 7,
		InternalError = 8,
		Error = 13,
		Timeout = 15,
		Canceled = 16
	}

	public enum ResponseStatus
	{
		Success = 1,
		SuccessWithStale = 2,
		LicenseCheckFailed = -1,
		InternalError = -2,
		NotAuthorized = -3,
		VersionUpdateRequired = -4,
		Timeout = -5
	}

	public class PlayerStats
	{
	}
}

namespace GooglePlayGames.BasicApi.Events
{
	public interface IEvent
	{
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Invitation
	{
	}
}

namespace GooglePlayGames.Native.PInvoke
{
	public class PlatformConfiguration
	{
	}
}

namespace GooglePlayGames.OurUtils
{
}
