/*
 * Holds three independent parts of guitar audio analysis. SalienceAnalyzer owns a handle to a
 * native analysis object, sends it sample blocks and reads back per-band powers, levels and RMS
 * values. NoteTracker keeps a fret-indexed salience history and a running pitch track for each
 * string, built from successive windows. ChordFingering is a static helper that names the chord
 * formed by fretted pitch classes and lists candidate fret positions from that chord's scale mask.
 * Within this file the three do not call one another, and ChordFingering keeps its working arrays
 * in static fields that each call overwrites.
 */
using System;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Creates a salience analysis vector of the last processed block
    /// This can be used to create pitch, chord, and note transcriptions from the live audio signal
    /// </summary>
    public class SalienceAnalyzer
    {
        /// <summary>
        /// Fixed band count that both band getters use to size their output arrays;
        /// GetCriticalBandCount exposes it so callers can preallocate.
        /// </summary>
        private const int _numCriticalBands = 60;
        public int GetCriticalBandCount() => _numCriticalBands;

        /// <summary>
        /// Both RMS properties call into the native object on every read; nothing is cached on the
        /// managed side, so each read costs one native call.
        /// </summary>
        public float rmsMicTotal => SalienceGetRmsMicTotal(_salienceObjectPointer);
        public float rmsMicMinusCrosstalk => SalienceGetRmsMicMinusCrosstalk(_salienceObjectPointer);

        /// <summary>
        /// Reuses the caller's array when it already has 60 entries; otherwise the ref parameter is
        /// replaced with a fresh 60-entry array, so a caller that keeps passing the same variable
        /// allocates only once. The native call receives offset zero and the array's full length.
        /// </summary>
        public void GetCriticalBandPowers(ref float[] criticalBandPowersOut)
        {
            if (criticalBandPowersOut == null || criticalBandPowersOut.Length != _numCriticalBands)
            {
                criticalBandPowersOut = new float[_numCriticalBands];
            }
            SalienceGetCriticalBandPowers(_salienceObjectPointer, criticalBandPowersOut, UIntPtr.Zero, (UIntPtr)criticalBandPowersOut.Length);
        }

        /// <summary>
        /// Same reuse rule as GetCriticalBandPowers, but it fills the compressed per-band levels
        /// instead of the raw powers.
        /// </summary>
        public void GetCriticalBandLevels(ref float[] criticalBandCompressedLevelsOut)
        {
            if (criticalBandCompressedLevelsOut == null || criticalBandCompressedLevelsOut.Length != _numCriticalBands)
            {
                criticalBandCompressedLevelsOut = new float[_numCriticalBands];
            }
            SalienceGetCriticalBandCompressedLevels(_salienceObjectPointer, criticalBandCompressedLevelsOut, UIntPtr.Zero, (UIntPtr)criticalBandCompressedLevelsOut.Length);
        }

        public float GetLoudnessEstimate()
        {
            return SalienceGetLoudnessEstimate(_salienceObjectPointer);
        }

        /// <summary>
        /// Creates the native object and returns its address as a pointer-sized unsigned value; the
        /// constructor keeps it, and every other extern here takes it as its first argument.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)]
        static extern UIntPtr SalienceInit(float sampleRate, int windowSize);

        // Destroy object
        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        static extern void SalienceDestroy(UIntPtr objectPointer);

        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        static extern float SalienceGetRmsMicTotal(
            UIntPtr objectPointer);

        // GetRmsMicMinusCrosstalk - Returns the RMS of the mic signal after suppressing the crosstalk signal.
        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        static extern float SalienceGetRmsMicMinusCrosstalk(
            UIntPtr objectPointer);

        /// <summary>
        /// The array is marshalled as a pointer to 32-bit floats whose element count comes from the
        /// fourth argument, because SizeParamIndex counts from zero; the wrapper above passes zero
        /// as the start offset.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        static extern void SalienceGetCriticalBandPowers(
            UIntPtr objectPointer,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.R4, SizeParamIndex = 3)] float[] criticalBandPowersOut,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr arrayStartOffset,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr criticalBandPowersOutSize);

        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        static extern void SalienceGetCriticalBandCompressedLevels(
            UIntPtr objectPointer,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.R4, SizeParamIndex = 3)] float[] criticalBandCompressedLevelsOut,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr arrayStartOffset,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr criticalBandCompressedLevelsOutSize);

        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        static extern float SalienceGetLoudnessEstimate(
            UIntPtr objectPointer);

        /// <summary>
        /// The window function setter and getter use the same array, start offset and size
        /// convention; the getter fills the supplied array in place.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        static extern void SalienceSetWindowFunction(UIntPtr objectPointer,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.R4, SizeParamIndex = 3)] float[] windowFunction,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr windowFunctionStartOffset,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr windowFunctionSize);

        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        static extern void SalienceGetWindowFunction(UIntPtr objectPointer,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.R4, SizeParamIndex = 3)] float[] windowFunctionOutput,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr windowFunctionOutputStartOffset,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr windowFunctionOutputSize);

        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        static extern void SalienceSetSubtractCount(UIntPtr objectPointer, int count);

        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        static extern void SalienceSetCrosstalkCancelFactor(UIntPtr objectPointer, float count);

        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        static extern float SalienceGetCrosstalkCancelFactor(UIntPtr objectPointer);

        /// <summary>
        /// Each of the four arrays is paired with a start offset and a length, and SizeParamIndex
        /// points at that length (indices 2, 5, 8 and 11). The two trailing integers are passed
        /// through unchanged from Calculate.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)] // Do not obfuscate this function name.
        [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
        static extern void SalienceCalculate(UIntPtr objectPointer,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.R4, SizeParamIndex = 2)] float[] deinterleavedMicSamples,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr deinterleavedMicSamplesStartOffset,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr micSignalSize,

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.R4, SizeParamIndex = 5)] float[] deinterleavedGuitarSamples,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr deinterleavedGuitarSamplesStartOffset,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr guitarSignalSize,

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.R4, SizeParamIndex = 8)] float[] deinterleavedBackingTrackSamples,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr deinterleavedBackingTrackSamplesStartOffset,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr backingTrackSize,

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, ArraySubType = System.Runtime.InteropServices.UnmanagedType.R4, SizeParamIndex = 11)] float[] criticalBandMicGuitarRatiosOut,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr criticalBandMicGuitarRatiosOutStartOffset,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SysUInt)] UIntPtr criticalBandMicGuitarRatiosOutLength,

            int frequencyShiftStartedAt,
            int windowOffset);

        /// <summary>
        /// Initialise and create a new pitch analyser, with a sample rate and chunk window size.
        /// </summary>
        public SalienceAnalyzer(float sampleRate, int chunkSize)
        {
            // The handle is kept for the object's lifetime and is released only by the finalizer;
            // the chunk size is stored so the managed copy of the window function can be sized to
            // match.
            _salienceObjectPointer = SalienceInit(sampleRate, chunkSize);

            _chunkSize = chunkSize;
        }

        /// <summary>
        /// Releases the native salience object.
        /// </summary>
        ~SalienceAnalyzer()
        {
            // Runs when the garbage collector finalizes the analyzer, on the finalizer thread, so
            // the native object lives until then.
            SalienceDestroy(_salienceObjectPointer);
        }

        // Size of the window function used by the native analyser
        readonly int _chunkSize;

        /// <summary>
        /// Set once in the constructor and passed to every native call made by this class.
        /// </summary>
        UIntPtr _salienceObjectPointer;

        /// <summary>
        /// Set the windowing function of our salience analyser
        /// </summary>
        public void SetWindowFunction(float[] windowFunction)
        {
            // Allocates the managed copy with _chunkSize entries on first use; Array.Copy then
            // throws if the supplied array is longer than that, before the native setter is
            // reached.
            this._ensureWindowFunctionArrayIsInitialized();

            Array.Copy(windowFunction, _windowFunction, windowFunction.Length);

            // The native side receives the caller's array, not the managed copy; the copy only
            // serves later GetWindowFunction calls.
            SalienceSetWindowFunction(_salienceObjectPointer, windowFunction, UIntPtr.Zero, (UIntPtr)windowFunction.Length);
        }

        /// <summary>
        /// Get the window function of our salience analyser.
        /// </summary>
        public float[] GetWindowFunction()
        {
            // The native getter is queried only when the managed copy was just created;
            // afterwards, including after any SetWindowFunction call, the cached copy is returned
            // without asking the native object.
            if (this._ensureWindowFunctionArrayIsInitialized())
            {
                SalienceGetWindowFunction(_salienceObjectPointer, _windowFunction, UIntPtr.Zero, (UIntPtr)_windowFunction.Length);
            }

            // Returns the internal array itself, so changes the caller makes to it alter what
            // later calls return, though not what the native object uses.
            return this._windowFunction;
        }

        /// <summary>
        /// Sets the subtract count of the salience analyser
        /// </summary>
        public void SetSubtractCount(int count)
        {
            SalienceSetSubtractCount(_salienceObjectPointer, count);
        }

        /// <summary>
        /// Set how much of the guitar signal gets subtracted from the input mic signal
        /// </summary>
        public void SetCrosstalkCancelFactor(float value)
        {
            // Forwards the value unchanged; no range is checked on the managed side.
            SalienceSetCrosstalkCancelFactor(_salienceObjectPointer, value);
        }

        /// <summary>
        /// Get the cancel factor
        /// </summary>
        public float GetCrosstalkCancelFactor()
        {
            return SalienceGetCrosstalkCancelFactor(_salienceObjectPointer);
        }

        /// <summary>
        /// Run the salience calculator. 
        /// The input signals should be arrays of floats, normalised to the range -1...1
        /// </summary>
        /// <param name="deinterleavedGuitarSamples"> Usually a low-latency guitar signal </param>
        /// <param name="deinterleavedBackingTrackSamples">Optional, may be null.</param>
        public void Calculate(float[] deinterleavedMicSamples, float[] deinterleavedGuitarSamples, int chunkSize,
            float[] deinterleavedBackingTrackSamples, float[] criticalBandMicGuitarRatiosOut, int frequencyShiftStartedAt = -1, int windowOffset = 0)
        {

            // The mic, guitar and output arrays are dereferenced for their lengths, so they must
            // not be null; a null backing track is passed with length zero. Every array is passed
            // from index zero over its whole length.
            SalienceCalculate(_salienceObjectPointer,
                deinterleavedMicSamples, UIntPtr.Zero, (UIntPtr)deinterleavedMicSamples.Length,
                deinterleavedGuitarSamples, UIntPtr.Zero, (UIntPtr)deinterleavedGuitarSamples.Length,
                deinterleavedBackingTrackSamples, UIntPtr.Zero, (UIntPtr)(deinterleavedBackingTrackSamples != null ? deinterleavedBackingTrackSamples.Length : 0),
                criticalBandMicGuitarRatiosOut, UIntPtr.Zero, (UIntPtr)criticalBandMicGuitarRatiosOut.Length,
                frequencyShiftStartedAt, windowOffset);
        }
        //-------------------------------------- Internal -------------------------------------- 

        bool _ensureWindowFunctionArrayIsInitialized()
        {
            // Returns true only when it had to allocate, which lets GetWindowFunction fetch the
            // native window exactly once.
            if (_windowFunction != null)
                return false;

            _windowFunction = new float[_chunkSize];
            return true;
        }

        // Window function, for the FFT, to use to window the input data.
        float[] _windowFunction;


    }

    /// <summary>
    /// Tracks the pitch position of each string over successive analysis windows.
    /// </summary>
    public class NoteTracker
    {

        //-------------------------------------- Public -------------------------------------- 

        public NoteTracker(int numFrets, int numStrings)
        {
            // _maxFingeringHistory holds the string count and _maxFrets the fret count; the
            // history grid below is indexed [fret, string].
            _maxFingeringHistory = numStrings;
            _maxFrets = numFrets;

            // Keep track of pitch-timing history for individual frets
            _numSubsequentFingeringsHistory = new float[numFrets, numStrings];
            _utterancesWithOnsetLikelihood = new int[numStrings];
            _utterancesWithoutOnsetLikelihood = new int[numStrings];

            // _clear must run after the history grid and the onset counters exist; the per-string
            // track arrays are allocated below and cleared separately.
            _clear();

            // Two extra bins on each side of the fret range: AccumulatePeak computes its offset as
            // (Length - frets) / 2, which is 2, and maps fret i to Spectrum[i + 2].
            Spectrum = new float[numFrets + 4];
            _previousPeakedness = new float[numStrings];
            _peakednessContinuationFlags = new bool[numStrings];
            _peakednessFoundAtLastWindow = new bool[numStrings];
            _countPeaksFound = new int[numStrings];
            _countContinuedForFret = new int[numStrings];
            _countContinuedForOtherFret = new int[numStrings];

            // Zeroes running means, counters and flags for each string, so the first UpdateTrack
            // call starts a fresh track.
            for (int stringNumber = 0; stringNumber < numStrings; stringNumber++)
            {
                _clearPeakednessInformation(stringNumber);
            }
        }

        /// <summary>
        /// Zeroes every bin, padding included, so the caller can refill it for the next string or
        /// window.
        /// </summary>
        public void ClearSpectrum()
        {

            for (int i = 0; i < Spectrum.Length; i++)
            {
                Spectrum[i] = 0;
            }
        }

        /// <summary>
        /// Finds the strongest Spectrum bin. Only if that bin clears the thresholds below and lies
        /// inside the fret range is the whole fret range, scaled by a per-call increment, added
        /// into this string's history, and the window counted as vetoed or not.
        /// </summary>
        public void AccumulatePeak(int stringNumber, float maxCritBandPower, bool isVetoed, float firWindowPower)
        {
            // Spectrum is padded on both sides of the fret range; only maxima inside the fret range are accumulated.

            float maximal = 0;
            int imaximal = 0;
            // Find the position of the maximal salience of the fingerings
            for (int i = 0; i < Spectrum.Length; i++)
            {
                // The strict comparison keeps the first of equal maxima; an all-zero or
                // all-negative Spectrum leaves maximal at 0, which fails the test below.
                if (maximal < Spectrum[i])
                {
                    maximal = Spectrum[i];
                    imaximal = i;
                }
            }
            // A vetoed window needs a peak above 0.9 of maxCritBandPower, any other window only
            // above 0.33 of it. Example: with maxCritBandPower 2.0, a vetoed peak of 1.5 is
            // rejected because it needs more than 1.8, while the same peak would pass unvetoed.
            float minRatio = isVetoed ? SALIENCE_MIN_RATIO_FOR_LIKELY_ONSET : SALIENCE_MAX_RATIO_FOR_WEAK_ONSET;
            float minFirWindowPower = 0.5f;
            // For the padded Spectrum this is 2, the first bin that maps to fret 0.
            int windowOffset = (Spectrum.Length - _maxFrets) / 2;
            // If not found a good pitch position, exit:
            if (maximal > 0 && maximal > minRatio * maxCritBandPower && firWindowPower > minFirWindowPower && imaximal >= windowOffset && imaximal < windowOffset + _maxFrets)
            {
                // The increment normalises the spectrum so the peak bin adds exactly 1.0 for
                // vetoed windows and 0.33 otherwise. Example: a vetoed peak of 4.0 gives increment
                // 0.25, so a neighbouring bin of 2.0 adds 0.5.
                float increment = 0;
                if (isVetoed)
                {
                    // Each accepted window raises one of two per-string counters, which
                    // _getMaximaPlacement checks before trusting the history.
                    _utterancesWithOnsetLikelihood[stringNumber]++;
                    increment = 1.0f / maximal;
                }
                else
                {
                    _utterancesWithoutOnsetLikelihood[stringNumber]++;
                    increment = SALIENCE_MAX_RATIO_FOR_WEAK_ONSET / maximal;
                }

                // We found the max value and its position; Get the neighborhood, adjust increments
                for (int i = 0; i < _maxFrets; i++)
                {
                    // Only frets 0 to _maxFrets - 1 are written; padding bins are never
                    // accumulated.
                    _numSubsequentFingeringsHistory[i, stringNumber] += increment * Spectrum[i + windowOffset];
                }
            }
        }
        /// <summary>
        /// Returns false when the fret of the given string is a unison, fifth or octave of another string's fret.
        /// </summary>
        public bool IsIntervalClear(int[] fretsOnStringsSorted, int stringNumber)
        {
            // Starts true and turns false on any match; the comparison runs against every other
            // string index below _maxFingeringHistory and skips stringNumber itself, so the array
            // needs at least that many entries.
            bool penalize = true;
            int nextString = (stringNumber == 0) ? 1 : 0;
            while (nextString < _maxFingeringHistory)
            {
                int fretDist = fretsOnStringsSorted[stringNumber] - fretsOnStringsSorted[nextString];
                // The difference is this string's fret minus the other string's fret. Plus or
                // minus 12 and 24, and 0, match in either direction, but 7 and 19 match only when
                // this string's fret is higher. Example: frets 12 and 5 give 7 and return false,
                // while 5 against 12 gives -7 and does not match.
                if (fretDist == -12 || fretDist == 12 || fretDist == -24 || fretDist == 24 || fretDist == 7 || fretDist == 19 || fretDist == 0)
                    penalize = false;
                nextString++;
                // Skips the string under test; starting at 1 when stringNumber is 0 does the same
                // for the first index.
                if (nextString == stringNumber) nextString++;
            }
            return penalize;
        }


        /// <summary>
        /// Turns one string's accumulated history into a position relative to the middle of the
        /// fret range, or returns 0 when there is too little evidence or the peak sits near the
        /// middle.
        /// </summary>
        float _getMaximaPlacement(int stringNumber, bool getPitchInterpolation)
        {
            // Needs at least 3 accepted windows of one kind, vetoed or not; the two counts are not
            // added together.
            if (this._utterancesWithOnsetLikelihood[stringNumber] < MIN_STRUMS_FOR_INTERPOLATION &&
                this._utterancesWithoutOnsetLikelihood[stringNumber] < MIN_STRUMS_FOR_INTERPOLATION)
            {
                return 0;
            }
            float maximal = 0;
            int imaximal = 0;
            // Find the position of the maximal salience of the fingerings
            for (int i = 0; i < _numSubsequentFingeringsHistory.GetLength(0); i++)
            {
                if (maximal < _numSubsequentFingeringsHistory[i, stringNumber])
                {
                    maximal = _numSubsequentFingeringsHistory[i, stringNumber];
                    imaximal = i;
                }
            }
            // numFrets here is the fret count minus one, and numFrets / 2 is integer division.
            // Example: 20 frets give numFrets 19 and a centre of 9, so a peak at fret 15 yields
            // (15 - 9) / 20 = 0.3 and a peak at fret 12 yields 0.15.
            int numFrets = _numSubsequentFingeringsHistory.GetLength(0) - 1;
            float relativePosition = (float)(imaximal - numFrets / 2) / (float)_numSubsequentFingeringsHistory.GetLength(0);

            // Peaks within a quarter of the range from the centre count as no shift and return 0,
            // so the 0.15 case above stops here.
            if (relativePosition > -0.25f && relativePosition < 0.25f) return 0;

            if (!getPitchInterpolation)
            {
                return relativePosition;
            }


            // Try to find the position between points by interpolation:
            float gapPosition = imaximal;
            // Interpolation needs both neighbours, so a peak at the first or last fret keeps its
            // integer position.
            if (imaximal > 0 && imaximal < _maxFrets - 1)
            {
                // Fits a parabola through the peak and its two neighbours; average is negative at
                // a true peak, and the vertex lies -differential / (2 * average) from the peak.
                // Example: neighbours 2 and 3 around a peak of 4 give differential 0.5, average
                // -1.5 and an offset of about 0.167.
                float differential = (_numSubsequentFingeringsHistory[imaximal + 1, stringNumber] -
                    _numSubsequentFingeringsHistory[imaximal - 1, stringNumber]) / 2.0f;
                float average = (_numSubsequentFingeringsHistory[imaximal + 1, stringNumber] +
                    _numSubsequentFingeringsHistory[imaximal - 1, stringNumber]) / 2.0f - _numSubsequentFingeringsHistory[imaximal, stringNumber];

                float pointToQuadratic = -differential / (2 * average);
                // Offsets of 0.9 or more are ignored; a zero average yields an infinite or NaN
                // offset, which also fails this test and leaves the integer position.
                if (Mathf.Abs(pointToQuadratic) < 0.9f) gapPosition += pointToQuadratic;
            }
            // Continuing the example, position 15.167 gives (15.167 - 9) / 20, about 0.308, which
            // is just past the wider ±0.3 dead zone used here, so it is returned.
            relativePosition = (gapPosition - numFrets / 2) / (float)_numSubsequentFingeringsHistory.GetLength(0);
            if (relativePosition > -0.3f && relativePosition < 0.3f) return 0;
            return relativePosition;
        }
        /// <summary>
        /// Feeds one window's value for one string into that string's running track. A pitched
        /// window resets the track, a value within 0.33 of the running mean (or any value when the
        /// track is empty) extends it, and anything else counts as a deviation that may reset it.
        /// </summary>
        public void UpdateTrack(int stringNumber, bool isPitchedNow, float firWindowPower, bool checkPhase)
        {
            if (isPitchedNow)
            {
                _clearPeakednessInformation(stringNumber);
            }
            else if (this._countContinuedForFret[stringNumber] == 0 || Mathf.Abs(firWindowPower - _previousPeakedness[stringNumber]) <= MIN_ONSET_POWER_TO_UPDATE_PITCH)
            {
                // The continuation flag is raised only while a track is already running, when the
                // previous call was for a different string and this value differs from that call's
                // value by more than 0.5.
                if (this._countContinuedForFret[stringNumber] > 0 && stringNumber != LAST_CAPTURED_STRING_NUMBER && Mathf.Abs(firWindowPower - lastFirWindowPower) > MIN_DIFF_TO_PITCH_SWITCH)
                {
                    _peakednessContinuationFlags[stringNumber] = true;
                }
                // Incremental mean: after n accepted values the stored value is their average.
                // Example: a mean of 2.0 over one value, followed by 2.2, gives a count of 2 and a
                // mean of 2.1.
                this._countContinuedForFret[stringNumber]++;
                this._previousPeakedness[stringNumber] += (firWindowPower - _previousPeakedness[stringNumber]) / this._countContinuedForFret[stringNumber];
                // With checkPhase set, only the first value of a track counts as a found peak;
                // otherwise every accepted value does.
                if (this._countContinuedForFret[stringNumber] == 1 || !checkPhase)
                {
                    this._countPeaksFound[stringNumber]++;
                }
                // After 3 counted peaks the track is marked usable for GetPitch; the flag stays
                // set until the string is cleared.
                if (this._countPeaksFound[stringNumber] >= MIN_PITCHED_COUNT_FOR_INTERPOLATION)
                {
                    this._peakednessFoundAtLastWindow[stringNumber] = true;
                }
            }
            else
            {
                // The deviation counter is not reset by accepted values, so the track is cleared
                // on the first deviation when it holds at most one value, and otherwise on the
                // second deviation since the last clear.
                this._countContinuedForOtherFret[stringNumber]++;
                if (this._countContinuedForOtherFret[stringNumber] >= this._countContinuedForFret[stringNumber] || this._countContinuedForOtherFret[stringNumber] > 1)
                {
                    _clearPeakednessInformation(stringNumber);
                }
            }
            // Recorded on every call, whichever branch ran; these two fields are shared by all
            // strings and drive the string-switch test above.
            LAST_CAPTURED_STRING_NUMBER = stringNumber;
            lastFirWindowPower = firWindowPower;
        }

        /// <summary>
        /// Resets one string's track to empty: running mean 0, every counter 0 and both flags
        /// false.
        /// </summary>
        void _clearPeakednessInformation(int stringNumber)
        {
            _previousPeakedness[stringNumber] = 0;
            _peakednessFoundAtLastWindow[stringNumber] = false;
            _peakednessContinuationFlags[stringNumber] = false;
            _countContinuedForFret[stringNumber] = 0;
            _countPeaksFound[stringNumber] = 0;
            _countContinuedForOtherFret[stringNumber] = 0;

        }

        // For running pitch certainty analysis and a hit detection process:
        public float GetPitch(int stringNumber, bool hitDetected, sbyte[] stringNegativeFrets)
        {
            // harmonyCorrection is set when the running mean lies within 0.33 of the fret
            // difference to either neighbouring string in stringNegativeFrets. The index checks
            // short-circuit, so a missing neighbour at either end is never read. Example: a
            // neighbour difference of 5 and a mean of 4.8 set it.
            bool harmonyCorrection = false;
            if ((stringNumber > 0 && Mathf.Abs(_previousPeakedness[stringNumber] - (stringNegativeFrets[stringNumber - 1] - stringNegativeFrets[stringNumber])) <
                MIN_ONSET_POWER_TO_UPDATE_PITCH) ||
               (stringNumber < stringNegativeFrets.Length - 1 && Mathf.Abs(_previousPeakedness[stringNumber] - (stringNegativeFrets[stringNumber + 1] - stringNegativeFrets[stringNumber])) <
                MIN_ONSET_POWER_TO_UPDATE_PITCH))
            {
                harmonyCorrection = true;
            }

            // Running means beyond ±8.5 are never returned directly.
            bool badPitch = Mathf.Abs(_previousPeakedness[stringNumber]) > 8.5f;

            // The running mean is returned only when the track has 3 counted peaks, the
            // continuation flag is set and neither rejection applies; otherwise the accumulated
            // history decides, with hitDetected choosing whether to interpolate.
            if (_peakednessFoundAtLastWindow[stringNumber] && _peakednessContinuationFlags[stringNumber] && !harmonyCorrection && !badPitch)
            {
                return _previousPeakedness[stringNumber];
            }
            else
            {
                return _getMaximaPlacement(stringNumber, hitDetected);
            }
        }


        /// <summary>
        /// Clears the history grid, the onset counters and every string's track; Spectrum and the
        /// last-string and last-value fields keep their contents.
        /// </summary>
        public void ResetAll()
        {
            _clear();
            for (int stringNumber = 0; stringNumber < _numSubsequentFingeringsHistory.GetLength(1); stringNumber++)
            {
                _clearPeakednessInformation(stringNumber);
            }
        }


        //-------------------------------------- Internal -------------------------------------- 

        const float SALIENCE_MAX_RATIO_FOR_WEAK_ONSET = 0.33f;
        /// <summary>
        /// Minimum count of accepted windows of one kind before _getMaximaPlacement returns
        /// anything but 0.
        /// </summary>
        const int MIN_STRUMS_FOR_INTERPOLATION = 3;
        const float SALIENCE_MIN_RATIO_FOR_LIKELY_ONSET = 0.9f;
        /// <summary>
        /// Zeroes the onset counters and every fret of the history for each string; the per-string
        /// track arrays are left alone.
        /// </summary>
        void _clear()
        {
            // deal with interpolation
            for (int stringNumber = 0; stringNumber < _maxFingeringHistory; stringNumber++)
            {
                _utterancesWithOnsetLikelihood[stringNumber] = 0;
                _utterancesWithoutOnsetLikelihood[stringNumber] = 0;
                for (int fret = 0; fret < _maxFrets; fret++)
                {
                    _numSubsequentFingeringsHistory[fret, stringNumber] = 0;
                }
            }
        }

        /// <summary>
        /// Counted peaks needed before GetPitch may return the running mean.
        /// </summary>
        const int MIN_PITCHED_COUNT_FOR_INTERPOLATION = 3;
        /// <summary>
        /// Used twice: as the tolerance for extending a track in UpdateTrack and for the neighbour
        /// test in GetPitch.
        /// </summary>
        const float MIN_ONSET_POWER_TO_UPDATE_PITCH = 0.33f;
        /// <summary>
        /// Minimum change from the previous call's value that raises the continuation flag when the
        /// string has switched.
        /// </summary>
        const float MIN_DIFF_TO_PITCH_SWITCH = 0.5f;

        int _maxFrets;
        int _maxFingeringHistory;

        int[] _utterancesWithOnsetLikelihood;
        int[] _utterancesWithoutOnsetLikelihood;

        // To estimate the relationshop between the pitch and the fingering.
        float[,] _numSubsequentFingeringsHistory;

        // Critical band powers around the fret range, filled by the caller
        public float[] Spectrum;

        /// <summary>
        /// Value passed to the most recent UpdateTrack call, for any string.
        /// </summary>
        float lastFirWindowPower;

        /// <summary>
        /// Starts at -1, which matches no string index.
        /// </summary>
        int LAST_CAPTURED_STRING_NUMBER = -1;
        float[] _previousPeakedness;
        bool[] _peakednessContinuationFlags;
        bool[] _peakednessFoundAtLastWindow;
        int[] _countPeaksFound;
        int[] _countContinuedForFret;
        int[] _countContinuedForOtherFret;
    }


    /// <summary>
    /// The notion of scales and triads based on theory of western music.
    /// </summary>
    internal static class ChordFingering
    {
        /// <summary>
        /// Static working buffers reused across calls; FindFretPositions reallocates the first two
        /// when the string count differs and allocates the two key arrays once with 12 entries.
        /// </summary>
        static sbyte[] scaleDegreesOfAbsoluteFrets;
        static int[] leftmostNegativeFrets;
        static int[] majorKeyOuts;
        static int[] minorKeyOuts;

        /// <summary>
        /// The per-string static arrays below are allocated with six entries when the type loads,
        /// matching this default.
        /// </summary>
        public static int StringCount = 6;
        /// <summary>
        /// Indexed by pitch class, with 0 as C; roots in 0..11 are used directly as indexes.
        /// </summary>
        public static string[] NoteNames = new string[]
        {
        "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B"
        };
        /// <summary>
        /// Shared by FindFretPositions and IdentifyChord; the nested IdentifyChord call rewrites it
        /// with the same sums for strings marked -1 or non-negative.
        /// </summary>
        static int[] absoluteNoteFrets = new int[6];

        /// <summary>
        /// 24 slots: pitch class p is flagged at p and at p + 12, so offsets up to +11 from any
        /// root in 0..11 can be read without wrapping.
        /// </summary>
        static int[] nonNormSalience = new int[24];
        static int[] tempSalience = new int[12];
        /// <summary>
        /// Used when a caller passes null semitoneRelations; the ref parameter is then pointed at
        /// this shared array.
        /// </summary>
        static int[] defaultSemitoneRelations = new int[12];

        /// <summary>
        /// Each list holds offsets from a key that BuildScaleMask sets to 0; every other pitch
        /// class stays 1. Example: key 0 with this list leaves 1 at 2, 3, 5, 9 and 11.
        /// </summary>
        static int[] scaleMajor = new int[] { 0, 4, 7, 1, 6, 8, 10 };// compressed to intra octave
        /// <summary>
        /// Key 0 with this list leaves 1 at 2, 4, 5, 8 and 10.
        /// </summary>
        static int[] scaleMinor = new int[] { 0, 3, 7, 1, 6, 9, 11 };// compress
        /// <summary>
        /// Key 0 with this list leaves 1 at 2, 3, 5, 9, 10 and 11.
        /// </summary>
        static int[] scalepentatonicMajor = new int[] { 0, 7, 1, 4, 6, 8 };// compress
        /// <summary>
        /// Key 0 with this list leaves 1 only at 2, 4 and 9.
        /// </summary>
        static int[] scalepentatonicMinor = new int[] { 0, 5, 7, 1, 3, 6, 8, 10, 11 };// compress
        /// <summary>
        /// Key 0 with this list leaves 1 at 3, 4, 5, 9 and 11.
        /// </summary>
        static int[] scaleNonDiatonicAeolian = new int[] { 0, 2, 7, 1, 6, 8, 10 };

        /// <summary>
        /// Inclusive at both ends; IdentifyChord passes ranges such as root + 1 to root + 6, which
        /// sum six flags, and keeps high below 24.
        /// </summary>
        static int SumRange(int[] intervalsInHalfSteps, int low, int high)
        {
            int ret = 0;
            for (int i = low; i <= high; i++) ret += intervalsInHalfSteps[i];
            return ret;
        }

        /// <summary>
        /// Takes a note and an array of frets and calculates the scale degrees.
        /// stringFrets holds five fret positions per string, shapeRotationsFromHere one value per string.
        /// </summary>
        public static void ComputeFretDegrees(int absoluteNoteFret, sbyte[] stringFrets, sbyte[] shapeRotationsFromHere, ref int[] fingeredScaleDegrees)
        {
            // The output is allocated with 30 entries only when null; on the bail-out below the
            // caller still receives it through ref, holding its previous contents or zeros if it
            // was just allocated.
            if (fingeredScaleDegrees == null) fingeredScaleDegrees = new int[StringCount * 5];
            // stringFrets must have exactly as many entries as the output, five per string.
            if (stringFrets == null || stringFrets.Length != fingeredScaleDegrees.Length)
            {
                Debug.Log("negFretsNow is null or illegal, bailing out");
                return;
            }
            for (int stringNumber = 0; stringNumber < StringCount; stringNumber++)
            {
                for (int fretInc = 0; fretInc < 5; fretInc++)
                {
                    // Entries 0 to 5 hold the first of the five positions for each string, 6 to 11
                    // the second, and so on.
                    int noteInd = stringNumber + StringCount * fretInc;
                    // -1 marks an unused position and is copied through unchanged.
                    if (stringFrets[noteInd] == -1)
                        fingeredScaleDegrees[noteInd] = -1;
                    else
                    {

                        // The pitch class is taken modulo 12 after adding the string's rotation;
                        // with absoluteNoteFret in 0..11 and a non-negative sum, fretDifference
                        // lands in 0..11.
                        int absoluteFret = (stringFrets[noteInd] + shapeRotationsFromHere[stringNumber]) % 12;
                        int fretDifference = (absoluteFret - absoluteNoteFret + 12) % 12;
                        // The semitone distance above the note maps to a code: 3 or 4 give 0, 9 or
                        // 10 give 1, 8 or 11 give 2, 5 gives 3, 2 gives 4, and 0, 1, 6 or 7 fall
                        // to 5. Example: note 0 and pitch class 4 give 0, while pitch class 7
                        // gives 5.
                        switch (fretDifference)
                        {
                            case 3:
                            case 4:
                                fingeredScaleDegrees[noteInd] = 0;
                                break;
                            case 9:
                            case 10:
                                fingeredScaleDegrees[noteInd] = 1;
                                break;
                            case 8:
                            case 11:
                                fingeredScaleDegrees[noteInd] = 2;
                                break;
                            case 5:
                                fingeredScaleDegrees[noteInd] = 3;
                                break;
                            case 2:
                                fingeredScaleDegrees[noteInd] = 4;
                                break;
                            default:
                                fingeredScaleDegrees[noteInd] = 5;
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Identifies the chord of the fingering and fills negativeFrets with up to numOffsets fret positions per string
        /// that belong to the scale of that chord.
        /// </summary>
        public static void FindFretPositions(sbyte[] stringToPitchClass, sbyte[] stringFrets, int numOffsets,
            ref sbyte[] negativeFrets, out int absFretInt, out ChordType scale, out ChordType scale2)
        {
            // The input is copied into a static buffer, so the caller's array is not modified; the
            // buffer is reallocated only when its length changes.
            if (scaleDegreesOfAbsoluteFrets == null || scaleDegreesOfAbsoluteFrets.Length != stringToPitchClass.Length)
                scaleDegreesOfAbsoluteFrets = new sbyte[stringToPitchClass.Length];

            Array.Copy(stringToPitchClass, scaleDegreesOfAbsoluteFrets, stringToPitchClass.Length);

            // A wrong length is only logged; processing continues over StringCount strings and
            // relies on the arrays having at least that many entries.
            if (scaleDegreesOfAbsoluteFrets.Length != StringCount)
                Debug.LogError("stringCount mismatch");

            int fingeredStringCount = 0;
            // Strings marked -1 are unfingered; the count of the others decides which string comes
            // last in rank order below.
            for (int stringInd = 0; stringInd < StringCount; stringInd++)
            {
                if (scaleDegreesOfAbsoluteFrets[stringInd] == -1) absoluteNoteFrets[stringInd] = -1;
                else
                {
                    absoluteNoteFrets[stringInd] = scaleDegreesOfAbsoluteFrets[stringInd] + stringFrets[stringInd];
                    fingeredStringCount++;
                }
            }
            if (leftmostNegativeFrets == null || leftmostNegativeFrets.Length != StringCount)
                leftmostNegativeFrets = new int[StringCount];

            if (majorKeyOuts == null)
                majorKeyOuts = new int[12];
            if (minorKeyOuts == null)
                minorKeyOuts = new int[12];
            // majorKeyOuts receives the identified chord's scale mask with fingered pitch classes
            // removed, and minorKeyOuts receives the fingered pitch classes; absFretInt and both
            // chord types come straight from IdentifyChord.
            ChordFingering.BuildChordMask(scaleDegreesOfAbsoluteFrets, stringFrets, ref majorKeyOuts, ref minorKeyOuts, out absFretInt, out scale, out scale2);


            // Clears the first StringCount * numOffsets entries of negativeFrets, which must
            // already have at least that many; slots not filled below stay -1.
            for (int i = 0; i < StringCount; i++)
                for (int offsetInd = 0; offsetInd < numOffsets; offsetInd++)
                {
                    negativeFrets[i + StringCount * offsetInd] = -1;
                }

            // rank is the zero-based order of the current string among fingered strings, counted
            // from string 0 upward.
            int rank = -1;
            // Now calculate the outputs for each of the available targets:
            for (int stringInd = 0; stringInd < StringCount; stringInd++)
            {
                if (scaleDegreesOfAbsoluteFrets[stringInd] >= 0)
                {

                    rank++;

                    sbyte negFret;
                    // The last fingered string may reach 3 below its own value; any other string's
                    // lower bound depends on the gap to the next fingered string. Example:
                    // absolute sums 10 and 4 give ceil((10 - 4 - 1) / 1.5) = ceil(3.33) = 4, so
                    // negFret is value - 4.
                    if (rank == fingeredStringCount - 1)
                        negFret = (sbyte)(scaleDegreesOfAbsoluteFrets[stringInd] - 3);
                    else
                    {
                        // Because rank is below the last, a later fingered string exists and this
                        // forward search stops inside the array.
                        int prevFingeredIndex = stringInd + 1;
                        while (scaleDegreesOfAbsoluteFrets[prevFingeredIndex] == -1) prevFingeredIndex++;
                        negFret = (sbyte)(scaleDegreesOfAbsoluteFrets[stringInd] - Mathf.CeilToInt(((absoluteNoteFrets[stringInd] - absoluteNoteFrets[prevFingeredIndex] - 1) / 1.5f)));
                    }
                    // After both clamps negFret is the largest of its computed value, 0 and value
                    // - 3. Example: value 2 with a computed -1 becomes 0, and value 8 with a
                    // computed 2 becomes 5.
                    if (negFret < 0) negFret = 0;
                    if (negFret < scaleDegreesOfAbsoluteFrets[stringInd] - 3) negFret = (sbyte)(scaleDegreesOfAbsoluteFrets[stringInd] - 3);

                    // Stored for the next fingered string, whose upper bound stops one below this
                    // start.
                    leftmostNegativeFrets[stringInd] = stringFrets[stringInd] + negFret;

                    sbyte maxNegFret;
                    // The first fingered string may reach 3 above its value; later strings stop
                    // one below where the previous fingered string's range began, and are then
                    // also capped at value + 3.
                    if (rank == 0)
                    {
                        maxNegFret = (sbyte)(scaleDegreesOfAbsoluteFrets[stringInd] + 3);
                    }
                    else
                    {
                        // A rank above 0 guarantees an earlier fingered string, so this backward
                        // search stays in bounds.
                        int previousFingeredString = stringInd - 1;
                        while (scaleDegreesOfAbsoluteFrets[previousFingeredString] == -1) previousFingeredString--;
                        maxNegFret = (sbyte)(leftmostNegativeFrets[previousFingeredString] - 1 - stringFrets[stringInd]);
                    }

                    if (maxNegFret > scaleDegreesOfAbsoluteFrets[stringInd] + 3)
                        maxNegFret = (sbyte)(scaleDegreesOfAbsoluteFrets[stringInd] + 3);
                    int negFretCount = 0;

                    int pitchClass;
                    // Walks every offset in range and keeps those whose pitch class is 1 in the
                    // mask, up to numOffsets per string and only while the summed position is at
                    // most 68; kept offsets fill slots stringInd, stringInd + StringCount, and so
                    // on. When negFret exceeds maxNegFret nothing is kept for the string.
                    for (sbyte negFretLoop = negFret; negFretLoop <= maxNegFret; negFretLoop++)
                    {
                        pitchClass = (stringFrets[stringInd] + negFretLoop) % 12;
                        if (majorKeyOuts[pitchClass] == 1 && negFretCount < numOffsets && (stringFrets[stringInd] + negFretLoop) <= 68)
                        {
                            negativeFrets[stringInd + StringCount * negFretCount] = negFretLoop;
                            negFretCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// absFretInt is the root from IdentifyChord, -1 when nothing is fretted; semitoneType
        /// comes back with 1 at each fingered pitch class.
        /// </summary>
        public static void BuildChordMask(sbyte[] stringFrets, sbyte[] stringRelativeFrets, ref int[] fingerMap, ref int[] semitoneType,
            out int absFretInt, out ChordType chordType, out ChordType chordExtensionType)
        {
            string chordName = string.Empty;
            sbyte scale;
            ChordFingering.IdentifyChord(stringFrets, stringRelativeFrets, out chordName, out scale, out chordType, out chordExtensionType, ref semitoneType);

            absFretInt = scale;

            // An addTwo extension takes priority over the chord type when the mask is chosen.
            if (chordExtensionType == ChordType.addTwo)
            {
                BuildAddTwoMask(absFretInt, ref fingerMap);
            }
            else
            {
                switch (chordType)
                {
                    case ChordType.major:
                        BuildMajorMask(absFretInt, ref fingerMap);
                        break;
                    case ChordType.minor:
                        BuildMinorMask(absFretInt, ref fingerMap);
                        break;
                    case ChordType.power:
                        BuildPowerMask(absFretInt, ref fingerMap);
                        break;
                    case ChordType.susFour:
                        BuildSusFourMask(absFretInt, ref fingerMap);
                        break;
                    case ChordType.addTwo:
                        BuildAddTwoMask(absFretInt, ref fingerMap);
                        break;
                    // Any other chord type, such as unknown, interval or diminished, gives an
                    // all-zero map.
                    default:
                        for (int fC = 0; fC < 12; fC++)
                        {
                            fingerMap[fC] = 0;
                        }
                        break;
                }
            }

            // Pitch classes that are already fingered are removed from the finger map.
            for (int fC = 0; fC < 12; fC++)
            {
                // Clears pitch classes that are already fingered, so the map lists only scale
                // notes not yet played. Example: a fingered C major triad with root 0 gets the
                // major mask with 1 at 2, 3, 5, 9 and 11; none of 0, 4 or 7 is set, so the map is
                // unchanged.
                if (semitoneType[fC] == 1)
                {
                    fingerMap[fC] = 0;
                }

            }
        }

        /// <summary>
        /// Identifies the chord played by the fretted strings and marks its pitch classes in semitoneRelations.
        /// </summary>
        public static void IdentifyChord(sbyte[] stringFrets, sbyte[] stringRelativeFrets, out string chordName, out sbyte absoluteNoteFret, out ChordType chordType, out ChordType chordExtension, ref int[] semitoneRelations)
        {

            // Length mismatches are only logged; the loops below still read StringCount entries.
            if (stringFrets.Length != StringCount || stringRelativeFrets.Length != StringCount)
            {
                Debug.LogError("stringCount mismatch.");
            }

            // semitoneRelations is cleared and rebuilt on every call; a null argument is replaced
            // by the shared static array, which the next null call overwrites.
            if (semitoneRelations == null) semitoneRelations = defaultSemitoneRelations;
            for (int frettingCounter = 0; frettingCounter < 12; frettingCounter++)
            {
                semitoneRelations[frettingCounter] = 0;
                tempSalience[frettingCounter] = 0;
            }
            for (int frettingCounter = 0; frettingCounter < 24; frettingCounter++)
            {
                nonNormSalience[frettingCounter] = 0;
            }

            // Set Abs Fretting:
            int fretCount = 0;
            // Sentinel above any real fret sum; after the loop it holds the lowest absolute fret
            // among fretted strings.
            int stringHighlight = 8888;


            // Calculate absolute frets and the semitone relations to base note.
            // Output can be set as argument, else use default.

            for (int stringNumber = 0; stringNumber < StringCount; stringNumber++)
            {
                // Any negative fret marks an unfretted string, which contributes no pitch class
                // and is stored as -1.
                if (stringFrets[stringNumber] < 0)
                {
                    absoluteNoteFrets[stringNumber] = -1;
                }
                else
                {
                    // The absolute fret is the sum of the two inputs, and its pitch class is that
                    // sum modulo 12.
                    absoluteNoteFrets[stringNumber] = stringFrets[stringNumber] + stringRelativeFrets[stringNumber];

                    semitoneRelations[absoluteNoteFrets[stringNumber] % 12] = 1;

                    // First 0:confg fret number:
                    nonNormSalience[absoluteNoteFrets[stringNumber] % 12] = 1;
                    // 12-then, confg octave above number:
                    nonNormSalience[absoluteNoteFrets[stringNumber] % 12 + 12] = 1;

                    if (stringHighlight > absoluteNoteFrets[stringNumber])
                        stringHighlight = absoluteNoteFrets[stringNumber];

                    fretCount++;
                }
            }
            if (fretCount == 0)
            {
                chordName = "?";
                absoluteNoteFret = -1;
                chordType = ChordType.unknown;
                chordExtension = ChordType.unknown;
                return;
            }

            // All strings open:
            bool allStringsUnfretted = true;
            // The open-string check looks only at stringFrets, the first argument, being 0 on
            // every string.
            for (int stringNumber = 0; stringNumber < StringCount; stringNumber++)
            {
                if (stringFrets[stringNumber] != 0) allStringsUnfretted = false;
            }
            if (allStringsUnfretted)
            {
                // Fixed answer for that case: root 4, which NoteNames gives as "E", minor with a
                // sevenAddEleventh extension.
                absoluteNoteFret = 4;
                chordName = NoteNames[absoluteNoteFret];
                chordType = ChordType.minor;
                chordExtension = ChordType.sevenAddEleventh;
                return;
            }

            // Lock onto diads or first fret:
            int diadCount = 0;
            absoluteNoteFret = -1;
            // Counts pitch classes whose fifth, 7 semitones up, is also present; absoluteNoteFret
            // ends as the highest such class. Example: C, E, G (0, 4, 7) give one match at 0,
            // since 4 + 7 = 11 and 7 + 7 = 14 (D) are absent.
            for (sbyte tonicSalienceTest = 0; tonicSalienceTest < 12; tonicSalienceTest++)
            {
                if (nonNormSalience[tonicSalienceTest] == 1 && nonNormSalience[tonicSalienceTest + 7] == 1)
                {
                    tempSalience[tonicSalienceTest] = 1;
                    ++diadCount;
                    absoluteNoteFret = tonicSalienceTest;
                }
            }

            // Lowest absolute fret among strings whose pitch class has its fifth present; it is
            // set whenever diadCount is at least 1, because each counted class comes from a
            // fretted string. The fretted check runs first, so -1 strings never index the array.
            int lowestAbsoluteFret = -1;
            for (int stringNumber = 0; stringNumber < StringCount; stringNumber++)
            {
                int absFret = absoluteNoteFrets[stringNumber] % 12;
                if (stringFrets[stringNumber] >= 0 && nonNormSalience[absFret] == 1 && nonNormSalience[absFret + 7] == 1)
                {
                    if (lowestAbsoluteFret == -1 || lowestAbsoluteFret > absoluteNoteFrets[stringNumber])
                        lowestAbsoluteFret = absoluteNoteFrets[stringNumber];
                }
            }

            switch (diadCount)
            {
                // With one fifth the root is its lower note, and notes 1 to 6 above decide the
                // type: none gives power, more than one gives unknown, otherwise a third at 3
                // gives minor and at 4 gives major. Example: 0, 4, 7 has only 4 in range, so the
                // result is major.
                case 1:
                    if (ChordFingering.SumRange(nonNormSalience, absoluteNoteFret + 1, absoluteNoteFret + 6) == 0)
                        chordType = ChordType.power;
                    else if (ChordFingering.SumRange(nonNormSalience, absoluteNoteFret + 1, absoluteNoteFret + 6) > 1)
                        chordType = ChordType.unknown;
                    else if (nonNormSalience[absoluteNoteFret + 3] == 1) chordType = ChordType.minor;
                    else if (nonNormSalience[absoluteNoteFret + 4] == 1) chordType = ChordType.major;
                    else chordType = ChordType.unknown;

                    // Notes 8 to 11 above decide the extension the same way: none, sixth at 9,
                    // seventh at 10, majSeventh at 11, and unknown for 8 alone or for several.
                    if (ChordFingering.SumRange(nonNormSalience, absoluteNoteFret + 8, absoluteNoteFret + 11) == 0)
                        chordExtension = ChordType.none;
                    else if (ChordFingering.SumRange(nonNormSalience, absoluteNoteFret + 8, absoluteNoteFret + 11) > 1) chordExtension = ChordType.unknown;
                    else if (nonNormSalience[absoluteNoteFret + 9] == 1) chordExtension = ChordType.sixth;
                    else if (nonNormSalience[absoluteNoteFret + 10] == 1) chordExtension = ChordType.seventh;
                    else if (nonNormSalience[absoluteNoteFret + 11] == 1) chordExtension = ChordType.majSeventh;
                    else chordExtension = ChordType.unknown;
                    chordName = NoteNames[absoluteNoteFret];
                    return;

                // No fifth present: the lowest note is first tried as a triad root, accepted when
                // a third (3 or 4) is present and neither 6 nor 8 above it is. Example: lowest
                // note C with E (0, 4) gives major on C.
                case 0:
                    chordExtension = ChordType.none;
                    sbyte absoluteStringSemitoneOffset = (sbyte)(stringHighlight % 12);
                    if (semitoneRelations[(absoluteStringSemitoneOffset + 3) % 12] == 1 || semitoneRelations[(absoluteStringSemitoneOffset + 4) % 12] == 1)
                    {
                        if (semitoneRelations[(absoluteStringSemitoneOffset + 6) % 12] != 1 && semitoneRelations[(absoluteStringSemitoneOffset + 8) % 12] != 1)
                        {
                            // Minor wins when both 3 and 4 are present.
                            if (semitoneRelations[(absoluteStringSemitoneOffset + 3) % 12] == 1) chordType = ChordType.minor;
                            else chordType = ChordType.major;

                            absoluteNoteFret = absoluteStringSemitoneOffset;
                            chordName = NoteNames[absoluteNoteFret];

                            if (semitoneRelations[(absoluteStringSemitoneOffset + 10) % 12] == 1) chordExtension = ChordType.seventh;
                            return;
                        }
                    }
                    // Diminished search: a string's class qualifies when its tritone, 6 above, is
                    // present; one that also has a minor third (3) locks in, so later strings
                    // without a third no longer replace it, though a later one with a third still
                    // does.
                    absoluteNoteFret = -1;
                    chordType = ChordType.unknown;
                    bool foundThird = false;
                    for (int k = 0; k < StringCount; k++)
                    {
                        if (absoluteNoteFrets[k] != -1)
                        {
                            sbyte ionianKeyCenter = (sbyte)((absoluteNoteFrets[k]) % 12);

                            if (nonNormSalience[ionianKeyCenter] == 1 && nonNormSalience[ionianKeyCenter + 6] == 1)
                            {

                                if (nonNormSalience[(ionianKeyCenter + 3)] == 1)
                                {
                                    absoluteNoteFret = ionianKeyCenter;
                                    foundThird = true;
                                }
                                if (!foundThird) absoluteNoteFret = ionianKeyCenter;
                            }
                        }
                    }
                    if (absoluteNoteFret != -1)
                    {
                        chordType = ChordType.diminished;
                        chordName = NoteNames[absoluteNoteFret];
                        return;
                    }
                    // Two or fewer fretted strings: the root is the pitch class of the lowest
                    // absolute fret; two strings give interval, or octave when they share one
                    // pitch class, and one string gives singleNote.
                    if (fretCount <= 2)
                    {
                        int lowestString = 999;
                        for (int i = 0; i < StringCount; i++)
                        {
                            if (absoluteNoteFrets[i] >= 0 && absoluteNoteFrets[i] < lowestString)
                            {
                                absoluteNoteFret = (sbyte)(absoluteNoteFrets[i] % 12);
                                chordName = NoteNames[absoluteNoteFret];
                                lowestString = absoluteNoteFrets[i];
                            }
                        }

                        if (fretCount == 2)
                        {
                            chordType = ChordType.interval;

                            if (ChordFingering.SumRange(nonNormSalience, 0, 11) == 1)
                                chordType = ChordType.octave;

                        }
                        else if (fretCount == 1)
                        {
                            chordType = ChordType.singleNote;
                        }
                        chordName = NoteNames[absoluteNoteFret];
                        return;
                    }
                    else if (ChordFingering.SumRange(nonNormSalience, 0, 11) < 3)
                    {
                        // Three or more fretted strings with fewer than three distinct pitch
                        // classes stay unknown, rooted on the lowest note.
                        chordType = ChordType.unknown;
                        absoluteNoteFret = (sbyte)(stringHighlight % 12);
                        chordName = NoteNames[absoluteNoteFret];
                        return;
                    }
                    // The augmented search mirrors the diminished one, using 8 above and a major
                    // third at 4, with foundThird reset first.
                    foundThird = false;
                    for (int i = 0; i < StringCount; i++)
                    {
                        if (absoluteNoteFrets[i] != -1)
                        {
                            sbyte keyCenter = (sbyte)(absoluteNoteFrets[i] % 12);
                            if (nonNormSalience[keyCenter] == 1 && nonNormSalience[keyCenter + 8] == 1)
                            {

                                if (nonNormSalience[keyCenter + 4] == 1)
                                {
                                    absoluteNoteFret = keyCenter;
                                    foundThird = true;
                                }
                                if (!foundThird) absoluteNoteFret = keyCenter;
                            }
                        }
                    }

                    if (absoluteNoteFret != -1)
                    {
                        chordType = ChordType.augmented;
                        chordName = NoteNames[absoluteNoteFret];
                        return;
                    }
                    chordType = ChordType.unknown;
                    absoluteNoteFret = (sbyte)(stringHighlight % 12);
                    chordName = NoteNames[absoluteNoteFret];
                    return;
                // Two fifths: each fretted string's class is tested against the patterns below in
                // order, and every match overwrites earlier ones, so the last matching string and
                // test win. The first three patterns need exactly four distinct classes. Example:
                // C, E, G, B (0, 4, 7, 11) have fifths at 0 and 4, and the class 0 matches major
                // with majSeventh.
                case 2:

                    absoluteNoteFret = -1;
                    chordType = ChordType.unknown;
                    chordExtension = ChordType.none;
                    for (int i = 0; i < StringCount; i++)
                    {
                        if (absoluteNoteFrets[i] != -1)
                        {
                            sbyte diadKeyCenter = (sbyte)(absoluteNoteFrets[i] % 12);

                            if (nonNormSalience[(diadKeyCenter)] == 1 && nonNormSalience[diadKeyCenter + 7] == 1 && nonNormSalience[diadKeyCenter + 4] == 1 &&
                          nonNormSalience[diadKeyCenter + 11] == 1 && ChordFingering.SumRange(nonNormSalience, 0, 11) == 4)
                            {
                                chordType = ChordType.major;
                                chordExtension = ChordType.majSeventh;
                                absoluteNoteFret = diadKeyCenter;
                            }
                            if (nonNormSalience[(diadKeyCenter)] == 1 && nonNormSalience[diadKeyCenter + 7] == 1 && nonNormSalience[diadKeyCenter + 3] == 1 &&
                          nonNormSalience[diadKeyCenter + 10] == 1 && ChordFingering.SumRange(nonNormSalience, 0, 11) == 4)
                            {
                                chordType = ChordType.minor;
                                chordExtension = ChordType.seventh;
                                absoluteNoteFret = diadKeyCenter;
                            }
                            if (nonNormSalience[(diadKeyCenter)] == 1 && nonNormSalience[diadKeyCenter + 7] == 1 && nonNormSalience[diadKeyCenter + 4] == 1 &&
                          nonNormSalience[diadKeyCenter + 9] == 1 && ChordFingering.SumRange(nonNormSalience, 0, 11) == 4)
                            {
                                chordType = ChordType.major;
                                chordExtension = ChordType.sixth;
                                absoluteNoteFret = diadKeyCenter;
                            }
                            // A fifth plus a fourth (5), with nothing else from 1 to 6: if the
                            // lowest note is that fourth, the result is addTwo rooted on it,
                            // otherwise susFour on the tested class. Example: classes 0, 5, 7 with
                            // 5 lowest give addTwo on 5.
                            if (nonNormSalience[diadKeyCenter] == 1 && nonNormSalience[diadKeyCenter + 7] == 1 && nonNormSalience[diadKeyCenter + 5] == 1 && ChordFingering.SumRange(nonNormSalience, diadKeyCenter + 1, diadKeyCenter + 6) == 1)
                            {
                                if (stringHighlight % 12 == ((diadKeyCenter + 5) % 12))
                                {
                                    chordType = ChordType.addTwo;
                                    chordExtension = ChordType.none;
                                    absoluteNoteFret = (sbyte)((diadKeyCenter + 5) % 12);
                                }
                                else
                                {
                                    chordType = ChordType.susFour;
                                    chordExtension = ChordType.none;
                                    absoluteNoteFret = diadKeyCenter;
                                }

                            }
                            // A fifth plus a second (2) sets the extension to addTwo; the type
                            // follows from notes 1 to 6: the 2 alone gives power, 2 with 3 gives
                            // minor, 2 with 4 gives major, and anything else gives unknown.
                            if (nonNormSalience[diadKeyCenter] == 1 && nonNormSalience[diadKeyCenter + 7] == 1 && nonNormSalience[diadKeyCenter + 2] == 1)
                            {
                                absoluteNoteFret = diadKeyCenter;
                                chordExtension = ChordType.addTwo;
                                if (ChordFingering.SumRange(nonNormSalience, diadKeyCenter + 1, diadKeyCenter + 6) == 1)// The rigid power chords.
                                    chordType = ChordType.power;
                                else if (nonNormSalience[diadKeyCenter + 3] == 1 && ChordFingering.SumRange(nonNormSalience, diadKeyCenter + 1, diadKeyCenter + 6) == 2)
                                    chordType = ChordType.minor;
                                else if (nonNormSalience[diadKeyCenter + 4] == 1 && ChordFingering.SumRange(nonNormSalience, diadKeyCenter + 1, diadKeyCenter + 6) == 2)
                                    chordType = ChordType.major;
                                else chordType = ChordType.unknown;
                            }
                        }
                    }
                    if (absoluteNoteFret != -1)
                    {
                        chordName = NoteNames[absoluteNoteFret];
                        return;
                    }

                    // No pattern matched: unknown, rooted on the lowest note that has its fifth
                    // present.
                    chordType = ChordType.unknown;
                    chordExtension = ChordType.none;
                    absoluteNoteFret = (sbyte)((lowestAbsoluteFret) % 12);
                    chordName = NoteNames[absoluteNoteFret];
                    return;
                //when we don't know what we are doing					
                default:
                    // Three or more fifths are not analysed further and are rooted on the lowest
                    // note that has its fifth present.
                    chordType = ChordType.unknown;
                    chordExtension = ChordType.none;

                    absoluteNoteFret = (sbyte)((lowestAbsoluteFret) % 12);
                    chordName = NoteNames[absoluteNoteFret];
                    return;

            }
        }

        /// <summary>
        /// Sets every pitch class to 1, except the given intervals counted from the key, which are set to 0.
        /// </summary>
        public static void BuildScaleMask(int oneOfTwelveKeys, int[] deltaN, ref int[] outputKeyArray)
        {
            // outputKeyArray needs at least 12 entries, and keys are expected in 0..11 so the sums
            // stay non-negative before the modulo. Example: key 9 with offset 7 clears index 4.
            for (int k = 0; k < 12; k++)
            {
                outputKeyArray[k] = 1;
            }
            for (int k = 0; k < deltaN.Length; k++)
            {
                outputKeyArray[(oneOfTwelveKeys + deltaN[k]) % 12] = 0;
            }
        }
        /// <summary>
        /// Major and minor chords use scaleMajor and scaleMinor, power and susFour use the two
        /// pentatonic lists, and addTwo uses the aeolian list.
        /// </summary>
        public static void BuildMajorMask(int keyNum, ref int[] newOut)
        {
            BuildScaleMask(keyNum, scaleMajor, ref newOut);
        }
        public static void BuildMinorMask(int keyNum, ref int[] newOut)
        {

            BuildScaleMask(keyNum, scaleMinor, ref newOut);
        }
        public static void BuildPowerMask(int keyNum, ref int[] newOut)
        {
            BuildScaleMask(keyNum, scalepentatonicMajor, ref newOut);
        }
        public static void BuildSusFourMask(int keyNum, ref int[] newOut)
        {

            BuildScaleMask(keyNum, scalepentatonicMinor, ref newOut);
        }
        public static void BuildAddTwoMask(int keyNum, ref int[] newOut)
        {
            BuildScaleMask(keyNum, scaleNonDiatonicAeolian, ref newOut);
        }

    }
}
