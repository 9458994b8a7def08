/// <summary>
/// Planet type codes as Beacon.GetPlanetType returns them (Settings.PLANET_*).
/// </summary>
public static class GSFSchema
{
	public static class Planet
	{
		public static class PBG_Planet_Type
		{
			public const int Normal = BellaRo.Settings.PLANET_BLANK;
			public const int Shop = BellaRo.Settings.PLANET_SHOP;
			public const int Hangar = BellaRo.Settings.PLANET_HANGAR;
			public const int StarGate = BellaRo.Settings.PLANET_STARGATE;
			public const int Arena = BellaRo.Settings.PLANET_ARENA;
		}
	}
}
