/// <summary>
/// Input layer bits of the title scene (Settings.INPUT_LAYER_*): the scene centre, its dialogs, all.
/// </summary>
public static class InputMode
{
	public const byte SceneCenter = BellaRo.Settings.INPUT_LAYER_DEFAULT;
	public const byte SceneCenterDisable = BellaRo.Settings.INPUT_LAYER_DIALOG;
	public const byte All = BellaRo.Settings.INPUT_LAYER_ALL;
}
