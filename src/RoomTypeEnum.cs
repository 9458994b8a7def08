/// <summary>
/// Room types of the task cards (Settings.ROOM_*): the weapon, the cloak (ability) and the bridge (cabin).
/// </summary>
public enum RoomTypeEnum
{
	Weapon = BellaRo.Settings.ROOM_WEAPON,
	Ability = BellaRo.Settings.ROOM_CLOAK,
	Cabin = BellaRo.Settings.ROOM_BRIDGE
}
