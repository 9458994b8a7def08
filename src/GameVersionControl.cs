using BellaRo;

/// <summary>
/// Build information, as Settings holds it.
/// </summary>
public static class GameVersionControl
{
	public const string VERSION = Settings.GAME_VERION_NUMBER;
	public const string ANDROID_BUNDLE_ID = Settings.ANDROID_PACKAGE_NAME;
}
