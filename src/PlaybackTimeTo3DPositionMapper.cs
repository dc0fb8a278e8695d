/*
 * Maps playback time to position with a piecewise linear function stored in three parallel arrays.
 * Grid point k applies from playbackTimes[k] to the next grid point with slope speeds[k], and
 * positions[k] is the position at its start. The builders make either one linear segment or many
 * segments derived from note durations, and every builder ends by raising OnPositionsRecalculated.
 * Listeners such as measure markers and labels then re-query GetPositionForPlaybackTime.
 */
using UnityEngine;

/// <summary>
/// This class could use some improvements. It currently represents a linear semi-floating
/// function, going I->R, time -> spatial position. Values where the slope of the function 
/// changes are called "gridpoints" - the slope is up to a gridpoint before that point, 
/// and from that point - the slope changes.
/// </summary>
public class PlaybackTimeTo3DPositionMapper : MonoBehaviour
{
	/// <summary>
	/// Must be increasing, because lookups search it as an increasing array.
	/// </summary>
	public float[] playbackTimes;
	public float[] positions;
	public float[] speeds; // matters only until the next grid point

    public delegate void Callback();
    public event Callback OnPositionsRecalculated;

    void Awake()
    {
        CreateDefaultLinearMapping(6.0f);
    }

    public void CreateDefaultLinearMapping(float speed)
    {
        CreateGridPoints(1);

        // Starting at -100 s means position = time * speed along the whole line. At speed 6,
        // positions[0] is -600, so time 0 maps to 0 and time 2 maps to 12.
        playbackTimes[0] = -100.0f;
        positions[0] = playbackTimes[0] * speed;
        speeds[0] = speed;

        if (OnPositionsRecalculated != null)
        {
            OnPositionsRecalculated();
        }
    }

    private void CreateGridPoints(int measuresCountPlusOne)
    {
        playbackTimes = new float[measuresCountPlusOne];
        positions = new float[measuresCountPlusOne];
        speeds = new float[measuresCountPlusOne];
    }

