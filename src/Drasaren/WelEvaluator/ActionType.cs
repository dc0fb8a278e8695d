namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// What the right hand does on a string; song files store these numbers.
	/// </summary>
	public enum ActionType
	{
		none,
		pick,
		strumAny,
		strumUp,
		strumDown,
		strumMuted,
		strumDownUp,
		muted,
		deadNote,
		percussiveEvent
	}
}
