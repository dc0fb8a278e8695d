/*
 * Holds the built-in chord packs as hard-coded tables and hands them out by pack index.
 * ReceiveChordList builds a pack's list from scratch on every call. GetLevelChords asks it for the
 * pack chosen by Games.levelNumber, and GetChord indexes into it for a single chord. Each entry
 * passes a chord type, a display name and a row of integers straight to the AppConstants.Chords
 * constructor.
 */
using System.Collections.Generic;

public static class ChordLibrary {

	#region Chord Library
	/// <summary>
	/// Returns technic chord library.
	/// </summary>
	public static List<AppConstants.Chords> GetLevelChords () {
		// Games.levelNumber is used directly as the pack index, so a level number outside 0 to 11
		// yields an empty list rather than an error.
		return ReceiveChordList(Games.levelNumber);
	}
	
	/// <summary>
	/// Returns the definition of the chord at index chordIndex in the pack packIndex.
	/// </summary>
	public static AppConstants.Chords GetChord (int packIndex, int chordIndex) {
		// Builds the whole pack only to take one element. An unknown packIndex gives an empty
		// list, and it or a chordIndex at or past the pack's count makes the List indexer throw
		// ArgumentOutOfRangeException. Pack 0 holds four chords, pack 8 six, and every other pack
		// five.
		return ReceiveChordList(packIndex)[chordIndex];
	}
	
