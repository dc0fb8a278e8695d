/*
 * A chromatic tuner: HandleAudioInput passes each audio block to Detector, and any pitch it
 * reports goes to ProcessPitch. ProcessPitch picks the string whose reference frequency is nearest
 * in hertz, or the forced target string, and moves a lock counter up or down depending on how
 * steady the pitch is. While locked, UpdateCents keeps a smoothed frequency and its cents offset.
 * UpdateLockState turns the counter into a locked or unlocked state with hysteresis, and
 * UpdateStability then smooths the cents and records them in PitchHistory. Static helpers name
 * MIDI notes in several conventions and convert between MIDI numbers and hertz.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
  /// <summary>
  /// Chromatic Tuner.
  /// </summary>
  public class Tuner2
  {
    /// <summary>
    /// Each table has twelve entries indexed by pitch class (midiNote % 12, 0 = C); this mixed
    /// table uses sharps for C# and F# and flats for Eb, Ab and Bb.
    /// </summary>
    public static readonly string[] NoteNamesEnglishMixed = new string[] { "C", "C#", "D", "Eb", "E", "F", "F#", "G", "Ab", "A", "Bb", "B" };
    public static readonly string[] NoteNamesEnglishSharp = new string[] { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
    public static readonly string[] NoteNamesEnglishUnicodeSharp = new string[] { "C", "C" + '♯', "D", "D" + '♯', "E", "F", "F" + '♯', "G", "G" + '♯', "A", "A" + '♯', "B" };
    public static readonly string[] NoteNamesEnglishFlat = new string[] { "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab", "A", "Bb", "B" };
    public static readonly string[] NoteNamesEnglishUnicodeFlat = new string[] { "C", "D" + '♭', "D", "E" + '♭', "E", "F", "G" + '♭', "G", "A" + '♭', "A", "B" + '♭', "B" };
    public static readonly string[] NoteNamesGermanSharp = new string[] { "C", "C" + '♯', "D", "D" + '♯', "E", "F", "F" + '♯', "G", "G" + '♯', "A", "A" + '♯', "H" };
    public static readonly string[] NoteNamesGermanFlat = new string[] { "C", "D" + '♭', "D", "E" + '♭', "E", "F", "G" + '♭', "G", "A" + '♭', "A", "H" + '♭', "H" };
    public static readonly string[] NoteNamesNeoLatinSharp = new string[] { "Do", "Do" + '♯', "Re", "Re" + '♯', "Mi", "Fa", "Fa" + '♯', "Sol", "Sol" + '♯', "La", "La" + '♯', "Si" };
    public static readonly string[] NoteNamesNeoLatinFlat = new string[] { "Do", "Re" + '♭', "Re", "Mi" + '♭', "Mi", "Fa", "Sol" + '♭', "Sol", "La" + '♭', "La", "Si" + '♭', "Si" };
    public static readonly string[] NoteNamesFrenchSharp = new string[] { "Ut", "Ut" + '♯', "Re", "Re" + '♯', "Mi", "Fa", "Fa" + '♯', "Sol", "Sol" + '♯', "La", "La" + '♯', "Si" };
    public static readonly string[] NoteNamesFrenchFlat = new string[] { "Ut", "Re" + '♭', "Re", "Mi" + '♭', "Mi", "Fa", "Sol" + '♭', "Sol", "La" + '♭', "La", "Si" + '♭', "Si" };
    public static readonly string[] NoteNamesJapaneseSharp = new string[] { "ハ", "嬰" + 'ハ', "ニ", "嬰" + 'ニ', "ホ", "ヘ", "嬰" + 'ヘ', "ト", "嬰" + 'ト', "イ", "嬰" + 'イ', "ロ" };
    public static readonly string[] NoteNamesJapaneseFlat = new string[] { "ハ", "変" + 'ニ', "ニ", "変" + 'ホ', "ホ", "ヘ", "変" + 'ト', "ト", "変" + 'イ', "イ", "変" + 'ロ', "ロ" };
    public static readonly string[] NoteNamesJapaneseRomanjiSharp = new string[] { "Ha", "Ei-Ha", "Ni", "Ei-ni", "Ho", "He", "Ei-he", "To", "Ei-to", "I", "Ei-i", "Ro" };
    public static readonly string[] NoteNamesJapaneseRomanjiFlat = new string[] { "Ha", "Hen-ni", "Ni", "Hen-ho", "Ho", "He", "Hen-to", "To", "Hen-i", "I", "Hen-ro", "Ro" };
    public static readonly string[] NoteNamesKoreanSharp = new string[] { "도", "도" + '샵', "레", "레" + '샵', "미", "파", "파" + '샵', "솔", "솔" + '샵', "라", "라" + '샵', "시" };
    public static readonly string[] NoteNamesKoreanFlat = new string[] { "도", "레" + '플' + '랫', "레", "미" + '플' + '랫', "미", "파", "솔" + '플' + '랫', "솔", "라" + '플' + '랫', "라", "시" + '플' + '랫', "시" };
    public static readonly string[] NoteNamesKoreanRomanjiSharp = new string[] { "To", "To" + '♯', "Re", "Re" + '♯', "Mi", "Pa", "Pa" + '♯', "So", "So" + '♯', "Ra", "Ra" + '♯', "Shi" };
    public static readonly string[] NoteNamesKoreanRomanjiFlat = new string[] { "To", "Re" + '♭', "Re", "Mi" + '♭', "Mi", "Pa", "So" + '♭', "So", "Ra" + '♭', "Ra", "Shi" + '♭', "Shi" };
    public static readonly string[] NoteNamesRussianSharp = new string[] { "До", "До" + '♯', "Ре", "Ре" + '♯', "Ми", "Фа", "Фа" + '♯', "Соль", "Соль" + '♯', "Ля", "Ля" + '♯', "Си" };
    public static readonly string[] NoteNamesRussianFlat = new string[] { "До", "Ре" + '♭', "Ре", "Ми" + '♭', "Ми", "Фа", "Соль" + '♭', "Соль", "Ля" + '♭', "Ля", "Си" + '♭', "Си" };
    /// <summary>
    /// MatchesKnownTuning compares each key element by element, and the bool is what it returns on
    /// a match; array keys compare by reference, so entries can be found only by scanning, not by
    /// indexer lookup.
    /// </summary>
    public static readonly Dictionary<sbyte[], bool> TuningPatterns = new Dictionary<sbyte[], bool> {
          {new sbyte[]{ 63, 58, 54, 49, 44, 39 }, false},
          { new sbyte[]{ 65, 60, 56, 51, 46, 41 }, false },
          { new sbyte[]{ 65,60, 55, 50, 45, 40 }, false },
          { new sbyte[]{ 67, 64, 57, 50, 43, 36 }, false }
        };


    /// <summary>
    /// Same -1 value the fields targetString, lockedString and candidateString use for "none".
    /// </summary>
    public const int NoSelection = -1;
    private const float FrequencySmoothing = 0.25f;
    private const int MinLockCount = 0;
    private const int MaxLockCount = 0x11;
    private const int UnlockThreshold = 2;
    private const int LockThreshold = 4;
    private const float DeviationSmoothing = 0.5f;
    private const float InitialPeakLevel = 0.08f;
    private const float SignalThreshold = 0.1f;
    /// <summary>
    /// Chooses the table in GetLocalizedNoteName; a value with no case falls back to the ASCII
    /// English tables.
    /// </summary>
    public enum Convention
    {
      English,
      German,
      NeoLatin,
      Japanese,
      Korean,
      Russian,
      French,
      JapaneseRomanji,
      KoreanRomanji
    }

    /// <summary>
    /// Static initializers run in textual order, so this is set before InverseLogOfTwo divides by
    /// it.
    /// </summary>
    public static readonly float LogOfTwo = Mathf.Log(2f);
    /// <summary>
    /// Pitch of MIDI note 69, the anchor for MidiToFrequency and FrequencyToMidi.
    /// </summary>
    private float referenceFrequency = 440f;
    /// <summary>
    /// Running average of the cents offset; each UpdateStability call weights the old value and the
    /// new cents 0.5 each.
    /// </summary>
    private float smoothedDeviation;
    private float normalizedDeviation;
    /// <summary>
    /// Ring of 20 absolute gaps between the previous smoothed deviation and each new cents value,
    /// cleared by ResetStability.
    /// </summary>
    private float[] deviationHistory = new float[20];
    /// <summary>
    /// Lets UpdateStability notice a lock moving to a different string and restart the stable
    /// count.
    /// </summary>
    private int lastLockedString;
    private int deviationHistoryIndex;
    private int stableCount;
    /// <summary>
    /// Cap for stableCount and denominator of GetStabilityRatio, so the ratio runs from 0 to 1.
    /// </summary>
    private int maxStableCount = 16;
    /// <summary>
    /// PitchHistory is a 64-slot ring: PitchHistoryIndex is the next slot to write and
    /// PitchHistoryCount grows up to 64; locked entries hold the deviation in semitones, unlocked
    /// ones hold -10000.
    /// </summary>
    public int PitchHistoryIndex;
    public int PitchHistoryCount;
    public float[] PitchHistory = new float[64];
    /// <summary>
    /// Must be assigned before HandleAudioInput; while it is null that method logs an error and
    /// returns.
    /// </summary>
    public ExerciseEvaluator Detector;
    public static readonly float InverseLogOfTwo = 1f / LogOfTwo;


    /// <summary>
    /// Previous raw frequency, compared against each new one to decide whether the pitch is stable.
    /// </summary>
    private float lastFrequency;
    private bool hasSignal;
    private float smoothedFrequency;
    /// <summary>
    /// Loudest recent RMS; hasSignal compares the current level against it, and it drops back to
    /// 0.08 on unlock or when a new string is adopted.
    /// </summary>
    private float peakLevel = 0.08f;
    /// <summary>
    /// -1 means automatic string detection; an index forces every reading to be measured against
    /// that string.
    /// </summary>
    private int targetString = -1;
    private bool isLocked;
    private float centsOffset;
    /// <summary>
    /// Hysteresis counter clamped to 0..17: the tuner locks above 4 and unlocks below 2.
    /// </summary>
    private int lockCounter;
    private int lockedString = -1;
    /// <summary>
    /// Parallel to stringNames and stringOctaves by index; the defaults are standard six-string
    /// guitar tuning, E2 through E4.
    /// </summary>
    private float[] stringFrequencies = new float[] { 82.4069f, 110f, 146.8324f, 195.9977f, 246.9417f, 329.6276f };
    private string[] stringNames = new String[] { "E", "A", "D", "G", "B", "E" };
    private int[] stringOctaves = new int[] { 2, 2, 3, 3, 3, 4 };
    /// <summary>
    /// In target mode, the string the input appears to be on when it is clearly not the target;
    /// otherwise -1.
    /// </summary>
    private int candidateString = -1;

    public Tuner2()
    {
      ResetStability();
    }

    public int GetLockedString()
    {
      // Returns -1 while unlocked even if lockedString still holds an index.
      return !isLocked ? -1 : lockedString;
    }

    public bool IsLocked() {
      return isLocked;
    }

    public float GetCentsOffset()
    {
      return centsOffset;
    }

    public int GetTargetString()
    {
      return targetString;
    }

    /// <summary>
    /// Accepts -1 or a valid index. Any other value logs a warning and leaves the target and lock
    /// state unchanged, though stability is still reset. Setting lockedString to the target makes
    /// the next stable reading count as the same string.
    /// </summary>
    public void SetTargetString(int stringIndex)
    {
      if (stringIndex == -1 || stringIndex >= 0 && stringIndex < GetStringCount())
      {
        targetString = stringIndex;
        lockCounter = 0;
        smoothedFrequency = 0;
        lockedString = stringIndex;
        isLocked = false;
      }
      else
      {
        Debug.LogWarning("TUNER MODE " + stringIndex + " NOT SUPPORTED");
      }
      if (stringIndex >= 0 && stringIndex < GetStringCount())
      {
        // Seeds smoothing at the target's own frequency, so the first cents reading does not start
        // from 0 Hz.
        smoothedFrequency = stringFrequencies[stringIndex];
      }
      ResetStability();
    }

    /// <summary>
    /// Drops the lock and stability but keeps lockedString and smoothedFrequency.
    /// </summary>
    public void ResetDetection()
    {
      lockCounter = 0;
      isLocked = false;
      ResetStability();
    }

    public void HandleAudioInput(float[] samples, int sampleCount, int channelCount, double time)
    {
      // A channel count other than 1 is only logged; the samples are still processed as given.
      if (channelCount != 1)
        Debug.LogError("Error in handleTunerInputAudio: numChannels != 1. TODO: implement handling this.");
      bool pitchFound = false;
      float frequency, clarity;
      if (Detector != null)
      {
        Detector.ProcessAudio(samples, sampleCount, out pitchFound, out frequency, out clarity);
      }
      else
      {
        Debug.LogError("Error in handleTunerInputAudio: welObject == null.");
        return;
      }
      // With no detected pitch all state is left as it was, including hasSignal.
      if (!pitchFound)
        return;
      ProcessPitch(frequency, clarity);
    }

    private void ResetStability()
    {
      for (int idx = 0; idx < deviationHistory.Length; idx++)
        deviationHistory[idx] = 0;
      smoothedDeviation = 0;
      stableCount = 0;
    }

    public int GetStableCount()
    {
      return stableCount;
    }

    public float GetStabilityRatio()
    {
      return (float)stableCount / (float)maxStableCount;
    }

    /// <summary>
    /// Called once per detected pitch, after UpdateLockState, so it sees this reading's lock state.
    /// </summary>
    private void UpdateStability()
    {
      if (!IsLocked())
      {
        ResetStability();
        // Marks a gap in the history so a plot can tell unlocked readings apart from real
        // deviations.
        PitchHistory[PitchHistoryIndex] = -10000f;
        PitchHistoryIndex++;
        if (PitchHistoryCount < PitchHistory.Length)
          PitchHistoryCount++;
        if (PitchHistoryIndex >= PitchHistory.Length)
          PitchHistoryIndex = 0;
        return;
      }
      if (lastLockedString != GetLockedString())
      {
        ResetStability();
        lastLockedString = GetLockedString();
      }
      float cents = GetCentsOffset();
      deviationHistory[deviationHistoryIndex] = Mathf.Abs(smoothedDeviation - cents);
      deviationHistoryIndex++;
      if (deviationHistoryIndex >= deviationHistory.Length)
        deviationHistoryIndex = 0;
      float weight = 0.5f;
      // Example: with smoothedDeviation 0, cents 10 gives 5, which is under 7 so stableCount
      // rises; another 10 gives 7.5, which lowers it.
      smoothedDeviation = (1f - weight) * smoothedDeviation + weight * cents;
      if (Mathf.Abs(smoothedDeviation) < 7f)
      {
        stableCount++;
        if (stableCount > maxStableCount)
          stableCount = maxStableCount;
      }
      else
      {
        stableCount--;
        if (stableCount < 0)
          stableCount = 0;
      }
      float range = 180f;
      float offset = range;
      float logOffset = Mathf.Log(offset);
      // Equals log2(1 + |d|/180): 0 cents maps to 0, 20 cents to about 0.152 and 180 cents to 1,
      // which spreads small offsets more widely than large ones.
      normalizedDeviation = (Mathf.Log(Mathf.Abs(smoothedDeviation) + offset) - logOffset) / (Mathf.Log(range + offset) - logOffset);
      normalizedDeviation = Mathf.Clamp(normalizedDeviation, 0f, 1f);
      // Clamp and log work on the magnitude, so the sign is restored afterwards.
      normalizedDeviation *= Mathf.Sign(smoothedDeviation);
      PitchHistory[PitchHistoryIndex] = GetSmoothedDeviation() * 0.01f;
      PitchHistoryIndex++;
      if (PitchHistoryCount < PitchHistory.Length)
        PitchHistoryCount++;
      if (PitchHistoryIndex >= PitchHistory.Length)
        PitchHistoryIndex = 0;
    }

    public float GetNormalizedDeviation()
    {
      return normalizedDeviation;
    }

    public float GetSmoothedDeviation()
    {
      return smoothedDeviation;
    }

    /// <summary>
    /// Exponential smoothing: at 110 Hz smoothed and 112 Hz input, smoothedFrequency becomes 110.5
    /// and, against 110 Hz, centsOffset is about +7.85.
    /// </summary>
    private void UpdateCents(float frequency, float targetFrequency)
    {
      smoothedFrequency = 0.75f * smoothedFrequency + 0.25f * frequency;
      centsOffset = CentsBetween(smoothedFrequency, targetFrequency);
    }

    public bool HasSignal()
    {
      return hasSignal;
    }

    public int GetCandidateString()
    {
      return candidateString;
    }

    /// <summary>
    /// Distances are linear in hertz: 100 Hz lies 17.6 Hz from E2 and 10 Hz from A2, so index 1 is
    /// chosen.
    /// </summary>
    private void ProcessPitch(float frequency, float clarity)
    {
      float distance = Mathf.Abs(stringFrequencies[0] - frequency);
      float minDistance = distance;
      int nearest = 0;
      for (int idx = 1; idx < GetStringCount(); idx++)
      {
        distance = Mathf.Abs(stringFrequencies[idx] - frequency);
        if (distance < minDistance)
        {
          nearest = idx;
          minDistance = distance;
        }
      }
      float rms = Detector.GetRecentRms();
      if (rms > peakLevel)
        peakLevel = rms;
      float relativeLevel = rms / peakLevel;
      float threshold = 0.1f;
      // The two highest-indexed strings (4 and 5 with six strings) need only half the relative
      // level to count as signal.
      if (nearest > 3)
        threshold *= 0.5f;
      hasSignal = relativeLevel > threshold;
      // Stable means a change of under 6% from the previous reading: 110 Hz then 115 Hz gives
      // 5/115.1 ≈ 0.043, which is stable.
      bool isStable = Mathf.Abs(frequency - lastFrequency) / (frequency + 0.1f) < 0.06f;
      lastFrequency = frequency;
      if (targetString >= 0)
      {
        // A candidate needs a different nearest string, a stable pitch and a gap over 3.5
        // semitones: with target E2 at 82.41 Hz, 110 Hz is about 5.0 semitones away, so
        // candidateString becomes 1.
        if (nearest != targetString && isStable && 12f * InverseLogOfTwo * Mathf.Abs(Mathf.Log(frequency + 0.01f) - Mathf.Log(stringFrequencies[targetString])) > 3.5f)
          candidateString = nearest;
        else
          candidateString = -1;
        // Whatever string was nearest, cents are measured against the target.
        nearest = targetString;
      }
      else
        candidateString = -1;
      float targetFrequency = stringFrequencies[nearest];
      bool sameString = lockedString == nearest;
      // In automatic mode, leaving a held string costs lock count; in target mode this follows
      // isStable, which is true wherever the value is read.
      bool shouldDecay = lockedString >= 0;
      if (targetString >= 0)
        shouldDecay = isStable;
      // Stable readings on the held string build lock. Readings on another string first wear down
      // the current lock, and a new string is adopted only once none is held. Unstable readings,
      // and readings with a candidate, always lose count.
      if (isStable && candidateString == -1)
      {
        if (sameString)
        {
          lockCounter++;
          UpdateCents(frequency, targetFrequency);
        }
        else if (shouldDecay)
        {
          lockCounter--;
          if (lockCounter < 2)
            lockedString = -1;
        }
        else
        {
          lockedString = nearest;
          // Adopting a string resets the counter and the peak, so the lock must build again from
          // zero.
          lockCounter = 0;
          smoothedFrequency = targetFrequency;
          peakLevel = 0.08f;
          UpdateCents(frequency, targetFrequency);
        }
      }
      else
        lockCounter--;
      UpdateLockState();
      UpdateStability();
    }

    private void UpdateLockState()
    {
      // Between 2 and 4 the previous state stays. From 0, five same-string stable readings in a
      // row are needed to lock, and from the cap of 17, sixteen losing readings to unlock.
      lockCounter = Mathf.Clamp(lockCounter, 0, 0x11);
      if (lockCounter < 2)
      {
        isLocked = false;
        peakLevel = 0.08f;
      }
      else if (lockCounter > 4)
        isLocked = true;
    }

    /// <summary>
    /// Negative when frequency is below the reference; 220 Hz against 440 Hz gives -1200.
    /// </summary>
    private float CentsBetween(float frequency, float referenceFrequency)
    {
      return 1200f * Mathf.Log(frequency / referenceFrequency) * InverseLogOfTwo;
    }

    /// <summary>
    /// The string getters do not check the index; an index out of range throws
    /// IndexOutOfRangeException.
    /// </summary>
    public string GetStringName(int stringIndex)
    {
      return stringNames[stringIndex];
    }

    public string[] GetStringNames()
    {
      // Returns the array itself, so changes made by the caller affect the tuner.
      return stringNames;
    }

    public int GetStringOctave(int stringIndex)
    {
      return stringOctaves[stringIndex];
    }

    public float GetStringFrequency(int stringIndex)
    {
      return stringFrequencies[stringIndex];
    }

    public int GetStringCount()
    {
      return stringFrequencies.Length;
    }

    /// <summary>
    /// A length mismatch is only logged; the arrays are stored by reference and stringOctaves keeps
    /// its old values. The closing SetTargetString(-1) returns to automatic detection and drops any
    /// lock.
    /// </summary>
    public void SetTuning(float[] frequencies, string[] names)
    {
      if (frequencies.Length != names.Length)
        Debug.LogError("Given tuning notes frequencies and note names lengths must match!");
      stringFrequencies = frequencies;
      stringNames = names;
      SetTargetString(-1);
    }

    public void SetTuningWithOctaves(float[] frequencies, string[] names, int[] octaves)
    {
      if (frequencies.Length != names.Length || frequencies.Length != octaves.Length)
        Debug.LogError("Given tuning notes frequencies and note names lengths must match!");
      stringFrequencies = frequencies;
      stringNames = names;
      stringOctaves = octaves;
      SetTargetString(-1);
    }

    public float MidiToFrequency(float midiNote)
    {
      // 0.083333336 is 1/12: note 60 gives 440 · 2^(-9/12) ≈ 261.63 Hz.
      return referenceFrequency * Mathf.Pow(2f, (midiNote - 69f) * 0.083333336f);
    }

    public float FrequencyToMidi(float frequency)
    {
      // Inverse of MidiToFrequency; 440 Hz gives 69 and 220 Hz gives 57, and the result is
      // fractional between notes.
      return 12f * Mathf.Log(frequency / referenceFrequency) * InverseLogOfTwo + 69f;
    }

    public static string GetNoteName(int midiNote)
    {
      // Expects a non-negative note number, because C#'s % keeps the sign of the dividend; 61
      // gives 1, "C#".
      int pitchClass = midiNote % 12;
      return NoteNamesEnglishMixed[pitchClass];
    }

    public static string GetEnglishNoteName(int midiNote, bool useSharps = true)
    {
      int pitchClass = midiNote % 12;
      if (useSharps)
        return NoteNamesEnglishSharp[pitchClass];
      return NoteNamesEnglishFlat[pitchClass];
    }

    /// <summary>
    /// English uses the tables with Unicode ♯/♭ signs; a value with no case falls back to the ASCII
    /// English tables.
    /// </summary>
    public static string GetLocalizedNoteName(int midiNote, Tuner2.Convention convention = Convention.English, bool useSharps = true)
    {
      int pitchClass = midiNote % 12;
      if (useSharps)
      {
        switch (convention)
        {
          case Convention.English:
            return NoteNamesEnglishUnicodeSharp[pitchClass];
          case Convention.German:
            return NoteNamesGermanSharp[pitchClass];
          case Convention.Japanese:
            return NoteNamesJapaneseSharp[pitchClass];
          case Convention.JapaneseRomanji:
            return NoteNamesJapaneseRomanjiSharp[pitchClass];
          case Convention.NeoLatin:
            return NoteNamesNeoLatinSharp[pitchClass];
          case Convention.Korean:
            return NoteNamesKoreanSharp[pitchClass];
          case Convention.KoreanRomanji:
            return NoteNamesKoreanRomanjiSharp[pitchClass];
          case Convention.Russian:
            return NoteNamesRussianSharp[pitchClass];
          case Convention.French:
            return NoteNamesFrenchSharp[pitchClass];
        }
        return NoteNamesEnglishSharp[pitchClass];
      }
      switch (convention)
      {
        case Convention.English:
          return NoteNamesEnglishUnicodeFlat[pitchClass];
        case Convention.German:
          return NoteNamesGermanFlat[pitchClass];
        case Convention.Japanese:
          return NoteNamesJapaneseFlat[pitchClass];
        case Convention.JapaneseRomanji:
          return NoteNamesJapaneseRomanjiFlat[pitchClass];
        case Convention.NeoLatin:
          return NoteNamesNeoLatinFlat[pitchClass];
        case Convention.Korean:
          return NoteNamesKoreanFlat[pitchClass];
        case Convention.KoreanRomanji:
          return NoteNamesKoreanRomanjiFlat[pitchClass];
        case Convention.Russian:
          return NoteNamesRussianFlat[pitchClass];
        case Convention.French:
          return NoteNamesFrenchFlat[pitchClass];
      }
      return NoteNamesEnglishFlat[pitchClass];
    }

    public static int GetOctave(int midiNote)
    {
      // 60 / 12 - 1 = 4, so MIDI 60 is octave 4.
      int octave = midiNote / 12 - 1;
      return octave;
    }

    /// <summary>
    /// Compares each pattern against the leading elements of notes, so notes needs at least as many
    /// entries as a pattern (six here). The first full match returns its value, which is false for
    /// every listed pattern, and no match returns true.
    /// </summary>
    public static bool MatchesKnownTuning(sbyte[] notes) {
      foreach (var sequence in TuningPatterns) {
        bool current = true;
        for (int counter = 0; counter < sequence.Key.Length; counter++)
        {
         if (sequence.Key[counter] != notes[counter]) {
            current = false;
            break;
          }
        }
        if (current) { return sequence.Value; }
      }
      return true;
    }
      }
}
