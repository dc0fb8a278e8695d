/*
 * Generates, rearranges and analyses guitar tracks. GenerateChords turns a key into a rising run
 * of scale notes inside a MIDI range and places each note on the fretboard with FindFretPositions.
 * ShufflePhraseTracks swaps whole phrases between track 0 and a random track, changing the song in
 * place. BuildPhrasePatterns reduces one track to a list of beat patterns plus the sequence of
 * pattern ids, which PlayRandomWalk consumes to log a random walk over the observed id
 * transitions. Beat equality throughout comes from BeatsEqual and PatternsEqual.
 */
using UnityEngine;
using System.Collections.Generic;
using PhoneGuitarTab.Tablature.GuitarPro;

/// <summary>
/// This class contains utility methods for 
/// random changes and generations of songs.
/// </summary>
public class ChordSequencer
{
  private struct IdTransition
  {
    public int toId;
    public float frequency;
  }

  /// <summary>
  /// Creates a track of single notes walking up the scale of the given key.
  /// A negative key selects the natural minor scale.
  /// </summary>
  public static Track GenerateChords(int key, int chordCount, int bpm, int lowestMidiNote, int highestMidiNote,
    int fretStart = 0, int fretEndIncluded = 4)
  {
    int[] scale = ScaleUtility.MajorScale;

    if (key < 0)
    {
      scale = ScaleUtility.NaturalMinorScale;
      key = -key;
    }

    Track track = new Track();
    track.Bpm = bpm;

    int scaleLength = scale.Length;
    int[] pitchClasses = new int[scaleLength];

    for (int i = 0; i < scaleLength; ++i)
    {
      // Wraps each scale degree into a pitch class from 0 to 11, e.g. degree 11 in key 2 gives 1;
      // the sort that follows makes each octave pass ascend.
      pitchClasses[i] = (scale[i] + key) % 12;
    }

    System.Array.Sort(pitchClasses);

    // Rounds down to a multiple of 12 at or below the lower bound, e.g. 40 gives 36, so the first
    // pass can produce notes below the range, which the check below skips.
    int octaveBase = lowestMidiNote / 12 * 12;
    List<int> midiNotes = new List<int>();
    bool searching = true;

    while (searching)
    {
      for (int i = 0; i < scaleLength; ++i)
      {
        int midiNote = pitchClasses[i] + octaveBase;

        // The loop ends at the first pitch above highestMidiNote, so midiNotes ends up holding
        // every scale note in the inclusive range in ascending order.
        if (midiNote > highestMidiNote)
        {
          searching = false;
          break;
        }

        if (midiNote >= lowestMidiNote)
        {
          midiNotes.Add(midiNote);
          Debug.Log("Possible midi note " + midiNote);
        }
      }

      octaveBase += 12;
    }

    int beatLength = (int)track.BeatLength;
    int time = 0;
    int noteIndex = 0;

    for (int chordId = 0; chordId < chordCount; ++chordId)
    {
      ChordEvent chord = new ChordEvent();
      chord.time = time;
      chord.duration = beatLength;
      // Time advances before placement, so a note with no fret position in range leaves a silent
      // gap of one beat instead of shifting later notes.
      time += chord.duration;

      int midiNote = midiNotes[noteIndex];
      noteIndex++;

      // Restarts the run from the lowest note once the range is used up, so chordCount may exceed
      // the number of scale notes.
      if (noteIndex >= midiNotes.Count)
      {
        noteIndex -= midiNotes.Count;
      }

      Debug.Log("Got midi note " + midiNote);

      List<FretAndString> positions = FindFretPositions(midiNote, track.OpenStringMidiNotes, fretStart, fretEndIncluded);

      if (positions.Count > 0)
      {
        // Takes the first match, which is the lowest string index that can play the note.
        FretAndString position = positions[0];
        chord.frets[position.stringId] = position.fret;
        track.AddEvent(chord, false);
      }
    }

    track.Rebuild();
    return track;
  }

  public struct FretAndString
  {
    public sbyte fret;
    public sbyte stringId;

    public FretAndString(sbyte fret, sbyte stringId)
    {
      this.fret = fret;
      this.stringId = stringId;
    }
  }

