/*
 * Two instrument values for the evaluator namespace: guitar is 0, piano is 1.
 */
namespace Drasaren.WelEvaluator
{
	public enum EvaluatedInstrument
	{
		guitar,
		piano
	}
}
