namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// A note's bend expression. The seven bend types are 0 to 6, the indexes of the bend models;
	/// none lies outside them.
	/// </summary>
	public enum ExpressionType
	{
		none = -1,
		bend = 0,
		bendHold = 1,
		bendRelease = 2,
		bendHoldRelease = 3,
		preBendRelease = 4,
		preBendHoldRelease = 5,
		bendReleaseBendRelease = 6
	}
}
