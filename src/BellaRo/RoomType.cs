/*
 * Each room and module type gets a byte value from Settings, so casting between this enum and the
 * raw code keeps the number.
 */
namespace BellaRo
{
	/// <summary>
	/// Room and module type codes (Settings.ROOM_*). Saved data holds these numbers.
	/// </summary>
	public enum RoomType : byte
	{
		Barrack = Settings.ROOM_BARRACK,
		Bridge = Settings.ROOM_BRIDGE,
		Weapon = Settings.ROOM_WEAPON,
		Engine = Settings.ROOM_ENGINE,
		Canteen = Settings.ROOM_CANTEEN,
		Engineering = Settings.ROOM_ENGINEERING,
		Cargo = Settings.ROOM_CARGO,
		/// <summary>
		/// ShieldRoom and Shield share one value, so both names match the same room.
		/// </summary>
		ShieldRoom = Settings.ROOM_SHIELD,
		Shield = Settings.ROOM_SHIELD,
		Radar = Settings.ROOM_RADAR,
		Cloak = Settings.ROOM_CLOAK,
		Training = Settings.ROOM_TRAINING,
		Library = Settings.ROOM_LIBRARY,
		HealingZone = Settings.ROOM_INFIRMARY,
		Prison = Settings.ROOM_PRISON,
		VIPRoom = Settings.ROOM_VIP,
		Research = Settings.ROOM_RESEARCH,
		Foundry = Settings.ROOM_FOUNDRY,
		Artillery = Settings.ROOM_ARTILLERY,
		EmptySpace = Settings.ROOM_EMPTY
	}
}
