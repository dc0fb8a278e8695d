/*
 * Holds numeric constants shared by the evaluator, such as a small epsilon added to denominators.
 */
using UnityEngine;


namespace Drasaren.WelEvaluator
{

    /// <summary>
    /// Shared numeric constants.
    /// </summary>
    internal static class NumericLimits
    {
        public readonly static float MinimumEpsilon = 0.1f * UnityEngine.Mathf.Sqrt(100.0f * UnityEngine.Mathf.Epsilon);
        public const int BinCount = 5;
    }
}
