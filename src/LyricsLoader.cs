/*
 * Rebuilds three parallel lists each time song data loads: lyric syllables, their playback times
 * in seconds, and the indices that start a phrase. OnLyricsChanged is then raised. It is also
 * raised with empty lists when the song has no Guitar Pro file, no lyrics, or a lyrics track
 * number out of range. Times come from walking the player's rolled-out measures and the beats of
 * the lyrics track. Each beat that has notes and whose first note is not tied takes the next
 * syllable, timed at the measure start plus the durations of the earlier beats in that measure.
 * Static helpers split raw lyric text into syllables, group syllables into phrases, and join
 * phrases back into strings.
 */
using System.Collections.Generic;
using System.Text;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

public class LyricsLoader : MonoBehaviour
{
    // A list of lyric texts that should be positioned in the times as given by LyricTimes list
    public List<string> LyricTexts { get; private set; }

    // A list of lyric times that correspond to each lyric text in LyricTexts list
    public List<float> LyricTimes { get; private set; }

    // Contains indices of the lyrics that begin a new phrase
    public List<int> LyricPhraseStartIds { get; private set; }
    
    public delegate void LyricsLoaderCallback();
    public event LyricsLoaderCallback OnLyricsChanged;

    void Awake()
    {
        LyricTexts = new List<string>();
        LyricTimes = new List<float>();
        LyricPhraseStartIds = new List<int>();

        // Subscribing in Awake, after the lists exist, means a load event can never see null
        // lists; OnDestroy removes the handler.
        MainGameplayController.OnSongDataLoaded += HandleOnSongDataLoaded;
    }

    void OnDestroy()
    {
        MainGameplayController.OnSongDataLoaded -= HandleOnSongDataLoaded;
    }

    private void NotifyLyricsChange()
    {
        if (OnLyricsChanged != null)
        {
            OnLyricsChanged();
        }
    }

    private void HandleOnSongDataLoaded(SongDefinition song)
    {
        // LyricTexts and LyricTimes are cleared in place, whereas LyricPhraseStartIds is replaced
        // by a new list near the end of this method.
        LyricTexts.Clear();
        LyricTimes.Clear();
        LyricPhraseStartIds.Clear();

        GuitarProSong guitarProFile = song.GuitarProFile;
        if (guitarProFile == null)
        {
            NotifyLyricsChange();
            return;
        }
        var vocals = guitarProFile.Header.Lyrics;
        if (vocals == null)
        {
            NotifyLyricsChange();
            return;
        }

        GuitarProFilePlayer player = MainGameplayController.GetGuitarProFilePlayer();
        int rolledOutMeasuresCount = player.GpTimeGrid.RolledOutMeasureIds.Length;
        int trackCount = guitarProFile.Body.Tracks.Length;
        MeasureTrack[] measureTrackPairs = guitarProFile.Body.MeasureTrackPairs;

        int trackId = vocals.TrackNumber - 1; // because the track number is accessible through the GUI via index-based combobox sttringing
        // The adjusted track id must index Body.Tracks; otherwise listeners are notified with the
        // lists left empty.
        if (trackId < 0 || trackId >= trackCount)
        {
            NotifyLyricsChange();
            return;
        }

        // Only the first lyrics line is read.
        string lyricsStr = vocals.Lines[0];
        string[] lyricsSplit = SplitGuitarProLyrics(lyricsStr);

        Debug.Log("Reading lyrics from track " + guitarProFile.Body.Tracks[trackId].Name);

        float currentTempo = GuitarProHelpers.D(guitarProFile.Header.AdditionalInfo.Tempo); // fallback tempo

        List<float> temposInMeasure = new List<float>();

        int lyricId = 0;
        for (int rolledMeasureId = 0; rolledMeasureId < rolledOutMeasuresCount; rolledMeasureId++)
        {
            int measureId = player.GpTimeGrid.RolledOutMeasureIds[rolledMeasureId];
            // Measure-track pairs are stored measure-major: with 3 tracks, measure 2 and track 1
            // give index 3 * 2 + 1 = 7.
            int measureTrackPairId = trackCount * measureId + trackId;

            GuitarProHelpers.J(measureId, guitarProFile.Body, temposInMeasure);

            if (temposInMeasure.Count > 0)
            {
                // 60 divided by the value converts a per-minute rate into seconds per unit, e.g.
                // 120 gives 0.5. When a measure supplies no value, the previous measure's value
                // carries over.
                currentTempo = 60.0f / temposInMeasure[0];
            }

            MeasureTrack measureTrackPair = measureTrackPairs[measureTrackPairId];
            List<GuitarProBeat> measureBeats = measureTrackPair.Beats;
            int beatCount = measureBeats.Count;

            // Time within the measure restarts at 0 and is added to that measure's start time from
            // the time grid.
            float accumulatedTime = 0.0f;
            for (int beatId = 0; beatId < beatCount; beatId++)
            {
                GuitarProBeat beat = measureBeats[beatId];

                // Beats with no notes, or whose first note is tied, consume no syllable but still
                // advance the time below.
                if (beat.Notes != null && beat.Notes.Length > 0 && !beat.Notes[0].IsTieNote)
                {
                    // Syllables beyond the number of qualifying beats are dropped; beats beyond
                    // the syllables get no lyric.
                    if (lyricId < lyricsSplit.Length)
                    {
                        LyricTexts.Add(lyricsSplit[lyricId]);
                        LyricTimes.Add(accumulatedTime + player.GpTimeGrid.MeasureStartTimes[rolledMeasureId]);
                        lyricId++;
                    }
                }

                accumulatedTime += GuitarProHelpers.GetBeatDuration(beat) * currentTempo;
            }
        }

        LyricPhraseStartIds = FindPhraseStartIndices(LyricTimes, LyricTexts);
        NotifyLyricsChange();
    }

