/*
 * Stores one string's expression as a type and an extent, plus bend-tracking state that ResetState
 * restores. IsBend groups the bend kinds, and IsSameAs compares expressions by type and extent
 * only.
 */
namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// A playing expression on a single string, such as a bend, and its evaluation state.
    /// </summary>
    public class Expression
    {
        public ExpressionType type;
        public float extent;
        public float bendStart;
        public bool isComplete;
        public sbyte bendFrom;
        public sbyte bendTo;
        public ExpressionRejectReason rejectReason;
        public float maxBend;

        /// <summary>
        /// Both parameters have defaults, so new Expression() gives type none with extent 0, and
        /// the tracking state starts in its reset form.
        /// </summary>
        public Expression(ExpressionType type = ExpressionType.none, float extent = 0f)
        {
            this.type = type;
            this.extent = extent;
            ResetState();
        }

        /// <summary>
        /// Copies the type, the extent and the tracked bend fields from other one by one.
        /// </summary>
        public Expression(Expression other)
        {
            type = other.type;
            extent = other.extent;
            bendStart = other.bendStart;
            isComplete = other.isComplete;
            bendFrom = other.bendFrom;
            bendTo = other.bendTo;
            rejectReason = other.rejectReason;
        }

        /// <summary>
        /// A value of -1 in bendStart and maxBend means no bend has been seen yet.
        /// </summary>
        public void ResetState()
        {
            bendStart = -1f;
            isComplete = false;
            bendFrom = 0;
            bendTo = 0;
            rejectReason = ExpressionRejectReason.none;
            maxBend = -1f;
        }

        public bool IsBend()
        {
            switch (type)
            {
                case ExpressionType.bend:
                case ExpressionType.bendHold:
                case ExpressionType.bendRelease:
                case ExpressionType.bendHoldRelease:
                case ExpressionType.preBendRelease:
                case ExpressionType.preBendHoldRelease:
                case ExpressionType.bendReleaseBendRelease:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Tracking state is ignored, so an event under evaluation still equals a fresh copy of
        /// itself in ExerciseEvent.EqualsEvent. Extents must match exactly as floats.
        /// </summary>
        public bool IsSameAs(Expression other)
        {
            if (other == null)
            {
                return false;
            }
            if (type != other.type || extent != other.extent)
            {
                return false;
            }
            return true;
        }
    }
}
