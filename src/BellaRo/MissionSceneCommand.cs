namespace BellaRo
{
	/// <summary>
	/// Command codes that MissionManager handles itself when a command scene ends.
	/// </summary>
	public static class MissionSceneCommand
	{
		public const int StartMission = Settings.COMMAND_MISSION_START;
		public const int EndMission = Settings.__COMMAND_END_MISSION_SCENE;
		public const int OfferReviveUnconciousCrew = Settings.__COMMAND_OFFER_REVIVE_UNCONCIOUS_CREWS;
		public const int FinalizeMissionResult = Settings.__COMMAND_GIVE_REWARD_BY_DAILY_QUEST;
		/// <summary>
		/// No script or code makes these two; they take the next free negative codes.
		/// </summary>
		public const int EndMissionNoRewarding = -5;
		public const int DisplayDemoMessage = -6;
	}
}
