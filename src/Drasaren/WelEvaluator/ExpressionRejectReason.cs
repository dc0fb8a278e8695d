namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// Why a bend was not accepted; stored as an event's state, where 0 means accepted.
	/// </summary>
	public enum ExpressionRejectReason
	{
		none = 0,
		noteOnsetNotFound,
		diffSalTooLowForBend,
		pitchTrackBroken,
		bendGoalNotReached,
		garbageAfterExpressionEnd,
		tooShortReleaseTailEnd
	}
}
