/*
 * Models guitar and ukulele chords as arrays of frets per string, and names chords from sets of
 * note numbers. IdentifyChord reduces the notes to a 12-bit pitch-class mask and compares it, for
 * each of the 12 possible roots, against masks that ChordNotesPrototype builds once from the list
 * made by BuildChordPrototypes. The voicing lookups start from the BuildFretboardChords or
 * BuildUkuleleChords tables, then copy and transpose entries, so FindFretboardVoicings and
 * FindFirstMatchingVoicing leave those tables unchanged. Pitch classes are integers 0 to 11 with C
 * as 0, as ParseRootPitchClass maps them, and NormalizePitchClass folds any other integer into
 * that range.
 */
using System;
using System.Collections.Generic;

public class ChordTools {
    /// <summary>
    /// None (-1) is what IdentifyChord returns when no prototype matches, and GetChordSuffix gives
    /// it an empty suffix, as it does for both first-inversion types.
    /// </summary>
    public enum ChordType {
        None = -1,
        Major = 0,
        Minor = 1,
        Fifth = 2,
        Seventh = 3,
        MajorSeventh = 4,
        MinorSeventh = 5,
        SeventhSharp9 = 6,
        Sus4 = 7,
        Add9 = 8,
        Sus2 = 9,
        SeventhSus4 = 10,
        Seventh9 = 11,
        MajorFirstInversion = 12,
        MinorFirstInversion = 13
    }
    /// <summary>
    /// Pitch classes in a chord, as semitones above the root.
    /// </summary>
    public enum ChordPcs {
        /// <summary>
        /// Members run 0 to 11 in semitone order, so casting one to int gives a pitch class with C
        /// taken as 0, which is how the voicing tables and ParseRootPitchClass use them.
        /// </summary>
        R = 0, m2, M2, m3, M3, P4, d5, P5, m6, M6, m7, M7
    };
    /// <summary>
    /// A fingering with one fret number per string, where -1 marks a string that is not played;
    /// MinimumFret and MaximumFret are cached over played strings only and are recomputed whenever
    /// Frets is changed.
    /// </summary>
    public class FretboardChord {
        public ChordType Type { private set; get; }
        public int RootPitchClass { private set; get; }
        public int[] Frets { private set; get; }
        public int MinimumFret { private set; get; }
        public int MaximumFret { private set; get; }
        public bool Transposable { private set; get; }

        /// <summary>
        /// Frets is copied element by element, so the caller may reuse or change its array without
        /// affecting this chord.
        /// </summary>
        public FretboardChord(ChordType type, int rootPitchClass, int[] frets, bool transposable = true) {
            this.Type = type;
            this.RootPitchClass = rootPitchClass;
            this.Transposable = transposable;

            int Length = frets.Length;

            if (this.Frets == null || Length != this.Frets.Length)
                this.Frets = new int[Length];

            Array.Copy(frets, Frets, Length);

            // Example: frets {0,2,2,2,0,-1} give MinimumFret 0 and MaximumFret 2.
            UpdateMinAndMaxFrets();
        }

        /// <summary>
        /// Goes through the main constructor, so the copy gets its own Frets array and transposing
        /// it leaves the source chord untouched.
        /// </summary>
        public FretboardChord(FretboardChord chordToCopy) : this(chordToCopy.Type, chordToCopy.RootPitchClass, chordToCopy.Frets, chordToCopy.Transposable) {
        }

        /// <summary>
        /// Transpose chord by a given number of semitones
        /// </summary>
        public void TransposeBySemitones(int semitones) {
            // Only played strings move; -1 entries stay -1, so muted strings remain muted.
            // Example: shifting {0,2,2,2,0,-1} by 2 gives {2,4,4,4,2,-1}.
            int Length = Frets.Length;
            for (int i = 0; i != Length; i++) {
                if (Frets[i] >= 0)
                    Frets[i] += semitones;
            }

            // Both cached bounds depend on Frets, so they must be refreshed after the shift.
            UpdateMinAndMaxFrets();

            // The root moves with the frets and wraps at 12, e.g. root 9 shifted by 5 gives 14,
            // stored as 2.
            RootPitchClass = RootPitchClass + semitones;
            if (RootPitchClass >= 12)
                RootPitchClass = RootPitchClass % 12;
        }