  public static List<FretAndString> FindFretPositions(int midiNote,
    sbyte[] openStringMidiNotes, int fretStart = 0, int fretEndIncluded = 24)
  {
    List<FretAndString> possibleFretsForMidiNote = new List<FretAndString>();

    // Each index of openStringMidiNotes stands for a string, and the fret is the distance from its
    // open note, kept only within fretStart..fretEndIncluded; e.g. open note 40 and note 45 give
    // fret 5.
    for (int fretId = 0; fretId < openStringMidiNotes.Length; ++fretId)
    {
      int x = openStringMidiNotes[fretId];

      int min = x + fretStart;
      int max = x + fretEndIncluded;

      if (min <= midiNote && midiNote <= max)
      {
        possibleFretsForMidiNote.Add(
          new FretAndString(
            (sbyte)(midiNote - x), (sbyte)fretId));
      }
    }

    return possibleFretsForMidiNote;
  }

  public static GuitarProSong ShufflePhraseTracks(GuitarProSong sourceSong)
  {
    List<TimeSection> songPhrases = TimeSection.BuildSections(sourceSong);
    int tracks = sourceSong.Body.Tracks.Length;
    Debug.Log("Number of phrases = " + songPhrases.Count + ", number of tracks = " + tracks);

    MeasureTrack[] mtps = sourceSong.Body.MeasureTrackPairs;

    for (int phrase = 0; phrase < songPhrases.Count; ++phrase)
    {
      // Track 0 is always one side of the swap, so drawing 0 leaves the phrase unchanged.
      int trackId = Random.Range(0, tracks);

      TimeSection ph = songPhrases[phrase];
      Debug.Log("Phrase " + ph.SectionId + ", measures " + ph.FirstMeasureIndex +
        "-" + ph.LastMeasureIndex + ", random track id = " + trackId);

      if (trackId == 0)
      {
        continue;
      }

      for (int measure = ph.FirstMeasureIndex; measure <= ph.LastMeasureIndex; ++measure)
      {
        // MeasureTrackPairs is measure-major: the pair for measure m and track t sits at m *
        // tracks + t. Swapping the beat lists modifies sourceSong itself, which is then returned.
        int measureTrackBase = tracks * measure;
        int idTo = measureTrackBase + trackId;

        List<GuitarProBeat> tmpBeats = mtps[measureTrackBase].Beats;
        mtps[measureTrackBase].Beats = mtps[idTo].Beats;
        mtps[idTo].Beats = tmpBeats;
      }
    }

    return sourceSong;
  }

  public static List<List<GuitarProBeat>> BuildPhrasePatterns(
    GuitarProSong sourceSong,
    int sourceTrackId,
    out List<int> randomTransition)
  {
    /* Collects all beats of the given track in measure order,
     * then describes them as a sequence of repeated beat patterns.
     */
    int totalTrackCount = sourceSong.Body.Tracks.Length;
    int totalMeasureColumns = sourceSong.Body.Measures.Length;

    List<GuitarProBeat> beatsAccumulation = new List<GuitarProBeat>();
    MeasureTrack[] measureTrackPairs = sourceSong.Body.MeasureTrackPairs;

    for (int horizontalMeasureId = 0; horizontalMeasureId < totalMeasureColumns; ++horizontalMeasureId)
    {
      // Same measure-major indexing as in ShufflePhraseTracks; each measure is read once, in
      // stored order.
      MeasureTrack mt = measureTrackPairs[horizontalMeasureId * totalTrackCount + sourceTrackId];

      for (int beatId = 0; beatId < mt.Beats.Count; ++beatId)
      {
        beatsAccumulation.Add(mt.Beats[beatId]);
      }
    }

    // Now we have a complete set of all beats on the one track
    // Let's describe all unique beat sequences.
    //
    // Step 1: Create entries to all possible unit beats
    List<List<GuitarProBeat>> idExamples = new List<List<GuitarProBeat>>();

    // Patterns are compared by content through BeatsEqual, so after this loop each distinct single
    // beat has exactly one entry. This guarantees that the length-1 search below always finds a
    // match and that eb2 always advances.
    for (int xxx = 0; xxx < beatsAccumulation.Count; ++xxx)
    {
      List<GuitarProBeat> beatPlusOne = new List<GuitarProBeat>();
      beatPlusOne.Add(beatsAccumulation[xxx]);

      int id = FindPattern(idExamples, beatPlusOne);

      if (id == -1)
      {
        // This beat has no entry yet, create an entry for it
        idExamples.Add(beatPlusOne);
      }
    }

    randomTransition = new List<int>();

    int eb2 = 0;

    while (eb2 < beatsAccumulation.Count)
    {
      // Greedy longest match: tries the longest known pattern first and shortens it until one
      // matches at eb2. For beats A B A B A, the singles get ids 0 and 1, the matches give ids 0,
      // 1, 2 ([A,B]) and 0, and [A,B], [B,A] and [A,B,A] are added along the way.
      int phraseRangeLength = GetMaxPatternLength(idExamples);
      int transitionId = -1;

      for (; phraseRangeLength >= 1; --phraseRangeLength)
      {
        if (eb2 + phraseRangeLength <= beatsAccumulation.Count)
        {
          List<GuitarProBeat> testSubPhrase = beatsAccumulation.GetRange(eb2, phraseRangeLength);

          transitionId = FindPattern(idExamples, testSubPhrase);
        }

        if (transitionId != -1)
        {
          break;
        }
      }

      randomTransition.Add(transitionId);

      // Registers the matched segment extended by one beat as a new candidate, so repeated
      // material can later be matched in longer pieces; nothing is added when the extension would
      // run past the last beat.
      if (eb2 + phraseRangeLength + 1 <= beatsAccumulation.Count)
      {
        List<GuitarProBeat> repeatThisSegmentToUnitCompletion = beatsAccumulation.GetRange(
          eb2, phraseRangeLength + 1);

        idExamples.Add(repeatThisSegmentToUnitCompletion);
      }

      eb2 += phraseRangeLength;
    }

    return idExamples;
  }

