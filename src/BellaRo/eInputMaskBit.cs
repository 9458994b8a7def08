namespace BellaRo
{
	/// <summary>
	/// Input layer bits (Settings.INPUT_LAYER_*).
	/// </summary>
	public enum eInputMaskBit
	{
		MODAL_GUI = Settings.INPUT_LAYER_DIALOG
	}
}
