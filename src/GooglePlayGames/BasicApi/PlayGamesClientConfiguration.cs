using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.OurUtils;
using UnityEngine;

namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// The handler receives the invitation and whether it should be auto-accepted; acting on that
    /// flag is up to the handler.
    /// </summary>
    public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);

    /// <summary>
	/// Data source to use when loading data via Android shim.
	/// </summary>
	public enum DataSource
	{

		/// <summary>
		/// Read from cache and/or network.
		/// </summary>
		ReadCacheOrNetwork,

		/// <summary>
		/// Read from network only.
		/// </summary>
		ReadNetworkOnly
	}

	/// <summary>
	/// Leaderboard collection to use when loading leaderboard metadata or scores.
	/// </summary>
	public enum LeaderboardCollection
	{

		/// <summary>
		/// Public social leaderboard.
		/// </summary>
		Public = 1,

		/// <summary>
		/// Social leadboard for the currently signed in player and the player's social circles.
		/// </summary>
		Social = 2
	}

	/// <summary>
	/// Leaderboard start type to use when loading scores.
	/// </summary>
	public enum LeaderboardStart
	{

		/// <summary>
		/// Top ranked scores.
		/// </summary>
		TopScores = 1,

		/// <summary>
		/// Player's score in the middle of the scores arranged based on ranking.
		/// </summary>
		PlayerCentered = 2,
	}

	/// <summary>
	/// time span to use when loading scores.
	/// </summary>
	public enum LeaderboardTimeSpan
	{

		/// <summary>
		/// Scores in the past day.
		/// </summary>
		Daily = 1,

		/// <summary>
		/// Scores in the past week.
		/// </summary>
		Weekly = 2,

		/// <summary>
		/// Scores throughout all time.
		/// </summary>
		AllTime = 3
	}

	/// <summary>
	/// State of the video capture mode.
	/// You can set the video capture mode before login and when the game is not capturing.
	/// Otherwise, SetCaptureMode will fail with VideoOperationStatus.VIDEO_NOT_ACTIVE.
	/// If you change the video capture mode while the game is capturing video, the capturing will be
	/// stopped automatically. After that, you need to call StartCapture to continue video capturing.
	/// </summary>
	public enum VideoCaptureMode
	{
		/// <summary>
		/// The state of video capture mode is unknown.  Generally used as an initial value or an error
		/// state.
		/// </summary>
		Unknown = -1,

		/// <summary>
		/// File based video capture.
		/// Video is recorded to a temporary file which can then be shared via Intents and used by
		/// other apps.
		/// </summary>
		File = 0,

		/// <summary>
		/// Stream based video capture.
		/// Video is never written to disk. Instead the frames are encoded and sent directly to the
		/// Google servers. In stream mode, video sharing is not allowed.
		/// </summary>
		Stream = 1
	}

	/// <summary>
	/// The visibility state of the video capture overlay.
	/// In some cases, users may try to dismiss the overlay by selecting something outside of the
	/// overlay.
	/// </summary>
	public enum VideoCaptureOverlayState
	{
		/// <summary>
		/// The state of the overlay is unknown.  Generally used as an initial value
		/// or an error state.
		/// </summary>
		Unknown = -1,

		/// <summary>
		/// Overlay is being shown on screen by the client.
		/// </summary>
		Shown = 1,

		/// <summary>
		/// Overlay has been removed from the screen because the user pushed the Start button.
		/// See StartCapture for details.
		/// </summary>
		Started = 2,

		/// <summary>
		/// Overlay has been removed from the screen because the user pushed the Stop button.
		/// See StopCapture for details.
		/// </summary>
		Stopped = 3,

		/// <summary>
		/// Overlay has been removed from the screen because the user chose to dismiss the overlay,
		/// generally by pressing the Back button.
		/// </summary>
		Dismissed = 4
	}

	/// <summary>
	/// Enumeration representing video quality levels.
	/// </summary>
	public enum VideoQualityLevel
	{
		/// <summary>
		/// Unknown video quality.
		/// </summary>
		Unknown = -1,

		/// <summary>
		/// 480p standard definition video quality.
		/// </summary>
		SD = 0,

		/// <summary>
		/// 720p high definition video quality.
		/// </summary>
		HD = 1,

		/// <summary>
		/// 1080p extra-high definition video quality.
		/// </summary>
		XHD = 2,

		/// <summary>
		/// 1080p full high definition video quality.
		/// </summary>
		FullHD = 3,
	};
}