  public static void PlayRandomWalk(
    List<List<GuitarProBeat>> beatsAccumulation,
    List<int> paths)
  {
    Dictionary<int, Dictionary<int, float>> transitions = new Dictionary<int, Dictionary<int, float>>();
    Dictionary<int, int> transitionFrequency = new Dictionary<int, int>();

    for (int i = 0; i < paths.Count; ++i)
    {
      int fromId = paths[i];

      if (!transitionFrequency.ContainsKey(fromId))
      {
        transitionFrequency[fromId] = 1;
      }
      else
      {
        transitionFrequency[fromId] += 1;
      }
    }

    // Counts each adjacent pair of ids as a from-to transition; the final id gets no successor
    // entry unless it also occurs earlier.
    for (int beatId = 0; beatId < paths.Count - 1; ++beatId)
    {
      int fromId = paths[beatId];
      int toId = paths[beatId + 1];

      if (!transitions.ContainsKey(fromId))
      {
        transitions[fromId] = new Dictionary<int, float>();
      }

      Dictionary<int, float> transitionFromEntry = transitions[fromId];

      if (transitionFromEntry.ContainsKey(toId))
      {
        transitionFromEntry[toId] += 1;
      }
      else
      {
        transitionFromEntry[toId] = 1;
      }

      List<GuitarProBeat> beatExample = beatsAccumulation[fromId];

      int frames = beatExample.Count;

      Debug.Log("Pattern of length = " + frames);

      for (int i = 0; i < frames; ++i)
      {
        Debug.Log(DescribeBeat(beatExample[i]));
      }
    }

    // paths must not be empty; the walk starts at its first id and logs at most 100 patterns.
    int itsFirstPhrase = paths[0];

    Debug.Log("RANDOMIZED Pattern");

    for (int iter = 0; iter < 100; ++iter)
    {
      List<GuitarProBeat> beatExample = beatsAccumulation[itsFirstPhrase];
      int frames = beatExample.Count;

      Debug.Log("Pattern of length = " + frames);

      for (int i = 0; i < frames; ++i)
      {
        Debug.Log(DescribeBeat(beatExample[i]));
      }

      // Each next id is chosen uniformly among the observed successors, ignoring the counts. An id
      // seen only as the last entry has no successors, and the walk ends there.
      Dictionary<int, float> ts;

      if (!transitions.TryGetValue(itsFirstPhrase, out ts))
      {
        break;
      }

      int randomStep = Random.Range(0, ts.Count);
      int[] keys = new int[ts.Count];
      // The keys are copied into an array so that the random index can address them.
      ts.Keys.CopyTo(keys, 0);
      int nextId = keys[randomStep];

      Debug.Log("id " + itsFirstPhrase + " can lead to " + ts.Count + 
        " possible ids, selected " + nextId);

      itsFirstPhrase = nextId;
    }

    Debug.Log(transitions.Count);
  }

