/// <summary>
/// Directions the hint pointer points to (Settings.DIRECTION_*).
/// </summary>
public static class HintPointerPointDirection
{
	public const byte LEFT = BellaRo.Settings.DIRECTION_LEFT;
	public const byte RIGHT = BellaRo.Settings.DIRECTION_RIGHT;
	public const byte DOWN = BellaRo.Settings.DIRECTION_DOWN;
	public const byte UP = BellaRo.Settings.DIRECTION_UP;
}
