/*
 * On song load, builds one label per time section. Each label shows the section id and sits at the
 * mapped X of the start of the section's first measure, plus 0.2, at verticalPosition.
 */
using System.Collections.Generic;
using PhoneGuitarTab;
using UnityEngine;

// Utilises TextTimeGrid. Moves a lit of section labels along the X axis according
// to their time positions.
public class PartLabels : MonoBehaviour
{
    // Set by the Exercise3DEditor from pre-existing template level
    public TextTimeGrid labelGrid;
    public float verticalPosition = 1.5f;

    void Awake()
    {
        MainGameplayController.OnSongDataLoaded += HandleOnSongDataLoaded;
    }

    void OnDestroy()
    {
        MainGameplayController.OnSongDataLoaded -= HandleOnSongDataLoaded;
    }

    private void HandleOnSongDataLoaded(SongDefinition song)
    {
        List<TimeSection> timeSections = song.TimeSections;
        
        string[] labelTexts = new string[timeSections.Count];
        float[] labelTimes = new float[timeSections.Count];

        GuitarProFilePlayer player = MainGameplayController.GetGuitarProFilePlayer();
        PlaybackTimeTo3DPositionMapper mapper = TabBlocks.Instance.TimeToPositionMapper;
        for (int sectionId = 0; sectionId < timeSections.Count; sectionId++)
        {
            labelTexts[sectionId] = timeSections[sectionId].SectionId;
            // FirstMeasureIndex indexes the time grid's measure start times directly, so it must
            // be within that array.
            float sectionMeasurePlaybackTime = player.GpTimeGrid.MeasureStartTimes[timeSections[sectionId].FirstMeasureIndex];
            // The 0.2 is in position units, applied after mapping.
            labelTimes[sectionId] = mapper.GetPositionForPlaybackTime(sectionMeasurePlaybackTime) + 0.2f;
        }
        
        labelGrid.SetTexts(labelTexts, labelTimes, verticalPosition);
    }
}
