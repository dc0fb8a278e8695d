namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// Which value of an analysed frame a frame search looks at.
	/// </summary>
	public enum FrameDataProperty
	{
		nDiffSals,
		chordPunches,
		onsetStrength,
		diffSals,
		maxDiffSal
	}
}
