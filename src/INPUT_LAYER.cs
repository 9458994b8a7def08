/// <summary>
/// Input layer bits (Settings.INPUT_LAYER_*).
/// </summary>
public enum INPUT_LAYER
{
	POPUP_DIALOG_INPUT_LAYER = BellaRo.Settings.INPUT_LAYER_DIALOG
}