        /// <summary>
        /// Updates MinimumFret and MaximumFret
        /// </summary>
        private void UpdateMinAndMaxFrets() {
            int Length = Frets.Length;

            // Starting from 0 and 128 lets the first played fret replace both; if every string is
            // -1 the bounds stay at 128 and 0, which puts such a chord past any maximumFret filter
            // in FindFretboardVoicings.
            this.MaximumFret = 0;
            this.MinimumFret = 128;

            for (int i = 0; i != Length; i++) {
                int fret = Frets[i];

                // Unplayed strings count toward neither bound.
                if (fret < 0)
                    continue;

                if (fret < this.MinimumFret)
                    this.MinimumFret = fret;
                if (fret > this.MaximumFret)
                    this.MaximumFret = fret;
            }
        }

        /// <summary>
        /// For the first-inversion types this is the third above the root rather than the root; see
        /// GetBassPitchClass.
        /// </summary>
        public int GetBassNotePitchClass() {
            return GetBassPitchClass(RootPitchClass, Type);
        }
    }
    /// <summary>
    /// A chord named only by type and root; both the constructor and transposition pass the root
    /// through NormalizePitchClass, so it stays within 0 to 11, e.g. -3 becomes 9.
    /// </summary>
    public class TypedChord {
        public ChordType Type { private set; get; }
        public int RootPitchClass { private set; get; }

        public TypedChord(ChordType type, int rootPitchClass) {
            this.Type = type;
            this.RootPitchClass = NormalizePitchClass(rootPitchClass);
        }

        public void TransposeBySemitones(int semitones) {
            RootPitchClass = NormalizePitchClass(RootPitchClass + semitones);
        }
    }
    /// <summary>
    /// Interval pattern of one chord type plus its cached mask; the interval array is stored by
    /// reference, not copied.
    /// </summary>
    public class ChordNotesPrototype {
        public ChordType Type {
            private set;
            get;
        }
        public int[] SemitoneIntervalsFromRoot {
            private set;
            get;
        }
        public int PrototypePitchClassBits {
            private set;
            get;
        }
        public ChordNotesPrototype(ChordType type, int[] semitoneIntervalsFromRoot) {
            Type = type;
            SemitoneIntervalsFromRoot = semitoneIntervalsFromRoot;
            // Mask with the root at bit 0: {0,4,7} sets bits 0, 4 and 7, giving 145, the value
            // IdentifyChord compares against.
            PrototypePitchClassBits = GetPitchClassBits(SemitoneIntervalsFromRoot, 0);
        }
        public override string ToString() {
            return "ChordNotesPrototype: type = " + Type + ", pitch class bits " + DescribeBits(PrototypePitchClassBits);
        }
    }

    /// <summary>
    /// Orders voicings by ascending lowest played fret.
    /// </summary>
    public class MinimumFretComparer : IComparer<FretboardChord> {
        public int Compare(FretboardChord x, FretboardChord y) {
            return x.MinimumFret.CompareTo(y.MinimumFret);
        }
    }
    /// <summary>
    /// Seventh9 maps to "9", and types without a case, including None and both first inversions,
    /// yield an empty string just like Major.
    /// </summary>
    public static string GetChordSuffix(ChordType chordType) {
        switch (chordType) {
        case ChordType.Major:
            return string.Empty;
        case ChordType.Minor:
            return "m";
        case ChordType.Fifth:
            return "5";
        case ChordType.Seventh:
            return "7";
        case ChordType.MajorSeventh:
            return "maj7";
        case ChordType.MinorSeventh:
            return "m7";
        case ChordType.SeventhSharp9:
            return "7#9";
        case ChordType.Sus4:
            return "sus4";
        case ChordType.Add9:
            return "add9";
        case ChordType.Sus2:
            return "sus2";
        case ChordType.SeventhSus4:
            return "7sus4";
        case ChordType.Seventh9:
            return "9";

        default:
            return string.Empty;
        }
    }

