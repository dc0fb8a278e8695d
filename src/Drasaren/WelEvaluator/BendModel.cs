/*
 * Defines the state sequences for bend expression types and expands them so each state repeats
 * once per frame of its duration. The type constructor picks states and durations, flags anchor
 * states as goals, finds the tail and lets each state stay or move to the next. The copy
 * constructor turns that into a chain in which durations become minimum frame counts, and the goal
 * helpers locate goals within it. BendEvaluator builds its models in the expanded form.
 */
namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// The BendModel class holds a bend-style guitar expression model: its states, their durations and the allowed transitions between them.
    /// </summary>
    public class BendModel
    {
        public int stateCount;
        public int totalDuration;

        public BendState[] states;
        public int[] stateDurations;
        /// <summary>
        /// transitions[from, to] allows a move from one state to another between consecutive
        /// frames.
        /// </summary>
        public bool[,] transitions;

        /// <summary>
        /// For an expanded model, the source state each position came from; null in a model built
        /// from a type.
        /// </summary>
        public int[] stateSourceIndex;
        public bool[] isGoalState;
        /// <summary>
        /// Source index of bendGoalTail, or the source state count when there is none. Expanded
        /// models keep the source value, so it is compared through stateSourceIndex.
        /// </summary>
        public int tailStart;

        public BendModel(ExpressionType type, BendEvaluationMode mode)
        {
            // The mode is only validated; states and durations depend on the type alone.
            if (mode != BendEvaluationMode.performingExercise && mode != BendEvaluationMode.bendTrainer)
            {
                UnityEngine.Debug.LogError("Unknown bendEvaluationMode " + mode);
            }
            switch (type)
            {
                // Types are paired on one sequence; in expanded models each duration becomes the
                // least number of frames a path spends in that state.
                case ExpressionType.bend:   
                case ExpressionType.bendHold:   
                    states = new BendState[4]
                    {
                        BendState.bendStart,
                        BendState.upTransition,
                        BendState.bendGoal,
                        BendState.bendGoalTail
                    };
                    stateDurations = new int[4]
                    {
                        1,
                        2,
                        1,
                        1
                    };
                    break;
                case ExpressionType.bendRelease:    
                case ExpressionType.bendHoldRelease:
                    states = new BendState[5]
                    {
                        BendState.bendStart,
                        BendState.upTransition,
                        BendState.bendGoal,
                        BendState.downTransition,
                        BendState.releaseGoal
                    };
                    stateDurations = new int[5]
                    {
                        1,
                        2,
                        2,
                        1,
                        2
                    };
                    break;
                case ExpressionType.preBendRelease:
                case ExpressionType.preBendHoldRelease:
                    states = new BendState[3]
                    {
                        BendState.preBendStart,
                        BendState.downTransition,
                        BendState.releaseGoal
                    };
                    stateDurations = new int[3]
                    {
                        2,
                        1,
                        4
                    };
                    break;
                case ExpressionType.bendReleaseBendRelease:
                    states = new BendState[9]
                    {
                        BendState.bendStart,
                        BendState.upTransition,
                        BendState.bendGoal,
                        BendState.downTransition,
                        BendState.releaseGoal,
                        BendState.upTransition,
                        BendState.bendGoal,
                        BendState.downTransition,
                        BendState.releaseGoal
                    };
                    stateDurations = new int[9]
                    {
                        1,
                        2,
                        2,
                        1,
                        2,
                        2,
                        2,
                        1,
                        2
                    };
                    break;
                default:
                    UnityEngine.Debug.LogError("Undefined expression type. Crashing soon.");
                    break;
            }
            isGoalState = new bool[states.Length];
            for (int state = 0; state < states.Length; state++)
            {
                // Anchor states (start, pre-bend start, goal and release goal) are the goals
                // counted by CountGoalStates.
                isGoalState[state] = BendStateRange.IsAnchorState(states[state]);
            }
            stateCount = states.Length;
            stateSourceIndex = null;
            tailStart = FindTailStart();
            ComputeTotalDuration();
            BuildTransitions(stateCount);
        }

        /// <summary>
        /// Expands each source state into stateDurations copies of one frame each: every copy may
        /// repeat, each later copy follows the one before it, and the first copy is entered from
        /// the last copy of any source predecessor. Only the last copy of a goal keeps the goal
        /// flag, so a goal is reached only after its full duration. For bend-release (durations 1,
        /// 2, 2, 1, 2) this gives 8 states, last copies at 0, 2, 4, 5 and 7, and goals at 0, 4 and
        /// 7.
        /// </summary>
        public BendModel(BendModel source, bool copyStatesToModelDuration)
        {
            if (source == null || source.states == null || source.stateDurations == null || source.states.Length != source.stateDurations.Length)
            {
                UnityEngine.Debug.LogError("Invalid input.");
            }
            if (!copyStatesToModelDuration)
            {
                UnityEngine.Debug.LogError("Option copyStatesToModelDuration = false has been removed as unnecessary. Use the other constructor for that.");
            }
            totalDuration = 0;
            for (int state = 0; state < source.stateDurations.Length; state++)
            {
                totalDuration += source.stateDurations[state];
            }
            stateCount = totalDuration;
            tailStart = source.tailStart;
            states = new BendState[stateCount];
            stateDurations = new int[stateCount];
            isGoalState = new bool[stateCount];
            stateSourceIndex = new int[stateCount];
            transitions = new bool[stateCount, stateCount];
            // lastCopies[s] is the expanded position of the last copy of source state s.
            int[] lastCopies = new int[source.states.Length];
            int position = 0;
            for (int state = 0; state < source.states.Length; state++)
            {
                lastCopies[state] = position + source.stateDurations[state] - 1;
                position += source.stateDurations[state];
            }
            position = 0;
            for (int state = 0; state < source.states.Length; state++)
            {
                for (int copy = 0; copy < source.stateDurations[state]; copy++)
                {
                    states[position] = source.states[state];
                    stateDurations[position] = 1;
                    stateSourceIndex[position] = state;
                    transitions[position, position] = true;
                    if (copy == 0)
                    {
                        for (int previous = 0; previous < source.states.Length; previous++)
                        {
                            // Source self-transitions are skipped here because each copy already
                            // repeats on itself.
                            if (source.transitions[previous, state] && previous != state)
                            {
                                transitions[lastCopies[previous], position] = true;
                            }
                        }
                    }
                    else
                    {
                        transitions[position - 1, position] = true;
                    }
                    if (source.isGoalState[state] && copy == source.stateDurations[state] - 1)
                    {
                        isGoalState[position] = true;
                    }
                    position++;
                }
            }
        }

        private void ComputeTotalDuration()
        {
            totalDuration = 0;
            for (int state = 0; state < states.Length; state++)
            {
                totalDuration += stateDurations[state];
            }
        }

        /// <summary>
        /// Left-to-right topology: each state may stay or move to the next, but never skip ahead or
        /// go back.
        /// </summary>
        private void BuildTransitions(int count)
        {
            transitions = new bool[count, count];
            for (int from = 0; from < count; from++)
            {
                for (int to = 0; to < count; to++)
                {
                    if (to == from || to == from + 1)
                    {
                        transitions[from, to] = true;
                    }
                    else
                    {
                        transitions[from, to] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns states.Length when no bendGoalTail exists.
        /// </summary>
        private int FindTailStart()
        {
            int position = 0;
            while (position < states.Length && states[position] != BendState.bendGoalTail)
            {
                position++;
            }
            return position;
        }

        /// <summary>
        /// In expanded models only last copies are flagged, so each source goal counts once.
        /// </summary>
        public sbyte CountGoalStates()
        {
            sbyte count = 0;
            for (int state = 0; state < stateCount; state++)
            {
                if (isGoalState[state])
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the expanded position of the goal with zero-based index goalIndex, or -1 if
        /// there are fewer goals; in the bend-release example index 1 gives 4 and index 3 gives -1.
        /// </summary>
        public sbyte FindGoalPosition(int goalIndex)
        {
            int goalsSeen = 0;
            sbyte position = 0;
            for (; position < stateCount; position++)
            {
                if (isGoalState[(int)position])
                {
                    goalsSeen++;
                }
                if (goalsSeen > goalIndex)
                {
                    break;
                }
            }
            if (position < stateCount)
            {
                return position;
            }
            return -1;
        }
    }
}
