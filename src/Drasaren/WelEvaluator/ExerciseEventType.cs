namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// The kind of an exercise event, and the kind of frame search made for it. Names the code tests
	/// for the same thing share a value: a note is searched as a note onset, a chord as a strum
	/// punch, a sudden bottom fret in the salience; a strum area is a Chord marker and a pick area a
	/// note that follows a chord, and both get bend windows.
	/// </summary>
	public enum ExerciseEventType
	{
		undefined = 0,
		singleNote = 1,
		note = singleNote,
		singleNoteWithBend = 2,
		chord = 3,
		punch = chord,
		percussive = 4,
		sal = 5,
		suddenBottomFret = sal,
		sal_offset = 6,
		strum = 7,
		bendEvent = strum,
		Chord = strum,
		pick = 8,
		releaseEvent = pick,
		Note_FollowsChord = pick
	}
}
