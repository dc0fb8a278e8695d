using System.Collections.Generic;
using PhoneGuitarTab;
using PhoneGuitarTab.Tablature;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

// Utilises TextTimeGrid. Moves a lit of lyrics on the X axis, according to their time positions.

public class Lyrics3D : MonoBehaviour
{
	// Set by the Exercise3DEditor from pre-existing template level
    public TextTimeGrid labelGrid;
    public Color upcomingTextColor;
    public Color passedTextColor;

    public LyricsLoader lyricsLoader;

    private int previousProcessedId = -1;

    void Start () 
    {
        lyricsLoader.OnLyricsChanged += HandleOnLyricsChanged;
	}

    void OnDestroy()
    {
        lyricsLoader.OnLyricsChanged -= HandleOnLyricsChanged;
    }

    /// <summary>
    /// Rebuilds label positions whenever the loaded lyrics change and resets the colour cache so
    /// the next Update repaints all labels.
    /// </summary>
    private void HandleOnLyricsChanged()
    {
        previousProcessedId = -1;
        List<string> lyricTexts = lyricsLoader.LyricTexts;
        // With no lyrics the grid is emptied; Update also returns early on an empty list.
        int lyricsCount = lyricTexts.Count;
        if (lyricsCount == 0)
        {
            labelGrid.ClearTexts();
            return;
        }

        List<float> lyricTimes = lyricsLoader.LyricTimes;

        PlaybackTimeTo3DPositionMapper mapper = TabBlocks.Instance.TimeToPositionMapper;
        List<float> lyricPositions = new List<float>();
        for (int labelId = 0; labelId < lyricsCount; labelId++)
        {
            lyricPositions.Add(mapper.GetPositionForPlaybackTime(lyricTimes[labelId]));
        }
        // Visibility depends on the lyrics mode, so the object is hidden here rather than in
        // Start.
        labelGrid.SetTexts(lyricTexts, lyricPositions, 0.7f);

        bool activeState = (GameSettings.LyricsMode == LyricsModeEnum.Scrolling);
        gameObject.SetActive(activeState);
    }

    void Update () 
    {
        List<float> lyricTimes = lyricsLoader.LyricTimes;
        int lyricTimesCount = lyricTimes.Count;

        if (lyricTimesCount == 0)
        {
            return;
        }

        ExerciseAudioTrack audioTrack = LanleTor.ExerciseAudioHost.GetExerciseAudioTrack();

        float playbackTime = audioTrack.GetEstimatedPositionSeconds();

        // find the upcoming label id
        int index = lyricTimes.BinarySearch(playbackTime);
        int nextLabelId = ~index; // complement
        if (index >= 0)
        {
            // An exact hit counts that label as already passed.
            nextLabelId = index + 1;
        }

        // the lyrics did not change
        if (previousProcessedId == nextLabelId)
        {
            return;
        }
        previousProcessedId = nextLabelId;

        // fade out the labels from the start to the current
        int labelId = 0;
        for (; labelId < nextLabelId; labelId++)
        {
            labelGrid.SetTextColor(labelId, passedTextColor);
        }

        // color the labels from the current to the end as upcoming
        for (; labelId < lyricTimesCount; labelId++)
        {
            labelGrid.SetTextColor(labelId, upcomingTextColor);
        }
    }
}