    /// <summary>
    /// Modifies the map so that the speed of the upcoming notes follows their timings:
    /// the speed is calculated inversely to the note durations, and never falls below
    /// a minimum speed. When no note is faster than the default speed, a single linear
    /// mapping is used; otherwise one grid point is created per measure.
    /// </summary>
    /// <param name="data">Live ExerciseSong.</param>
    public void CreateMappingFromExerciseSong(ExerciseSong data)
    {
        // No notes: fall back to a single line at speed 6.
        int exerciseEventsCount = data.GetTotalNotes();
        if (exerciseEventsCount <= 0)
        {
            CreateDefaultLinearMapping(6.0f);
            return;
        }

        float minSpeed = 3.5f; // units per second
        float fastestSpeed = 6.5f; // units per second

        BeatTracker measuresData = data.GetPlaybackTracker();
        int[] denseMeasureIds = measuresData.GetBeatIndices();
        float[] eventTimesForDenseIds = measuresData.GetBeatTimes();
        int denseEventsCount = denseMeasureIds.Length;

        float[] denseEventTimes = new float[denseEventsCount];
        // Beat indices are turned into their times; the search below expects these times to be
        // increasing.
        for (int dei = 0; dei < denseEventsCount; dei++)
        {
            denseEventTimes[dei] = eventTimesForDenseIds[denseMeasureIds[dei]];
        }

        float[] denseEventDeltaTimes = new float[denseEventsCount];
        for (int dei = 0; dei < denseEventsCount; dei++)
        {
            // -1 marks measures that no note lands in; they are skipped later.
            denseEventDeltaTimes[dei] = -1.0f;
        }

        float maximalEventSpeed = minSpeed;

        for (int eid = 0; eid < exerciseEventsCount; eid++)
        {
            // Speed is the inverse of the note duration, floored at 3.5: a 0.1 s note gives 10,
            // and a 0.5 s note gives 2, raised to 3.5.
            float currentEventSpeed = 1.0f / data.GetNoteDuration(eid);
            if (currentEventSpeed < minSpeed)
            {
                currentEventSpeed = minSpeed;
            }

            float currentMeasureTime = data.GetTargetTime(eid);

            int leftEventId = 0;
            int rightEventId;

            SearchUtils.FindPriorAndNextElementsInIncreasingArray(denseEventTimes, currentMeasureTime, out leftEventId, out rightEventId);

            // Each measure keeps the highest speed among the notes that land on it.
            if (leftEventId >= 0 && currentEventSpeed > denseEventDeltaTimes[leftEventId])
            {
                denseEventDeltaTimes[leftEventId] = currentEventSpeed;

                if (currentEventSpeed > fastestSpeed)
                {
                    // Speeds above 6.5 are compressed to 30% of the excess: 10 becomes 0.3 * 3.5 +
                    // 6.5 = 7.55.
                    denseEventDeltaTimes[leftEventId] = 0.300f * (currentEventSpeed - fastestSpeed) + fastestSpeed;
                }
            }

            if (currentEventSpeed > maximalEventSpeed)
            {
                maximalEventSpeed = currentEventSpeed;
            }
        }

        // If no note exceeds 6.5, one line at the highest note speed is used; all 0.25 s notes
        // give speed 4.
        if (maximalEventSpeed <= fastestSpeed)
        {
            CreateDefaultLinearMapping(maximalEventSpeed);
            return;
        }

        System.Collections.Generic.List<float> newSpeedBorders = new System.Collections.Generic.List<float>();
        System.Collections.Generic.List<float> newSpeedSpaces = new System.Collections.Generic.List<float>();

        // Starting at 1 guarantees that the first measure with a speed differs by at least 0.1,
        // since all speeds here are at least 6.5, so it always adds a border.
        float previousSpeed = 1.0f;

        for (int dei = 0; dei < denseEventsCount; dei++)
        {
            if (denseEventDeltaTimes[dei] < 0.0f)
            {
                continue;
            }

            if (denseEventDeltaTimes[dei] < fastestSpeed)
            {
                // Slower measures run at 6.5, so this path never goes below fastestSpeed.
                denseEventDeltaTimes[dei] = fastestSpeed;
            }

            float diff = Mathf.Abs(previousSpeed - denseEventDeltaTimes[dei]);
            // Changes under 0.1 add no grid point, so that measure inherits the previous speed.
            if (diff < 0.100f)
            {
                continue;
            }

            if (denseEventDeltaTimes[dei] > fastestSpeed)
            {
                newSpeedBorders.Add(denseEventTimes[dei]);
                newSpeedSpaces.Add(denseEventDeltaTimes[dei]);

                previousSpeed = denseEventDeltaTimes[dei];
            }
            else
            {
                newSpeedBorders.Add(denseEventTimes[dei]);
                newSpeedSpaces.Add(fastestSpeed);
                previousSpeed = fastestSpeed;
            }
        }

        if (newSpeedBorders.Count == 0)
        {
            // Reached when no measure received a note speed.
            CreateDefaultLinearMapping(fastestSpeed);
            return;
        }

        // The first border is moved to -100 so that its speed also covers all earlier times.
        newSpeedBorders[0] = -100.0f;

        playbackTimes = newSpeedBorders.ToArray();
        speeds = newSpeedSpaces.ToArray();
        positions = new float[speeds.Length];
        positions[0] = playbackTimes[0] * speeds[0];

        RecalculatePositions();
    }

