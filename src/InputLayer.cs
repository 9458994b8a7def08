/// <summary>
/// Input layer bits (Settings.INPUT_LAYER_*): the star map is on the default layer.
/// </summary>
public static class InputLayer
{
	public const byte StarMap = BellaRo.Settings.INPUT_LAYER_DEFAULT;
}
