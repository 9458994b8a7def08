/// <summary>
/// Input layer bits of the hint pointer (Settings.INPUT_LAYER_*): the game, the tutorial pointer, all.
/// </summary>
public static class InputLayerMask
{
	public const byte GAME = BellaRo.Settings.INPUT_LAYER_DEFAULT;
	public const byte POINTER = BellaRo.Settings.INPUT_LAYER_TUTORIAL;
	public const byte ALL = BellaRo.Settings.INPUT_LAYER_ALL;
}
