namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// What the right hand does on a string; song files store these numbers, -1 for a string
	/// with no action and 4 for a picked single note.
	/// </summary>
	public enum ActionType
	{
		none = -1,
		strumAny = 0,
		strumDown = 1,
		strumUp = 2,
		strumDownUp = 3,
		pick = 4,
		strumMuted = 5,
		muted = 6,
		deadNote = 7,
		percussiveEvent = 8
	}
}
