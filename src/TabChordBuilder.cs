/*
 * Turns one Guitar Pro track into timed chord events for an ExerciseEvaluator and prepares
 * fingering and beat timing. BuildChordEvents walks the rolled-out measures, fills per-string
 * arrays with FillNoteArrays and orders the events by audio start time. It then runs
 * AdjustDurations, RemoveEmptyChords and FillMissingShortNames before adding each event to the
 * evaluator with its bend expressions. The fingering helpers derive finger numbers for runs of
 * single-note chords from fret distances, and PopulateTimings fills a BeatTracker with every beat
 * time, including lead-in and tail measures.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PhoneGuitarTab.Tablature.GuitarPro;
using Drasaren.WelEvaluator;

public class TabChordBuilder
{
  public class ChordEventTimeComparer : IComparer<ChordEvent>
  {
    public int Compare(ChordEvent x, ChordEvent y)
    {
      // Orders events by extraValue, which BuildChordEvents sets to the start time.
      return x.extraValue.CompareTo(y.extraValue);
    }
  }

  ChordEventTimeComparer _chordEventTimeComparer = new ChordEventTimeComparer();

  public List<GuitarProBeat> BuildChordEvents(ExerciseEvaluator evaluator, GuitarProSong song, GuitarProTimeGrid timeGrid, 
    int trackId, int firstRolledMeasure, int lastRolledMeasure)
  {
    GuitarProTrack gpTab = song.Body.Tracks[trackId];
    int totalTrackCount = song.Body.Tracks.Length;

    sbyte[] openStringMidiNotesN = GuitarProHelpers.R(gpTab);

    int totalStringCount = ArrayHelpers.CountEntriesGreaterThan<sbyte>(-1, openStringMidiNotesN);

    evaluator.SetCurrentFrets(openStringMidiNotesN);
    MeasureTrack[] measureTrackPairs = song.Body.MeasureTrackPairs;

    List<ChordEvent> chordEvents = new List<ChordEvent>();
    List<int[]> chordTies = new List<int[]>();
    List<GuitarProBeat> itsGuitarProBeats = new List<GuitarProBeat>();

    for (int e = firstRolledMeasure; e <= lastRolledMeasure; ++e)
    {
      // e runs over the rolled-out sequence, so a repeated measure is visited once per repetition
      // and read through its stored measure id.
      int measureId = timeGrid.RolledOutMeasureIdAt(e);

      GuitarProMeasure gpMeasure = song.Body.Measures[measureId];
      float gpMeasureLength = GuitarProHelpers.GetNumericTimeSignature((int)gpMeasure.NumeratorSignature, 
        (int)gpMeasure.DenominatorSignature);
      MeasureTrack gpMtp = measureTrackPairs[measureId * totalTrackCount + trackId];

      List<GuitarProBeat> gpMeasureBeats = gpMtp.Beats;
      int totalBeats = gpMeasureBeats.Count;

      float timeAccumulated = 0f;

      for (int beatId = 0; beatId < totalBeats; ++beatId)
      {
        GuitarProBeat beat = gpMeasureBeats[beatId];
        float absoluteBeatLength = GuitarProHelpers.GetBeatDuration(beat);

        // Rests and empty beats produce no event but still move the time cursor, which wraps back
        // by one measure length once it reaches the measure's end.
        if (beat.RestBit || beat.EmptyBit)
        {
          timeAccumulated += absoluteBeatLength;
          if (timeAccumulated >= gpMeasureLength)
          {
            timeAccumulated -= gpMeasureLength;
          }
        }
        else
        {
          int[] itsTies = new int[6];
          ChordEvent itsChordEvent = new ChordEvent();
          FillNoteArrays(beat, gpTab.StringNumber, itsChordEvent.frets, itsChordEvent.actions, itsTies, itsChordEvent.fingers);

          // The time grid converts the offset within rolled-out measure e, in the units of
          // GetBeatDuration, into audio time.
          float fstart = timeGrid.AudioTimeAtMeasureBeat(e, timeAccumulated);
          float fend = timeGrid.AudioTimeAtMeasureBeat(e, timeAccumulated + absoluteBeatLength);

          itsChordEvent.extraValue = fstart;
          itsChordEvent.fduration = fend - fstart;
          itsChordEvent.shortName = GuitarProHelpers.Q(beat.ChordDiagram);

          // chordEvents, chordTies and itsGuitarProBeats are parallel lists. Inserting into all
          // three at the same index keeps them aligned by start time, which RemoveEmptyChords and
          // the effect loop below depend on.
          int insertPlace = chordEvents.BinarySearch(itsChordEvent, _chordEventTimeComparer);
          if(insertPlace < 0)
          {
            insertPlace = ~insertPlace;
          }
          chordEvents.Insert(insertPlace, itsChordEvent);
          chordTies.Insert(insertPlace, itsTies);
          itsGuitarProBeats.Insert(insertPlace, beat);

          timeAccumulated += absoluteBeatLength;

          if (timeAccumulated >= gpMeasureLength)
          {
            timeAccumulated -= gpMeasureLength;
          }
        }
      }
    }

    // Order matters: AdjustDurations clears tied strings before RemoveEmptyChords drops events
    // left without frets, and names are then filled only on the events that survive.
    AdjustDurations(chordEvents, chordTies);
    chordEvents = RemoveEmptyChords(chordEvents, ref itsGuitarProBeats);

    FillMissingShortNames(chordEvents);
    SingletonBehaviour<TabBlocks>.Instance.gtrStringsRef.SetStringCount(totalStringCount);

    TweakChords(chordEvents, evaluator);

    // Set effect modifiers for relevant notes
    for (int i = 0; i < chordEvents.Count; ++i)
    {
      GuitarProNote2[] gtpNotes = itsGuitarProBeats[i].Notes;
      Expression[] expressions = null;

      ChordEvent ce = chordEvents[i];

      for(int p = 0; p < gtpNotes.Length; ++p)
      {
        GuitarProNote2 gpNote = gtpNotes[p];
        // Only notes with a bend get an expression. The array is created on the first such note,
        // so chords without bends pass null, and each entry is indexed by the note's string.
        if (gpNote.Effects != null && gpNote.Effects.Bend != null)
        {
          Expression sound = new Expression(ExpressionType.none, 0f);

          sound.extent = GuitarProTrackSynthesizer.ConvertGPBendValueToSemitones(gpNote.Effects.Bend.Value);

          switch(gpNote.Effects.Bend.Type)
          {
            case BendType.Bend:
              sound.type = ExpressionType.bend;
              break;
            case BendType.BendRelease:
              sound.type = ExpressionType.bendRelease;
              break;
            case BendType.PrebendRelease:
              sound.type = ExpressionType.preBendRelease;
              break;
            case BendType.BendReleaseBend:
              // BendReleaseBend reuses bendRelease, and unlisted types fall back to bend.
              sound.type = ExpressionType.bendRelease;
              break;
            case BendType.Prebend:
              sound.type = ExpressionType.preBendHoldRelease;
              break;
            default:
              sound.type = ExpressionType.bend;
              break;
          }

          if(expressions == null)
          {
            expressions = new Expression[ce.frets.Length];
          }

          expressions[gpNote.StringIndex] = sound;
        }
      }


      // Events are added in start-time order, and the returned beat list matches them one for one.
      evaluator.AddEvent(
        ce.extraValue, 
        ce.fduration, 
        ce.frets,
        ce.actions, 
        ce.fingers, 
        ce.shortName, 
        ce.longName,
        expressions,
        false);
    }

    return itsGuitarProBeats;
  }

  static bool TweakChords(List<ChordEvent> chords, ExerciseEvaluator evaluator)
  {
    return false;
  }

  /// <summary>
  /// Keeps a single, randomly selected fretted string of the chord.
  /// </summary>
  public static ChordEvent KeepSingleFret(ChordEvent chord)
  {
    // Find a single string that matters:
    int count = 0;

    // Open strings (fret 0) count as candidates as well as fretted ones.
    for (int strId = 0; strId < chord.frets.Length; ++strId)
    {
      if (chord.frets[strId] >= 0) count++;
    }

    if (count > 1)
    {
      // Keeps the selectedElement-th candidate in string order and clears the rest in place; e.g.
      // frets [-1,2,2,-1,0,-1] with selection 1 keep string 2 and clear strings 1 and 4. The same
      // object is returned.
      int selectedElement = UnityEngine.Random.Range(0, count);
      int rememberedElement = 0;

      for (int strId = 0; strId < chord.frets.Length; ++strId)
      {
        if (chord.frets[strId] >= 0)
        {
          if (rememberedElement != selectedElement)
          {
            chord.frets[strId] = -1;
            chord.actions[strId] = ActionType.none;
            chord.fingers[strId] = -1;
          }

          rememberedElement++;
        }
      }
    }

    return chord;
  }

  /// <summary>
  /// Modifies the values in the chord event itself.
  /// </summary>
  public static void KeepSingleFretAll(List<ChordEvent> chords)
  {
    for (int chordId = 0; chordId < chords.Count; ++chordId)
    {
      // KeepSingleFret changes the chord in place, so this stores the same event back.
      chords[chordId] = KeepSingleFret(chords[chordId]);
    }
  }

  public static int AssignFingers(ChordEvent chord, ChordEvent previousChord)
  {
    int fingeredCount = 0;
    int latestFret = -1;
    int latestString = -1;
    int assignFinger = -1;

    // Muted strings get -1 and open strings 0. Only frets above 0 count as fingered, and
    // latestString ends at the highest such string index.
    for (int r = 0; r < chord.frets.Length; ++r)
    {
      if (chord.frets[r] < 0)
      {
        chord.fingers[r] = -1;
      }
      else if (chord.frets[r] == 0)
      {
        chord.fingers[r] = 0;
      }
      else
      {
        latestFret = chord.frets[r];
        latestString = r;
        ++fingeredCount;
      }
    }

    if (previousChord != null)
    {
      int prevFingeredCount = 0;
      int previousFinger = -1;
      int previousFret = -1;

      for (int r = 0; r < previousChord.frets.Length; ++r)
      {
        if (previousChord.frets[r] > 0)
        {
          prevFingeredCount++;
          previousFinger = previousChord.fingers[r];
          previousFret = previousChord.frets[r];
        }
      }

      // The finger moves with the fret distance only when both chords have a single fretted note.
      // Finger 1 at fret 5 followed by fret 7 gives 3, and fret 3 would give -1, clamped to 1.
      if (prevFingeredCount == 1 && fingeredCount == 1)
      {
        // Let the previous finger progress with respect to the onset of this finger
        int diff = latestFret - previousFret;

        assignFinger = previousFinger + diff;
        assignFinger = Mathf.Clamp(assignFinger, 1, 4);
      }
    }

    if (assignFinger != -1)
    {
      // Set the finger, thus overriding the assignment at the end of this function that only concerns the positive fret values
      chord.fingers[latestString] = (sbyte)assignFinger;
    }

    // Any fretted string still without a positive finger defaults to 1.
    for (int i = 0; i < chord.frets.Length; ++i)
    {
      if (chord.frets[i] > 0 && chord.fingers[i] <= 0)
      {
        chord.fingers[i] = 1;
      }
    }

    return fingeredCount;
  }

  /// <summary>
  /// BeatRef must run parallel to chords; it is replaced by a new list holding only the beats of
  /// the kept chords, so the two stay aligned. A chord survives if any string has a value other
  /// than -1, open strings included.
  /// </summary>
  public static List<ChordEvent> RemoveEmptyChords(List<ChordEvent> chords, ref List<PhoneGuitarTab.Tablature.GuitarPro.GuitarProBeat> BeatRef)
  {
    List<ChordEvent> kept = new List<ChordEvent>();
    List<PhoneGuitarTab.Tablature.GuitarPro.GuitarProBeat> beatReplacement = new List<GuitarProBeat>();

    for (int i = 0; i < chords.Count; ++i)
    {
      ChordEvent g = chords[i];
      bool hasFretPress = false;

      for (int t = 0; t < g.frets.Length; ++t)
      {
        if (g.frets[t] != -1)
        {
          hasFretPress = true;
          break;
        }
      }

      if (hasFretPress)
      {
        kept.Add(g);
        beatReplacement.Add(BeatRef[i]);
      }
    }

    BeatRef = beatReplacement;

    return kept;
  }

  public static void ResolveFingerChain(List<ChordEvent> chords)
  {
    ChordEvent PreviousChord = null;

    for (int i = 0; i < chords.Count; ++i)
    {
      ChordEvent gchord = chords[i];

      // PreviousChord changes only on single-fingered chords, so a multi-note chord between two
      // single notes does not break the finger chain.
      int fingeredCount = AssignFingers(gchord, PreviousChord);

      if (fingeredCount == 1)
      {
        PreviousChord = gchord;
      }
    }
  }

  public static void AdjustDurations(List<ChordEvent> chords, List<int[]> ties)
  {
    int chordCount = chords.Count;

    for (int chordId = 0; chordId < chordCount; ++chordId)
    {
      ChordEvent gchord = chords[chordId];
      int[] g = ties[chordId];

      for (int i = 0; i < gchord.frets.Length; ++i)
      {
        if (g[i] == 1)
        {
          // This note is tied, so don't bother updating the beat image for it
          gchord.frets[i] = -1;
        }
      }

      // Counts the strings still sounding after the tied ones were cleared.
      int tones = 0;
      for (int i = 0; i < gchord.frets.Length; ++i)
      {
        if (gchord.frets[i] != -1)
        {
          tones++;
        }
      }

      int nextCompletedChordId = -1;

      // Extends over the following chords as long as each one ties every still-sounding string of
      // this chord, and stops at the first that does not. E.g. a note on string 2 that is tied in
      // the next chord but not in the one after lasts until the end of the next chord. A chord
      // left with no sounding strings matches every later chord, but RemoveEmptyChords drops it
      // afterwards.
      for (int j = chordId + 1; j < chordCount; ++j)
      {
        int completedChordTones = 0;
        int[] nextTied = ties[j];

        for (int x = 0; x < gchord.frets.Length; ++x)
        {
          if (gchord.frets[x] != -1 && nextTied[x] == 1) completedChordTones++;
        }

        if (tones == completedChordTones)
        {
          nextCompletedChordId = j;
        }
        else
        {
          break;
        }
      }

      if (nextCompletedChordId != -1)
      {
        // The duration becomes the span from this chord's start to the end of the last tying
        // chord.
        float completionEnd = chords[nextCompletedChordId].extraValue + chords[nextCompletedChordId].fduration;
        gchord.fduration = completionEnd - gchord.extraValue;
      }
    }
  }

  public static void FillMissingShortNames(List<ChordEvent> chords)
  {
    int previousId = -1;
    int howlong = chords.Count;

    for (int i = 0; i < howlong; ++i)
    {
      ChordEvent gchord = chords[i];

      // An unnamed chord inherits the latest name while its frets match exactly, and matching
      // unnamed chords keep the chain going. The first mismatch ends the chain until another named
      // chord appears; e.g. names "G", "", "", "" with frets A, A, B, A leave the last two
      // unnamed.
      if (string.IsNullOrEmpty(gchord.shortName))
      {
        if (previousId != -1)
        {
          ChordEvent prev = chords[previousId];

          bool inheritsPreviousChordDiagramStaffNotation = (gchord.frets.SequenceEqual(prev.frets));

          if (inheritsPreviousChordDiagramStaffNotation)
          {
            gchord.shortName = prev.shortName;
          }
          else
          {
            previousId = -1;
          }
        }
      }
      else
      {
        previousId = i;
      }
    }
  }

  /// <summary>
  /// Appends a comma after every element, e.g. [1,2] gives "1,2,", and an empty array gives an
  /// empty string.
  /// </summary>
  private static string ArrayToString<T>(T[] values)
  {
    string result = string.Empty;
    for (int i = 0; i < values.Length; i++)
    {
      result += values[i].ToString();
      result += ",";
    }
    return result;
  }

  private static void CollectTimings(GuitarProSong song, GuitarProTimeGrid timeGrid, List<float> beatTimes, List<int> measureStartIndices)
  {
    int measureCount = timeGrid.RolledOutMeasureIds.Length;

    // g is the beat spacing passed to AudioTimeAtMeasureBeat, 4 divided by the denominator: 4/4
    // gives 1 and 6/8 gives 0.5, so a 6/8 measure gets beats at 0, 0.5, ..., 2.5.
    float g = 1f;
    int timeSigCount = 4;

    // Starting at -4 adds four lead-in measures, which borrow the signature of the first
    // rolled-out measure while their negative indexes go to the time grid unchanged;
    // RolledOutMeasureIds must not be empty.
    for (int i = -4; i < measureCount; ++i)
    {
      int preMeasureIterG = ((i < 0) ? 0 : i);
      int wholeSequenceMeasureIdG = timeGrid.RolledOutMeasureIds[preMeasureIterG];
      GuitarProMeasure gpMeasure = song.Body.Measures[wholeSequenceMeasureIdG];

      g = (float)4 / gpMeasure.DenominatorSignature;

      // Records the index of each measure's first beat within beatTimes.
      measureStartIndices.Add(beatTimes.Count);
      timeSigCount = gpMeasure.NumeratorSignature;

      for (int j2 = 0; j2 < timeSigCount; ++j2)
      {
        float l = timeGrid.AudioTimeAtMeasureBeat(i, j2 * g);
        beatTimes.Add(l);
      }
    }

    // Four more measures follow the last one, reusing its numerator and beat spacing.
    for (int n = measureCount; n < measureCount + 4; ++n)
    {
      measureStartIndices.Add(beatTimes.Count);

      for (int l2 = 0; l2 < timeSigCount; ++l2)
      {
        float n4 = timeGrid.AudioTimeAtMeasureBeat(n, l2 * g);
        beatTimes.Add(n4);
      }
    }
  }

  public static void PopulateTimings(GuitarProSong song, GuitarProTimeGrid timeGrid, BeatTracker beatTracker)
  {
    List<float> Floats = new List<float>();
    List<int> Ints = new List<int>();

    CollectTimings(song, timeGrid, Floats, Ints);
    beatTracker.SetBeatTimes(Floats.ToArray());
    beatTracker.SetBeatIndices(Ints.ToArray());
  }

  public static void FillNoteArrays(GuitarProBeat beat, int stringNumber, sbyte[] frets, ActionType[] actions, int[] ties, sbyte[] fingers)
  {
    int tonesTotal = frets.Length;

    // Resets every slot first, so strings without a note read as muted, with no action and no
    // finger.
    for (int i = 0; i < tonesTotal; ++i)
    {
      frets[i] = -1;

      if (ties != null)
      {
        ties[i] = -1;
      }

      actions[i] = ActionType.none;
      fingers[i] = -1;
    }

    int notesCount = beat.Notes.Length;

    for (int i = 0; i < notesCount; ++i)
    {
      GuitarProNote2 e = beat.Notes[i];
      int stringId = e.StringIndex;

      // Notes on strings beyond the arrays are ignored.
      if (stringId >= tonesTotal) continue;

      if (ties != null)
      {
        ties[stringId] = ((e.IsTieNote) ? 1 : 0);
      }

      frets[stringId] = (sbyte)e.FretNumber;
      // Dead notes become percussive events; every other note is a strum.
      actions[stringId] = ((e.IsDeadNote) ? ActionType.percussiveEvent : ActionType.strumAny);

      // Only the four fretting fingers map to 1 to 4; other fingering values leave the finger at
      // -1.
      switch (e.FingeringLeftHand)
      {
        case Fingering.Index:
          fingers[stringId] = 1;
          break;
        case Fingering.MiddleFinger:
          fingers[stringId] = 2;
          break;
        case Fingering.RingFinger:
          fingers[stringId] = 3;
          break;
        case Fingering.LittleFinger:
          fingers[stringId] = 4;
          break;
        default:
          break;
      }
    }
  }

  /// <summary>
  /// Finds consecutive single-note chords and moves the finger of the
  /// later one by the fret distance to the previous one.
  /// </summary>
  public static void ApplyFretShifts()
  {
    ExerciseSong songBlock = LanleTor.ExerciseAudioHost.GetExerciseSong();
    ExerciseEvaluator evaluator = songBlock.GetEvaluatorState();

    // Works on the chords of the current exercise song and writes its results into the evaluator's
    // events.
    int totalNotes = songBlock.GetTotalNotes();

    int latestArpeggio = -1;
    for (int chordId = 0; chordId < totalNotes; ++chordId)
    {
      int fingeredCount = 0;
      int latestString = -1;

      sbyte[] frets = songBlock.GetCurrentFrets(chordId);

      // Count how many strings that are set in this chord
      for (int i = 0; i < frets.Length; ++i)
      {
        if (frets[i] != -1)
        {
          ++fingeredCount;
          // latestString receives the fret value of the last set string, not its index.
          latestString = frets[i];
        }
      }

      // Only single-note chords on a fretted string take part, and latestArpeggio remembers the
      // latest of them, so the chords in between are skipped over.
      if (fingeredCount == 1 && latestString > 0)
      {
        if (latestArpeggio != -1)
        {
          int prevFingeredCount = 0;
          int previousString = -1;
          sbyte[] prevFrets = songBlock.GetCurrentFrets(latestArpeggio);

          for (int i = 0; i < prevFrets.Length; ++i)
          {
            if (prevFrets[i] != -1)
            {
              ++prevFingeredCount;
              previousString = prevFrets[i];
            }
          }

          if (prevFingeredCount == 1 && previousString > 0)
          {
            // Let the previous finger progress with respect to the onset of this finger
            int diff = latestString - previousString;
            sbyte[] frettingHand = songBlock.GetTargetFrets(chordId);
            sbyte[] previousChordFingering = songBlock.GetTargetFrets(latestArpeggio);

            for (int j = 0; j < frets.Length; ++j)
            {
              if (prevFrets[j] != -1)
              {
                // Starts from the previous target fingering at the previous note's string; e.g.
                // finger 1 at fret 3 followed by fret 5 gives 3, clamped to 1..4.
                int assignFinger = previousChordFingering[j] + diff;
                assignFinger = Mathf.Clamp(assignFinger, 1, 4);

                // Writes into the first slot of this chord's target fingering that holds -2, then
                // stops; the open-string branch also ends the search.
                for (int v = 0; v < frets.Length; ++v)
                {
                  if (frets[v] == 0)
                  {
                    // Disregard finger, it's an open string
                    frettingHand[v] = -1;
                    break;
                  }
                  else if (frettingHand[v] == -2)
                  {
                    frettingHand[v] = (sbyte)assignFinger;
                    break;
                  }
                }

                break;
              }
            }

            // Copies the updated fingering into the evaluator event for this chord.
            System.Array.Copy(frettingHand, evaluator.Events[chordId].fingering, frettingHand.Length);
          }
        }

        latestArpeggio = chordId;
      }
    }
  }
}
