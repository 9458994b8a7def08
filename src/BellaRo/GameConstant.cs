namespace BellaRo
{
	public static class GameConstant
	{
		/// <summary>
		/// Scene type bytes of mission data (Settings.MISSION_SCENE_*).
		/// </summary>
		public static class SceneType
		{
			public const byte QuestionScene = Settings.MISSION_SCENE_QUESTION;
			public const byte CommandScene = Settings.MISSION_SCENE_COMMAND;
			public const byte TextScene = Settings.MISSION_SCENE_TEXT;
		}
	}
}