    /// <summary>
    /// Sets bit p for each pitch class p after shifting by semitoneTransposeBy and folding with
    /// NormalizePitchClass, so octaves and duplicates collapse into one bit. Example: notes
    /// {62,66,69} shifted by -2 become 60, 64 and 67, pitch classes 0, 4 and 7, giving 145; an
    /// empty list gives 0.
    /// </summary>
    public static int GetPitchClassBits(IList<int> noteValues, int semitoneTransposeBy) {
        int length = noteValues.Count;
        int combination = 0;
        for (int i = 0; i != length; i++) {
            int existingBitIndex = NormalizePitchClass(noteValues[i] + semitoneTransposeBy);
            combination = combination | (1 << (existingBitIndex));
        }
        return combination;
    }

    /// <summary>
    /// With this list IdentifyChord can only return these nine types or None; the order of
    /// intervals within an array does not matter because only the mask is compared, e.g.
    /// SeventhSharp9 lists 3 last.
    /// </summary>
    public static List<ChordNotesPrototype> BuildChordPrototypes() {
        List<ChordNotesPrototype> prototypes = new List<ChordNotesPrototype>();
        prototypes.Add(new ChordNotesPrototype(ChordType.Major, new int[] { 0, 4, 7 }));
        prototypes.Add(new ChordNotesPrototype(ChordType.Minor, new int[] { 0, 3, 7 }));
        prototypes.Add(new ChordNotesPrototype(ChordType.Fifth, new int[] { 0, 7 }));
        prototypes.Add(new ChordNotesPrototype(ChordType.Seventh, new int[] { 0, 4, 7, 10 }));
        prototypes.Add(new ChordNotesPrototype(ChordType.MajorSeventh, new int[] { 0, 4, 7, 11 }));
        prototypes.Add(new ChordNotesPrototype(ChordType.MinorSeventh, new int[] { 0, 3, 7, 10 }));
        prototypes.Add(new ChordNotesPrototype(ChordType.SeventhSharp9, new int[] { 0, 4, 7, 10, 3 }));
        prototypes.Add(new ChordNotesPrototype(ChordType.Sus2, new int[] { 0, 2, 7 }));
        prototypes.Add(new ChordNotesPrototype(ChordType.Sus4, new int[] { 0, 5, 7 }));
        return prototypes;
    }

    /// <summary>
    /// For each root 0 to 11 the notes are shifted down by that root and the mask must equal a
    /// prototype mask exactly, so any extra or missing pitch class prevents a match; candidates are
    /// collected in root order, then prototype order.
    /// </summary>
    public static TypedChord IdentifyChord(IList<int> noteValues, List<ChordNotesPrototype> prototypes) {
        int nNotes = noteValues.Count;
        // Fewer than two notes are not treated as a chord, and the result is None with root 0.
        if (nNotes < 2) {
            return new TypedChord(ChordType.None, 0);
        }

        int nPrototypes = prototypes.Count;
        List<TypedChord> candidates = new List<TypedChord>();

        // The lowest note value, not the first in the list, decides the bass used for tie-breaking
        // below.
        int lowestNote = noteValues[0];
        for (int i = 1; i < nNotes; i++) {
            if (noteValues[i] < lowestNote)
                lowestNote = noteValues[i];
        }
        int lowestPitchClass = NormalizePitchClass(lowestNote);

        for (int root = 0; root != 12; root++) {
            int bits = GetPitchClassBits(noteValues, -root);
            for (int j = 0; j != nPrototypes; j++) {
                ChordNotesPrototype prototype = prototypes[j];
                if (prototype.PrototypePitchClassBits == bits) {
                    candidates.Add(new TypedChord(prototype.Type, root));
                }
            }
        }

        if (candidates.Count == 0) {
            return new TypedChord(ChordType.None, 0);
        }

        // Prefer the chord whose root is the lowest note
        int nCandidates = candidates.Count;
        // Several roots can match the same notes. Example: C, F and G match Sus4 at root 0 and
        // Sus2 at root 5; with C lowest, root 0 equals the bass pitch class and C sus4 is
        // returned, while with F lowest the Sus2 at root 5 wins.
        for (int i = 0; i < nCandidates; i++) {
            if (candidates[i].RootPitchClass == lowestPitchClass)
                return candidates[i];
        }
        // When no candidate has its root in the bass, the one with the smallest root is returned.
        return candidates[0];
    }

