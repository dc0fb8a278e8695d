/*
 * Moves a float linearly from its value at Start to a target over dt seconds, advanced once per
 * frame by Update using Unity's Time.deltaTime.
 */
using UnityEngine;

public class TimedInterpolator
{
    private float duration;
    private float prev;
    private float target;

    private float t;

    public TimedInterpolator(float value)
    {
        Value = value;
    }

    public bool Active { get; private set; }
    public float Value { get; private set; }

    public float SetValue(float v, bool hard = true)
    {
        // With hard false, the call is ignored while an animation is running, and the current
        // Value is returned.
        if (hard || !Active)
        {
            Active = false;
            Value = v;
        }
        return Value;
    }

    /// <summary>
    /// property animation
    /// </summary>
    /// <param name="toValue"></param>
    /// <param name="dt">duration</param>
    public void Start(float toValue, float dt=1)
    {
        // Stores the reciprocal, e.g. dt 0.5 gives 2, so t grows by 2 per second. A dt of 0 gives
        // Infinity, and the first Update jumps straight to the target.
        duration = 1/dt;
        prev = Value;
        target = toValue;
        t = 0;
        Active = true;
    }
    public float Update()
    {
        if (Active)
        {
            t += Time.deltaTime*duration;
            if (t >= 1)
            {
                Active = false;
                t = 1;
            }
            Value = prev + t * (target - prev);
        }
        return Value;
    }
}
