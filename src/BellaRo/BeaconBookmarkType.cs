namespace BellaRo
{
	/// <summary>
	/// Bookmark types that MissionManager gives (Settings.BOOKMARK_TYPE_*). Random quests and
	/// distress calls are daily-quest missions, so PlayBeacon resumes them.
	/// </summary>
	public static class BeaconBookmarkType
	{
		public const int DAILY_RANDOM_QUEST = Settings.BOOKMARK_TYPE_DAILY_QUEST_MISSION;
		public const int DISTRESS = Settings.BOOKMARK_TYPE_DAILY_QUEST_MISSION;
		public const int MYSTERIOUS_RANDOM_QUEST = Settings.BOOKMARK_TYPE_MYSTERIOUS_SHIP;
	}
}