	/// <summary>
	/// Fills the Chords structure with information about particular chord.
	/// </summary>
	static List<AppConstants.Chords> ReceiveChordList (int A = 0) {
		// A new list per call means callers may add to or remove from the result without affecting
		// later lookups.
		List<AppConstants.Chords> a = new List<AppConstants.Chords>();
		// Packs are numbered 0 through 11; any other value skips every case and the empty list is
		// returned.
		switch(A) {
		case 0:
			// In every entry the last argument is 0. The value just before it fills the position
			// that CustomPackMenu.OnChangeSet fills from the saved fret field when it reloads a
			// pack.
			a.Add(new AppConstants.Chords(7, ChordTools.ChordType.Major, "G", 3, 0, 0, 0, 2, 3, 0, 0));
			a.Add(new AppConstants.Chords(2, ChordTools.ChordType.Major, "D", 2, 3, 2, 0, -1, -1, 0, 0));
			a.Add(new AppConstants.Chords(4, ChordTools.ChordType.Minor, "Em", 0, 0, 0, 2, 2, 0, 0, 0));
			a.Add(new AppConstants.Chords(0, ChordTools.ChordType.Major, "C", 0, 1, 0, 2, 3, -1, 0, 0));
			break;
		case 1:
			a.Add(new AppConstants.Chords(9, ChordTools.ChordType.Major, "A", 0, 2, 2, 2, 0, -1, 0, 0));
			a.Add(new AppConstants.Chords(4, ChordTools.ChordType.Major, "E", 0, 0, 1, 2, 2, 0, 0, 0));

			a.Add(new AppConstants.Chords(9, ChordTools.ChordType.Minor, "Am", 0, 1, 2, 2, 0, -1, 0, 0));
			a.Add(new AppConstants.Chords(5, ChordTools.ChordType.Major, "F", 1, 1, 2, 3, -1, -1, 0, 0));
			a.Add(new AppConstants.Chords(2, ChordTools.ChordType.Minor, "Dm", 1, 3, 2, 0, -1, -1, 0, 0));
			break;
		case 2:
			a.Add(new AppConstants.Chords(7, ChordTools.ChordType.Fifth, "G5", -1, -1, -1, -1, 3, 1, 3, 0));
			a.Add(new AppConstants.Chords(2, ChordTools.ChordType.Fifth, "D5", -1, -1, 2, 0, -1, -1, 0, 0));
			a.Add(new AppConstants.Chords(4, ChordTools.ChordType.Fifth, "E5", -1, -1, -1, -1, 2, 0, 0, 0));
			a.Add(new AppConstants.Chords(0, ChordTools.ChordType.Fifth, "C5", -1, -1, -1, 3, 1, -1, 3, 0));
			a.Add(new AppConstants.Chords(9, ChordTools.ChordType.Fifth, "A5", -1, -1, -1, 2, 0, -1, 0, 0));
			break;
		case 3:
			a.Add(new AppConstants.Chords(7, ChordTools.ChordType.Seventh, "G7", 1, 0, 0, 0, 2, 3, 0, 0));
			a.Add(new AppConstants.Chords(9, ChordTools.ChordType.Seventh, "A7", 0, 2, 0, 2, 0, -1, 0, 0));
			a.Add(new AppConstants.Chords(4, ChordTools.ChordType.Seventh, "E7", 0, 3, 1, 0, 2, 0, 0, 0));
			a.Add(new AppConstants.Chords(2, ChordTools.ChordType.Seventh, "D7", 2, 1, 2, 0, -1, -1, 0, 0));
			a.Add(new AppConstants.Chords(11, ChordTools.ChordType.Seventh, "B7", 2, 0, 2, 1, 2, -1, 0, 0));
			break;
		case 4:
			// This "G" repeats pack 0's name with a different row of numbers (3, 3, ... here
			// versus 3, 0, ... there), so code comparing chords has to look beyond the name.
			a.Add(new AppConstants.Chords(7, ChordTools.ChordType.Major, "G", 3, 3, 0, 0, 2, 3, 0, 0));
			a.Add(new AppConstants.Chords(0, ChordTools.ChordType.Add9, "Cadd9", 3, 3, 0, 2, 3, -1, 0, 0));
			a.Add(new AppConstants.Chords(4, ChordTools.ChordType.MinorSeventh, "Em7", 3, 3, 0, 2, 2, 0, 0, 0));
			a.Add(new AppConstants.Chords(2, ChordTools.ChordType.Sus4, "Dsus4", 3, 3, 2, 0, -1, -1, 0, 0));
			a.Add(new AppConstants.Chords(9, ChordTools.ChordType.SeventhSus4, "A7sus4", 3, 3, 0, 2, 0, -1, 0, 0));
			break;
		case 5:
			a.Add(new AppConstants.Chords(0, ChordTools.ChordType.MajorSeventh, "Cmaj7", 0, 0, 0, 2, 3, -1, 0, 0));
			a.Add(new AppConstants.Chords(5, ChordTools.ChordType.MajorSeventh, "Fmaj7", 0, 1, 2, 3, -1, -1, 0, 0));
			a.Add(new AppConstants.Chords(9, ChordTools.ChordType.MajorSeventh, "Amaj7", 0, 2, 1, 2, 0, -1, 0, 0));
			a.Add(new AppConstants.Chords(2, ChordTools.ChordType.MajorSeventh, "Dmaj7", 2, 2, 2, 0, -1, -1, 0, 0));
			a.Add(new AppConstants.Chords(7, ChordTools.ChordType.MajorSeventh, "Gmaj7", 2, 0, 0, 0, 2, 3, 0, 0));
			break;
		case 6:
			a.Add(new AppConstants.Chords(5, ChordTools.ChordType.Fifth, "F5", -1, -1, -1, -1, 3, 1, 0, 0));
			a.Add(new AppConstants.Chords(10, ChordTools.ChordType.Fifth, "Bb5", -1, -1, -1, 3, 1, -1, 0, 0));
			// The suffix keeps this name distinct from pack 2's "A5"; "D5(5th)" and "E5(7th)"
			// below do the same for pack 2's "D5" and "E5".
			a.Add(new AppConstants.Chords(9, ChordTools.ChordType.Fifth, "A5(5th)", -1, -1, -1, -1, 3, 1, 5, 0));
			a.Add(new AppConstants.Chords(3, ChordTools.ChordType.Fifth, "Eb5", -1, -1, 3, 1, -1, -1, 0, 0));
			a.Add(new AppConstants.Chords(2, ChordTools.ChordType.Fifth, "D5(5th)", -1, -1, -1, 3, 1, -1, 5, 0));
			break;
		case 7:
			a.Add(new AppConstants.Chords(6, ChordTools.ChordType.Fifth, "F#5", -1, -1, -1, -1, 4, 2, 0, 0));
			a.Add(new AppConstants.Chords(1, ChordTools.ChordType.Fifth, "C#5", -1, -1, -1, 3, 1, -1, 4, 0));
			a.Add(new AppConstants.Chords(8, ChordTools.ChordType.Fifth, "G#5", -1, -1, -1, -1, 3, 1, 4, 0));
			a.Add(new AppConstants.Chords(11, ChordTools.ChordType.Fifth, "B5", -1, -1, -1, 4, 2, -1, 0, 0));
			a.Add(new AppConstants.Chords(4, ChordTools.ChordType.Fifth, "E5(7th)", -1, -1, -1, 3, 1, -1, 7, 0));
			break;
		case 8:
			// Packs 8 to 11 reuse one row of string values per major or minor chord and vary only
			// the value before the trailing 0. For example, "B" and "C" here both use 1, 3, 3, 3,
			// 1, -1 and differ only in 2 versus 3.
			a.Add(new AppConstants.Chords(11, ChordTools.ChordType.Major, "B", 1, 3, 3, 3, 1, -1, 2, 0));
			a.Add(new AppConstants.Chords(11, ChordTools.ChordType.Minor, "Bm", 1, 2, 3, 3, 1, -1, 2, 0));
			a.Add(new AppConstants.Chords(0,  ChordTools.ChordType.Major, "C", 1, 3, 3, 3, 1, -1, 3, 0));
			a.Add(new AppConstants.Chords(0,  ChordTools.ChordType.Minor, "Cm", 1, 2, 3, 3, 1, -1, 3, 0));
			a.Add(new AppConstants.Chords(2,  ChordTools.ChordType.Major, "D", 1, 3, 3, 3, 1, -1, 5, 0));
			a.Add(new AppConstants.Chords(3,  ChordTools.ChordType.Major, "D#", 1, 3, 3, 3, 1, -1, 6, 0));
			break;
		case 9:
			a.Add(new AppConstants.Chords(10, ChordTools.ChordType.Major, "Bb", 1, 3, 3, 3, 1, -1, 1, 0));
			a.Add(new AppConstants.Chords(10, ChordTools.ChordType.Minor, "Bbm", 1, 2, 3, 3, 1, -1, 1, 0));
			a.Add(new AppConstants.Chords(1,  ChordTools.ChordType.Major, "C#", 1, 3, 3, 3, 1, -1, 4, 0));
			a.Add(new AppConstants.Chords(1,  ChordTools.ChordType.Minor, "C#m", 1, 2, 3, 3, 1, -1, 4, 0));
			a.Add(new AppConstants.Chords(2,  ChordTools.ChordType.Minor, "Dm", 1, 2, 3, 3, 1, -1, 5, 0));
			break;
		case 10:
			a.Add(new AppConstants.Chords(5, ChordTools.ChordType.Major, "F", 1, 1, 2, 3, 3, 1, 1, 0));
			a.Add(new AppConstants.Chords(5, ChordTools.ChordType.Minor, "Fm", 1, 1, 1, 3, 3, 1, 1, 0));
			a.Add(new AppConstants.Chords(7, ChordTools.ChordType.Major, "G", 1, 1, 2, 3, 3, 1, 3, 0));
			a.Add(new AppConstants.Chords(7, ChordTools.ChordType.Minor, "Gm", 1, 1, 1, 3, 3, 1, 3, 0));
			a.Add(new AppConstants.Chords(9, ChordTools.ChordType.Minor, "Am", 1, 1, 1, 3, 3, 1, 5, 0));
			break;
		case 11:
			a.Add(new AppConstants.Chords(6, ChordTools.ChordType.Major, "F#", 1, 1, 2, 3, 3, 1, 2, 0));
			a.Add(new AppConstants.Chords(6, ChordTools.ChordType.Minor, "F#m", 1, 1, 1, 3, 3, 1, 2, 0));
			a.Add(new AppConstants.Chords(8, ChordTools.ChordType.Major, "G#", 1, 1, 2, 3, 3, 1, 4, 0));
			a.Add(new AppConstants.Chords(8, ChordTools.ChordType.Minor, "G#m", 1, 1, 1, 3, 3, 1, 4, 0));
			a.Add(new AppConstants.Chords(9, ChordTools.ChordType.Major, "A", 1, 1, 2, 3, 3, 1, 5, 0));
			break;
		}
		// chordIndex values passed to GetChord address this insertion order.
		return a;
	}
	#endregion
}
