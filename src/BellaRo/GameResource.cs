namespace BellaRo
{
	/// <summary>
	/// Resource codes of a GameResourceItem (Settings.GAME_RESOURCE_TYPE_*).
	/// </summary>
	public static class GameResource
	{
		public const byte RES_GOLD = Settings.GAME_RESOURCE_TYPE_GOLD;
		public const byte RES_GEM = Settings.GAME_RESOURCE_TYPE_GEMS;
		public const byte RES_FUEL = Settings.GAME_RESOURCE_TYPE_FUEL;
		public const byte RES_MISSILE = Settings.GAME_RESOURCE_TYPE_MISSILE;

		/// <summary>
		/// Node is no resource (code 0): a GameResourceItem of that type takes the main-menu atlas.
		/// </summary>
		public enum ResourceType
		{
			Node
		}
	}
}
