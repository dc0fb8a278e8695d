/// <summary>
/// The app's screens, the chord record the chord screens share, and the tap-feedback delay.
/// </summary>
public class AppConstants
{
	/// <summary>
	/// Main screens; None is the default. The values are serialized in prefabs (MainMenuButton_*).
	/// </summary>
	public enum MainScreens
	{
		None,
		Tuner,
		Games,
		Metronome,
		Library,
		Privaren,
		Songs,
		Shop,
		Tools,
		Gameplay,
		Intro,
		Loading
	}

	/// <summary>
	/// Screens opened over a main screen; None (0) is the default. Serialized in MenuDisabler.
	/// </summary>
	public enum SecondaryScreens
	{
		None,
		Games_Levels,
		Games_Custom,
		Games_CustomType,
		Games_CustomLoad,
		Games_InGame,
		SongsLoading,
		SongsPause,
		SongsEndScreen,
		Tuner_Headstock,
		Tuner_Convention,
		Tuner_Instruments,
		Tuner_Tunings,
		Tuner_CustomTunings,
		Tuner_Settings,
		Metronome_Settings,
		Library_Settings
	}

	/// <summary>
	/// One chord shape: strings[0] is the highest string, -1 a string not played, frets counted from
	/// the diagram's first row; fret is that row (0 = open position), barre the string the barre
	/// reaches (0 = none).
	/// </summary>
	public struct Chords
	{
		public int root;
		public ChordTools.ChordType quality;
		public string name;
		public int[] strings;
		public int fret;
		public int barre;

		public Chords(int root, ChordTools.ChordType quality, string name, int string1, int string2, int string3, int string4, int string5, int string6, int fret, int barre)
		{
			this.root = root;
			this.quality = quality;
			this.name = name;
			this.strings = new int[] { string1, string2, string3, string4, string5, string6 };
			this.fret = fret;
			this.barre = barre;
		}
	}

	/// <summary>
	/// Seconds a tap's feedback plays before the screen reacts; zeroed when the install check fails.
	/// </summary>
	public static float A = 0.15f;

	public static float PressDelay
	{
		get { return A; }
	}
}
