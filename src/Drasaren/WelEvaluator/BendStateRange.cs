/*
 * Computes, for one expanded bend state, which salience bins it may occupy relative to the note's
 * reference bin and how far pitch may move between frames within it. Start and release states sit
 * within half a semitone of the reference, goal and pre-bend states around the target extent,
 * transitions span between the two with a per-frame step limit, and the tail covers the whole
 * search window. The bounds are clamped to the window and the bin count, then shifted into search
 * positions.
 */
namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// The BendStateRange class holds the allowed salience bin range of one bend state and the allowed bin change per frame within it.
    /// </summary>
    public class BendStateRange
    {
        public int minSample = -1;
        public int maxSample = -1;
        public int minDelta = -1;
        public int maxDelta = -1;

        public BendStateRange()
        {
        }

        public static bool IsAnchorState(BendState state)
        {
            return state == BendState.bendStart || state == BendState.bendGoal || state == BendState.releaseGoal || state == BendState.preBendStart;
        }

        public void ConfigureRange(BendState state, int duration, int centerBin, float extent, int binResolution, int maxBelow, int maxAbove, int binCount, int offset, BendEvaluationMode bendMode, EvaluationMode mode)
        {
            // Allows a step of 100 semitones per frame, far wider than the search window.
            int maxJump = 100 * binResolution;
            int nearLow = centerBin - UnityEngine.Mathf.RoundToInt((float)binResolution * 0.5f);
            int nearHigh = centerBin + UnityEngine.Mathf.RoundToInt((float)binResolution * 0.5f);
            // The goal band around extent semitones runs from max(0.5e, e - 0.7) to min(1.7e, e +
            // 0.7). With 10 bins per semitone, extent 2 gives 13 to 27 bins above the centre and
            // extent 1 gives 5 to 17.
            int goalLow = centerBin + UnityEngine.Mathf.RoundToInt((float)binResolution * UnityEngine.Mathf.Max(0.5f * extent, extent - 0.7f));
            int goalHigh = centerBin + UnityEngine.Mathf.RoundToInt((float)binResolution * UnityEngine.Mathf.Min(1.7f * extent, extent + 0.7f));
            switch (state)
            {
                case BendState.bendStart:
                case BendState.releaseGoal:
                    minSample = nearLow;
                    maxSample = nearHigh;
                    this.minDelta = -maxJump;
                    this.maxDelta = maxJump;
                    break;
                case BendState.bendGoal:
                case BendState.preBendStart:
                    minSample = goalLow;
                    maxSample = goalHigh;
                    this.minDelta = -maxJump;
                    this.maxDelta = maxJump;
                    break;
                case BendState.bendGoalTail:
                    minSample = centerBin - maxBelow;
                    maxSample = centerBin + maxAbove;
                    this.minDelta = -maxJump;
                    this.maxDelta = maxJump;
                    break;
                case BendState.upTransition:
                    minSample = nearLow;
                    maxSample = goalHigh;
                    this.minDelta = 0;
                    if (duration == 1)
                    {
                        this.maxDelta = UnityEngine.Mathf.RoundToInt((float)binResolution * extent);
                    }
                    else
                    {
                        // The step limit spreads the extent over duration - 0.99 frames: 10 bins,
                        // extent 2 and duration 2 give round(20 / 1.01) = 20 bins per frame.
                        // Rising steps are never negative, and a zero limit is raised to 1.
                        this.maxDelta = UnityEngine.Mathf.RoundToInt((float)binResolution * extent / ((float)duration - 0.99f));
                    }
                    if (this.maxDelta == 0)
                    {
                        this.maxDelta = 1;
                    }
                    break;
                case BendState.downTransition:
                    minSample = nearLow;
                    maxSample = goalHigh;
                    // Mirrors upTransition: steps lie between the negative limit and 0, and a zero
                    // limit becomes -1.
                    if (duration == 1)
                    {
                        this.minDelta = UnityEngine.Mathf.RoundToInt((float)(-binResolution) * extent);
                    }
                    else
                    {
                        this.minDelta = UnityEngine.Mathf.RoundToInt((float)(-binResolution) * extent / ((float)duration - 0.99f));
                    }
                    if (this.minDelta == 0)
                    {
                        this.minDelta = -1;
                    }
                    this.maxDelta = 0;
                    break;
                default:
                    minSample = -1;
                    maxSample = -1;
                    this.minDelta = -1;
                    this.maxDelta = -1;
                    UnityEngine.Debug.LogError("Bend state not recognized. Trouble ahead.");
                    break;
            }
            // Clamping is done in frame bins before offset turns the bounds into search positions,
            // keeping each range inside the search window and the frame's bins.
            if (centerBin - minSample > maxBelow)
            {
                minSample = centerBin - maxBelow;
            }
            if (maxSample - centerBin > maxAbove)
            {
                maxSample = centerBin + maxAbove;
            }
            if (minSample < 0)
            {
                minSample = 0;
            }
            if (maxSample >= binCount)
            {
                maxSample = binCount - 1;
            }
            minSample += offset;
            maxSample += offset;
        }
    }
}
