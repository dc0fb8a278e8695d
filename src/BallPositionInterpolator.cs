/*
 * Keeps a list of time-stamped positions sorted by time and answers "where is it at time t" by
 * straight-line interpolation between the two keyframes around t. Add keeps the list ordered with
 * a binary search, and FindSegment uses the same search to find the bracketing pair.
 * GetPositionAtTime then uses InverseLerp to turn t into a 0..1 fraction and Interpolate to blend
 * the two positions. TimeAndPosition compares by time only, so the position plays no part in
 * sorting or searching.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BallPositionInterpolator
{
    public List<TimeAndPosition> Keyframes;

    public BallPositionInterpolator()
    {
        Keyframes = new List<TimeAndPosition>();
        timeAndPosSearcher = new TimeAndPosition(0, Vector3.zero);
    }

    public void Clear()
    {
        Keyframes.Clear();
    }

    public void Add(TimeAndPosition pos)
    {
        // When an equal time already exists, the returned index is that match, so the new keyframe
        // goes in just before it. When none exists, the complement gives the insertion point that
        // keeps the list sorted.
        int index = Keyframes.BinarySearch(pos);

        if (index < 0)
        {
            index = ~index;
        }

        Keyframes.Insert(index, pos);
    }

    public Vector3 GetPositionAtTime(float time)
    {
        int rightIndex = 0;
        int leftIndex = FindSegment(time, out rightIndex);

        // -1 means t is earlier than every keyframe, or the list is empty.
        if (leftIndex < 0)
        {
            return Vector3.zero;
        }

        // Past the last keyframe the position holds at the last one.
        if (rightIndex >= Keyframes.Count)
        {
            return Keyframes[leftIndex].position;
        }

        float newTimeInAreaZeroToOne = InverseLerp(time, Keyframes[leftIndex].time, Keyframes[rightIndex].time);
        Vector3 result = Interpolate(Keyframes[leftIndex].position, Keyframes[rightIndex].position, newTimeInAreaZeroToOne);

        return result;
    }

    /// <summary>
    /// One shared instance serves as the search key. Only its time is set before each search, so no
    /// new object is made per lookup. Each new interpolator resets it.
    /// </summary>
    private static TimeAndPosition timeAndPosSearcher;

    /// <summary>
    /// Returns the index of the last point at or before the given time and outputs the index of the point after it.
    /// E.g. time 0.5 with point times 0, 1, and 2 returns 0 and outputs 1.
    /// </summary>
    public int FindSegment(float time, out int rightIndex)
    {
        timeAndPosSearcher.time = time;
        int index = Keyframes.BinarySearch(timeAndPosSearcher);

        // A miss gives the complement of the insertion point, which is the first keyframe later
        // than t. A hit is overwritten just below.
        rightIndex = ~index;

        int leftIndex = rightIndex - 1;

        if (index >= 0)
        {
            leftIndex = index;
            rightIndex = leftIndex + 1;
        }

        return leftIndex;
    }

    /// <summary>
    /// t is not clamped, so values outside 0..1 extrapolate. Example: a=(0,0,0), b=(4,0,0), t=0.25
    /// gives (1,0,0).
    /// </summary>
    public static Vector3 Interpolate(Vector3 a, Vector3 b, float t)
    {
        Vector3 direction = b - a;
        return a + (t * direction);
    }

    /// <summary>
    /// Example: val 1.5 in 1..3 gives 0.5/2 = 0.25. If the start equals the end, the float division
    /// yields infinity or NaN.
    /// </summary>
    public static float InverseLerp(float val, float areaStart, float areaEnd)
    {
        float valInAreaStart = val - areaStart;
        float areaSize = areaEnd - areaStart;
        return valInAreaStart / areaSize;
    }

    public class TimeAndPosition : System.IComparable<TimeAndPosition>
    {
        public float time;
        public Vector3 position;

        public TimeAndPosition(float time, Vector3 position)
        {
            this.time = time;
            this.position = position;
        }

        public int CompareTo(TimeAndPosition other)
        {
            return time.CompareTo(other.time);
        }
    }
}
