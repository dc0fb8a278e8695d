namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// How played notes are judged. The evaluators test the performance mode under several names
	/// (free, silentMode, realtimeScore, chordTransitionOnly), so those are one value with
	/// performingExercise; waitForNote waits for the right note before the song goes on.
	/// </summary>
	public enum EvaluationMode
	{
		performingExercise = 0,
		free = performingExercise,
		silentMode = performingExercise,
		realtimeScore = performingExercise,
		chordTransitionOnly = performingExercise,
		waitForNote = 1
	}
}