    /// <summary>
    /// Modifies the map so that the speed of the upcoming notes follows their timings:
    /// it calculates the speed of notes, inversely to their durations. As with
    /// CreateMappingFromExerciseSong(), only, one point per note instead of one point per measure.
    /// </summary>
    /// <param name="data">Live ExerciseSong.</param>
    public void CreateMappingFromExerciseSongPerNote(ExerciseSong data)
    {
        int exerciseEventsCount = data.GetTotalNotes();
        if (exerciseEventsCount <= 0)
        {
            CreateDefaultLinearMapping(6.0f);
            return;
        }

        // One extra slot for the lead-in point at -100 s.
        CreateGridPoints(exerciseEventsCount + 1);

        int nextGridPointId = 0;

        playbackTimes[nextGridPointId] = -100.0f;
        positions[nextGridPointId] = playbackTimes[0] * 6.0f;
        speeds[nextGridPointId] = 6.0f;
        nextGridPointId++;

        float minSpeed = 5.0f;
        float maxSpeed = 15.0f;

        for (int eventId = 0; eventId < exerciseEventsCount; eventId++)
        {
            float eventVelocity = 1.0f / data.GetNoteDuration(eventId);
            // Clamped to 5 to 15: a 0.05 s note gives 20, which becomes 15.
            speeds[nextGridPointId] = Mathf.Clamp(eventVelocity, minSpeed, maxSpeed);
            // Grid times must increase with eventId for the lookup search to work.
            playbackTimes[nextGridPointId] = data.GetTargetTime(eventId);
            nextGridPointId++;
        }

        // The lead-in takes the first note's speed, but positions[0] was already computed with 6,
        // so a first speed of 10 maps time 0 to -600 + 100 * 10 = 400.
        speeds[0] = speeds[1];

        RecalculatePositions();
    }

    private void RecalculatePositions()
    {
        for (int gridPointId = 1; gridPointId < positions.Length; gridPointId++)
        {
            // Integrates the segments: from -600 at -100 s, speed 6 up to 2 s gives -600 + 102 * 6
            // = 12.
            positions[gridPointId] = positions[gridPointId - 1] + (playbackTimes[gridPointId] - playbackTimes[gridPointId - 1]) * speeds[gridPointId - 1];
        }

        if (OnPositionsRecalculated != null)
        {
            OnPositionsRecalculated();
        }
    }

    /// <summary>
    /// Picks a single speed from note durations. The shortest duration is clamped to 0.125-0.45 s,
    /// and the speed lerps from 7 down to 4.8 across that range. The start value is 8 when more
    /// than 20% of notes last 0.15 s or less. A shortest note of 0.2875 s gives a lerp factor of
    /// 0.5 and a speed of 5.9; no notes give a factor of 1 and a speed of 4.8.
    /// </summary>
    public void CreateMappingFromExerciseSongDefault(ExerciseSong data)
    {
        int exerciseEventsCount = data.GetTotalNotes();
        float maxAttackDeltaTime = 0.45f;
        float minimalDeltaTime = maxAttackDeltaTime;
        float numberOfFoundEvents = 0.0f;

        for (int eventId = 0; eventId < exerciseEventsCount; eventId++)
        {
            float currentEventDuration = data.GetNoteDuration( eventId);

            if (currentEventDuration <= 0.15f)
            {
                numberOfFoundEvents += 1;
            }
            if (currentEventDuration < minimalDeltaTime)
            {
                minimalDeltaTime = currentEventDuration;
            }
        }

        float lowSpeed = 0.125f;
        minimalDeltaTime = Mathf.Clamp(minimalDeltaTime, lowSpeed, maxAttackDeltaTime);

        float defaultAttackDeltaTime = 7.00f;

        float ratio = 0.0f;

        if (exerciseEventsCount > 0)
        {
            ratio = numberOfFoundEvents / exerciseEventsCount;
        }

        if (ratio > 0.2f)
        {
            defaultAttackDeltaTime = 8.00f;
        }

        float deltaTimeLerped = Mathf.Lerp(defaultAttackDeltaTime, 4.8f, (minimalDeltaTime - lowSpeed) / (maxAttackDeltaTime - lowSpeed));

        CreateDefaultLinearMapping(deltaTimeLerped);
    }

    /// <summary>
    /// Uses the segment at or before the time. Times before the first grid point reuse segment 0,
    /// and times after the last reuse the last segment, extending its line.
    /// </summary>
    public float GetPositionForPlaybackTime(float playbackTime)
    {
        int leftIndex = -1;
        int rightIndex = -1;
        SearchUtils.FindPriorAndNextElementsInIncreasingArray(
            playbackTimes,
            playbackTime,
            out leftIndex,
            out rightIndex);

        if (leftIndex < 0)
        {
            leftIndex = 0;
        }

        return positions[leftIndex] + (playbackTime - playbackTimes[leftIndex]) * speeds[leftIndex];
    }
}
