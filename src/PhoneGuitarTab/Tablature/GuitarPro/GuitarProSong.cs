using System.Collections.Generic;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
	/// <summary>
	/// A Guitar Pro song as GuitarProReader reads it: the header (title, tempo, MIDI channels,
	/// lyrics) and the body (tracks, measures, and the beats of each measure of each track).
	/// </summary>
	public class GuitarProSong
	{
		public SongHeader Header { get; set; }
		public SongBody Body { get; set; }

		public class SongHeader
		{
			public TablatureInfo Tablature { get; set; }
			public SongAdditionalInfo AdditionalInfo { get; set; }
			/// <summary>
			/// Null for files without lyrics.
			/// </summary>
			public SongLyrics Lyrics { get; set; }
		}

		public class TablatureInfo
		{
			public string Title { get; set; }
		}

		public class SongAdditionalInfo
		{
			/// <summary>
			/// Beats a minute at the start of the song.
			/// </summary>
			public int Tempo { get; set; }
			/// <summary>
			/// The 64 channels (4 ports of 16) that GuitarProTrack.Channel indexes.
			/// </summary>
			public MidiChannelInfo[] MidiChannels { get; set; }
		}

		public class SongLyrics
		{
			/// <summary>
			/// The 1-based track the lyrics go with; 0 for none.
			/// </summary>
			public int TrackNumber { get; set; }
			public string[] Lines { get; set; }
		}

		public class SongBody
		{
			public GuitarProTrack[] Tracks { get; set; }
			public GuitarProMeasure[] Measures { get; set; }
			/// <summary>
			/// Measure-major: the pair of measure m and track t is at m * Tracks.Length + t.
			/// </summary>
			public MeasureTrack[] MeasureTrackPairs { get; set; }
		}
	}
}
