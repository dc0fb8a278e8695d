namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// Bends judged inside a song, or alone in the bend trainer.
	/// </summary>
	public enum BendEvaluationMode
	{
		performingExercise,
		bendTrainer
	}
}