    /// <summary>
    /// Returns the fret offset by which frets differ from referenceFrets on every played string,
    /// or noMatch if the strings played differ or the offsets are not equal and within range.
    /// </summary>
    public static int MatchFretOffset(IList<int> frets, IList<int> referenceFrets, int noMatch = -100, int minimumOffset = 0, int maximumOffset = 12) {
        // Arrays of different lengths, such as a six-string shape against a four-string one, never
        // match.
        if (frets.Count != referenceFrets.Count)
            return noMatch;

        // offset holds noMatch until a played string is seen; if every string is unplayed it is
        // returned unchanged, so an all-muted shape counts as no match.
        int offset = noMatch;
        int length = frets.Count;
        for (int i = 0; i < length; i++) {
            // Only -1 counts as unplayed here.
            bool referencePlayed = referenceFrets[i] != -1;
            bool played = frets[i] != -1;
            if (referencePlayed != played)
                return noMatch;
            if (!played)
                continue;

            int difference = frets[i] - referenceFrets[i];
            // Example: frets {3,5,5,5,3,-1} against {0,2,2,2,0,-1} differ by 3 on every played
            // string, so 3 is returned; with the defaults a difference of -1 or 13 fails.
            if (difference < minimumOffset || maximumOffset < difference)
                return noMatch;

            // Every played string must agree on one and the same difference.
            if (offset == noMatch)
                offset = difference;
            else if (offset != difference)
                return noMatch;
        }
        return offset;
    }

    /// <summary>
    /// noteValues is matched as a fret array against each chord's Frets; the first chord whose
    /// shape equals it exactly, or that is transposable and equals it shifted up 1 to 12 frets, is
    /// returned as a transposed copy.
    /// </summary>
    public static FretboardChord FindFirstMatchingVoicing(IList<int> noteValues, List<FretboardChord> potentialChords) {
        int nChords = potentialChords.Count;
        // This must lie outside the 0 to 12 offset range so that a failed match cannot be read as
        // a shift.
        int lastTuningValues = -100; // Value returned when nothing matches
        for (int i = 0; i < nChords; i++) {
            FretboardChord chord = potentialChords[i];
            int chordRootSemitoneTransposition = MatchFretOffset(noteValues, chord.Frets, lastTuningValues, 0, 12);
            // An offset of 0 means the input is the stored shape itself, which is accepted even
            // for chords that are not transposable.
            bool strumming = chordRootSemitoneTransposition == 0;

            // Return the first chord matching as it is, or any transposable chord matching after transposing
            if (strumming || (chord.Transposable && chordRootSemitoneTransposition > 0)) {
                // Create the new transposed chord
                FretboardChord newChord = new FretboardChord(chord);
                // Frets and root move together by the found offset; with offset 0 the copy equals
                // the stored chord.
                newChord.TransposeBySemitones(chordRootSemitoneTransposition);
                return newChord;
            }
        }
        // This is also the result for an empty list of chords.
        return null; // No chord found
    }

    /// <summary>
    /// For MajorFirstInversion the bass is the major third above the root and for
    /// MinorFirstInversion the minor third, e.g. root 9 with MajorFirstInversion gives (9 + 4) % 12
    /// = 1; every other type has the root in the bass.
    /// </summary>
    public static int GetBassPitchClass(int pitchClass, ChordType type) {
        if (type == ChordType.MajorFirstInversion) {
            return (pitchClass + 4) % 12;
        } else if (type == ChordType.MinorFirstInversion) {
            return (pitchClass + 3) % 12;
        }

        return pitchClass;
    }

