namespace BellaRo
{
	/// <summary>
	/// Ship factions (Settings.SHIP_FACTION_*); 0 means any.
	/// </summary>
	public static class Faction
	{
		public const byte Rebel = Settings.SHIP_FACTION_REBEL;
		public const byte Pirate = Settings.SHIP_FACTION_PIRATE;
		public const byte Wolf = Settings.SHIP_FACTION_WOLF;
		public const byte Panther = Settings.SHIP_FACTION_PANTHERA;
	}
}
