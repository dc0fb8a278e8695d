/*
 * Keeps a pooled row of measure markers placed along X. When the exercise definition changes or
 * the time-to-position mapping is recalculated, it resizes the pool to the number of beat indices
 * from the tempo track. It then puts each marker at the mapped position of its beat time. Both
 * steps stop quietly when the tempo track or its indices are null.
 */
using UnityEngine;

// Utilises GameObjectTimeGrid and PlaybackTimeTo3DPositionMapper.
// Moves a grid of quads on the X axis, according to their *measure* time positions.
public class Measure3DBoundaries : MonoBehaviour
{
	// Set by the Exercise3DEditor from pre-existing template level
	public GameObjectTimeGrid grid;
    public PlaybackTimeTo3DPositionMapper timeToPositionMapper;

    void Start () 
    {
        MessageBus.Subscribe(MessageBus.MessageType.ExerciseDefinitionChanged, ExerciseDataChanged);
        timeToPositionMapper.OnPositionsRecalculated += HandleOnPositionsRecalculated;
	}

    private void HandleOnPositionsRecalculated()
    {
        // The sender and parameter are unused, so nulls are passed.
        ExerciseDataChanged(null, null);
    }

    void OnDestroy()
    {
        timeToPositionMapper.OnPositionsRecalculated -= HandleOnPositionsRecalculated;
        MessageBus.Unsubscribe(MessageBus.MessageType.ExerciseDefinitionChanged, ExerciseDataChanged);
    }

    private void ExerciseDataChanged(Object sender, string param)
    {
        EnsureCorrectPoolSize();
        UpdateMeasurePositions();
    }

    private void EnsureCorrectPoolSize()
    {
        BeatTracker beatTracker = LanleTor.ExerciseAudioHost.GetTempoTrack();
        if (beatTracker == null)
        {
            return;
        }
        int[] denseMeasureIds = beatTracker.GetBeatIndices();
        if (denseMeasureIds == null)
        {
            return;
        }
        int measuresCount = denseMeasureIds.Length;
        // A zero count leaves the pool size unchanged; UpdateMeasurePositions then handles that
        // case.
        if (grid.PoolSize != measuresCount && measuresCount > 0)
        {
            grid.SetPoolSize(measuresCount);
        }
    }

    private void UpdateMeasurePositions()
    {
        BeatTracker beatTracker = LanleTor.ExerciseAudioHost.GetTempoTrack();
        if (beatTracker == null)
        {
            return;
        }
        int[] denseMeasureIds = beatTracker.GetBeatIndices();
        if (denseMeasureIds == null)
        {
            return;
        }
        int measuresCount = denseMeasureIds.Length;
        if (measuresCount == 0)
        {
            ComponentUtility.A(grid.pool, false);
            return;
        }
        // Takes its size from denseMeasureIds, so every id in it must index the array returned by
        // GetBeatTimes.
        float[] timePositions = new float[measuresCount];
        float[] denseMeasuresList = beatTracker.GetBeatTimes();
        for (int denseMeasureId = 0; denseMeasureId < measuresCount; denseMeasureId++)
        {
            // Two-step lookup: the dense id selects an entry in the beat-time array, and that time
            // is mapped to an X position in mapper units.
            timePositions[denseMeasureId] = timeToPositionMapper.GetPositionForPlaybackTime(denseMeasuresList[denseMeasureIds[denseMeasureId]]);
        }

        grid.SetGameObjectXPositions(timePositions, new Vector3(0.0f, 10.0f, 0.0f), Vector3.zero, new Vector3(0.1f, 20.0f, 1.0f));

        ComponentUtility.A(grid.pool, true);
    }
}