  /// <summary>
  /// Returns a text description of what note values
  /// a beat have.
  /// </summary>
  public static string DescribeBeat(GuitarProBeat beat)
  {
    System.Text.StringBuilder sb = new System.Text.StringBuilder();

    // A two-note beat with a tied 3 and a plain 5 ends in "Notes (2): Frets: 3 T 5 ". A rest takes
    // precedence over the empty flag, and tempo changes are reported only for beats with notes.
    sb.Append("Duration = " + beat.Duration);

    if (beat.DottedNotes)
    {
      sb.Append(" (dotted)");
    }

    if (beat.NTuplet != 0)
    {
      sb.Append(" N-tuplet = " + beat.NTuplet);
    }

    if (beat.RestBit)
    {
      sb.Append(" Rest");
    }
    else if (beat.EmptyBit)
    {
      sb.Append(" Empty");
    }
    else
    {
      int c = beat.Notes.Length;

      sb.Append(" Notes (" + c + "): ");
      sb.Append("Frets: ");

      for (int i = 0; i < c; ++i)
      {
        GuitarProNote2 n = beat.Notes[i];
        sb.Append(n.FretNumber);

        if (n.IsTieNote)
        {
          sb.Append(" T");
        }

        if (n.IsDeadNote)
        {
          sb.Append(" D");
        }

        if (n.IsGhostNote)
        {
          sb.Append(" G");
        }

        sb.Append(' ');
      }

      if ((beat.MixTableChange != null) && (beat.MixTableChange.Tempo != null))
      {
        sb.Append("Tempo change = " + beat.MixTableChange.Tempo.NewValue);
      }
    }

    return sb.ToString();
  }

  private static int GetMaxPatternLength(List<List<GuitarProBeat>> patterns)
  {
    // An empty list yields 0.
    int maxLength = 0;

    for (int i = 0; i < patterns.Count; ++i)
    {
      if (patterns[i].Count > maxLength)
      {
        maxLength = patterns[i].Count;
      }
    }

    return maxLength;
  }

  private static int FindPattern(List<List<GuitarProBeat>> patterns, List<GuitarProBeat> pattern)
  {
    // The returned index is the pattern's id; -1 means no equal pattern.
    for (int i = 0; i < patterns.Count; ++i)
    {
      if (PatternsEqual(patterns[i], pattern))
      {
        return i;
      }
    }

    return -1;
  }

  private static int AddPattern(List<List<GuitarProBeat>> patterns, List<GuitarProBeat> pattern)
  {
    // The id is the index the pattern will occupy, which matches the ids FindPattern returns.
    int id = patterns.Count;
    patterns.Add(pattern);

    return id;
  }

  /// <summary>
  /// Returns true if beats directly overlap
  /// beat for beat
  /// </summary>
  public static bool PatternsEqual(List<GuitarProBeat> first, List<GuitarProBeat> second)
  {
    // Lists of different lengths never match, and equal-length lists are compared position by
    // position.
    if (first.Count != second.Count)
    {
      return false;
    }

    for (int i = 0; i < first.Count; ++i)
    {
      if (!BeatsEqual(first[i], second[i]))
      {
        return false;
      }
    }

    return true;
  }

  public static bool BeatsEqual(GuitarProBeat first, GuitarProBeat second)
  {
    // Compares duration, dot, note count, rest flag, the Strings array and fret numbers by
    // position. NTuplet, EmptyBit and note effects are not compared, so beats that differ only in
    // those count as equal. second.Strings is read at every index of first.Strings.
    if (first.Duration != second.Duration)
    {
      return false;
    }

    if (first.DottedNotes != second.DottedNotes)
    {
      return false;
    }

    if (first.Notes.Length != second.Notes.Length)
    {
      return false;
    }

    if (first.RestBit != second.RestBit)
    {
      return false;
    }

    for (int i = 0; i < first.Strings.Length; ++i)
    {
      if (first.Strings[i] != second.Strings[i])
      {
        return false;
      }
    }

    for (int noteId = 0; noteId < first.Notes.Length; ++noteId)
    {
      if (first.Notes[noteId].FretNumber != second.Notes[noteId].FretNumber)
      {
        return false;
      }
    }

    return true;
  }
}
