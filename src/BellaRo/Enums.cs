namespace BellaRo
{
	public static class Enums
	{
		/// <summary>
		/// Settings.DIRECTION_*.
		/// </summary>
		public enum TeamDirection : byte
		{
			Left = Settings.DIRECTION_LEFT,
			Right = Settings.DIRECTION_RIGHT
		}

		public static class RoomType
		{
			/// <summary>
			/// A room without a module: bare hull.
			/// </summary>
			public const byte Hull = Settings.ROOM_NONE;
		}
	}
}
