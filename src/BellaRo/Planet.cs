namespace BellaRo
{
	/// <summary>
	/// Planet types as Beacon.GetPlanetType returns them (Settings.PLANET_*).
	/// </summary>
	public static class Planet
	{
		/// <summary>
		/// Market is the hangar planet.
		/// </summary>
		public enum TypeEnum
		{
			GoodsStore = Settings.PLANET_SHOP,
			Market = Settings.PLANET_HANGAR,
			StarGate = Settings.PLANET_STARGATE,
			Arena = Settings.PLANET_ARENA
		}

		/// <summary>
		/// Grey is the blank planet, the only one that hosts random quests; the other four are
		/// always tested together.
		/// </summary>
		public static class PlanetClassEnum
		{
			public const int Grey = Settings.PLANET_BLANK;
			public const int Red = Settings.PLANET_SHOP;
			public const int BrownBig = Settings.PLANET_HANGAR;
			public const int Gray = Settings.PLANET_STARGATE;
			public const int BrownSmall = Settings.PLANET_ARENA;
		}
	}
}