    /// <summary>
    /// Returns transposed copies of every starting chord of the given type whose lowest played fret
    /// after moving to the requested root is at most maximumFret, ordered by that fret.
    /// </summary>
    public static List<FretboardChord> FindFretboardVoicings(List<FretboardChord> startingChords, ChordType type, int pitchClass, int maximumFret = 10) {
        int nChords = startingChords.Count;
        List<FretboardChord> chords = new List<FretboardChord>();
        // Adding 12 keeps the difference to each stored root non-negative for a target within 0 to
        // 11, so the remainder below is an upward shift of 0 to 11 semitones; e.g. target 2 and
        // stored root 9 give 14 - 9 = 5.
        pitchClass += 12;
        for (int i = 0; i < nChords; i++) {
            FretboardChord chord = startingChords[i];
            if (chord.Type != type) {
                continue;
            }
            int semitoneTransposeBy = pitchClass - chord.RootPitchClass;
            semitoneTransposeBy = semitoneTransposeBy % 12;
            // A fixed shape is kept only when it already has the requested root.
            if (semitoneTransposeBy != 0 && chord.Transposable == false) {
                // Not transposable
                continue;
            }
            FretboardChord chordCopy = new FretboardChord(chord);
            chordCopy.TransposeBySemitones(semitoneTransposeBy);
            // An all-muted shape has MinimumFret 128 and is always dropped here.
            if (chordCopy.MinimumFret <= maximumFret) {
                chords.Add(chordCopy);
            }
        }

        // sort by playability, that is, lowest fret utilization
        chords.Sort(new MinimumFretComparer());
        // List.Sort is not stable, so voicings that share a lowest fret come back in no guaranteed
        // order.
        return chords;
    }

