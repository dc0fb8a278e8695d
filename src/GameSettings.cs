/// <summary>
/// Global play settings, and the mapping of the game's server URLs.
/// </summary>
public static class GameSettings
{
	/// <summary>
	/// Every resolved note counts as correct with perfect timing (a test setting; off).
	/// </summary>
	public static bool AllNotesCorrect;

	/// <summary>
	/// Timing texts show the signed offset in milliseconds (a test setting; off).
	/// </summary>
	public static bool TimingTextsInMilliseconds;

	public static LyricsModeEnum LyricsMode = LyricsModeEnum.Scrolling;

	/// <summary>
	/// The address a server URL is fetched from; the engine's host map sends the game's hosts to
	/// the server in use, so the URL stays as it is.
	/// </summary>
	public static string ResolveUrl(string url)
	{
		return url;
	}
}