    /// <summary>
    /// Index 0 always starts a phrase when there is any lyric. Lyric i starts a new phrase unless
    /// lyric i-1 ends with a hyphen. It also needs one of these: more than 4 s since the phrase
    /// start, more than 2 s since lyric i-1, or lyric i-1 ending with a comma and more than 1 s
    /// since the phrase start. For times 0, 0.5 and 3.0 with no punctuation, the third lyric starts
    /// a phrase because 2.5 &gt; 2. lyricsSplit must be at least as long as lyricTimes.
    /// </summary>
    public static List<int> FindPhraseStartIndices(IList<float> lyricTimes, IList<string> lyricsSplit)
    {
        List<int> phraseStartIndices = new List<int>();
        int count = lyricTimes.Count;

        if (count == 0)
        {
            return phraseStartIndices;
        }

        phraseStartIndices.Add(0);
        float phraseStartTime = lyricTimes[0];

        for (int i = 1; i < count; i++)
        {
            // The punctuation of the previous lyric decides whether this one begins a phrase; the
            // " -" suffixes added by SplitGuitarProLyrics are what this check sees.
            string lyricStr = lyricsSplit[i - 1].Trim();
            bool isContinuationBySyllable = lyricStr.EndsWith("-");
            if (isContinuationBySyllable)
            {
                continue;
            }

            bool isSentenceStart = lyricStr.EndsWith(","); // commas always start a completely new sentence
            float timeBetweenVocals = lyricTimes[i] - phraseStartTime;
            bool hasInnerPhraseSilence0 = timeBetweenVocals > 4.0f; // seconds
            bool hasInnerPhraseSilence1 = timeBetweenVocals > 1.0f && isSentenceStart; // seconds
            float timeFromPreviousVocal = lyricTimes[i] - lyricTimes[i - 1];
            bool hasInnerPhraseSilence2 = timeFromPreviousVocal > 2.0f; // seconds
            if (hasInnerPhraseSilence1 || hasInnerPhraseSilence2 || hasInnerPhraseSilence0)
            {
                phraseStartIndices.Add(i);
                phraseStartTime = lyricTimes[i];
            }
        }

        return phraseStartIndices;
    }

    /// <summary>
    /// Phrase k covers lyrics from start index k up to, but not including, start index k+1; the
    /// last phrase runs to the end of lyricsSplit. Every lyric is followed by a space, so each
    /// phrase text ends in a space and split syllables keep their " -". No start indices give an
    /// empty list.
    /// </summary>
    public static List<string> GetPhraseTexts(IList<int> phraseStartIndices, IList<string> lyricsSplit)
    {
        List<string> phraseTexts = new List<string>();
        int lyricCount = lyricsSplit.Count;
        int phraseCount = phraseStartIndices.Count;

        for (int phraseId = 1; phraseId <= phraseCount; phraseId++)
        {
            int startLyricIndex = phraseStartIndices[phraseId - 1];
            int endLyricIndex = lyricCount;
            if (phraseId < phraseCount)
            {
                endLyricIndex = phraseStartIndices[phraseId];
            }

            StringBuilder phraseTextBuilder = new StringBuilder();
            for (int lyricIndex = startLyricIndex; lyricIndex < endLyricIndex; lyricIndex++)
            {
                phraseTextBuilder.Append(lyricsSplit[lyricIndex]);
                phraseTextBuilder.Append(' ');
            }

            phraseTexts.Add(phraseTextBuilder.ToString());
        }

        return phraseTexts;
    }

    /// <summary>
    /// Splits on spaces and newlines, then on hyphens, dropping empty pieces. Every piece of a word
    /// except its last gets " -" appended, so "hel-lo world" becomes "hel -", "lo", "world".
    /// </summary>
    public static string[] SplitGuitarProLyrics(string lyricsStr)
    {
        string[] lyricsSplit = lyricsStr.Split(new[] { ' ', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

        List<string> splittedAgainVerses = new List<string>();

        char[] charactersSplitOn = new[] { '-' };

        for (int trackVerseId = 0; trackVerseId < lyricsSplit.Length; trackVerseId++)
        {
            string verse = lyricsSplit[trackVerseId];
            string[] verseSplit = verse.Split(charactersSplitOn, System.StringSplitOptions.RemoveEmptyEntries);
            int verseLength = verseSplit.Length;
            for (int verseSyllableId = 0; verseSyllableId < verseLength; verseSyllableId++)
            {
                string verseSyllable = verseSplit[verseSyllableId];
                if (verseSyllableId < verseLength - 1)
                {
                    verseSyllable += " -";
                }
                splittedAgainVerses.Add(verseSyllable);
            }
        }
        lyricsSplit = splittedAgainVerses.ToArray();
        
        return lyricsSplit;
    }
}
