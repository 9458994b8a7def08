/*
 * Gives the planet codes int names, nested under Prefabs.PlanetPrefabHeader; each takes its value
 * from Settings, so it always equals the matching planet code there.
 */
namespace BellaRo
{
	public static class Prefabs
	{
		public static class PlanetPrefabHeader
		{
			/// <summary>
			/// Planet types as Beacon.GetPlanetType returns them (Settings.PLANET_*).
			/// </summary>
			public static class PlanetType
			{
				public const int PLANET = Settings.PLANET_BLANK;
				public const int STORE = Settings.PLANET_SHOP;
				public const int HANGAR = Settings.PLANET_HANGAR;
				public const int STARGATE = Settings.PLANET_STARGATE;
				public const int ARENA = Settings.PLANET_ARENA;
			}
		}
	}
}
