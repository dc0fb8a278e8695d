namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// Chord qualities that chord fingering analysis names.
	/// </summary>
	public enum ChordType
	{
		unknown,
		none,
		major,
		minor,
		power,
		susFour,
		addTwo,
		sixth,
		seventh,
		majSeventh,
		sevenAddEleventh,
		diminished,
		augmented,
		interval,
		octave,
		singleNote
	}
}
