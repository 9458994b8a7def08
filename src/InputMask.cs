/// <summary>
/// Input layer bits of overlays: a bit no other layer uses (Settings.INPUT_LAYER_* use 0x01 to 0x10),
/// and no bit, which no button passes.
/// </summary>
public enum InputMask
{
	NoTouch = 0,
	ReservedForOverlay = 0x80
}
