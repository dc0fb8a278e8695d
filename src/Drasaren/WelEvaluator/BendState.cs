namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// The phases of a bend as the pitch track passes through them.
	/// </summary>
	public enum BendState
	{
		bendStart,
		upTransition,
		bendGoal,
		bendGoalTail,
		downTransition,
		releaseGoal,
		preBendStart
	}
}