    /// <summary>
    /// Six-string shapes with one fret per string and -1 for unplayed strings; each root is a
    /// ChordPcs value, that is, semitones above C. Only the Major shape built with false is fixed,
    /// so FindFretboardVoicings can slide every other entry to any root.
    /// </summary>
    public static List<FretboardChord> BuildFretboardChords() {
        List<FretboardChord> chordVariations = new List<FretboardChord>();

        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.R, new int[] { 0, 1, 0, 2, 3, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.M6, new int[] { 0, 2, 2, 2, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.M3, new int[] { 0, 0, 1, 2, 2, 0 }));
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.M3, new int[] { -1, 0, 1, 2, 2, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.M3, new int[] { 0, 0, 1, 2, -1, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.M3, new int[] { -1, -1, 1, 2, 2, 0 }));
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.M2, new int[] { 2, 3, 2, 0, -1, -1 }));
        // Not transposable, so it is only offered for root pitch class 7.
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.P5, new int[] { 3, 0, 0, 0, 2, 3 }, false));

        chordVariations.Add(new FretboardChord(ChordType.Minor, (int)ChordPcs.M6, new int[] { 0, 1, 2, 2, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Minor, (int)ChordPcs.M3, new int[] { 0, 0, 0, 2, 2, 0 }));
        chordVariations.Add(new FretboardChord(ChordType.Minor, (int)ChordPcs.M2, new int[] { 1, 3, 2, 0, -1, -1 }));

        chordVariations.Add(new FretboardChord(ChordType.Fifth, (int)ChordPcs.M6, new int[] { -1, -1, 2, 2, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Fifth, (int)ChordPcs.M6, new int[] { -1, -1, -1, 2, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Fifth, (int)ChordPcs.M3, new int[] { -1, -1, -1, 2, 2, 0 }));
        chordVariations.Add(new FretboardChord(ChordType.Fifth, (int)ChordPcs.M3, new int[] { -1, -1, -1, -1, 2, 0 }));
        chordVariations.Add(new FretboardChord(ChordType.Fifth, (int)ChordPcs.M2, new int[] { -1, 3, 2, 0, -1, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Fifth, (int)ChordPcs.M2, new int[] { -1, -1, 2, 0, -1, -1 }));

        chordVariations.Add(new FretboardChord(ChordType.Seventh, (int)ChordPcs.M7, new int[] { -1, 0, 2, 1, 2, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Seventh, (int)ChordPcs.M6, new int[] { 0, 2, 0, 2, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Seventh, (int)ChordPcs.M3, new int[] { 0, 0, 1, 0, 2, 0 }));
        chordVariations.Add(new FretboardChord(ChordType.Seventh, (int)ChordPcs.M2, new int[] { 2, 1, 2, 0, -1, -1 }));

        chordVariations.Add(new FretboardChord(ChordType.MajorSeventh, (int)ChordPcs.R, new int[] { 0, 0, 0, 2, 3, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.MajorSeventh, (int)ChordPcs.M6, new int[] { 0, 2, 1, 2, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.MajorSeventh, (int)ChordPcs.M3, new int[] { -1, 0, 1, 1, -1, 0 }));
        chordVariations.Add(new FretboardChord(ChordType.MajorSeventh, (int)ChordPcs.M2, new int[] { 2, 2, 2, 0, -1, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.MajorSeventh, (int)ChordPcs.P4, new int[] { 0, 1, 2, 3, -1, -1 }));

        chordVariations.Add(new FretboardChord(ChordType.MinorSeventh, (int)ChordPcs.M6, new int[] { 0, 1, 0, 2, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.MinorSeventh, (int)ChordPcs.M3, new int[] { 0, 0, 0, 0, 2, 0 }));
        chordVariations.Add(new FretboardChord(ChordType.MinorSeventh, (int)ChordPcs.M2, new int[] { 1, 1, 2, 0, -1, -1 }));

        chordVariations.Add(new FretboardChord(ChordType.Sus4, (int)ChordPcs.M6, new int[] { 0, 3, 2, 2, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Sus4, (int)ChordPcs.M3, new int[] { 0, 0, 2, 2, 2, 0 }));
        chordVariations.Add(new FretboardChord(ChordType.Sus4, (int)ChordPcs.M2, new int[] { 3, 3, 2, 0, -1, -1 }));

        chordVariations.Add(new FretboardChord(ChordType.Add9, (int)ChordPcs.R, new int[] { 0, 3, 0, 2, 3, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Add9, (int)ChordPcs.M3, new int[] { 2, 0, 1, 2, -1, -1 }));

        chordVariations.Add(new FretboardChord(ChordType.Sus2, (int)ChordPcs.M6, new int[] { 0, 0, 2, 2, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Sus2, (int)ChordPcs.M2, new int[] { 0, 3, 2, 0, -1, -1 }));

        chordVariations.Add(new FretboardChord(ChordType.SeventhSus4, (int)ChordPcs.M6, new int[] { 0, 3, 0, 2, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.SeventhSus4, (int)ChordPcs.M3, new int[] { 0, 0, 2, 0, 2, 0 }));
        chordVariations.Add(new FretboardChord(ChordType.SeventhSus4, (int)ChordPcs.M2, new int[] { 3, 1, 2, 0, -1, -1 }));

        // Inversions
        chordVariations.Add(new FretboardChord(ChordType.MajorFirstInversion, (int)ChordPcs.R, new int[] { 0, 1, 0, -1, -1, 0 }));
        chordVariations.Add(new FretboardChord(ChordType.MajorFirstInversion, (int)ChordPcs.R, new int[] { 0, 1, 0, 2, -1, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.MajorFirstInversion, (int)ChordPcs.P5, new int[] { -1, 3, 0, 0, 2, -1 }));

        // These two use root pitch classes 10 and 3. The table has no shape for Seventh9 or
        // MinorFirstInversion, so FindFretboardVoicings returns an empty list for those types.
        chordVariations.Add(new FretboardChord(ChordType.SeventhSharp9, (int)ChordPcs.m7, new int[] { -1, 2, 1, 0, 1, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.SeventhSharp9, (int)ChordPcs.m3, new int[] { 2, 2, 0, 1, -1, -1 }));

        return chordVariations;
    }

    /// <summary>
    /// Four-string shapes in the same format, covering only Major, Minor and Fifth, so other types
    /// yield no ukulele voicings. Three Major shapes come in pairs: a fixed version using all
    /// strings and a transposable one with the last string set to -1.
    /// </summary>
    public static List<FretboardChord> BuildUkuleleChords() {
        List<FretboardChord> chordVariations = new List<FretboardChord>();

        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.R, new int[] { 3, 0, 0, 0 }, false));
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.R, new int[] { 3, 0, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.M2, new int[] { 0, 2, 2, 2 }, false));
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.M2, new int[] { 0, 2, 2, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.P4, new int[] { 0, 1, 0, 2 }, false));
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.P4, new int[] { 0, 1, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Major, (int)ChordPcs.M6, new int[] { 0, 0, 1, 2 }));

        chordVariations.Add(new FretboardChord(ChordType.Minor, (int)ChordPcs.M6, new int[] { 0, 0, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Minor, (int)ChordPcs.M2, new int[] { 0, 1, 2, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Minor, (int)ChordPcs.d5, new int[] { 0, 2, 1, -1 }));

        chordVariations.Add(new FretboardChord(ChordType.Fifth, (int)ChordPcs.M3, new int[] { 2, 0, -1, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Fifth, (int)ChordPcs.R, new int[] { -1, 3, 0, -1 }));
        chordVariations.Add(new FretboardChord(ChordType.Fifth, (int)ChordPcs.R, new int[] { -1, -1, 0, 0 }));
        chordVariations.Add(new FretboardChord(ChordType.Fifth, (int)ChordPcs.P4, new int[] { -1, 1, 0, -1 }));

        return chordVariations;
    }

    /// <summary>
    /// Reads a note letter A to G in either case and an optional '#' or 'b' as the second
    /// character; any other second character and everything after it are ignored, so "Am" reads as
    /// 9. Null, empty input or an unknown letter returns -1.
    /// </summary>
    public static int ParseRootPitchClass(string str) {
        int value = 0;
        char noteChar = 'C';
        if (!string.IsNullOrEmpty(str))
            noteChar = Char.ToUpper(str[0]);
        else
            return -1;

        switch (noteChar) {
        case 'C':
            value = (int)ChordPcs.R;
            break;
        case 'D':
            value = (int)ChordPcs.M2;
            break;
        case 'E':
            value = (int)ChordPcs.M3;
            break;
        case 'F':
            value = (int)ChordPcs.P4;
            break;
        case 'G':
            value = (int)ChordPcs.P5;
            break;
        case 'A':
            value = (int)ChordPcs.M6;
            break;
        case 'B':
            value = (int)ChordPcs.M7;
            break;
        default:
            value = -1;
            break;
        }

        if (value == -1)
            return -1; // Invalid note string

        int accident = 0;

        if (str.Length > 1) {
            char accidentChar = str[1];
            switch (accidentChar) {
            case '#':
                accident = 1;
                break;
            case 'b':
                accident = -1;
                break;
            default:
                accident = 0;
                break;
            }
        }

        // The sum wraps into 0 to 11: "Bb" gives 11 - 1 = 10, "Cb" gives -1 + 12 = 11 and "B#"
        // gives 12 - 12 = 0.
        int semitone = value + accident;
        if (semitone < 0)
            semitone += 12;
        else if (semitone >= 12)
            semitone -= 12;

        return semitone;
    }

    /// <summary>
    /// Adds 120, a multiple of 12, until the value is non-negative, so the class is unchanged, then
    /// takes the remainder; e.g. -1 becomes 119 and then 11, and 26 becomes 2.
    /// </summary>
    public static int NormalizePitchClass(int pitchClass) {
        while (pitchClass < 0) {
            pitchClass += 120;
        }
        return pitchClass % 12;
    }

    /// <summary>
    /// Binary digits followed by the decimal value in parentheses, e.g. 145 gives "10010001(145)".
    /// </summary>
    public static string DescribeBits(int bits) {
        return Convert.ToString(bits, 2) + "(" + bits + ")";
    }
}
