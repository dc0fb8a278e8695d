/*
 * Tracks a playback time against a list of beat times in seconds and a second array of indices
 * into that list. SetTime finds the beat at or before a time with the increasing-array search, and
 * UpdateCurrentBeat turns that into a fractional beat number. The snap helpers scan the index
 * array linearly and report positions in the beat-times list.
 */
using UnityEngine;

public class BeatTracker
{
    public float CurrentBeat { get; private set; }

    /// <summary>
    /// Time last passed to SetTime; UpdateCurrentBeat measures progress from it.
    /// </summary>
    float adjPos;
    float[] beats;
    /// <summary>
    /// Holds indices into beats; FindNearestBeatIndex reads beats[startBeats[i]].
    /// </summary>
    int[] startBeats;

    int curPos = -1;

    #region Setters
    public void SetBeatTimes(float[] secondBeats)
    {
        beats = secondBeats;
        // Clears curPos so CurrentBeat reads 0 until SetTime is called again.
        Reset();
    }
    public float[] GetBeatTimes()
    {
        return beats;
    }
    public void SetBeatIndices(int[] starts)
    {
        startBeats = starts;
    }
    public int[] GetBeatIndices()
    {
        return startBeats;
    }
    #endregion

    #region Helpers
    void Reset()
    {
        curPos = -1;
    }
    public int GetPriorBeatIndex(int pos)
    {
        return SearchUtils.FindPriorElementIndexInIncreasingArray<int>(startBeats, pos);
    }
    /// <summary>
    /// Returns an index into beats, not into startBeats; -1 when either array is null or startBeats
    /// is empty, and on equal distances the earlier entry wins.
    /// </summary>
    public int FindNearestBeatIndex(float secondPos)
    {
        float minDist = float.MaxValue;
        int index = -1;
        
        if (startBeats != null && beats != null)
        {
            int size = startBeats.Length;
            for (int i = 0; i < size; ++i)
            {
                int beatIndex = startBeats[i];
                float dist = Mathf.Abs(beats[beatIndex] - secondPos);
                
                if (dist < minDist)
                {
                    minDist = dist;
                    index = beatIndex;
                }
            }
        }
        return index;
    }
    public float SnapToNearestBeat(float secondPos)
    {
        int index = FindNearestBeatIndex(secondPos);
        if (index >= 0)
        {
            return beats[index];
        }
        return secondPos;
    }

    public int FindBeatIndexAt(float secondPos)
    {
        // Maps a time to an index in beats, then to the position in startBeats of the prior index
        // value.
        int pos = SearchUtils.FindPriorElementIndexInIncreasingArray<float>(beats, secondPos);
        return GetPriorBeatIndex(pos);
    }
    #endregion

    // main/current class function
    public void SetTime(float secondPos)
    {
        curPos = SearchUtils.FindPriorElementIndexInIncreasingArray<float>(beats, secondPos);
        adjPos = secondPos;
    }
    public void UpdateCurrentBeat()
    {
        int adjacentIndex = curPos + 1;
        // Example: beats {0, 0.5, 1.0}, SetTime(0.75) gives curPos 1 and anim01 (0.75-0.5)/0.5 =
        // 0.5, so CurrentBeat is 1.5. A position before the first beat or at the last one yields
        // 0.
        if (curPos >= 0 && adjacentIndex < beats.Length)
        {
            float diff = beats[adjacentIndex] - beats[curPos];
            float anim01 = (adjPos - beats[curPos])/diff;
            
            CurrentBeat = curPos + anim01;
        }
        else
        {
            CurrentBeat = 0;
        }
    }
    public int GetCurrentIndex()
    {
        return curPos;
    }
}
