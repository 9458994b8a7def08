namespace BellaRo
{
	/// <summary>
	/// Module types as ModuleItem.GetModuleType returns them (Settings.ROOM_*). A special item has
	/// no room.
	/// </summary>
	public static class ModuleType
	{
		public const byte Weapon = Settings.ROOM_WEAPON;
		public const byte SpecialItem = Settings.ROOM_NONE;
	}
}
