namespace BellaRo
{
	/// <summary>
	/// Item type base of module items (family Settings.ITEM_FAMILY_MODULE in the hundreds digit) and
	/// the hangar enhancement kinds (Settings.HANGAR_ENHANCEKIND_*).
	/// </summary>
	public static class ItemCatagory
	{
		public const int ITEM_MODULE = Settings.ITEM_FAMILY_MODULE * 100;
		public const byte HANGAR_ENHANCEMENT_CREW_SLOT = Settings.HANGAR_ENHANCEKIND_CREW_SLOTS;
		public const byte HANGAR_ENHANCEMENT_SHIP_SLOT = Settings.HANGAR_ENHANCEKIND_SHIP_SLOTS;
		public const byte HANGAR_ENHANCEMENT_CARGO_SLOT = Settings.HANGAR_ENHANCEKIND_CARGO_SLOTS;
	}
}
