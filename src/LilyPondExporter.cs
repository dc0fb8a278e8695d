/// <summary>
/// Turns a Track of ChordEvent and BeatChangeEvent entries into LilyPond source text.
/// ExportLilyPond computes bar start ticks, builds a table of note lengths from the beat length,
/// and picks a major key from how long each pitch class sounds. It then walks the events, filling
/// gaps with rests and splitting each chord or rest at bar lines into tied table lengths. The
/// open-string notes, the length table and the open tuplet live in static fields, so ExportLilyPond
/// must set them before the helpers that read them are called.
/// </summary>
public class LilyPondExporter {
private static sbyte[] openStringNotes;
private static System.Collections.Generic.List<LilyPondExporter.Duration> durations;
/// <summary>
/// Holds the tuplet size of a "\tuplet" group that is still open, or -1 when none is open. It
/// persists across AppendNotes calls, and an export closes it at its end.
/// </summary>
private static int openTuplet = -1;
private static string[] sharpNames = new string[]{ "c", "cis", "d", "dis", "e", "f", "fis", "g", "gis", "a", "ais", "b"};
private static string[] keyNames = new string[]{ "c", "cis", "d", "es", "e", "f", "fis", "g", "as", "a", "bes", "b"};
/// <summary>
/// Always the sharp names; keyNames serves only the key signature.
/// </summary>
private static string[] pitchNames = sharpNames;
    public static string ExportLilyPond(Track track) {
        // Copied into the static field read by FormatChord and SumDurationPerPitchClass. At least
        // one event and one ChordEvent are needed, since events[0] and the last chord are read.
        openStringNotes = new sbyte[track.OpenStringMidiNotes.Length];
        System.Array.Copy(track.OpenStringMidiNotes, openStringNotes, track.OpenStringMidiNotes.Length);
        System.Type chordType = typeof(ChordEvent);
        System.Type beatChangeType = typeof(BeatChangeEvent);
        System.Collections.Generic.List<int> barStarts = GetBeatTicks(track);
        int lastBarStart = barStarts[barStarts.Count - 1];
        System.Collections.Generic.IList<TrackEvent> events = track.GetEvents();
        int eventCount = events.Count;
        // Position starts at the first event, so time before it gets no rests.
        int position = events[0].time;
        int beatLength = (int)track.BeatLength;
        BuildDurationTable(beatLength);
        System.Text.StringBuilder output = new System.Text.StringBuilder();
        output.Append("{\n");
        float[] pitchClassDurations = SumDurationPerPitchClass(track, true);
        int key = DetectKey(pitchClassDurations);
        output.Append(FormatKeySignature(key));
        for (int i = 0; i < eventCount; i++) {
            TrackEvent trackEvent = events[i];
            int eventTime = trackEvent.time;
            // Events after the last computed bar start are not written.
            if (eventTime > lastBarStart) {
                break;
            }
            // A gap between the end of the previous chord and this event becomes rests; an event
            // starting before that end gets none.
            if (eventTime > position) {
                System.Collections.Generic.List<LilyPondExporter.Duration> rests = SplitIntoDurations(position, eventTime, beatLength, barStarts);
                AppendNotes("r", rests, output, false, position, barStarts);
                position = eventTime;
            }
            System.Type eventType = trackEvent.GetType();
            if (eventType == beatChangeType) {
                output.Append(FormatTimeSignature((BeatChangeEvent)trackEvent));
            } else if (eventType == chordType) {
                ChordEvent chord = (ChordEvent)trackEvent;
                string chordText = FormatChord(chord);
                // Chord pieces are tied. Position advances by the full duration even when the
                // split dropped a remainder.
                System.Collections.Generic.List<LilyPondExporter.Duration> chordDurations = SplitIntoDurations(chord.time, chord.time + chord.duration, beatLength, barStarts);
                AppendNotes(chordText, chordDurations, output, true, position, barStarts);
                position += chord.duration;
            }
        }
        // A triplet group still open at the end is closed, and the shared state is reset for the
        // next export.
        if (openTuplet > 0) {
            output.Append('}');
            openTuplet = -1;
        }
        output.Append("\n}\n");
        output.Append("\\version \"2.18.2\"\n");
        return output.ToString();
    }
    public static void AppendNotes(string noteText, System.Collections.Generic.List<LilyPondExporter.Duration> noteDurations, System.Text.StringBuilder output, bool tie, int position, System.Collections.Generic.List<int> barStarts) {
        for (int count = noteDurations.Count, i = 0; i < count; i++) {
            // The tie goes before the second and later pieces: a 600-tick note with beat 480 gives
            // "c4 ~c16".
            if (tie && i > 0) {
                output.Append('~');
            }
            // The position passed in is a local copy, advanced per piece only to place bar-line
            // breaks; the caller advances its own.
            bool atBarStart = barStarts.Contains(position);
            if (atBarStart) {
                output.Append('\n');
            }
            position += noteDurations[i].ticks;
            int tuplet = noteDurations[i].tuplet;
            // A triplet piece opens a \tuplet 3/2 group when none is open, and a plain piece
            // closes an open one. The brace goes after any bar break and before the note.
            if (tuplet == 3 && openTuplet == -1) {
                output.Append("\\tuplet 3/2 {");
                openTuplet = tuplet;
            } else if (tuplet == -1 && openTuplet > 0) {
                output.Append('}');
                openTuplet = tuplet;
            }
            output.Append(noteText);
            // Passing false keeps per-piece wrapping off, because grouping is handled here across
            // pieces.
            output.Append(noteDurations[i].GetDurationAsString(false));
            output.Append(' ');
        }
    }
    public static System.Collections.Generic.List<T> GetTrackEventsOfType<T>(Track track) where T : TrackEvent {
        System.Collections.Generic.List<T> result = new System.Collections.Generic.List<T>();
        System.Type wantedType = typeof(T);
        System.Collections.Generic.IList<TrackEvent> events = track.GetEvents();
        foreach (TrackEvent trackEvent in events) {
            // Exact type match, so subclasses of T are not returned.
            if (trackEvent.GetType() == wantedType) {
                result.Add((T)trackEvent);
            }
        }
        return result;
    }
    public static System.Collections.Generic.List<int> GetBeatTicks(Track track) {
        System.Collections.Generic.List<int> barStarts = new System.Collections.Generic.List<int>();
        int position = 0;
        int beatLength = (int)track.BeatLength;
        int beatChangeIndex = 0;
        System.Collections.Generic.List<BeatChangeEvent> beatChanges = GetTrackEventsOfType<BeatChangeEvent>(track);
        System.Collections.Generic.List<ChordEvent> chords = GetTrackEventsOfType<ChordEvent>(track);
        // Bars are generated up to eight beats past the last chord's start; at least one
        // ChordEvent is needed.
        int end = chords[chords.Count - 1].time + beatLength * 8;
        int numerator = 4;
        int denominator = 4;
        int barLength = numerator * beatLength;
        while (position < end) {
            // A change applies at the first bar start at or after its time, since the check runs
            // only at bar boundaries.
            for (; beatChangeIndex < beatChanges.Count && position >= beatChanges[beatChangeIndex].time; beatChangeIndex++) {
                numerator = beatChanges[beatChangeIndex].beatNomin;
                denominator = beatChanges[beatChangeIndex].beatDenomin;
                // Numerator beats, doubled for /2, halved for /8, quartered for /16, plain beats
                // for any other denominator. With beatLength 480: 4/4 gives 1920, 6/8 gives 1440,
                // 2/2 gives 1920.
                barLength = numerator * beatLength;
                if (denominator == 2) {
                    barLength *= 2;
                }
                if (denominator == 8) {
                    barLength /= 2;
                }
                if (denominator == 16) {
                    barLength /= 4;
                }
            }
            barStarts.Add(position);
            position += barLength;
        }
        return barStarts;
    }
    public static string NoteDurationToString(LilyPondExporter.NoteDuration noteDuration) {
        switch (noteDuration) {
        case NoteDuration.Whole:
            return "1";
        case NoteDuration.Half:
            return "2";
        case NoteDuration.Quarter:
            return "4";
        case NoteDuration.Eighth:
            return "8";
        case NoteDuration.Sixteenth:
            return "16";
        case NoteDuration.ThirtySecond:
            return "32";
        case NoteDuration.SixtyFourth:
            return "64";
        case NoteDuration.HundredTwentyEighth:
            return "128";
        }
        // Unknown and any unlisted value give null.
        return null;
    }
    private static void BuildDurationTable(int quarter) {
        // Built from the quarter length with integer division. For 480 the entries are 1920, 1440
        // (dotted half), 960, 720 (dotted quarter), 480, 320 (quarter triplet), 360 (dotted
        // eighth), 240, 160, 180, 120, 80, 90, 60 and 40.
        durations = new System.Collections.Generic.List<LilyPondExporter.Duration>();
        int half = quarter * 2;
        int eighth = quarter / 2;
        int sixteenth = quarter / 4;
        int thirtySecond = quarter / 8;
        durations.Add(new LilyPondExporter.Duration(quarter * 4, NoteDuration.Whole, false, -1));
        durations.Add(new LilyPondExporter.Duration(half * 3 / 2, NoteDuration.Half, true, -1));
        durations.Add(new LilyPondExporter.Duration(half, NoteDuration.Half, false, -1));
        durations.Add(new LilyPondExporter.Duration(quarter * 3 / 2, NoteDuration.Quarter, true, -1));
        durations.Add(new LilyPondExporter.Duration(quarter, NoteDuration.Quarter, false, -1));
        durations.Add(new LilyPondExporter.Duration(quarter * 2 / 3, NoteDuration.Quarter, false, 3));
        durations.Add(new LilyPondExporter.Duration(eighth * 3 / 2, NoteDuration.Eighth, true, -1));
        durations.Add(new LilyPondExporter.Duration(eighth, NoteDuration.Eighth, false, -1));
        durations.Add(new LilyPondExporter.Duration(eighth * 2 / 3, NoteDuration.Eighth, false, 3));
        durations.Add(new LilyPondExporter.Duration(sixteenth * 3 / 2, NoteDuration.Sixteenth, true, -1));
        durations.Add(new LilyPondExporter.Duration(sixteenth, NoteDuration.Sixteenth, false, -1));
        durations.Add(new LilyPondExporter.Duration(sixteenth * 2 / 3, NoteDuration.Sixteenth, false, 3));
        durations.Add(new LilyPondExporter.Duration(thirtySecond * 3 / 2, NoteDuration.ThirtySecond, true, -1));
        durations.Add(new LilyPondExporter.Duration(thirtySecond, NoteDuration.ThirtySecond, false, -1));
        durations.Add(new LilyPondExporter.Duration(thirtySecond * 2 / 3, NoteDuration.ThirtySecond, false, 3));
        // Sorted largest first because GetDurationForTicks takes the first entry that fits, and
        // the insertion order is not monotonic (320 before 360).
        durations.Sort(CompareByTicksDescending);
    }
    public static string FormatTimeSignature(BeatChangeEvent beatChange) {
        return "\n\\time " + beatChange.beatNomin + "/" + beatChange.beatDenomin + "\n";
    }
    public static LilyPondExporter.Duration GetDurationForTicks(int ticks) {
        for (int i = 0; i < durations.Count; i++) {
            // Returns the largest entry not above ticks, for example 1000 gives the half (960)
            // with quarter 480. With no entry that small, it returns the largest.
            if (durations[i].ticks <= ticks) {
                return durations[i];
            }
        }
        return durations[0];
    }
    private static int GetNextBarStart(System.Collections.Generic.List<int> barStarts, int position) {
        for (int i = 0; i < barStarts.Count; i++) {
            // First bar start strictly after position, or -1 past the last one.
            if (barStarts[i] > position) {
                return barStarts[i];
            }
        }
        return -1;
    }
    public static System.Collections.Generic.List<LilyPondExporter.Duration> SplitIntoDurations(int start, int end, int beatLength, System.Collections.Generic.List<int> barStarts) {
        System.Collections.Generic.List<LilyPondExporter.Duration> result = new System.Collections.Generic.List<LilyPondExporter.Duration>();
        int position = start;
        while (position < end) {
            int segmentEnd = end;
            int nextBarStart = GetNextBarStart(barStarts, position);
            // Each piece ends at the next bar line or at end, whichever comes first.
            if (nextBarStart > 0 && nextBarStart < segmentEnd) {
                segmentEnd = nextBarStart;
            }
            int remaining = segmentEnd - position;
            // A leftover shorter than the smallest table entry is dropped. Example with quarter
            // 480 and bars at 0 and 1920: 1440 to 2400 gives a quarter up to the bar line, then a
            // quarter.
            if (remaining < durations[durations.Count - 1].ticks) {
                break;
            }
            LilyPondExporter.Duration duration = GetDurationForTicks(remaining);
            result.Add(duration);
            position += duration.ticks;
        }
        return result;
    }
    public static string FormatChord(ChordEvent chord) {
        System.Text.StringBuilder result = new System.Text.StringBuilder();
        // Indexes of strings with a non-negative fret. With more than one, the pitches are wrapped
        // in < >; with none, the text is empty.
        int[] playedStrings = System.Linq.Enumerable.ToArray<int>(System.Linq.Enumerable.Where<int>(System.Linq.Enumerable.Range(0, chord.frets.Length), (int i) => chord.frets[i] >= 0));
        bool isChord = playedStrings.Length > 1;
        if (isChord) {
            result.Append('<');
        }
        for (int i = 0; i < playedStrings.Length; i++) {
            if (i > 0) {
                result.Append(' ');
            }
            int stringIndex = playedStrings[i];
            // MIDI number is the fret plus the open-string note.
            int midiNote = chord.frets[stringIndex] + openStringNotes[stringIndex];
            result.Append(GetPitchName(midiNote, true));
        }
        if (isChord) {
            result.Append('>');
        }
        return result.ToString();
    }
    public static string GetPitchName(int midiNote, bool useSharps = true) {
        int octave = GetOctave(midiNote);
        int pitchClass = GetPitchClass(midiNote);
        // Example: MIDI 64 has class 4 and octave 4, giving "e''".
        return pitchNames[pitchClass] + GetOctaveMarks(octave);
    }
    public static string GetOctaveMarks(int octave) {
        // Octave 2 has no marks, each octave below adds a comma and each above an apostrophe:
        // octave 1 gives one comma, octave 4 two apostrophes.
        octave -= 2;
        if (octave < 0) {
            return new string(',', -octave);
        }
        if (octave > 0) {
            return new string('\'', octave);
        }
        return string.Empty;
    }
    public static int GetPitchClass(int midiNote) {
        return midiNote % 12;
    }
    public static int GetOctave(int midiNote) {
        // Integer division: MIDI 40 gives 3 - 1 = 2.
        int octave = midiNote / 12 - 1;
        return octave;
    }
    public static float[] SumDurationPerPitchClass(Track track, bool weightByDuration) {
        System.Collections.Generic.List<ChordEvent> chords = GetTrackEventsOfType<ChordEvent>(track);
        float[] totals = new float[12];
        for (int i = 0; i < chords.Count; i++) {
            ChordEvent chord = chords[i];
            for (int stringCount = chord.frets.Length, stringIndex = 0; stringIndex != stringCount; stringIndex++) {
                if (chord.frets[stringIndex] < 0) {
                    continue;
                }
                int midiNote = chord.frets[stringIndex] + openStringNotes[stringIndex];
                int pitchClass = GetPitchClass(midiNote);
                // Each played string adds the chord's duration in ticks, or 1 when not weighted.
                if (weightByDuration) {
                    totals[pitchClass] += (float)chord.duration;
                } else {
                    totals[pitchClass]++;
                }
            }
        }
        return totals;
    }
    public static int DetectKey(float[] pitchClassWeights) {
        float[] majorProfile = new float[]{ 6.35f, 2.23f, 3.48f, 2.33f, 4.38f, 4.09f, 2.52f, 5.19f, 2.39f, 3.66f, 2.29f, 2.88f};
        float[] scores = new float[12];
        int bestKey = 0;
        float bestScore = -1f;
        for (int key = 0; key < 12; key++) {
            float score = 0f;
            for (int i = 0; i < 12; i++) {
                // Rotating the profile lines its first weight up with pitch class key, and scores
                // are dot products. Example: weight only on class 7 scores key k as profile[(7 -
                // k) mod 12], highest at k = 7, written as g major. Ties keep the lower key, and
                // all-zero weights give key 0.
                score += majorProfile[i] * pitchClassWeights[(i + key) % 12];
            }
            scores[key] = score;
            if (score > bestScore) {
                bestKey = key;
                bestScore = score;
            }
        }
        return bestKey;
    }
    public static string FormatKeySignature(int key) {
        return "\n\\key " + keyNames[key] + " \\major\n";
    }
    private static int CompareByTicksDescending(LilyPondExporter.Duration first, LilyPondExporter.Duration second) {
        // Arguments are reversed to sort descending.
        return second.ticks.CompareTo(first.ticks);
    }
    public struct Duration {
        public int ticks; public bool dotted; public int tuplet; public LilyPondExporter.NoteDuration noteDuration;
        public Duration(int aTicks, LilyPondExporter.NoteDuration dur, bool dot = false, int aTuple = -1) {
            ticks = aTicks;
            dotted = dot;
            tuplet = aTuple;
            noteDuration = dur;
        }
        /// <summary>
        /// A dotted quarter gives "4."; with insertTuple a triplet entry is wrapped in its own
        /// \tuplet group.
        /// </summary>
        public string GetDurationAsString(bool insertTuple = false) {
            string result = NoteDurationToString(noteDuration);
            if (dotted) {
                result += ".";
            }
            if (insertTuple && tuplet == 3) {
                result = "\\tuplet 3/2 {" + result + "}";
            }
            return result;
        }
    }
    public enum NoteDuration : sbyte {
        Whole = -2, Half = -1, Quarter = 0, Eighth = 1, Sixteenth = 2, ThirtySecond = 3, SixtyFourth = 4, HundredTwentyEighth = 5, Unknown = 6}
}
