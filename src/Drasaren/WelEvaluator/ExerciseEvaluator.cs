/*
 * Scores a player's performance of a timed list of exercise events from microphone audio, and
 * separately estimates a single pitch for a tuner. Events sit time-sorted in a reusable pool whose
 * tail also holds one single-note event per note in range. ProcessMicInput cuts the mic ring
 * buffer into overlapping frames, and EvaluateFrame stores levels, saliences and onset strength
 * for each frame in a circular FrameData buffer. The note tracker, chord evaluator, bend
 * evaluators and single-note scoring then use that buffer to resolve completed events. Played-back
 * audio pushed through PushMicSamples goes into its own ring buffer, where it is used to cancel
 * crosstalk and to estimate the playback-to-mic delay by correlating energy envelopes. Changing
 * the note range rebuilds the frequency bins, the frame buffers and the per-note pool slots
 * together, so these must be kept in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Drasaren.VectorToolsAPI;

namespace Drasaren.WelEvaluator
{
	public class ExerciseEvaluator
	{
		public delegate void WelEvaluatorCallback<T>(T parameter);

		/// <summary>
		/// Backing delegate for OnWelEvaluatorInitialized. The constructor invokes it after the
		/// buffers are allocated but before SetInstrument runs and before samplesSinceClipping is
		/// set, so handlers see an instance that is not yet fully configured.
		/// </summary>
		static WelEvaluatorCallback<ExerciseEvaluator> welEvaluatorInitialized;

		/// <summary>
		/// Static event shared by every instance. The add and remove accessors are marked
		/// synchronized so that concurrent subscriptions do not lose handlers.
		/// </summary>
		public static event WelEvaluatorCallback<ExerciseEvaluator> OnWelEvaluatorInitialized
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{
				welEvaluatorInitialized += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				welEvaluatorInitialized -= value;
			}
		}

		/// <summary>
		/// Per-event string arrays are sized with this value, while currentFrets is sized with
		/// StandardTuning.Length. Loops mix the two lengths, so they are expected to stay equal.
		/// </summary>
		public static int StringCount = 6;
		public static readonly float MinTimeOffset = -NumericLimits.MinimumEpsilon;
		/// <summary>
		/// Open-string MIDI notes, with index 0 as the highest string. currentFrets starts as a
		/// copy of this array, and BuildReport and FindNearestString compare notes against it.
		/// </summary>
		public static readonly sbyte[] StandardTuning = {64, 59, 55, 50, 45, 40};
		/// <summary>
		/// A tiny positive value. It is added to denominators so that silent frames do not divide
		/// by zero, and it is subtracted from chord-area end times so that an event starting
		/// exactly at the end is not treated as a child.
		/// </summary>
		public static readonly float NearZeroThreshold = 0.1f * Mathf.Sqrt(100f * Mathf.Epsilon);

		public const float ScoreMax = 100f;
		public const float ScorePass = 70f;
		public const float ScoreLow = 30f;
		public const float ScoreFloor = -100f;
		const float MinInterOnsetSeconds = 0.15f;
		const int ChordLowNote = 39;
		const int ChordHighNote = 40;
		public const int BendTrackCount = 7;
		public const int BendPoolSize = 4;
		const int TunerBinsPerSemitone = 15;
		public const float MinConfidence = 0.3f;
		public const float MaxBendSemitones = 2f;
		public const float MaxLoudnessLimit = 182f;
		/// <summary>
		/// Blocks with fewer samples than this leave isFlatInput at its previous value.
		/// </summary>
		const int MinFlatInputSamples = 200;
		/// <summary>
		/// Used by DetectClippingGap. A block counts as clipped when at least 5% of its samples
		/// exceed ClippingLevel, and a gap is reported only when the previous clipped block ended
		/// between the minimum and maximum interval earlier.
		/// </summary>
		const float ClippingLevel = 0.99f;
		const int MinClippingSamples = 500;
		const float MinCrosstalkRatio = 0.1f;
		const float MinClippingIntervalSeconds = 0.5f;
		const float MaxClippingIntervalSeconds = 5f;
		const float HeadroomFactor = 1.2f;

		public float MicGain;
		public int EventCount;
		/// <summary>
		/// Pool layout: slots [0, EventCount) hold exercise events sorted by time. Slots from
		/// maxExerciseEventCount onward hold one single-note event per note starting at MinNote,
		/// which FindEventForString relies on. The slot objects are reused rather than reallocated.
		/// </summary>
		public ExerciseEvent[] Events;
		NoteEvaluator noteOnOffTracker;
		NoteScoreCalculator singleNoteEvaluator;
		private ChordEvaluator chordEvaluator;
		/// <summary>
		/// Index of the first event that BuildReport has not reported yet.
		/// </summary>
		int nextReportEvent;
		/// <summary>
		/// Set per frame to 2 when more than one event is passed for evaluation and to 0 otherwise.
		/// The value is passed through to the frame and chord evaluators.
		/// </summary>
		int evaluationWindowMode;
		public float MicSampleRate;
		int fftSize;
		public int HopSize;
		int tunerFftSize;
		public int TunerHopSize;
		float[] noteFrequencies;
		/// <summary>
		/// Per-string base note. It is added to an event's fret number to give the played MIDI
		/// note, as in frets[s] + currentFrets[s].
		/// </summary>
		sbyte[] currentFrets;
		/// <summary>
		/// Analysis bin frequencies for the main spectrum, with 7 bins per semitone starting at
		/// MinNote.
		/// </summary>
		public float[] TargetFrequencies;
		public float[] NoteSaliences;
		public float[] PreviousSaliences;
		/// <summary>
		/// Tuner bin frequencies, with 15 bins per semitone starting at tunerMinNote.
		/// </summary>
		float[] tunerFrequencies;
		float[] tunerSpectrum;
		float detectedPitch;
		float pitchConfidence;
		public SalienceAnalyzer MicSpectrum;
		SalienceAnalyzer tunerAnalyzer;
		/// <summary>
		/// Slot in Frames that is being written for the current frame. The slot at (FrameIndex + 1)
		/// modulo the length is the oldest one still kept.
		/// </summary>
		public int FrameIndex;
		public FrameData[] Frames;
		public NoteTracker Fretboard;
		float elapsedSeconds;
		float[] frameSamples;
		float[] micBuffer;
		int micBufferWritePosition;
		int micBufferReadPosition;
		float[] tunerFrameSamples;
		public float SmoothedScore;
		public float ScoreCurve;
		public float SmoothedEnergy;
		public float EnergyCurve;
		float[] playbackFrame;
		float[] playbackBuffer;
		int playbackWritePosition;
		/// <summary>
		/// Media time that belongs to the newest sample in the playback ring buffer.
		/// </summary>
		float playbackMediaTime;
		public float DelayReliability;
		public int MaxLagBins;
		public int SmoothingWindowBins;
		/// <summary>
		/// Cross-correlation between the mic and playback envelopes for each lag bin, smoothed
		/// exponentially across frames.
		/// </summary>
		float[] delayCorrelation;
		public float RmsEnvelope;
		int envelopeWindowLength;
		public int AutocorrHop;
		float[] envelopeWindow;
		float[] micEnvelope;
		int micEnvelopeReadPosition;
		float[] playbackEnvelope;
		int playbackEnvelopeReadPosition;
		/// <summary>
		/// Time at which the delay peak last moved or dropped below the reliability threshold. A
		/// delay is trusted only after it has stayed put for delayStabilizeSeconds from this time.
		/// </summary>
		float stableDelaySince;
		public float InputLatency;
		public float OutputLatency;
		public float TimeOffsetCorrection;
		Resampler resampler;
		float[] resampledBuffer;
		public bool DrawDebugLines;
		/// <summary>
		/// Holds the delay peak lag, in seconds, found by the previous UpdateDelayEstimate call.
		/// </summary>
		public float LastPeakPitch;
		float meanSquareLevel;
		/// <summary>
		/// Ring of recent tuner-frame RMS values covering about tunerHistorySeconds. GetPeakLevel
		/// reports its maximum.
		/// </summary>
		float[] tunerRmsHistory;
		int tunerRmsIndex;
		bool isFlatInput;
		bool allEventsAccepted;
		bool hasSilenceGap;
		/// <summary>
		/// Samples counted since the last clipped block. The count stops growing once it passes
		/// MaxClippingIntervalSeconds, so a long quiet period cannot overflow it.
		/// </summary>
		int samplesSinceClipping;
		bool forceAccept;
		int framesProcessed;
		float crosstalkRatio;
		/// <summary>
		/// Histogram of detected-onset minus scheduled-time differences, with one more bucket than
		/// CentsBuckets. The last bucket collects everything at or above the last edge.
		/// </summary>
		public int[] TimingDeviationCounts;
		int playbackUnderflowCount;
		int playbackFutureCount;
		/// <summary>
		/// Parallel lists. Entry i of the second list is eventIndex + 0.1 * stringIndex for the
		/// event and string using bendEvaluators[i], or a negative value when that evaluator is
		/// free.
		/// </summary>
		List<BendEvaluator> bendEvaluators;
		List<float> bendEvaluatorsChordAreaStartTimes;
		/// <summary>
		/// Index in TargetFrequencies of the bin nearest each note. It is rebuilt in
		/// ComputeNoteSaliences whenever noteBinsDirty is set.
		/// </summary>
		int[] noteBinIndices;
		bool noteBinsDirty;
		/// <summary>
		/// Low-frequency gain for each note, passed to the chord evaluator.
		/// </summary>
		float[] noteGains;

		public int OnsetWindowRadius = 1;
		float timeScale = 1f;
		int maxExerciseEventCount = 1000;
		int maxExerciseEventMargin = 100;
		/// <summary>
		/// Frames since the last accepted onset. It starts large so that the first onset in wait
		/// mode is never rejected as too soon.
		/// </summary>
		int framesSinceOnset = 9999;
		float frameSeconds = 0.09f;
		float tunerFrameSeconds = 0.09f;
		public int MinNote = 39;
		int noteCount = 45;
		int tunerMinNote = 36;
		int tunerNoteCount = 35;
		float levelSmoothingSeconds = 0.2f;
		public float MaxLagSeconds = 0.6f;
		public float MinLagSeconds = 0.2f;
		float preEmphasis = -0.97f;
		float delayStabilizeSeconds = 4f;
		float delayTolerance = 0.025f;
		EvaluatedInstrument evaluatedInstrument = EvaluatedInstrument.guitar;
		float maxAcceptedCrosstalk = 0.7f;
		float levelNormalizer = -1f;
		/// <summary>
		/// Carries filter contributions across HalfBandDecimate calls. Entries 0 to 3 hold taps
		/// that fell past the end of the previous output and are added to the start of the next
		/// output.
		/// </summary>
		float[] halfBandCarry = new float[8];
		readonly float smoothingFactor = 0.99f;
		/// <summary>
		/// A negative value means the decay has not been computed yet. UpdateMeanSquare fills it in
		/// on first use, once HopSize is known; windowGainRatio and octaveCheckMinNote use the same
		/// lazy pattern.
		/// </summary>
		float meanSquareDecay = -1f;
		float tunerHistorySeconds = 3f;
		float windowGainRatio = -1f;
		int octaveCheckMinNote = -1;
		/// <summary>
		/// Latest scheduled time of a chord or zero-string candidate, never later than the current
		/// frame. GetTimeSinceOnset measures from this time.
		/// </summary>
		float lastOnsetTime = -1f;
		/// <summary>
		/// Any value above 0 applies LowFrequencyGain to the tuner spectrum and to the note
		/// saliences.
		/// </summary>
		int compressionMode = 1;
		float crosstalkThreshold = 0.8f;
		/// <summary>
		/// Upper bucket edges, in seconds, for TimingDeviationCounts. They are compared against the
		/// difference between the detected onset and the scheduled event time.
		/// </summary>
		public float[] CentsBuckets = {-0.09f, -0.07f, -0.05f, -0.03f, -0.01f, 0.01f, 0.03f, 0.05f, 0.07f, 0.09f};
		/// <summary>
		/// Starts at a value that compressionMode never holds, so the first ComputeNoteSaliences
		/// call always builds noteGains.
		/// </summary>
		int appliedCompressionMode = -2;

		/// <summary>
		/// Wait-mode minimum spacing between accepted onsets, in frames. It is static, so each new
		/// instance overwrites the value for all instances.
		/// </summary>
		public static int waitModeMinInterOnsetIntervalFrames
		{
			get;
			private set;
		}

		/// <summary>
		/// Set only for piano. When the last three single notes were all heard the same whole
		/// number of octaves away from the target, this holds that number; otherwise it is null.
		/// </summary>
		public int? userOctaveRelativeToCorrect
		{
			get;
			private set;
		}

		/// <summary>
		/// Sizes every buffer from sampleRate and the default note range, so buffer lengths depend
		/// on the rate fixed here. Later range changes go through SetNoteRange and SetDisplayRange.
		/// </summary>
		public ExerciseEvaluator(float sampleRate, float micGain, float outputLatency, float inputLatency, bool isTuner = false, EvaluatedInstrument instrument = EvaluatedInstrument.guitar)
		{
			// Copied so that later SetCurrentFrets calls do not write into the shared static
			// tuning array.
			currentFrets = new sbyte[StandardTuning.Length];
			System.Array.Copy(StandardTuning, currentFrets, StandardTuning.Length);

			OutputLatency = outputLatency;
			InputLatency = inputLatency;

			MicSampleRate = sampleRate;
			MicGain = micGain;
			TimeOffsetCorrection = -0.023f;

			// Doubles fftSize for as long as the doubled length is closer to frameSeconds than the
			// current one. At 44100 Hz and 0.09 s, 4096 samples (0.093 s) beats 2048 samples
			// (0.046 s), and 8192 samples is farther away, so the loop stops at 4096 and the hop
			// is 1024.
			fftSize = 1;
			float closestDistance = 9999f;
			for (; Mathf.Abs(fftSize * 2f / MicSampleRate - frameSeconds) < closestDistance; closestDistance = Mathf.Abs(fftSize / MicSampleRate - frameSeconds))
				fftSize *= 2;
			HopSize = fftSize / 4;
			// For fftSize 4096 this gives sqrt(16384) = 128. GetRecentRms, GetRmsLevel and
			// GetPeakLevel multiply by it.
			levelNormalizer = Mathf.Sqrt((float)(4 * fftSize));

			float hopSeconds = HopSize / MicSampleRate;
			// At 44100 Hz a hop of 1024 samples lasts 0.0232 s, so 0.15 / 0.0232 = 6.46, which
			// rounds up to 7 frames.
			waitModeMinInterOnsetIntervalFrames = Mathf.CeilToInt(MinInterOnsetSeconds / hopSeconds);

			// tunerFftSize is chosen by the same loop as fftSize, and GetPeakLevel shares
			// levelNormalizer, so the two frame lengths are expected to match.
			if (tunerFrameSeconds != frameSeconds)
			{
				Debug.LogError("Current calculation of tunerMicRmsValueNormalizer assumes that tunerFrameSz == frameSz. Fix that if the two must differ.");
			}

			tunerFftSize = 1;
			closestDistance = 9999f;
			for (; Mathf.Abs(tunerFftSize * 2f / MicSampleRate - tunerFrameSeconds) < closestDistance; closestDistance = Mathf.Abs(tunerFftSize / MicSampleRate - tunerFrameSeconds))
				tunerFftSize *= 2;
			// The tuner hops by half a frame, while the main analysis hops by a quarter.
			TunerHopSize = tunerFftSize / 2;

			TimingDeviationCounts = new int[CentsBuckets.Length + 1];
			for (int i = 0; i < TimingDeviationCounts.Length; i++)
				TimingDeviationCounts[i] = 0;

			// Standard MIDI-to-frequency conversion, with note 69 at 440 Hz. MinNote 39 gives 440
			// * 2^-2.5, about 77.8 Hz.
			float baseFrequency = 440f * Mathf.Pow(2f, (MinNote - 69) / 12f);
			// Seven bins per semitone (i / 84 octaves), so the frequency of note k lands exactly
			// on bin 7k. With 45 notes there are 315 bins.
			int binCount = noteCount * 7;
			TargetFrequencies = new float[binCount];
			for (int i = 0; i != binCount; i++)
			{
				TargetFrequencies[i] = baseFrequency * Mathf.Pow(2f, i / 84f);
			}
			NoteSaliences = new float[binCount];
			PreviousSaliences = new float[binCount];

			baseFrequency = 440f * Mathf.Pow(2f, (tunerMinNote - 69) / 12f);
			// Fifteen bins per semitone (i / 180 octaves). The default 35 notes from 36 give 525
			// tuner bins.
			tunerFrequencies = new float[tunerNoteCount * TunerBinsPerSemitone];
			for (int i = 0; i != tunerNoteCount * TunerBinsPerSemitone; i++)
			{
				tunerFrequencies[i] = baseFrequency * Mathf.Pow(2f, i / 180f);
			}
			tunerSpectrum = new float[tunerNoteCount * TunerBinsPerSemitone];
			detectedPitch = baseFrequency;
			pitchConfidence = 0f;

			tunerAnalyzer = new SalienceAnalyzer(MicSampleRate, tunerFftSize);
			MicSpectrum = new SalienceAnalyzer(MicSampleRate, fftSize);

			// Hamming window for the main analyzer. The tuner analyzer keeps its own default
			// window, which GetPeakLevel compensates for.
			float[] window = new float[fftSize];
			for (int i = 0; i < fftSize; i++)
				window[i] = 0.54f - 0.46f * Mathf.Cos(6.2831855f * i / (fftSize - 1));
			MicSpectrum.SetWindowFunction(window);
			window = null;

			noteFrequencies = new float[noteCount];
			for (int i = 0; i != noteCount; i++)
			{
				noteFrequencies[i] = 440f * Mathf.Pow(2f, (MinNote + i - 69) / 12f);
			}

			// 1000 regular slots plus a 100-slot margin. The margin region starting at
			// maxExerciseEventCount holds the per-note events set up by
			// initializeExerciseEventPool.
			Events = new ExerciseEvent[maxExerciseEventCount + maxExerciseEventMargin];
			for (int i = 0; i < Events.Length; i++)
				Events[i] = new ExerciseEvent(StringCount);
			EventCount = 0;

			initializeExerciseEventPool();

			noteOnOffTracker = new NoteEvaluator();
			chordEvaluator = new ChordEvaluator(OutputLatency, InputLatency);
			singleNoteEvaluator = new NoteScoreCalculator();

			// A tuner instance gets no bend evaluators. ReleaseStaleBendEvaluators and
			// GetBendEvaluator use these lists without a null check, so on a tuner instance only
			// paths that do not reach them, such as ProcessAudio, can run.
			if (!isTuner)
			{
				bendEvaluators = new List<BendEvaluator>();
				bendEvaluatorsChordAreaStartTimes = new List<float>();
				for (int i = 0; i < 2; i++)
				{
					bendEvaluators.Add(new BendEvaluator(7, 4, HopSize / MicSampleRate, 2f, BendEvaluationMode.performingExercise));
					bendEvaluatorsChordAreaStartTimes.Add(-1f);
				}
			}

			float maxDelaySeconds = isTuner ? 0.2f : 2f;
			// Holds enough hops to cover 2 * MicGain plus the maximum delay, plus 5 spare frames.
			// For MicGain 1 at 44100 Hz, (2 + 2) / 0.0232 = 172.3, and adding 5 then rounding up
			// gives 178 frames.
			int frameBufferLength = Mathf.CeilToInt(5f + (2f * MicGain + maxDelaySeconds) / (HopSize / MicSampleRate));
			Frames = new FrameData[frameBufferLength];
			int criticalBandCount = MicSpectrum.GetCriticalBandCount();
			for (int i = 0; i < frameBufferLength; i++)
				Frames[i] = new FrameData(StringCount, noteCount, 22, 5, binCount, criticalBandCount);
			EraseAllFrameData();

			// At 44100 Hz the tuner hop is 2048 samples, 0.0464 s, so 3 s needs 64.6, rounded up
			// to 65 entries.
			tunerRmsHistory = new float[Mathf.CeilToInt(tunerHistorySeconds / (TunerHopSize / MicSampleRate))];

			Fretboard = new NoteTracker(7, StringCount);

			micBufferWritePosition = 0;
			micBufferReadPosition = 0;
			micEnvelopeReadPosition = 0;
			// Half a second of mic audio (22050 samples at 44100 Hz), which must exceed fftSize.
			// The playback buffer keeps one second plus one frame, so AlignPlayback can look back
			// by the latency.
			int micBufferLength = Mathf.RoundToInt(0.5f * MicSampleRate);
			int playbackBufferLength = fftSize + Mathf.RoundToInt(1f * MicSampleRate);
			micBuffer = new float[micBufferLength];
			for (int i = 0; i < micBuffer.Length; i++)
				micBuffer[i] = 0f;
			frameSamples = new float[fftSize];
			tunerFrameSamples = new float[tunerFftSize];

			playbackWritePosition = 0;
			playbackEnvelopeReadPosition = 0;
			playbackBuffer = new float[playbackBufferLength];
			for (int i = 0; i < playbackBuffer.Length; i++)
				playbackBuffer[i] = 0f;
			playbackFrame = new float[fftSize];

			// Per-hop factor with a 2-second half-life. With a 0.0232 s hop, 0.5^(0.0116) is about
			// 0.992.
			smoothingFactor = Mathf.Pow(0.5f, HopSize / MicSampleRate / 2f);
			// Envelope frames of 1/150 s with 50% overlap. At 44100 Hz that gives a window of 294,
			// a hop of 147 (3.33 ms), 195 lag bins covering 0.65 s and a 30-bin correlation window
			// covering 0.1 s.
			envelopeWindowLength = Mathf.RoundToInt(MicSampleRate / 150f);
			AutocorrHop = Mathf.FloorToInt(envelopeWindowLength / 2f);
			MaxLagBins = Mathf.RoundToInt((MaxLagSeconds + 0.05f) / (AutocorrHop / MicSampleRate));
			SmoothingWindowBins = Mathf.RoundToInt(0.1f / (AutocorrHop / MicSampleRate));
			delayCorrelation = new float[MaxLagBins];
			for (int i = 0; i < MaxLagBins; i++)
				delayCorrelation[i] = 0f;

			// Enough envelope frames to span each whole ring buffer: 328 for playback and 150 for
			// the mic at 44100 Hz.
			int playbackEnvelopeLength = Mathf.CeilToInt((float)playbackBuffer.Length / (float)AutocorrHop);
			int micEnvelopeLength = Mathf.CeilToInt((float)micBuffer.Length / (float)AutocorrHop);
			playbackEnvelope = new float[playbackEnvelopeLength];
			for (int i = 0; i < playbackEnvelope.Length; i++)
				playbackEnvelope[i] = 0f;
			micEnvelope = new float[micEnvelopeLength];
			for (int i = 0; i < micEnvelope.Length; i++)
				micEnvelope[i] = 0f;
			envelopeWindow = new float[envelopeWindowLength];
			for (int i = 0; i < envelopeWindowLength; i++)
				envelopeWindow[i] = 0.54f - 0.46f * Mathf.Cos(6.2831855f * i / (envelopeWindowLength - 1));

			// Latency samples are cleared before subscribers are notified, so handlers start from
			// an empty estimate.
			LatencyEstimator.ResetSamples();
			if (welEvaluatorInitialized != null)
				welEvaluatorInitialized(this);

			// Starts above the 5-second maximum, so the first clipped block cannot be reported as
			// a short gap.
			samplesSinceClipping = Mathf.CeilToInt(5f * MicSampleRate) + 1;
			SetInstrument(instrument);
			userOctaveRelativeToCorrect = null;
		}

		public int GetMaxNote()
		{
			return 40;
		}

		/// <summary>
		/// Stores the instrument even when the case is unknown. The cancel factor and
		/// crosstalkThreshold then keep their previous values. crosstalkThreshold decides whether
		/// UpdateDelayEstimate reports low crosstalk to LatencyEstimator.
		/// </summary>
		public void SetInstrument(EvaluatedInstrument instrument)
		{
			evaluatedInstrument = instrument;

			if (MicSpectrum == null)
				return;

			switch (instrument)
			{
			case EvaluatedInstrument.guitar:
				MicSpectrum.SetCrosstalkCancelFactor(4f);
				crosstalkThreshold = 0.8f;
				break;
			case EvaluatedInstrument.piano:
				MicSpectrum.SetCrosstalkCancelFactor(1.4f);
				crosstalkThreshold = 0.85f;
				break;
			default:
				Debug.LogError("Unknown instrument " + instrument);
				break;
			}
		}

		/// <summary>
		/// Returns null before the tracker exists. Otherwise it returns the tracker's list of
		/// candidate event ids.
		/// </summary>
		public List<int> GetEvaluatedEventIndices()
		{
			if (noteOnOffTracker == null)
				return null;

			return noteOnOffTracker.GetCandidateIds();
		}

		/// <summary>
		/// May return null if the expression has not been evaluated. MIDI.
		/// </summary>
		public float[] GetMeasuredPitchCurve(int eventIndex, int stringIndex)
		{
			// Only an evaluator already assigned to this event and string is found; none is
			// created by this lookup.
			BendEvaluator bendEvaluator = FindBendEvaluator(eventIndex, stringIndex);
			if (bendEvaluator == null)
				return null;

			return bendEvaluator.measuredPitchCurveMIDI;
		}

		/// <summary>
		/// Playback speed stretches the duration, which is capped at 2 s and then converted to
		/// hops. A 1 s event at speed 0.5 takes 2 s, and 2 / 0.0232 = 86.1 rounds up to 87 frames.
		/// </summary>
		public int GetEventDurationFrames(int eventIndex, float playbackSpeed)
		{
			float durationSeconds = Events[eventIndex].duration / playbackSpeed;
			if (durationSeconds > 2f)
				durationSeconds = 2f;

			return Mathf.CeilToInt(durationSeconds / (HopSize / MicSampleRate));
		}

		/// <summary>
		/// Returns null unless the event has an expression on that string, then searches the
		/// assigned evaluators without claiming a free one.
		/// </summary>
		BendEvaluator FindBendEvaluator(int eventIndex, int stringIndex)
		{
			if (eventIndex < 0 || eventIndex > EventCount || Events[eventIndex].expressions == null || Events[eventIndex].expressions[stringIndex] == null)
				return null;

			bool onlyExisting = true;
			return GetBendEvaluator(eventIndex, stringIndex, EvaluationMode.performingExercise, null, onlyExisting);
		}

		public void SetBendEvaluationMode(BendEvaluationMode bendEvaluationMode)
		{
			if (bendEvaluators != null)
			{
				for (int i = 0; i < bendEvaluators.Count; i++)
					bendEvaluators[i].bendEvaluationMode = bendEvaluationMode;
			}
		}

		/// <summary>
		/// Copies the two threshold ratios to each evaluator currently in the pool.
		/// </summary>
		public void SetBendRange(float endThresholdRatio, float finalEndThresholdRatio, int startFrameCount, int endFrameCount)
		{
			if (bendEvaluators != null)
			{
				for (int i = 0; i < bendEvaluators.Count; i++)
				{
					bendEvaluators[i].endThresholdRatio = endThresholdRatio;
					bendEvaluators[i].finalEndThresholdRatio = finalEndThresholdRatio;
				}
			}
		}

		/// <summary>
		/// All evaluators share one mode through SetBendEvaluationMode, so the first one is read.
		/// With no evaluators the default mode is returned.
		/// </summary>
		public BendEvaluationMode GetBendEvaluationMode()
		{
			if (bendEvaluators != null && bendEvaluators[0] != null)
				return bendEvaluators[0].bendEvaluationMode;

			return BendEvaluationMode.performingExercise;
		}

		/// <summary>
		/// fretNumbers must have at least currentFrets.Length entries. When any base note changes,
		/// event keys and chord ranks are rebuilt and the note range is widened to fit.
		/// </summary>
		public void SetCurrentFrets(sbyte[] fretNumbers)
		{
			bool anyFretNumbersChanged = false;
			for (int s = 0; s < currentFrets.Length; s++)
			{
				if (currentFrets[s] != fretNumbers[s])
				{
					anyFretNumbersChanged = true;
					currentFrets[s] = fretNumbers[s];
				}
			}

			if (!anyFretNumbersChanged)
				return;

			// Highest note used by any event under the new base notes. The range top is kept above
			// it.
			int maxNote = 0;
			for (int e = 0; e < EventCount; e++)
			{
				Events[e].BuildKey(currentFrets, StandardTuning);
				Events[e].UpdateChordRank(currentFrets, StandardTuning);

				for (int s = 0; s < StringCount; s++)
				{
					if (maxNote < Events[e].frets[s] + currentFrets[s])
						maxNote = Events[e].frets[s] + currentFrets[s];
				}
			}

			int minFret = 999;
			int maxFret = -999;
			for (int f = 0; f < fretNumbers.Length; f++)
			{
				if (minFret > fretNumbers[f])
					minFret = fretNumbers[f];
				if (maxFret < fretNumbers[f])
					maxFret = fretNumbers[f];
			}

			// The range runs from one below the lowest base note, never above 39, to 20 above the
			// highest base note, at least 78 and above every event note. Standard tuning with a
			// fret-22 event on the high string gives SetNoteRange(39, 87) and SetDisplayRange(35,
			// 94).
			int lowestNote = minFret - 1;
			int highestNote = maxFret + 20;

			if (lowestNote > 39)
				lowestNote = 39;
			if (highestNote < 78)
				highestNote = 78;
			if (highestNote < maxNote + 1)
				highestNote = maxNote + 1;

			SetNoteRange(lowestNote, highestNote);
			SetDisplayRange(lowestNote - 4, highestNote + 7);
		}

		/// <summary>
		/// Fret -1 marks an unplayed string and passes through unchanged. Any other fret gives the
		/// MIDI note.
		/// </summary>
		public sbyte ResolveFretOffset(sbyte fret, sbyte stringIndex)
		{
			if (fret == -1)
				return -1;

			return (sbyte)(currentFrets[stringIndex] + fret);
		}

		/// <summary>
		/// Returns the live array, so writes by the caller bypass SetCurrentFrets and its range
		/// update.
		/// </summary>
		public sbyte[] GetCurrentFrets()
		{
			return currentFrets;
		}

		public void ResetFretboard()
		{
			Fretboard.ResetAll();
		}

		public bool IsLastEventEvaluated()
		{
			// Reads only the last event in time order.
			if (EventCount > 0)
				return Events[EventCount - 1].isResolved;

			return false;
		}

		void EraseAllFrameData()
		{
			FrameIndex = 0;
			for (int i = 0; i < Frames.Length; i++)
			{
				Frames[i].ResetValues();
				Frames[i].ClearArrays();
			}
		}

		public void SetMicGain(float gain)
		{
			MicGain = gain;
		}

		/// <summary>
		/// Takes the largest crosstalk-reduced RMS of the 10 frames before FrameIndex, wrapping
		/// backwards through the ring, then scales it by levelNormalizer.
		/// </summary>
		public float GetRecentRms()
		{
			float maxRms = -1f;
			int frame = FrameIndex;
			for (int i = 0; i < 10; i++)
			{
				frame--;
				if (frame < 0)
					frame = Frames.Length - 1;

				if (maxRms < Frames[frame].rmsMicMinusCrosstalk)
					maxRms = Frames[frame].rmsMicMinusCrosstalk;
			}

			return maxRms * levelNormalizer;
		}

		public void SetSpectrumTilt(float factor)
		{
			MicSpectrum.SetCrosstalkCancelFactor(factor);
		}

		/// <summary>
		/// Feeds the played-back audio, not microphone input, into the playback ring buffer.
		/// mediaTime is stored as the time of the newest sample written here.
		/// </summary>
		public void PushMicSamples(float[] samples, int sampleCount, float sampleRate, float mediaTime)
		{
			playbackMediaTime = mediaTime;
			float[] source;
			int sourceLength;
			// Rates within 1 Hz are taken as equal and copied directly. Other rates go through the
			// resampler.
			if (Mathf.Abs(sampleRate - MicSampleRate) < 1f)
			{
				source = samples;
				sourceLength = sampleCount;
			}
			else
			{
				// The resampler is rebuilt when either rate changes or the block grows. Its output
				// buffer is sized at 1.5 times the expected output, e.g. 1411 samples for 1024
				// input samples at 48000 to 44100 Hz.
				if (resampler == null || resampler.SourceRate != sampleRate || resampler.DestinationRate != MicSampleRate || resampler.MaxInputLength < sampleCount)
				{
					double resampleQuality = 30d;
					int resampledLength = (int)(1.5 * MicSampleRate / sampleRate * sampleCount);
					resampler = new Resampler((int)sampleRate, (int)MicSampleRate, sampleCount, resampleQuality);
					resampledBuffer = new float[resampledLength];
				}
				sourceLength = resampler.Process(samples, 0, sampleCount, resampledBuffer, 0, resampledBuffer.Length);
				source = resampledBuffer;
			}

			for (int i = 0; i < sourceLength; i++)
			{
				playbackBuffer[playbackWritePosition] = source[i];
				playbackWritePosition++;
				if (playbackWritePosition == playbackBuffer.Length)
					playbackWritePosition = 0;
			}

			// Envelope frames are computed as soon as enough playback samples arrive, so
			// UpdateDelayEstimate sees both envelopes advance at the same hop.
			playbackEnvelopeReadPosition = ComputeEnvelope(playbackBuffer, playbackWritePosition, playbackEnvelopeReadPosition, playbackEnvelope);
		}

		/// <summary>
		/// Turns unread samples into envelope frames and returns the new read position. Older
		/// frames shift left so that the newest value is always at the end of the envelope array.
		/// </summary>
		int ComputeEnvelope(float[] buffer, int writePosition, int readPosition, float[] envelope)
		{
			// Counts the full windows that fit in the unread span. For 600 unread samples, a
			// 294-sample window and a 147-sample hop, 1 + floor(306 / 147) = 3 frames.
			int frameCount = 1 + Mathf.FloorToInt((float)((writePosition - readPosition + buffer.Length) % buffer.Length - envelopeWindowLength) / (float)AutocorrHop);
			if (frameCount > 0)
			{
				int keptCount = envelope.Length - frameCount;
				for (int i = 0; i < keptCount; i++)
					envelope[i] = envelope[i + frameCount];

				for (int f = 0; f < frameCount; f++)
				{
					float energy = 0f;
					float previousSample = 0f;
					float samplBeforePrevious = 0f;
					int position = readPosition;
					for (int n = 0; n < envelopeWindowLength; n++)
					{
						// Pre-emphasis subtracts 0.97 times the sample two positions earlier. That
						// history restarts at zero for each frame, so each frame's value depends
						// only on its own window.
						float sample = (buffer[position] + preEmphasis * samplBeforePrevious) * envelopeWindow[n];
						energy += sample * sample;
						samplBeforePrevious = previousSample;
						previousSample = buffer[position];
						position++;
						if (position == buffer.Length)
							position = 0;
					}
					envelope[f + keptCount] = Mathf.Sqrt(energy);
					readPosition = (readPosition + AutocorrHop) % buffer.Length;
				}
			}

			return readPosition;
		}

		/// <summary>
		/// Halves the sample rate. Each output gets half of an even input sample, plus four
		/// symmetric taps from each neighbouring odd sample spread over up to four outputs on
		/// either side.
		/// </summary>
		void HalfBandDecimate(float[] input, int length, float[] output)
		{
			float d, e, f, g, h;
			// The output array must hold at least ceil(length / 2) values, and at least 4, because
			// the carry is copied into the first four outputs.
			int outputLength = Mathf.CeilToInt(length / 2f);

			for (int i = 0; i < outputLength; i++)
				output[i] = 0f;

			// Adds the tail carried from the previous call into the first outputs, then clears the
			// carry before new overflow is written to it.
			for (int i = 0; i < halfBandCarry.Length / 2; i++)
			{
				output[i] = halfBandCarry[i];
				halfBandCarry[i] = 0f;
				halfBandCarry[halfBandCarry.Length - 1 - i] = 0f;
			}

			int j = 0;
			for (int i = 0; i < length; i += 2)
			{
				output[j] += 0.5f * input[i];
				if (i < length - 1)
				{
					h = input[i + 1];
					d = 0.31140098f * h;
					output[j] += d;
					e = -0.08669348f * h;
					f = 0.035276122f * h;
					g = -0.013738983f * h;
					if (j > 2)
					{
						output[j - 1] += e;
						output[j - 2] += f;
						output[j - 3] += g;
					}
					else
					{
						if (j - 1 >= 0)
							output[j - 1] += e;
						else
							halfBandCarry[j - 1 + halfBandCarry.Length] += e;
						if (j - 2 >= 0)
							output[j - 2] += f;
						else
							halfBandCarry[j - 2 + halfBandCarry.Length] += f;
						if (j - 3 >= 0)
							output[j - 3] += g;
						else
							halfBandCarry[j - 3 + halfBandCarry.Length] += g;
					}

					// Taps that would land past the last output are stored in the carry at their
					// distance past the end, so the next call's first outputs receive them.
					if (j < outputLength - 4)
					{
						output[j + 1] += d;
						output[j + 2] += e;
						output[j + 3] += f;
						output[j + 4] += g;
					}
					else
					{
						if (j + 1 < outputLength)
							output[j + 1] += d;
						else
							halfBandCarry[j + 1 - outputLength] += d;
						if (j + 2 < outputLength)
							output[j + 2] += e;
						else
							halfBandCarry[j + 2 - outputLength] += e;
						if (j + 3 < outputLength)
							output[j + 3] += f;
						else
							halfBandCarry[j + 3 - outputLength] += f;
						if (j + 4 < outputLength)
							output[j + 4] += g;
						else
							halfBandCarry[j + 4 - outputLength] += g;
					}
				}

				j++;
			}
		}

		/// <summary>
		/// Estimates the playback-to-mic delay by correlating the newest mic envelope window
		/// against earlier playback envelope windows at each lag. The result is handed to
		/// LatencyEstimator with a reliability score.
		/// </summary>
		void UpdateDelayEstimate(float time)
		{
			// The envelope ends lag the buffer write positions by the samples not yet turned into
			// envelope frames. Subtracting those samples, scaled by timeScale, gives the media
			// time of each envelope's end.
			float micTime = time - (micBufferWritePosition - micEnvelopeReadPosition + micBuffer.Length) % micBuffer.Length / MicSampleRate * timeScale;
			float playbackTime = playbackMediaTime - (playbackWritePosition - playbackEnvelopeReadPosition + playbackBuffer.Length) % playbackBuffer.Length / MicSampleRate * timeScale;
			int lagOffsetBins = Mathf.RoundToInt((micTime - playbackTime) / (AutocorrHop / MicSampleRate));
			// First playback envelope index reached by any lag. It is clamped into the array, so
			// the playback mean and energy below use only samples that exist.
			int startIndex = playbackEnvelope.Length - 1 - (MaxLagBins - 1) + lagOffsetBins - (SmoothingWindowBins - 1);
			if (startIndex < 0)
				startIndex = 0;
			else if (startIndex > playbackEnvelope.Length - 1)
				startIndex = playbackEnvelope.Length - 1;

			float playbackMean = 0f;
			for (int i = startIndex; i < playbackEnvelope.Length; i++)
				playbackMean += playbackEnvelope[i];
			playbackMean /= playbackEnvelope.Length - startIndex;

			float micMean = 0f;
			for (int i = micEnvelope.Length - SmoothingWindowBins; i < micEnvelope.Length; i++)
				micMean += micEnvelope[i];
			micMean /= SmoothingWindowBins;

			// Skipped while playback is almost silent. The correlation then neither decays nor
			// grows, but the peak search below still runs on the old values.
			if (!(playbackMean < 0.001))
			{
				// Means are removed so that the correlation follows the shape of the envelopes
				// rather than their level, then added back at the end so the stored envelopes keep
				// their raw values for the next shift.
				SampleCopier.AddScalar(playbackEnvelope, -playbackMean, playbackEnvelope.Length);
				SampleCopier.AddScalar(micEnvelope, -micMean, micEnvelope.Length);
				SampleCopier.MultiplyScalar(delayCorrelation, smoothingFactor, MaxLagBins);

				int lastMicIndex = micEnvelope.Length - 1;
				// Lag bin L pairs the last 30 mic values with playback values ending L minus the
				// offset bins before the playback end. Lags shorter than the offset, or ones that
				// would run off the start, are left to decay.
				for (int lag = 0; lag < MaxLagBins; lag++)
				{
					if (lag >= lagOffsetBins && playbackEnvelope.Length - lag + lagOffsetBins - SmoothingWindowBins >= 0)
					{
						float correlation = 0f;
						int playbackIndex = playbackEnvelope.Length - 1 - lag + lagOffsetBins;
						for (int k = 0; k < SmoothingWindowBins; k++)
							correlation += micEnvelope[lastMicIndex - k] * playbackEnvelope[playbackIndex - k];
						delayCorrelation[lag] += (1f - smoothingFactor) * correlation;
					}
				}

				float micEnergy = 0f;
				for (int k = 0; k < SmoothingWindowBins; k++)
					micEnergy += micEnvelope[lastMicIndex - k] * micEnvelope[lastMicIndex - k];
				float playbackEnergy = 0f;
				for (int i = startIndex; i < playbackEnvelope.Length; i++)
					playbackEnergy += playbackEnvelope[i] * playbackEnvelope[i];
				playbackEnergy *= (float)SmoothingWindowBins / (float)(playbackEnvelope.Length - startIndex);
				// Geometric mean of the mic and playback window energies, smoothed. It normalizes
				// the correlation peak into DelayReliability.
				RmsEnvelope = smoothingFactor * RmsEnvelope + (1f - smoothingFactor) * Mathf.Sqrt(micEnergy * playbackEnergy);

				// Debug drawing: the correlation normalized by RmsEnvelope, reference lines at 0
				// and 0.3 across the width, and markers at lags of 0.1 s and 0.2 s.
				if (DrawDebugLines)
				{
					float originX = -4f;
					float originY = 10f;
					float scaleY = 1f;
					float scaleX = 3f;
					float normalizer = 1f / RmsEnvelope;
					for (int i = 0; i < MaxLagBins - 1; i++)
					{
						Debug.DrawLine(new Vector3(originX + scaleX * i / MaxLagBins, originY + scaleY * delayCorrelation[i] * normalizer, 0f), new Vector3(originX + scaleX * (i + 1) / MaxLagBins, originY + scaleY * delayCorrelation[i + 1] * normalizer, 0f), Color.cyan, 0.05f, false);
					}
					Debug.DrawLine(new Vector3(originX + scaleX * 0f, originY + scaleY * 0f, 0f), new Vector3(originX + scaleX * 1f, originY + scaleY * 0f, 0f), Color.red, 0.05f, false);
					Debug.DrawLine(new Vector3(originX + scaleX * 0f, originY + scaleY * 0.3f, 0f), new Vector3(originX + scaleX * 1f, originY + scaleY * 0.3f, 0f), Color.red, 0.05f, false);
					int markerBin = Mathf.RoundToInt(0.1f * MicSampleRate / AutocorrHop);
					Debug.DrawLine(new Vector3(originX + scaleX * markerBin / MaxLagBins, originY, 0f), new Vector3(originX + scaleX * markerBin / MaxLagBins, originY + scaleY, 0f), Color.red, 0.05f, false);
					markerBin = Mathf.RoundToInt(0.2f * MicSampleRate / AutocorrHop);
					Debug.DrawLine(new Vector3(originX + scaleX * markerBin / MaxLagBins, originY, 0f), new Vector3(originX + scaleX * markerBin / MaxLagBins, originY + scaleY, 0f), Color.red, 0.05f, false);
				}

				SampleCopier.AddScalar(playbackEnvelope, playbackMean, playbackEnvelope.Length);
				SampleCopier.AddScalar(micEnvelope, micMean, micEnvelope.Length);
			}

			float peakCorrelation = -999f;
			int peakIndex = 0;
			for (int i = 0; i < MaxLagBins; i++)
			{
				if (peakCorrelation < delayCorrelation[i])
				{
					peakCorrelation = delayCorrelation[i];
					peakIndex = i;
				}
			}

			float peakLagSeconds = peakIndex * AutocorrHop / MicSampleRate;
			// At 44100 Hz, peak bin 60 means 60 * 147 / 44100 = 0.2 s of delay.
			DelayReliability = peakCorrelation / RmsEnvelope;
			// The stable period restarts when reliability falls below 0.3 or the peak moves by
			// more than 25 ms. If time has gone back before the stored start, the start is set to
			// 0.
			if (DelayReliability < 0.3f || Mathf.Abs(peakLagSeconds - LastPeakPitch) > delayTolerance)
				stableDelaySince = time;
			else if (time < stableDelaySince)
				stableDelaySince = 0f;
			LastPeakPitch = peakLagSeconds;

			// A negative reliability tells LatencyEstimator to discard the sample. This happens
			// until the peak has held for 4 s, and whenever the peak lies outside 0.2 to 0.6 s.
			if (time < stableDelaySince + delayStabilizeSeconds || peakLagSeconds < MinLagSeconds || peakLagSeconds > MaxLagSeconds)
			{
				if (DelayReliability > 0f)
					DelayReliability *= -1f;
			}

			// Low crosstalk means most mic energy remained after playback cancellation, as tracked
			// in EvaluateFrame.
			bool lowCrosstalk = crosstalkRatio < crosstalkThreshold;
			LatencyEstimator.UpdateLatencySample(peakLagSeconds, DelayReliability, 0.3f, lowCrosstalk);
		}

		/// <summary>
		/// Marks the latency estimate as pending in LatencyEstimator.
		/// </summary>
		public void SetAudioMuted()
		{
			LatencyEstimator.SetEstimatePending(true);
		}

		/// <summary>
		/// Fills the report dictionaries with events resolved since the last call, then advances
		/// nextReportEvent and clears the timing histogram, so each event and deviation is reported
		/// once.
		/// </summary>
		public void BuildReport(string package, string part, string score, string bundleVersion, string mics, ref Dictionary<string, string> sessionParams, ref Dictionary<string, string> deviceParams)
		{
			sessionParams["part"] = part;
			sessionParams["package"] = package;
			sessionParams["bundleVer"] = bundleVersion;
			sessionParams["score"] = score;
			sessionParams["startEvent"] = string.Empty + nextReportEvent;

			int eventIndex = nextReportEvent;
			string fretConfigs = string.Empty;
			string metricsChips = string.Empty;
			string totalLevels = string.Empty;
			string micLevelsACT = string.Empty;
			// Stops at the first unresolved event, so later resolved events wait for the next
			// report.
			for (; eventIndex < EventCount && Events[eventIndex].isResolved; eventIndex++)
			{
				// Note code: a single note is 1 + semitones above the open string + 16 * string,
				// e.g. fret 3 on string 1 gives 20. A note below the string's tuning gives 999. A
				// chord gives -rank, or rank - 70 for negative ranks. An event with no active
				// string gives -999.
				int noteCode = -999;

				if (Events[eventIndex].activeStringCount == 1)
				{
					for (int s = 0; s < StringCount; s++)
					{
						if (Events[eventIndex].frets[s] != -1 && Events[eventIndex].actions[s] != ActionType.none)
						{
							int noteCountPerString = 16;
							noteCode = 1 + Events[eventIndex].frets[s] + currentFrets[s] - StandardTuning[s] + s * noteCountPerString;
						}
						if (Events[eventIndex].frets[s] != -1 && Events[eventIndex].frets[s] + currentFrets[s] - StandardTuning[s] < 0)
							noteCode = 999;
					}
				}
				else if (Events[eventIndex].activeStringCount > 1)
				{
					// Chord ranks of 0 and above become 0 or negative codes, and negative ranks
					// are pushed below -70 so the two cannot collide.
					int chordIndex = Events[eventIndex].chordRank;
					if (chordIndex >= 0)
						noteCode = -chordIndex;
					else
						noteCode = chordIndex - 70;
				}

				fretConfigs = fretConfigs + noteCode + ",";
				metricsChips = metricsChips + Events[eventIndex].state + ",";

				// Each event adds one digit. The score is clamped to 0 to 99 and divided by 10, so
				// 87.5 gives 8 and 100 gives 9.
				float level = Events[eventIndex].bendScore;
				if (level < 0f)
					level = 0f;
				else if (level >= 100f)
					level = 99f;

				totalLevels += Mathf.FloorToInt(level / 10f);

				// vibratoScore holds the average crosstalk ratio (0 to 1) stored by
				// EvaluateSingleNote, reported here as a tenth-of-range digit.
				float micLevel = 100f * Events[eventIndex].vibratoScore;
				if (micLevel < 0f)
					micLevel = 0f;
				else if (micLevel >= 100f)
					micLevel = 99f;

				micLevelsACT += Mathf.FloorToInt(micLevel / 10f);
			}
			sessionParams["fretConfigs"] = fretConfigs;
			sessionParams["metricsChips"] = metricsChips;
			sessionParams["totalLevels"] = totalLevels;
			sessionParams["micLevelsACT"] = micLevelsACT;
			nextReportEvent = eventIndex;

			string timingDeviations = string.Empty;
			for (int i = 0; i < TimingDeviationCounts.Length; i++)
				timingDeviations = timingDeviations + TimingDeviationCounts[i] + ",";
			sessionParams["timingDeviations"] = timingDeviations;
			for (int i = 0; i < TimingDeviationCounts.Length; i++)
				TimingDeviationCounts[i] = 0;

			deviceParams["deviceType"] = string.Empty + SystemInfo.deviceType;
			deviceParams["mics"] = mics;
			deviceParams["outputSampleRate"] = string.Empty + AudioSettings.outputSampleRate;
			deviceParams["micSampleRate"] = string.Empty + MicSampleRate;

			int dspBufferLength;
			int dspNumBuffers;
			AudioSettings.GetDSPBufferSize(out dspBufferLength, out dspNumBuffers);
			deviceParams["DSPBufferLength"] = string.Empty + dspBufferLength;
			deviceParams["DSPNumBuffers"] = string.Empty + dspNumBuffers;

			deviceParams["playToMicDelay"] = string.Empty + LatencyEstimator.RoundTripLatencySeconds;
			deviceParams["delayReliability"] = string.Empty + DelayReliability;
		}

		/// <summary>
		/// Keeps the events but clears report progress, the histogram, frame history and the last
		/// onset time.
		/// </summary>
		public void ResetSession()
		{
			nextReportEvent = 0;
			for (int i = 0; i < TimingDeviationCounts.Length; i++)
				TimingDeviationCounts[i] = 0;

			EraseAllFrameData();
			lastOnsetTime = -1f;
		}

		// Does not clear old events.
		void ResizeEventPool(int newMaxEventCount)
		{
			// Array.Resize keeps the existing slots. The old margin slots become regular slots,
			// and new objects fill only the indices above the old total.
			System.Array.Resize(ref Events, newMaxEventCount + maxExerciseEventMargin);
			if (newMaxEventCount > maxExerciseEventCount)
			{
				for (int i = maxExerciseEventCount; i < newMaxEventCount; i++)
					Events[i + maxExerciseEventMargin] = new ExerciseEvent(StringCount);
			}

			maxExerciseEventCount = newMaxEventCount;
			// Rebuilds the per-note events in the margin, which now starts at the new
			// maxExerciseEventCount.
			initializeExerciseEventPool();
			Debug.Log("Changed max ExerciseEvent count to new value " + maxExerciseEventCount);
		}

		/// <summary>
		/// The slot objects are kept for reuse. Only the count, the report state and the frame
		/// history are reset.
		/// </summary>
		public void ClearEvents()
		{
			EventCount = 0;
			nextReportEvent = 0;
			for (int i = 0; i < TimingDeviationCounts.Length; i++)
				TimingDeviationCounts[i] = 0;
			EraseAllFrameData();
		}

		/// <summary>
		/// Stores the result with the detected time set equal to the scheduled time, so
		/// RecordTimingDeviation would count a zero deviation for this event.
		/// </summary>
		public void MarkEventEvaluated(int eventIndex, float result)
		{
			Events[eventIndex].isResolved = true;
			Events[eventIndex].bendScore = result;
			Events[eventIndex].slideScore = Events[eventIndex].time;
			for (int s = 0; s < StringCount; s++)
			{
				Events[eventIndex].bendScores[s] = result;
				Events[eventIndex].releaseScores[s] = Events[eventIndex].time;
			}
		}

		public void ResetEventStates()
		{
			if (Events == null || EventCount <= 0)
				return;

			for (int i = 0; i < EventCount; i++)
				Events[i].ResetEvaluation();
		}

		/// <summary>
		/// Maps a note to its per-note event in the margin, e.g. MinNote 39 and
		/// maxExerciseEventCount 1000 put note 52 at slot 1013. It returns -1 when the note is out
		/// of range or the slot is not a single-note event for that note.
		/// </summary>
		public int FindEventForString(int note)
		{
			if (note < MinNote || note > MinNote + noteCount - 1)
				return -1;

			int eventIndex = maxExerciseEventCount + note - MinNote;

			if (Events[eventIndex].activeStringCount != 1 || Events[eventIndex].GetSingleNoteMidi(currentFrets) != note)
				return -1;

			return eventIndex;
		}

		/// <summary>
		/// Each note from MinNote gets the margin slot at maxExerciseEventCount plus its offset.
		/// The margin grows first if the range has more notes than the margin has slots.
		/// </summary>
		void initializeExerciseEventPool()
		{
			if (noteCount > maxExerciseEventMargin)
			{
				ResizeEventPool(maxExerciseEventCount + noteCount - maxExerciseEventMargin);
				maxExerciseEventMargin = noteCount;
			}
			for (int i = 0; i < noteCount; i++)
			{
				int note = MinNote + i;
				int eventIndex = maxExerciseEventCount + i;

				Events[eventIndex].TrySetSingleNote(note, currentFrets);
			}
		}

		/// <summary>
		/// Inserts a strum or pick area before any event with the same time. FindChordAreaEnd and
		/// UpdateChordAreaSubEventList scan forward from an area, so its children must come after
		/// it.
		/// </summary>
		public void AddChordArea(ExerciseEventType areaType, float time, float duration, sbyte[] frets, sbyte[] fingering, string displayName = null, string subtitle = null)
		{
			int eventIndex = InsertEventSorted(time, true);

			ActionType actionType;
			if (areaType == ExerciseEventType.strum)
				actionType = ActionType.strumAny;
			else if (areaType == ExerciseEventType.pick)
				actionType = ActionType.pick;
			else
			{
				Debug.LogError("Illegal chord area type " + areaType);
				return;
			}

			// Every string gets the area's action, and the area carries no expressions, so it is
			// never handed to bend evaluation.
			for (int s = 0; s < StringCount; s++)
				Events[eventIndex].actions[s] = actionType;
			Events[eventIndex].eventType = areaType;
			Events[eventIndex].time = time;
			Events[eventIndex].duration = duration;
			Events[eventIndex].displayName = displayName;
			Events[eventIndex].subtitle = subtitle;
			Events[eventIndex].expressions = null;
			for (int s = 0; s < StringCount; s++)
			{
				Events[eventIndex].frets[s] = frets[s];
				if (fingering != null)
					Events[eventIndex].fingering[s] = fingering[s];
			}

			Events[eventIndex].ResetEvaluation();
			Events[eventIndex].BuildKey(currentFrets, StandardTuning);
			Events[eventIndex].chordRank = -1;
			Events[eventIndex].state = 0;

			// The event only counts once EventCount is incremented; InsertEventSorted leaves that
			// step to the caller.
			EventCount++;
			UpdateChordAreaSubEventList();
		}

		/// <summary>
		/// Sets eventId of each event inside a chord area to that area's index, and to -1 for areas
		/// and for events outside any area. The scan relies on events being sorted by time.
		/// </summary>
		void UpdateChordAreaSubEventList()
		{
			int? parent = null;
			float areaEnd = -1f;
			for (int i = 0; i < EventCount; i++)
			{
				ExerciseEvent ev = Events[i];
				if (ev.IsBendEvent())
				{
					ev.eventId = -1;
					parent = i;
					// An area covers events up to its end time minus NearZeroThreshold. An event
					// after that ends the area's run of children.
					areaEnd = ev.time + ev.duration - NearZeroThreshold;
				}
				else
				{
					if (ev.time > areaEnd)
						parent = null;

					if (!parent.HasValue)
						ev.eventId = -1;
					else
						ev.eventId = parent.Value;
				}
			}
		}

		/// <summary>
		/// Opens a slot at the sorted position and returns its index. The caller fills it and
		/// increments EventCount. With times [1, 2, 2, 3], inserting 2 returns 3, or 1 when
		/// beforeEqualTimes is set.
		/// </summary>
		public int InsertEventSorted(float time, bool beforeEqualTimes = false)
		{
			// When full, the pool grows by 1000 before inserting, so the spare slot at EventCount
			// always exists.
			if (EventCount == maxExerciseEventCount)
				ResizeEventPool(maxExerciseEventCount + 1000);

			int position = 0;
			while (position < EventCount && Events[position].time <= time)
				position++;

			if (beforeEqualTimes)
			{
				while (position > 0 && Events[position - 1].time == time)
					position--;
			}

			// The unused object at EventCount is rotated into the gap, so no ExerciseEvent is
			// allocated per insertion.
			ExerciseEvent ev = Events[EventCount];
			for (int i = EventCount - 1; i >= position; i--)
				Events[i + 1] = Events[i];
			Events[position] = ev;

			return position;
		}

		/// <summary>
		/// Adds one event in time order. Strum actions are made uniform across strings, and the
		/// note range is extended upward when the event's highest note does not fit.
		/// </summary>
		public void AddEvent(float time, float duration, sbyte[] frets, ActionType[] actions, sbyte[] fingering = null, string displayName = null, string subtitle = null, Expression[] expressions = null, bool copyExpressions = false)
		{
			int eventIndex = InsertEventSorted(time, false);
			Events[eventIndex].time = time;
			Events[eventIndex].duration = duration;
			Events[eventIndex].displayName = displayName;
			Events[eventIndex].subtitle = subtitle;
			// With copyExpressions the event gets its own Expression objects. Otherwise it shares
			// the caller's array, so later changes by the caller affect the event.
			if (copyExpressions && expressions != null)
			{
				Events[eventIndex].expressions = new Expression[expressions.Length];
				for (int k = 0; k < expressions.Length; k++)
				{
					if (expressions[k] != null)
						Events[eventIndex].expressions[k] = new Expression(expressions[k]);
					else
						Events[eventIndex].expressions[k] = null;
				}
			}
			else
			{
				Events[eventIndex].expressions = expressions;
			}

			// If any string strums, every string, including those with no action, gets that strum
			// type. With mixed strum types the last one wins after a warning.
			ActionType strumType = ActionType.none;
			for (int s = 0; s < StringCount; s++)
			{
				if (actions[s] == ActionType.strumAny || actions[s] == ActionType.strumUp || actions[s] == ActionType.strumDown || actions[s] == ActionType.strumMuted || actions[s] == ActionType.strumDownUp)
				{
					if (strumType != ActionType.none && strumType != actions[s])
						Debug.LogWarning("Cannot have different types of strums simultaneously.");

					strumType = actions[s];
				}
			}

			for (int s = 0; s < StringCount; s++)
			{
				Events[eventIndex].frets[s] = frets[s];
				if (fingering != null)
					Events[eventIndex].fingering[s] = fingering[s];
				if (strumType != ActionType.none)
					Events[eventIndex].actions[s] = strumType;
				else
					Events[eventIndex].actions[s] = actions[s];
			}

			Events[eventIndex].ResetEvaluation();
			Events[eventIndex].BuildKey(currentFrets, StandardTuning);
			Events[eventIndex].eventType = Events[eventIndex].GetEventType();
			Events[eventIndex].UpdateChordRank(currentFrets, StandardTuning);
			Events[eventIndex].state = 0;

			EventCount++;

			UpdateChordAreaSubEventList();

			int maxNote = 0;
			for (int s = 0; s < StringCount; s++)
			{
				if (maxNote < Events[eventIndex].frets[s] + currentFrets[s])
					maxNote = Events[eventIndex].frets[s] + currentFrets[s];
			}
			// Keeps one note of headroom above the highest event note. With MinNote 39 and 49
			// notes the top is 87, so a note of 90 calls SetNoteRange(39, 91).
			if (maxNote + 1 > MinNote + noteCount - 1)
				SetNoteRange(MinNote, maxNote + 1);
		}

		public void ExportFloatCsv(string fileName, float[] values, int valuesInLineCount, int totalAmountOfValues)
		{
			int[] intValues = null;
			WriteCsv(fileName, values, intValues, valuesInLineCount, totalAmountOfValues);
		}

		public void ExportIntCsv(string fileName, int[] values, int valuesInLineCount, int totalAmountOfValues)
		{
			float[] floatValues = null;
			WriteCsv(fileName, floatValues, values, valuesInLineCount, totalAmountOfValues);
		}

		/// <summary>
		/// Exactly one of floatValues and intValues is expected to be non-null; a non-null float
		/// array takes precedence. The file is overwritten, and every value, including the last on
		/// a line, is followed by ", ".
		/// </summary>
		void WriteCsv(string fileName, float[] floatValues, int[] intValues, int valuesInLineCount, int totalAmountOfValues)
		{
			TextWriter writer = new StreamWriter(fileName);

			int totalIdx = 0;
			while (totalIdx < totalAmountOfValues)
			{
				int lineTotal = 0;
				string line = string.Empty;
				for (; lineTotal < valuesInLineCount && totalIdx < totalAmountOfValues; lineTotal++, totalIdx++)
				{
					if (floatValues != null)
						line = line + floatValues[totalIdx] + ", ";
					else
						line = line + intValues[totalIdx] + ", ";
				}

				writer.WriteLine(line);
			}
			writer.Close();
		}

		/// <summary>
		/// Tuner path. Samples go into the same mic ring buffer, and at most one pitch frame is
		/// analyzed per call. When no frame completes, the previous pitch and confidence are
		/// returned.
		/// </summary>
		public void ProcessAudio(float[] samples, int sampleCount, out bool frameReady, out float pitch, out float confidence)
		{
			// The next frame is due when the write position reaches the read position plus one
			// tuner frame.
			int nextFramePosition = (micBufferReadPosition + tunerFftSize) % micBuffer.Length;
			if (sampleCount >= MinFlatInputSamples)
				isFlatInput = IsConstantInput(samples, sampleCount);
			if (sampleCount > 0)
				hasSilenceGap = DetectClippingGap(samples, sampleCount);

			bool ready = false;
			for (int i = 0; i < sampleCount; i++)
			{
				micBuffer[micBufferWritePosition] = samples[i];
				micBufferWritePosition++;
				if (micBufferWritePosition == micBuffer.Length)
					micBufferWritePosition = 0;
				if (micBufferWritePosition == nextFramePosition)
					ready = true;
			}

			if (ready)
			{
				// Analyzes the newest tunerFftSize samples rather than those starting at the read
				// position, and sets the next frame half a tuner frame later. Hops skipped within
				// a large block are dropped.
				int readPosition = (micBufferWritePosition - tunerFftSize + micBuffer.Length) % micBuffer.Length;
				micBufferReadPosition = (readPosition + TunerHopSize) % micBuffer.Length;

				for (int i = 0; i < tunerFftSize; i++)
				{
					tunerFrameSamples[i] = micBuffer[readPosition];
					readPosition++;
					if (readPosition == micBuffer.Length)
						readPosition = 0;
				}

				DetectPitch(out detectedPitch, out pitchConfidence);
			}

			frameReady = ready;
			pitch = detectedPitch;
			confidence = pitchConfidence;
		}

		/// <summary>
		/// Only a real change of range goes further. It rebuilds bins and note frequencies, and
		/// when the note count changes it replaces every frame buffer and erases frame history.
		/// </summary>
		void SetNoteRange(int lowestNote, int highestNote)
		{
			if (MinNote == lowestNote && noteCount == highestNote - lowestNote + 1)
				return;

			MinNote = lowestNote;
			noteCount = highestNote - lowestNote + 1;

			int binCount = noteCount * 7;
			float baseFrequency = 440f * Mathf.Pow(2f, (MinNote - 69) / 12f);
			// The bin arrays are reallocated only when their size changes. Otherwise they are
			// refilled for the new base note.
			if (TargetFrequencies.Length != binCount)
			{
				TargetFrequencies = new float[binCount];
				NoteSaliences = new float[binCount];
				PreviousSaliences = new float[binCount];
			}
			for (int i = 0; i != noteCount * 7; i++)
			{
				TargetFrequencies[i] = baseFrequency * Mathf.Pow(2f, i / 84f);
			}

			// Makes ComputeNoteSaliences rebuild its note-to-bin table on the next frame.
			noteBinsDirty = true;

			if (noteFrequencies.Length != noteCount)
				noteFrequencies = new float[noteCount];
			for (int i = 0; i != noteCount; i++)
			{
				noteFrequencies[i] = 440f * Mathf.Pow(2f, (MinNote + i - 69) / 12f);
			}

			if (Frames[0].noteSals.Length != noteCount)
			{
				int criticalBandCount = MicSpectrum.GetCriticalBandCount();
				for (int i = 0; i < Frames.Length; i++)
					Frames[i] = new FrameData(StringCount, noteCount, 22, 5, binCount, criticalBandCount);
				EraseAllFrameData();
			}

			// StoreSaliences reads a fixed 280-bin region starting at note 39, so the range is
			// expected to start at or below 39 and reach at least 78.
			if (MinNote > 39 || MinNote + noteCount < 79)
				Debug.LogError("Illegal minNote or noteCount.");

			initializeExerciseEventPool();
		}

		/// <summary>
		/// Tuner range: it starts at 36, or four below lowestNote if that is lower, and reaches at
		/// least note 70 and at least six above highestNote. For (35, 94), the start is 31 and the
		/// count is 94 + 6 - 31 + 1 = 70.
		/// </summary>
		public void SetDisplayRange(int lowestNote, int highestNote)
		{
			tunerMinNote = 36;
			if (tunerMinNote > lowestNote - 4)
				tunerMinNote = lowestNote - 4;
			tunerNoteCount = 70 - tunerMinNote + 1;

			if (tunerNoteCount < highestNote + 6 - tunerMinNote + 1)
				tunerNoteCount = highestNote + 6 - tunerMinNote + 1;

			float baseFrequency = 440f * Mathf.Pow(2f, (tunerMinNote - 69) / 12f);
			if (tunerFrequencies.Length != tunerNoteCount * TunerBinsPerSemitone)
				tunerFrequencies = new float[tunerNoteCount * TunerBinsPerSemitone];
			for (int i = 0; i != tunerNoteCount * TunerBinsPerSemitone; i++)
				tunerFrequencies[i] = baseFrequency * Mathf.Pow(2f, i / 180f);

			if (tunerSpectrum.Length != tunerNoteCount * TunerBinsPerSemitone)
				tunerSpectrum = new float[tunerNoteCount * TunerBinsPerSemitone];

			detectedPitch = baseFrequency;
			pitchConfidence = 0f;
		}

		/// <summary>
		/// Smoothed square of each frame's total RMS, with a half-life of 3 s per hop.
		/// </summary>
		void UpdateMeanSquare(float level)
		{
			if (meanSquareDecay < 0f)
				meanSquareDecay = Mathf.Pow(0.5f, HopSize / MicSampleRate / 3f);
			meanSquareLevel = meanSquareDecay * meanSquareLevel + (1f - meanSquareDecay) * (level * level);
		}

		public float GetRmsLevel()
		{
			return Mathf.Sqrt(meanSquareLevel) * levelNormalizer;
		}

		/// <summary>
		/// Largest tuner RMS over the last few seconds, rescaled to the main frame's scale by the
		/// ratio of the two window sums. The ratio is computed on first use.
		/// </summary>
		public float GetPeakLevel()
		{
			if (windowGainRatio < 0f)
			{
				float micWindowSum = 0f;
				float[] windowFunction = MicSpectrum.GetWindowFunction();
				for (int i = 0; i < windowFunction.Length; i++)
					micWindowSum += windowFunction[i];

				float tunerWindowSum = 0f;
				windowFunction = tunerAnalyzer.GetWindowFunction();
				for (int i = 0; i < windowFunction.Length; i++)
					tunerWindowSum += windowFunction[i];

				windowGainRatio = micWindowSum / tunerWindowSum;
			}

			float maxRms = 0f;
			for (int i = 0; i < tunerRmsHistory.Length; i++)
			{
				if (maxRms < tunerRmsHistory[i])
					maxRms = tunerRmsHistory[i];
			}

			return maxRms * levelNormalizer * windowGainRatio;
		}

		/// <summary>
		/// Computes the tuner spectrum for the newest tuner frame, picks the strongest bin and
		/// refines it with a parabola. It also advances FrameIndex, which EvaluateFrame shares.
		/// </summary>
		public void DetectPitch(out float pitch, out float confidence)
		{
			int firstBand = 1;
			int excludedBand = -1;

			tunerAnalyzer.Calculate(tunerSpectrum, tunerFrameSamples, tunerFftSize, null, tunerFrequencies, firstBand, excludedBand);

			// The tuner has no crosstalk removal, so both frame RMS fields receive the total RMS.
			Frames[FrameIndex].rmsMicTotal = tunerAnalyzer.rmsMicTotal;
			Frames[FrameIndex].rmsMicMinusCrosstalk = tunerAnalyzer.rmsMicTotal;
			tunerRmsHistory[tunerRmsIndex] = tunerAnalyzer.rmsMicTotal;

			// The mean and RMS of the spectrum are taken before the low-frequency gain, so the
			// confidence compares the boosted peak against the unboosted spread.
			float mean = 0f;
			float rms = 0f;
			for (int i = 0; i < tunerSpectrum.Length; i++)
			{
				mean += tunerSpectrum[i];
				rms += tunerSpectrum[i] * tunerSpectrum[i];
			}
			mean /= tunerSpectrum.Length;
			rms = Mathf.Sqrt(rms / tunerSpectrum.Length);

			if (compressionMode > 0)
				ApplyLowFrequencyGain(tunerSpectrum, tunerFrequencies);

			float maxValue = 0f;
			int maxIndex = 0;
			for (int i = 0; i < tunerFrequencies.Length; i++)
			{
				if (maxValue < tunerSpectrum[i])
				{
					maxValue = tunerSpectrum[i];
					maxIndex = i;
				}
			}

			pitch = tunerFrequencies[maxIndex];
			// Confidence is the peak's distance from the mean, measured in spectrum RMS units.
			confidence = (tunerSpectrum[maxIndex] - mean) / rms;

			if (maxIndex > 0 && maxIndex < tunerFrequencies.Length - 1)
			{
				float slope = (tunerSpectrum[maxIndex + 1] - tunerSpectrum[maxIndex - 1]) / 2f;
				float curvature = (tunerSpectrum[maxIndex + 1] + tunerSpectrum[maxIndex - 1]) / 2f - tunerSpectrum[maxIndex];
				// The vertex offset, in bins, of the parabola through the peak and its two
				// neighbours. For values 2, 4, 3 the slope is 0.5 and the curvature is -1.5, so
				// the offset is 0.167 bin upward. Offsets of 0.9 bin or more are ignored.
				float parabolaOffset = -slope / (2f * curvature);
				if (Mathf.Abs(parabolaOffset) < 0.9f)
				{
					pitch = tunerFrequencies[maxIndex] + parabolaOffset * (tunerFrequencies[maxIndex + 1] - tunerFrequencies[maxIndex]);
				}
			}

			FrameIndex = (FrameIndex + 1) % Frames.Length;
			tunerRmsIndex = (tunerRmsIndex + 1) % tunerRmsHistory.Length;
		}

		/// <summary>
		/// Boosts only bins below 182 Hz, each by LowFrequencyGain of that bin's frequency.
		/// </summary>
		void ApplyLowFrequencyGain(float[] values, float[] frequencies)
		{
			for (int i = 0; i < values.Length; i++)
			{
				if (frequencies[i] < 182f)
				{
					float gain = LowFrequencyGain(frequencies[i]);
					values[i] *= gain;
				}
			}
		}

		static float LowFrequencyGain(float frequency)
		{
			// A linear ramp clamped to [1, 1.28]: 82.4 Hz gives 1.24, 150 Hz gives 1.078, and
			// anything below about 65.7 Hz gets the 1.28 cap.
			float gain = 1.24f + 0.0024f * (82.4f - frequency);
			if (gain > 1.28f)
				gain = 1.28f;
			if (gain < 1f)
				gain = 1f;
			return gain;
		}

		public bool IsFlatInput2()
		{
			return isFlatInput;
		}

		/// <summary>
		/// True only when every sample in the block equals the first.
		/// </summary>
		bool IsConstantInput(float[] samples, int sampleCount)
		{
			if (samples == null || sampleCount < MinFlatInputSamples)
				return false;

			bool isConstant = true;
			float first = samples[0];
			for (int i = 1; i < sampleCount; i++)
			{
				if (samples[i] != first)
				{
					isConstant = false;
					break;
				}
			}
			return isConstant;
		}

		/// <summary>
		/// True only when pool slots 0 through 6 are all resolved and the last UpdateAcceptance
		/// call accepted its three events. If slot 4 is unresolved, the loop stops at 4 and the
		/// result is false.
		/// </summary>
		public bool AreAllEventsAccepted()
		{
			int requiredCount = 7;
			int i = 0;
			for (; i < Events.Length && (Events[i].isResolved && i < requiredCount); i++)
			{
			}
			if (i == requiredCount)
				return allEventsAccepted;

			return false;
		}

		void UpdateAcceptance(int eventIndex)
		{
			if (eventIndex < 2)
			{
				allEventsAccepted = false;
				return;
			}

			int count = 0;
			bool accepted = true;
			for (; count < 3; count++)
			{
				// Each of the three most recent events must have an average crosstalk ratio
				// between 0.1 and maxAcceptedCrosstalk, and the current delay reliability must be
				// positive.
				if (Events[eventIndex].vibratoScore > maxAcceptedCrosstalk || Events[eventIndex].vibratoScore < 0.1f || DelayReliability <= 0f)
					accepted = false;
				eventIndex--;
			}
			allEventsAccepted = accepted;
		}

		/// <summary>
		/// Piano only. activeCount, set in EvaluateSingleNote, holds how many semitones the loudest
		/// note sat from the target. Three resolved single notes with the same whole-octave offset
		/// give that offset divided by 12; for example, 12 gives 1.
		/// </summary>
		void UpdateOctaveGuess(int eventIndex)
		{
			if (evaluatedInstrument != EvaluatedInstrument.piano || eventIndex < 2)
			{
				userOctaveRelativeToCorrect = null;
				return;
			}

			// Lowest note eligible for the check, computed once on first use.
			if (octaveCheckMinNote == -1)
				octaveCheckMinNote = 69 + Mathf.RoundToInt(12f * Mathf.Log(0.3159091f) / Mathf.Log(2f));

			int count = 0;
			int? octaveOffset = null;
			for (; count < 3; eventIndex--, count++)
			{
				if (!Events[eventIndex].isResolved || Events[eventIndex].activeStringCount != 1)
				{
					octaveOffset = null;
					break;
				}

				int note = Events[eventIndex].GetSingleNoteMidi(currentFrets);
				int offset = Events[eventIndex].activeCount;
				// Both the target and the heard note must be at or above the threshold. The added
				// 120 keeps the modulo non-negative for offsets down to -120, so -12 counts as
				// whole octaves.
				if (note >= octaveCheckMinNote && note + offset >= octaveCheckMinNote && (offset + 120) % 12 == 0)
				{
					if (!octaveOffset.HasValue || octaveOffset.Value == Events[eventIndex].activeCount)
					{
						octaveOffset = (int)Events[eventIndex].activeCount;
						continue;
					}
				}
				octaveOffset = null;
				break;
			}

			if (!octaveOffset.HasValue)
				userOctaveRelativeToCorrect = null;
			else
				userOctaveRelativeToCorrect = octaveOffset.Value / 12;
		}

		/// <summary>
		/// Time from the last onset to the most recently finished frame, floored at zero.
		/// </summary>
		public float GetTimeSinceOnset()
		{
			int previousFrame = (FrameIndex - 1 + Frames.Length) % Frames.Length;
			float elapsed = Frames[previousFrame].timeStamp - lastOnsetTime;
			if (elapsed < 0f)
				elapsed = 0f;
			return elapsed;
		}

		void UpdateLastOnset()
		{
			noteOnOffTracker.ResetCursor();
			while (true)
			{
				int eventIndex = noteOnOffTracker.NextCandidate();
				if (eventIndex == -1)
					break;

				// Single-note events are skipped. Only chords and events with no active string
				// move the onset time, and only forward.
				if (lastOnsetTime < Events[eventIndex].time && Events[eventIndex].activeStringCount != 1)
					lastOnsetTime = Events[eventIndex].time;
			}

			if (lastOnsetTime > Frames[FrameIndex].timeStamp)
				lastOnsetTime = Frames[FrameIndex].timeStamp;
		}

		public bool HasSilenceGap2()
		{
			return hasSilenceGap;
		}

		/// <summary>
		/// Reports true when a clipped block follows the previous clipped block by 0.5 to 5 s. At
		/// 44100 Hz, a clipped block 1 s after the last one is reported, while one 6 s later is
		/// not, because the counter stopped above 5 s.
		/// </summary>
		bool DetectClippingGap(float[] samples, int sampleCount)
		{
			if (samples == null)
				return false;

			if (samplesSinceClipping <= MaxClippingIntervalSeconds * MicSampleRate)
				samplesSinceClipping += sampleCount;

			// Blocks shorter than 500 samples still advance the counter but are never examined for
			// clipping.
			if (sampleCount < MinClippingSamples)
				return false;

			int clippedCount = 0;
			for (int i = 0; i < sampleCount; i++)
			{
				if (samples[i] > ClippingLevel)
					clippedCount++;
			}
			// Only positive samples above 0.99 count as clipped, and they must be at least 5% of
			// the block. A clipped block restarts the interval count whether or not it is
			// reported.
			if (clippedCount < 0.05f * sampleCount)
				return false;

			int interval = samplesSinceClipping;
			samplesSinceClipping = 0;
			if (interval >= MinClippingIntervalSeconds * MicSampleRate && interval <= MaxClippingIntervalSeconds * MicSampleRate)
				return true;

			return false;
		}

		public void SetCompressionMode(int mode)
		{
			compressionMode = mode;
		}

		/// <summary>
		/// forceAccept lets EvaluateSingleNote accept notes without its onset checks. The setting
		/// is also forwarded to the chord evaluator.
		/// </summary>
		public void SetBendEnabled(bool enabled)
		{
			forceAccept = enabled;
			chordEvaluator.SetForce(enabled);
		}

		public void SetFeedbackGain(float value)
		{
			chordEvaluator.SetOverride(value);
		}

		public void ResetFeedback()
		{
			chordEvaluator.ClearOverride();
		}

		/// <summary>
		/// Main scoring entry. It appends mic samples and evaluates one frame each time a full
		/// frame past the read position becomes available, so one call can process several frames.
		/// </summary>
		public void ProcessMicInput(float[] samples, int sampleCount, float mediaTime, EvaluationMode mode, int[] eventsToEvaluate, float timeScale, bool keepSingleBest = true)
		{
			this.timeScale = timeScale;
			framesProcessed = 0;

			// Wait mode requires an explicit list of events to consider, and the other modes must
			// not pass one.
			if ((eventsToEvaluate != null && mode != EvaluationMode.waitForNote) || (eventsToEvaluate == null && mode == EvaluationMode.waitForNote))
			{
				Debug.LogWarning("Non-null eventsToEvaluate has to go hand-in-hand with EvaluationMode.waitForNote.");
				return;
			}

			if (sampleCount >= MinFlatInputSamples)
				isFlatInput = IsConstantInput(samples, sampleCount);
			if (sampleCount > 0)
				hasSilenceGap = DetectClippingGap(samples, sampleCount);

			int nextFramePosition = (micBufferReadPosition + fftSize) % micBuffer.Length;
			for (int n = 0; n < sampleCount; n++)
			{
				micBuffer[micBufferWritePosition] = samples[n];
				micBufferWritePosition++;
				if (micBufferWritePosition == micBuffer.Length)
					micBufferWritePosition = 0;

				if (micBufferWritePosition == nextFramePosition)
				{
					int readPosition = micBufferReadPosition;
					for (int i = 0; i < fftSize; i++)
					{
						frameSamples[i] = micBuffer[readPosition];
						readPosition++;
						if (readPosition == micBuffer.Length)
							readPosition = 0;
					}

					// mediaTime belongs to the end of the block, so a frame completed at sample n
					// is dated (sampleCount - n) samples earlier, scaled by timeScale.
					float frameTime = mediaTime - (sampleCount - n) / MicSampleRate * this.timeScale;
					EvaluateFrame(frameTime, mode, eventsToEvaluate, keepSingleBest);
					// Advancing by HopSize, a quarter of a frame, makes consecutive frames overlap
					// by three quarters.
					micBufferReadPosition = (micBufferReadPosition + HopSize) % micBuffer.Length;
					nextFramePosition = (micBufferReadPosition + fftSize) % micBuffer.Length;
					framesSinceOnset++;
					framesProcessed++;
				}
			}
		}

		/// <summary>
		/// Computes all per-frame features into Frames[FrameIndex], lets the evaluators resolve
		/// events that completed, and then advances FrameIndex. The order matters, because each
		/// step reads fields written by the previous ones.
		/// </summary>
		public void EvaluateFrame(float time, EvaluationMode mode, int[] eventsToEvaluate, bool keepSingleBest = true)
		{
			if (eventsToEvaluate != null && eventsToEvaluate.Length > 1)
				evaluationWindowMode = 2;
			else
				evaluationWindowMode = 0;

			// Mean square of the last HopSize samples written, i.e. the newest hop rather than the
			// whole frame.
			int hopStart = (micBufferWritePosition - HopSize + micBuffer.Length) % micBuffer.Length;
			float meanSquare = SampleCopier.WrappedSumOfSquares(micBuffer, micBuffer.Length, hopStart, HopSize);
			meanSquare /= HopSize;
			// The smoothing half-life is 0.2 s but shorter at the start, so early frames adapt
			// quickly. The first frame uses decay 0.5, and after 0.2 s the decay is about 0.923.
			elapsedSeconds += HopSize / MicSampleRate;
			float decay;
			if (elapsedSeconds > levelSmoothingSeconds)
				decay = Mathf.Pow(0.5f, HopSize / MicSampleRate / levelSmoothingSeconds);
			else
				decay = Mathf.Pow(0.5f, HopSize / MicSampleRate / elapsedSeconds);
			SmoothedScore = (1f - decay) * meanSquare + decay * SmoothedScore;
			ScoreCurve = Mathf.Pow(SmoothedScore, 0.1667f);

			// Playback alignment and the delay estimate run only while crosstalk cancellation is
			// enabled.
			if (MicSpectrum.GetCrosstalkCancelFactor() > 0f)
				AlignPlayback(time);

			// Dates the frame at its centre and moves it back by the playback-side and input
			// latencies, with only the playback part scaled by timeScale, then adds
			// TimeOffsetCorrection.
			Frames[FrameIndex].timeStamp = time - 0.5f * fftSize / MicSampleRate * timeScale - (LatencyEstimator.RoundTripLatencySeconds - LatencyEstimator.InputLatencySeconds) * timeScale - LatencyEstimator.InputLatencySeconds + TimeOffsetCorrection;
			int oldestFrame = (FrameIndex + 1) % Frames.Length;
			float earliestTime = -1f;
			float frameTime = Frames[FrameIndex].timeStamp;
			int frame = FrameIndex;
			// Re-dates earlier frames at even hop spacing back from the new timestamp. It stops at
			// the oldest slot or at a negative timestamp, so a change in the latency estimate
			// shifts the whole history together. earliestTime ends as the oldest rewritten time.
			while (frame != oldestFrame && Frames[frame].timeStamp >= 0f)
			{
				Frames[frame].timeStamp = frameTime;
				earliestTime = frameTime;
				frameTime -= HopSize / MicSampleRate * timeScale;
				frame--;
				if (frame == -1)
					frame = Frames.Length - 1;
			}

			noteOnOffTracker.Evaluate(MicGain, Events, EventCount, Frames, FrameIndex, earliestTime, HopSize, MicSampleRate, timeScale, mode, eventsToEvaluate, 22);

			UpdateLastOnset();
			// Widens each salience window by one bin upward, except while a chord is a candidate.
			int salienceWidening = HasChordCandidate() ? 0 : 1;

			// The playback frame from AlignPlayback is passed in for crosstalk removal.
			MicSpectrum.Calculate(NoteSaliences, frameSamples, fftSize, playbackFrame, TargetFrequencies, 2, 0);
			float energy = MicSpectrum.rmsMicMinusCrosstalk * MicSpectrum.rmsMicMinusCrosstalk;
			SmoothedEnergy = decay * SmoothedEnergy + (1f - decay) * energy;
			EnergyCurve = Mathf.Pow(SmoothedEnergy, 0.1667f);
			// Smoothed share of mic energy left after removing playback: near 1 means little
			// crosstalk and near 0 means the mic mostly hears playback.
			crosstalkRatio = smoothingFactor * crosstalkRatio + (1f - smoothingFactor) * (MicSpectrum.rmsMicMinusCrosstalk / (MicSpectrum.rmsMicTotal + NearZeroThreshold));

			Frames[FrameIndex].rmsMicTotal = MicSpectrum.rmsMicTotal;
			UpdateMeanSquare(Frames[FrameIndex].rmsMicTotal);
			Frames[FrameIndex].rmsMicMinusCrosstalk = MicSpectrum.rmsMicMinusCrosstalk;
			Frames[FrameIndex].loudness = MicSpectrum.GetLoudnessEstimate();
			MicSpectrum.GetCriticalBandLevels(ref Frames[FrameIndex].criticalBandCompressedLevelsAfterCrosstalk);

			Frames[FrameIndex].onsetStrength = 0f;
			// Compares against the frame half a frame length back, 2 frames when fftSize is four
			// hops. Only band increases add to onset strength, which is then divided by the energy
			// curve.
			int comparedFrame = (FrameIndex + Frames.Length - fftSize / HopSize / 2) % Frames.Length;
			for (int band = 0; band < Frames[FrameIndex].criticalBandCompressedLevelsAfterCrosstalk.Length; band++)
			{
				float increase = Frames[FrameIndex].criticalBandCompressedLevelsAfterCrosstalk[band] - Frames[comparedFrame].criticalBandCompressedLevelsAfterCrosstalk[band];
				increase = increase < 0f ? 0f : increase;
				Frames[FrameIndex].onsetStrength += increase;
			}
			Frames[FrameIndex].onsetStrength /= EnergyCurve;

			// Stores the raw saliences and their rise from the previous frame before the
			// low-frequency gain is applied. PreviousSaliences is then refreshed with raw values,
			// so the next frame compares like with like.
			StoreSaliences(NoteSaliences, salienceWidening);

			for (int i = 0; i < NoteSaliences.Length; i++)
				PreviousSaliences[i] = NoteSaliences[i];

			if (compressionMode > 0)
				ApplyLowFrequencyGain(NoteSaliences, TargetFrequencies);

			ComputeNoteSaliences(NoteSaliences, salienceWidening);

			// Per-note salience change since the previous frame, used by single-note onset
			// detection.
			int previousFrame = (FrameIndex - 1 + Frames.Length) % Frames.Length;
			for (int note = 0; note != noteCount; note++)
				Frames[FrameIndex].nDiffSals[note] = Frames[FrameIndex].noteSals[note] - Frames[previousFrame].noteSals[note];

			// Chord rows and expression tracking are updated for every candidate before the
			// completed events below are scored.
			chordEvaluator.PopulateChordRows(FrameIndex, oldestFrame, noteOnOffTracker, mode, MicGain, ScoreCurve, Frames, Events, currentFrets, MinNote, noteFrequencies, noteGains);
			EvaluateExpressions(FrameIndex, oldestFrame, noteOnOffTracker, mode);

			noteOnOffTracker.ResetCursor();
			while (true)
			{
				int eventIndex = noteOnOffTracker.NextCompleted();
				if (eventIndex == -1)
					break;

				// Chord areas are scored in the second pass, after their children in this frame
				// have been resolved.
				if (Events[eventIndex].IsBendEvent())
					continue;

				// Events whose expressions are still running are left for a later frame.
				if (Events[eventIndex].expressions != null && !ExpressionsComplete(Events[eventIndex].expressions))
					continue;

				// In wait mode, once an onset has been accepted in an earlier frame of the same
				// ProcessMicInput call, no further events are scored in that call.
				if (mode == EvaluationMode.waitForNote && framesSinceOnset > 0 && framesSinceOnset <= framesProcessed)
					continue;

				if (Events[eventIndex].activeStringCount > 1)
				{
					chordEvaluator.EvaluateChordEvent(eventIndex, FrameIndex, oldestFrame, mode, evaluatedInstrument, Events, EventCount, MicGain, Frames, noteFrequencies, currentFrets, MinNote, ChordLowNote, ChordHighNote, ref framesSinceOnset, evaluationWindowMode, singleNoteEvaluator);
				}
				else if (Events[eventIndex].activeStringCount == 1)
				{
					for (int s = 0; s < StringCount; s++)
					{
						if (Events[eventIndex].frets[s] != -1 && Events[eventIndex].actions[s] != ActionType.none)
						{
							// Plain notes get EvaluateSingleNote, and bends of up to 4 semitones
							// use the finished expression result. Any other expression clears the
							// event's evaluation instead.
							if (Events[eventIndex].expressions == null || Events[eventIndex].expressions[s] == null)
							{
								EvaluateSingleNote(eventIndex, s, FrameIndex, oldestFrame, mode);
							}
							else if (Events[eventIndex].expressions[s].IsBend() && Events[eventIndex].expressions[s].extent <= 4f + NearZeroThreshold)
							{
								EvaluateSingleNoteWithBend(eventIndex, s, FrameIndex, oldestFrame, mode);
							}
							else
							{
								Debug.LogWarning("Unknown expression type " + Events[eventIndex].expressions[s].type + " or extentMIDI > maxBendExtentSemitones. Not evaluating at all.");
								Events[eventIndex].ResetEvaluation();
							}
						}
					}
				}
				else if (Events[eventIndex].activeStringCount == 0)
				{
					// Events with no active string are scored by NoteScoreCalculator.
					singleNoteEvaluator.ApplyNoteScore(eventIndex, FrameIndex, oldestFrame, mode, MicGain, Frames, Events, EventCount, MinNote, ChordLowNote, ChordHighNote, ref framesSinceOnset, evaluationWindowMode);
				}

				// Marked resolved even when scoring failed, so the tracker's completed list and
				// the reports treat it as finished.
				Events[eventIndex].isResolved = true;
				UpdateOctaveGuess(eventIndex);

				// Acceptance, timing and fretboard statistics are collected only while performing
				// an exercise.
				if (mode == EvaluationMode.performingExercise)
				{
					UpdateAcceptance(eventIndex);
					RecordTimingDeviation(eventIndex);
					RecordFretHit(eventIndex);
				}

				// Frees the bend evaluators held by this event so other events can use them.
				if (Events[eventIndex].expressions != null)
					ReleaseBendEvaluators(eventIndex);
			}

			noteOnOffTracker.ResetCursor();
			while (true)
			{
				int areaIndex = noteOnOffTracker.NextCompleted();
				if (areaIndex == -1)
					break;

				if (!Events[areaIndex].IsBendEvent())
					continue;

				// Areas get 100 only when their children all passed; see EvaluateChordArea.
				if (Events[areaIndex].eventType == ExerciseEventType.strum)
					EvaluateChordArea(areaIndex, true, 100f);
				else if (Events[areaIndex].eventType == ExerciseEventType.pick)
					EvaluateChordArea(areaIndex, false, 100f);
				else
					Debug.LogError("Unknown chord area type.");

				Events[areaIndex].isResolved = true;
			}

			if (mode == EvaluationMode.waitForNote)
			{
				// framesSinceOnset is still above 0 when no onset was accepted in this frame, so
				// all completed scores are zeroed.
				if (framesSinceOnset > 0)
					ClearWaitScores();
				// Keeps at most one passing candidate, so a single played note cannot satisfy
				// several awaited events.
				if (keepSingleBest)
					KeepBestCandidate();
			}

			FrameIndex = (FrameIndex + 1) % Frames.Length;
		}

		void ClearWaitScores()
		{
			noteOnOffTracker.ResetCursor();
			while (true)
			{
				int eventIndex = noteOnOffTracker.NextCompleted();
				if (eventIndex == -1)
					break;

				if (!Events[eventIndex].isResolved)
					Debug.LogError("All events should be evaluated by now.");

				Events[eventIndex].bendScore = 0f;
			}
		}

		/// <summary>
		/// Among resolved completed events scoring at least 70, picks the best. An exact
		/// loudest-note match gets quality 10, and other events get 1 minus their wrong-note score.
		/// Ties keep the first event, and all the others are zeroed.
		/// </summary>
		void KeepBestCandidate()
		{
			float bestQuality = -1f;
			int bestIndex = -1;
			noteOnOffTracker.ResetCursor();
			while (true)
			{
				int eventIndex = noteOnOffTracker.NextCompleted();
				if (eventIndex == -1)
					break;

				if (Events[eventIndex].isResolved && Events[eventIndex].bendScore >= 70f)
				{
					float quality;
					if (Events[eventIndex].activeCount == 0)
						quality = 10f;
					else
						quality = 1f - Events[eventIndex].accumulated;

					if (bestQuality < quality)
					{
						bestQuality = quality;
						bestIndex = eventIndex;
					}
				}
			}

			if (bestIndex != -1)
			{
				noteOnOffTracker.ResetCursor();
				while (true)
				{
					int eventIndex = noteOnOffTracker.NextCompleted();
					if (eventIndex == -1)
						break;

					if (eventIndex != bestIndex)
						Events[eventIndex].bendScore = 0f;
				}
			}
		}

		/// <summary>
		/// slideScore holds the detected onset time. The deviation goes into the first bucket whose
		/// edge exceeds it, so 0.02 s lands in bucket 6 (edge 0.03) and 0.5 s in the last bucket.
		/// </summary>
		void RecordTimingDeviation(int eventIndex)
		{
			float deviation = Events[eventIndex].slideScore - Events[eventIndex].time;
			int bucket = 0;
			bool recorded = false;
			while (!recorded)
			{
				if (bucket == TimingDeviationCounts.Length - 1 || deviation < CentsBuckets[bucket])
				{
					TimingDeviationCounts[bucket]++;
					recorded = true;
				}
				bucket++;
			}
		}

		/// <summary>
		/// Only plain single notes not preceded by an expression event are recorded. repeated is
		/// set when the previous event played the same note on this string, and sustainScore
		/// carries the semitone offset of the strongest bin.
		/// </summary>
		public void RecordFretHit(int eventIndex)
		{
			if (Events[eventIndex].activeStringCount == 1 && Events[eventIndex].expressions == null)
			{
				if (eventIndex == 0 || Events[eventIndex - 1].expressions == null)
				{
					int stringIndex = Events[eventIndex].GetSingleNoteStringId();
					int note = Events[eventIndex].frets[stringIndex] + currentFrets[stringIndex];
					bool repeated = eventIndex > 0 ? note == Events[eventIndex - 1].frets[stringIndex] + currentFrets[stringIndex] : false;
					bool passed = Events[eventIndex].bendScore >= 70f;
					Fretboard.UpdateTrack(stringIndex, passed, Events[eventIndex].sustainScore, repeated);
				}
			}
		}

		/// <summary>
		/// Refreshes the mic envelope and delay estimate, then copies the playback frame heard at
		/// the same moment as the current mic frame, for crosstalk removal.
		/// </summary>
		void AlignPlayback(float time)
		{
			micEnvelopeReadPosition = ComputeEnvelope(micBuffer, micBufferWritePosition, micEnvelopeReadPosition, micEnvelope);
			UpdateDelayEstimate(time);

			float latency = LatencyEstimator.RoundTripLatencySecondsIgnoringIfPlaybackIsAudibleInMic;
			// Negative when the matching playback lies in the past. The offset is clamped to the
			// history available and to zero, since future playback is not buffered; each clamp is
			// counted.
			float offset = time - playbackMediaTime - latency;
			if (-offset > (playbackBuffer.Length - fftSize - 1) / MicSampleRate)
			{
				offset = -(playbackBuffer.Length - fftSize - 1) / MicSampleRate;
				playbackUnderflowCount++;
			}
			if (offset > 0f)
			{
				offset = 0f;
				playbackFutureCount++;
			}

			// The frame ends offset seconds before the newest playback sample. At 44100 Hz an
			// offset of -0.2 s starts 4096 + 8820 samples back.
			int readPosition = (playbackWritePosition - fftSize + Mathf.RoundToInt(MicSampleRate * offset) + playbackBuffer.Length) % playbackBuffer.Length;
			for (int i = 0; i < fftSize; i++)
			{
				playbackFrame[i] = playbackBuffer[readPosition];
				readPosition++;
				if (readPosition == playbackBuffer.Length)
					readPosition = 0;
			}

			// The counters only throttle the log messages; they reset after every 1000 events.
			if (playbackUnderflowCount > 1000)
			{
				if (Debug.isDebugBuild)
					Debug.Log("Warning: playback buffer underflow. Happened 1000 times.");
				playbackUnderflowCount = 0;
			}
			if (playbackFutureCount > 1000)
			{
				if (Debug.isDebugBuild)
					Debug.Log("Warning: future playback buffer data not available. Happened 1000 times.");
				playbackFutureCount = 0;
			}
		}

		/// <summary>
		/// Copies the saliences into the current frame and records summary values and a local rise
		/// per bin. The 280-bin region (40 semitones) starting at note 39 drives meanSal and
		/// maxSal.
		/// </summary>
		void StoreSaliences(float[] saliences, int widening)
		{
			int chordBinCount = 280;
			// Bins below note 39, present when MinNote is lower; MinNote 35 gives 28 bins.
			int lowBinCount = (39 - MinNote) * 7;
			int peakBin = 0;
			float peak = 0f;
			for (int i = 0; i < lowBinCount; i++)
			{
				if (peak < saliences[i])
				{
					peak = saliences[i];
					peakBin = i;
				}
				Frames[FrameIndex].sals[i] = saliences[i];
			}

			float sum = 0f;
			float chordPeak = 0f;
			int chordPeakBin = 0;
			for (int i = lowBinCount; i < chordBinCount + lowBinCount; i++)
			{
				sum += saliences[i];
				if (chordPeak < saliences[i])
				{
					chordPeak = saliences[i];
					chordPeakBin = i;
				}
				Frames[FrameIndex].sals[i] = saliences[i];
			}
			// maxSalId is the strongest bin overall, while maxSal stays the strongest within the
			// 280-bin region.
			if (peak < chordPeak)
			{
				peak = chordPeak;
				peakBin = chordPeakBin;
			}
			for (int i = chordBinCount + lowBinCount; i < saliences.Length; i++)
			{
				if (peak < saliences[i])
				{
					peak = saliences[i];
					peakBin = i;
				}
				Frames[FrameIndex].sals[i] = saliences[i];
			}

			sum /= chordBinCount;
			// A silent region gets a maxSal of 0.1 so that EvaluateSingleNote can divide by it.
			if (chordPeak == 0f)
				chordPeak = 0.1f;
			Frames[FrameIndex].meanSal = sum;
			Frames[FrameIndex].maxSal = chordPeak;
			Frames[FrameIndex].maxSalId = peakBin;

			int from, to;
			float maxDiff = 0f;
			for (int i = 0; i < saliences.Length; i++)
			{
				from = i - OnsetWindowRadius;
				if (from < 0)
					from = 0;
				// Each bin's rise is its window maximum now minus the same window's maximum in the
				// previous frame. maxDiffSal never drops below 0.
				to = i + OnsetWindowRadius + widening;
				if (to >= saliences.Length)
					to = saliences.Length - 1;

				float current = 0f;
				float previous = 0f;
				for (int j = from; j <= to; j++)
				{
					if (current < saliences[j])
						current = saliences[j];
					if (previous < PreviousSaliences[j])
						previous = PreviousSaliences[j];
				}
				Frames[FrameIndex].diffSals[i] = current - previous;
				if (maxDiff < current - previous)
					maxDiff = current - previous;
			}
			Frames[FrameIndex].maxDiffSal = maxDiff;
		}

		bool HasChordCandidate()
		{
			noteOnOffTracker.ResetCursor();
			while (true)
			{
				int eventIndex = noteOnOffTracker.NextCandidate();
				if (eventIndex == -1)
					break;

				if (Events[eventIndex].activeStringCount > 1)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The area's evaluation is reset first. If any check fails, it stays reset and gains no
		/// score.
		/// </summary>
		void EvaluateChordArea(int areaIndex, bool isStrumArea, float score)
		{
			ExerciseEvent area = Events[areaIndex];
			if (!area.IsBendEvent())
			{
				Debug.LogWarning("EvaluateChordArea called for non-chord-area event.");
				return;
			}

			area.ResetEvaluation();
			bool allEvaluated, allPassed;
			int lastChild = FindChordAreaEnd(out allEvaluated, out allPassed, areaIndex, Events, EventCount);
			if (lastChild == -1)
			{
				Debug.LogWarning("Chord area contains no events.");
				return;
			}
			if (isStrumArea && !StrumFretsMatch(areaIndex, lastChild))
			{
				Debug.LogWarning("Strumming area contains strums with different fret data, or the area event itself has different fret data.");
				return;
			}
			if (!allEvaluated)
			{
				Debug.LogWarning("Some children of a chord area have not yet been evaluated.");
				return;
			}
			if (allPassed)
			{
				area.bendScore = score;
				area.holdScore = score;
			}
		}

		bool StrumFretsMatch(int areaIndex, int lastChild)
		{
			sbyte[] areaFrets = Events[areaIndex].frets;
			for (int i = areaIndex + 1; i <= lastChild; i++)
			{
				sbyte[] childFrets = Events[i].frets;
				for (int s = 0; s < StringCount; s++)
				{
					if (areaFrets[s] != childFrets[s])
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Children are the events after the area that start before its end minus
		/// NearZeroThreshold. An unresolved child clears both flags, and a child with holdScore
		/// below 70 clears allPassed. Returns the last child, or -1 when there is none.
		/// </summary>
		public static int FindChordAreaEnd(out bool allEvaluated, out bool allPassed, int areaIndex, ExerciseEvent[] events, int eventCount)
		{
			ExerciseEvent area = events[areaIndex];
			float areaEnd = area.time + area.duration - NearZeroThreshold;
			int lastChild = -1;
			allEvaluated = true;
			allPassed = true;
			for (int i = areaIndex + 1; i < eventCount && events[i].time < areaEnd; i++)
			{
				if (events[i].IsBendEvent())
					Debug.LogWarning("Exercise contains overlapping chord areas.");

				ExerciseEvent child = events[i];
				if (!child.isResolved)
				{
					allEvaluated = false;
					allPassed = false;
				}
				if (child.holdScore < 70f)
					allPassed = false;
				lastChild = i;
			}
			return lastChild;
		}

		/// <summary>
		/// Same child scan as FindChordAreaEnd, without checking evaluation state.
		/// </summary>
		public static int FindLastOverlap(int areaIndex, ExerciseEvent[] events, int eventCount)
		{
			ExerciseEvent area = events[areaIndex];
			float areaEnd = area.time + area.duration - NearZeroThreshold;
			int lastChild = -1;
			for (int i = areaIndex + 1; i < eventCount && events[i].time < areaEnd; i++)
				lastChild = i;
			return lastChild;
		}

		/// <summary>
		/// Uses the finished bend expression's result: a bendStart of at least 70 passes, unless
		/// wait mode saw another onset too recently.
		/// </summary>
		void EvaluateSingleNoteWithBend(int eventIndex, int stringIndex, int currentFrame, int oldestFrame, EvaluationMode mode)
		{
			if (Events[eventIndex].expressions == null || Events[eventIndex].expressions[stringIndex] == null || !Events[eventIndex].expressions[stringIndex].isComplete)
			{
				Debug.LogError("evaluateSingleNoteWithBend: expression should have been evaluated by now.");
				return;
			}

			// Too soon means an onset was accepted between 1 and
			// waitModeMinInterOnsetIntervalFrames - 1 frames ago, e.g. within 7 frames at 44100
			// Hz.
			bool tooSoon = mode == EvaluationMode.waitForNote && framesSinceOnset != 0 && framesSinceOnset < waitModeMinInterOnsetIntervalFrames;
			if (Events[eventIndex].expressions[stringIndex].bendStart >= 70f && !tooSoon)
			{
				Events[eventIndex].bendScore = 100f;
				framesSinceOnset = 0;
				Events[eventIndex].state = 0;
			}
			else
			{
				// A failed bend leaves state at ExerciseEvent.UnsetFret unless an earlier step
				// already set a nonzero state.
				Events[eventIndex].bendScores[stringIndex] = 0f;
				if (Events[eventIndex].state == 0)
					Events[eventIndex].state = ExerciseEvent.UnsetFret;
			}
		}

		/// <summary>
		/// Picks the string whose open note is closest below or at the note, e.g. 62 gives string 1
		/// (open 59). Notes below every open string fall back to the last string.
		/// </summary>
		public static int FindNearestString(int midiNote)
		{
			int nearestString = -1;
			int smallestDistance = 999;
			for (int s = 0; s < StandardTuning.Length; s++)
			{
				int distance = midiNote - StandardTuning[s];
				if (distance >= 0 && distance < smallestDistance)
				{
					nearestString = s;
					smallestDistance = distance;
				}
			}
			if (nearestString == -1)
				nearestString = StandardTuning.Length - 1;
			return nearestString;
		}

		/// <summary>
		/// Scores one plain single note from a short window of frames after its detected onset. It
		/// then looks a few frames past the onset to find which note actually sounded loudest.
		/// </summary>
		void EvaluateSingleNote(int eventIndex, int stringIndex, int currentFrame, int oldestFrame, EvaluationMode mode)
		{
			Events[eventIndex].ResetEvaluation();
			sbyte note = (sbyte)(Events[eventIndex].frets[stringIndex] + currentFrets[stringIndex]);
			int tableRow = 0;
			int tableString = stringIndex;
			// Piano notes use the threshold and weight columns of the nearest guitar string.
			if (evaluatedInstrument == EvaluatedInstrument.piano)
				tableString = FindNearestString((int)note);

			// Threshold columns are grouped in blocks of StringCount: pass score, absolute onset
			// strength, relative onset strength and minimum crosstalk ratio.
			float passThreshold = BendTables.NoteThresholds[tableRow, tableString + StringCount * 0];
			float onsetThreshold = BendTables.NoteThresholds[tableRow, tableString + StringCount * 1];
			float relativeOnsetThreshold = BendTables.NoteThresholds[tableRow, tableString + StringCount * 2];
			float crosstalkLimit = BendTables.NoteThresholds[tableRow, tableString + StringCount * 3];

			int onsetFrame;
			float onsetValue;
			int onsetDelay;
			// Finds the onset frame for this note from its salience rise. A true result blocks
			// acceptance unless forceAccept is set.
			bool onsetBlocked = FrameEvaluator.TryEvaluateFrame(out onsetFrame, out onsetValue, eventIndex, ExerciseEventType.singleNote, mode, MicGain, currentFrame, oldestFrame, EventCount, Events, Frames, framesSinceOnset, evaluationWindowMode, out onsetDelay, 0.08f, FrameDataProperty.nDiffSals, note - MinNote, relativeOnsetThreshold);

			int chordRank = Events[eventIndex].chordRank;
			float noteWeight = OutputLatency + InputLatency * BendTables.NoteWeights[tableString + 30 * chordRank];
			float meanWeight = BendTables.NoteWeights[tableString + 1 * StringCount + 30 * chordRank];
			float biasWeight = BendTables.NoteWeights[tableString + 2 * StringCount + 30 * chordRank];
			float neighborWeight = BendTables.NoteWeights[tableString + 3 * StringCount + 30 * chordRank];
			float secondNeighborLimit = BendTables.NoteWeights[tableString + 4 * StringCount + 30 * chordRank];

			// The fretboard spectrum is built only for notes strictly inside the range, because it
			// reads bins on both sides of the note.
			int spectrumWidth = Fretboard.Spectrum.Length;
			Fretboard.ClearSpectrum();
			float maxSalSum = 0f;
			bool trackSpectrum = note > MinNote && note < MinNote + noteCount - 1 && mode == EvaluationMode.performingExercise && Events[eventIndex].expressions == null && (eventIndex == 0 || Events[eventIndex - 1].expressions == null);
			float noteRatio = 0f;
			float meanRatio = 0f;
			float neighborBelow = 0f;
			float neighborAbove = 0f;
			float secondNeighborBelow = 0f;
			float secondNeighborAbove = 0f;
			float crosstalkRatioSum = 0f;
			int frameCount = 0;
			int frame = onsetFrame;
			// Averages, over frames up to 0.08 s after the onset, the note's salience, the mean
			// salience, the neighbours one and two semitones away (each relative to the frame's
			// maxSal) and the crosstalk ratio.
			while (Frames[frame].timeStamp <= Frames[onsetFrame].timeStamp + 0.08f && frame != oldestFrame)
			{
				if (trackSpectrum)
				{
					int firstBin = noteBinIndices[note - MinNote] - (spectrumWidth - 1) / 2;
					for (int i = 0; i < spectrumWidth; i++)
						Fretboard.Spectrum[i] += Frames[frame].sals[firstBin + i];
					maxSalSum += Frames[frame].maxSal;
				}
				noteRatio += Frames[frame].noteSals[note - MinNote] / Frames[frame].maxSal;
				meanRatio += Frames[frame].meanSal / Frames[frame].maxSal;
				if (note - 1 - MinNote >= 0)
					neighborBelow += Frames[frame].noteSals[note - 1 - MinNote] / Frames[frame].maxSal;
				if (note + 1 - MinNote < noteCount)
					neighborAbove += Frames[frame].noteSals[note + 1 - MinNote] / Frames[frame].maxSal;
				if (note - 2 - MinNote >= 0)
					secondNeighborBelow += Frames[frame].noteSals[note - 2 - MinNote] / Frames[frame].maxSal;
				if (note + 2 - MinNote < noteCount)
					secondNeighborAbove += Frames[frame].noteSals[note + 2 - MinNote] / Frames[frame].maxSal;
				crosstalkRatioSum += Frames[frame].rmsMicMinusCrosstalk / (Frames[frame].rmsMicTotal + NearZeroThreshold);
				frameCount++;
				frame++;
				if (frame == Frames.Length)
					frame = 0;
			}
			noteRatio /= frameCount;
			meanRatio /= frameCount;
			// Only the stronger side of each neighbour pair counts. The near neighbour's excess
			// over the target is floored at 0, while the second neighbour's may stay negative.
			neighborBelow = Mathf.Max(neighborBelow, neighborAbove);
			neighborBelow /= frameCount;
			secondNeighborBelow = Mathf.Max(secondNeighborBelow, secondNeighborAbove);
			secondNeighborBelow /= frameCount;
			crosstalkRatioSum /= frameCount;

			neighborBelow -= noteRatio;
			if (neighborBelow < 0f)
				neighborBelow = 0f;
			secondNeighborBelow -= noteRatio;

			// Weighted sum clamped to [0, 100]. A strong neighbour adds through neighborWeight,
			// whose sign comes from the table.
			float score = noteWeight * noteRatio + meanWeight * meanRatio + biasWeight * 1f + neighborWeight * neighborBelow;
			if (score < 0f)
				score = 0f;
			if (score > 100f)
				score = 100f;

			// Onset strength is the note's salience rise relative to the level curve, and relative
			// onset strength is that rise relative to the largest rise in the frame.
			float onsetStrength = Frames[onsetFrame].nDiffSals[note - MinNote] / (ScoreCurve + NearZeroThreshold);
			float relativeOnsetStrength = Frames[onsetFrame].nDiffSals[note - MinNote] / (Frames[onsetFrame].maxDiffSal + NearZeroThreshold);
			Events[eventIndex].sustainScore = 0f;
			Events[eventIndex].vibratoScore = crosstalkRatioSum;
			Events[eventIndex].bendScores[stringIndex] = score;

			// Accepted when the score passes (the table threshold in performing mode, or 70 in any
			// mode), the onset is clear unless forced, crosstalk exceeds the limit and the second
			// neighbour stays within its limit.
			if (((mode == EvaluationMode.performingExercise && score >= passThreshold) || score >= 70f) && (forceAccept || (!onsetBlocked && onsetStrength > onsetThreshold && relativeOnsetStrength > relativeOnsetThreshold)) && (crosstalkRatioSum > crosstalkLimit && secondNeighborBelow <= secondNeighborLimit))
			{
				Events[eventIndex].slideScore = Frames[onsetFrame].timeStamp;
				Events[eventIndex].releaseScores[stringIndex] = Frames[onsetFrame].timeStamp;
				Events[eventIndex].bendScore = score;
				Events[eventIndex].state = 0;
				Events[eventIndex].releaseScore = relativeOnsetStrength;
				Events[eventIndex].holdScores[stringIndex] = relativeOnsetStrength;
				// A delayed onset does not restart the inter-onset count.
				if (onsetDelay == 0)
					framesSinceOnset = 0;
				if (trackSpectrum)
				{
					bool isHit = true;
					Fretboard.AccumulatePeak(stringIndex, maxSalSum, isHit, Events[eventIndex].vibratoScore);
				}
			}

			// In performing mode the frame used to inspect the played note is re-picked as the
			// largest rise near the scheduled time, whether or not the note passed.
			if (mode == EvaluationMode.performingExercise)
			{
				float windowBefore = NoteEvaluator.ClampDelta(MicGain, Events, eventIndex);
				float windowAfter = NoteEvaluator.ClampDelta(MicGain, Events, eventIndex, EventCount);
				FrameEvaluator.FindPeakFrameInInterval(out onsetFrame, currentFrame, oldestFrame, Events[eventIndex].time - windowBefore, Events[eventIndex].time + windowAfter, Frames, FrameDataProperty.maxDiffSal, -1, -1f);
			}

			// Steps at most two frames past that frame, stopping at the oldest slot, so the
			// inspected frame has settled after the attack.
			int stepCount = 0;
			frame = onsetFrame;
			while (frame != oldestFrame && stepCount < 3)
			{
				onsetFrame = frame;
				stepCount++;
				frame++;
				if (frame == Frames.Length)
					frame = 0;
			}
			FrameData analyzedFrame = Frames[onsetFrame];

			int loudestNote = 0;
			float loudestSalience = analyzedFrame.noteSals[0];
			for (int i = 0; i < noteCount; i++)
			{
				if (loudestSalience < analyzedFrame.noteSals[i])
				{
					loudestSalience = analyzedFrame.noteSals[i];
					loudestNote = i;
				}
			}

			// Semitones between the loudest note and the target, e.g. -12 when the note sounded an
			// octave low. UpdateOctaveGuess and KeepBestCandidate read it.
			Events[eventIndex].activeCount = (sbyte)(loudestNote + MinNote - note);
			Events[eventIndex].accumulated = ComputeBendScore(note - MinNote == loudestNote, analyzedFrame.noteSals[note - MinNote], noteFrequencies[note - MinNote], analyzedFrame.noteSals[loudestNote], noteFrequencies[loudestNote]);

			// A failed note stores the semitone miss as its state, or UnsetFret when the right
			// note was loudest. sustainScore gets the strongest bin's offset from the note in
			// semitones (7 bins each).
			if (mode == EvaluationMode.performingExercise && Events[eventIndex].bendScore < 70f)
			{
				Events[eventIndex].state = Events[eventIndex].activeCount;
				if (Events[eventIndex].state == 0)
					Events[eventIndex].state = ExerciseEvent.UnsetFret;
				if (Events[eventIndex].expressions == null)
				{
					if (eventIndex == 0 || Events[eventIndex - 1].expressions == null)
					{
						Events[eventIndex].sustainScore = (Frames[onsetFrame].maxSalId - noteBinIndices[note - MinNote]) / 7f;
					}
				}
			}
		}

		/// <summary>
		/// Returns 1 when the expected note was loudest. Otherwise it returns a non-negative score
		/// that grows with how much louder the other note was after undoing the low-frequency gain
		/// difference.
		/// </summary>
		public static float ComputeBendScore(bool isExpectedNote, float expectedSalience, float expectedFrequency, float loudestSalience, float loudestFrequency)
		{
			if (isExpectedNote)
				return 1f;

			float ratio = loudestSalience / (expectedSalience + NearZeroThreshold);
			float expectedGain = LowFrequencyGain(expectedFrequency);
			float loudestGain = LowFrequencyGain(loudestFrequency);
			// A loudest note that was boosted more is divided by the full gain ratio; otherwise
			// only the square root is applied.
			if (loudestGain > expectedGain)
				ratio /= loudestGain / expectedGain;
			else
				ratio /= Mathf.Sqrt(expectedGain / loudestGain);

			// Maps a ratio of 1 to 0 and rises by 0.67 for every 0.2 of ratio: with equal gains,
			// 1.1 gives 0.335 and 1.3 about 1.0.
			float score = 0.67f * (ratio - 1f) / 0.20000005f;
			if (score < 0f)
				score = 0f;
			return score;
		}

		/// <summary>
		/// Null counts as complete, as do strings without an expression.
		/// </summary>
		bool ExpressionsComplete(Expression[] expressions)
		{
			if (expressions == null)
				return true;

			for (int i = 0; i < expressions.Length; i++)
			{
				if (expressions[i] != null && !expressions[i].isComplete)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Advances each candidate's bend expressions by one frame using a pooled BendEvaluator per
		/// event and string. In wait mode, completed expressions are evaluated again.
		/// </summary>
		void EvaluateExpressions(int currentFrame, int oldestFrame, NoteEvaluator tracker, EvaluationMode mode)
		{
			// Frees evaluators whose events are no longer matched before new ones are claimed, so
			// the pool does not grow needlessly.
			ReleaseStaleBendEvaluators(tracker, mode);
			tracker.ResetCursor();
			while (true)
			{
				int eventIndex = tracker.NextCandidate();
				if (eventIndex == -1)
					break;

				if (Events[eventIndex].expressions == null)
					continue;

				for (int s = 0; s < StringCount; s++)
				{
					if (Events[eventIndex].expressions[s] == null || (mode == EvaluationMode.performingExercise && Events[eventIndex].expressions[s].isComplete))
						continue;

					if (Events[eventIndex].expressions[s].IsBend() && Events[eventIndex].activeStringCount == 1)
					{
						BendEvaluator evaluator = GetBendEvaluator(eventIndex, s, mode, Events[eventIndex].expressions[s], false);
						if (evaluator != null)
						{
							bool isMatch = tracker.IsMatch(eventIndex, Events[eventIndex], mode);
							int note = Events[eventIndex].frets[s] + currentFrets[s];
							evaluator.EvaluateExpression(Events, EventCount, eventIndex, s, currentFrame, oldestFrame, isMatch, MicGain, mode, Frames, TargetFrequencies, noteBinIndices[note - MinNote], 7, ScoreCurve, OutputLatency, InputLatency, currentFrets);
						}
					}
					else
					{
						Debug.LogWarning(string.Concat(new object[]{"Unknown expression type ", Events[eventIndex].expressions[s].type, " (isBend==", Events[eventIndex].expressions[s].IsBend(), ") or activeStringCount=", Events[eventIndex].activeStringCount, " > 1. Not evaluating at all."}));
					}
				}
			}
		}

		/// <summary>
		/// Decodes each key into event and string: 12.3 gives event 12 and string 3. The evaluator
		/// is freed once the tracker no longer matches that event or the string is unplayed.
		/// </summary>
		void ReleaseStaleBendEvaluators(NoteEvaluator tracker, EvaluationMode mode)
		{
			for (int i = 0; i < bendEvaluators.Count; i++)
			{
				if (bendEvaluatorsChordAreaStartTimes[i] < 0f)
					continue;

				int eventIndex = (int)bendEvaluatorsChordAreaStartTimes[i];
				int stringIndex = Mathf.RoundToInt(10f * (bendEvaluatorsChordAreaStartTimes[i] - eventIndex));
				if (!tracker.IsMatch(eventIndex, mode) || Events[eventIndex].frets[stringIndex] == -1)
					bendEvaluatorsChordAreaStartTimes[i] = -1f;
			}
		}

		/// <summary>
		/// Frees every evaluator whose key has this event as its whole part.
		/// </summary>
		void ReleaseBendEvaluators(int eventIndex)
		{
			for (int i = 0; i < bendEvaluatorsChordAreaStartTimes.Count; i++)
			{
				if (bendEvaluatorsChordAreaStartTimes[i] < 0f)
					continue;

				int owner = (int)bendEvaluatorsChordAreaStartTimes[i];
				if (owner == eventIndex)
					bendEvaluatorsChordAreaStartTimes[i] = -1f;
			}
		}

		/// <summary>
		/// Finds the evaluator already assigned to the event and string, or claims a free one, or
		/// adds a new one. Claiming resets the evaluator, and in wait mode also the expression.
		/// </summary>
		BendEvaluator GetBendEvaluator(int eventIndex, int stringIndex, EvaluationMode mode, Expression expression, bool onlyExisting = false)
		{
			float key = eventIndex + 0.1f * stringIndex;
			for (int i = 0; i < bendEvaluatorsChordAreaStartTimes.Count; i++)
			{
				// Keys are compared in tenths, so 12.3 and 12.30001 both match 123. Free entries
				// are negative and never match.
				if (Mathf.RoundToInt(10f * bendEvaluatorsChordAreaStartTimes[i]) == Mathf.RoundToInt(10f * key))
					return bendEvaluators[i];
			}

			if (onlyExisting)
				return null;

			for (int i = 0; i < bendEvaluatorsChordAreaStartTimes.Count; i++)
			{
				if (bendEvaluatorsChordAreaStartTimes[i] < 0f)
				{
					bendEvaluatorsChordAreaStartTimes[i] = key;
					bendEvaluators[i].ResetState();
					if (mode == EvaluationMode.waitForNote && expression != null)
						expression.ResetState();
					return bendEvaluators[i];
				}
			}

			BendEvaluator evaluator = new BendEvaluator(7, 4, HopSize / MicSampleRate, 2f, BendEvaluationMode.performingExercise);
			bendEvaluators.Add(evaluator);
			bendEvaluatorsChordAreaStartTimes.Add(key);
			evaluator.ResetState();
			if (mode == EvaluationMode.waitForNote && expression != null)
				expression.ResetState();
			return evaluator;
		}

		/// <summary>
		/// Walks up from bin 0 while the next bin is closer to the frequency, then returns the
		/// maximum salience within OnsetWindowRadius of that bin.
		/// </summary>
		float PeakNearFrequency(float frequency, float[] saliences)
		{
			int bin = 0;
			for (float closest = 22000f; bin + 1 < saliences.Length && Mathf.Abs(frequency - TargetFrequencies[bin + 1]) < closest; bin++, closest = Mathf.Abs(frequency - TargetFrequencies[bin]))
			{
			}

			int from = bin - OnsetWindowRadius;
			if (from < 0)
				from = 0;
			int to = bin + OnsetWindowRadius;
			if (to >= saliences.Length)
				to = saliences.Length - 1;

			float salience = -8888f;
			bin = from;
			for (; bin <= to; bin++)
			{
				if (salience < saliences[bin])
					salience = saliences[bin];
			}
			return salience;
		}

		/// <summary>
		/// Fills noteSals for the current frame with each note's strongest salience near its bin.
		/// The note-to-bin table and noteGains are rebuilt only when the range or compressionMode
		/// changes.
		/// </summary>
		void ComputeNoteSaliences(float[] saliences, int widening)
		{
			if (noteBinIndices == null || noteBinIndices.Length != noteCount || noteBinsDirty)
			{
				if (noteBinIndices == null || noteBinIndices.Length != noteCount)
					noteBinIndices = new int[noteCount];

				// Notes ascend, so each search resumes at the previous note's bin. With 7 bins per
				// semitone, note k maps to bin 7k.
				int start = 0;
				for (int note = 0; note != noteCount; note++)
				{
					float closest = 22000f;
					float frequency = noteFrequencies[note];
					int bin = start;
					for (; bin + 1 < saliences.Length && Mathf.Abs(frequency - TargetFrequencies[bin + 1]) < closest; bin++, closest = Mathf.Abs(frequency - TargetFrequencies[bin]))
					{
					}
					start = bin;
					noteBinIndices[note] = bin;
				}
				noteBinsDirty = false;
			}

			// The gains are rebuilt when compressionMode changes, but they are always filled with
			// LowFrequencyGain.
			if (noteGains == null || noteGains.Length != noteCount || compressionMode != appliedCompressionMode)
			{
				appliedCompressionMode = compressionMode;
				if (noteGains == null || noteGains.Length != noteCount)
					noteGains = new float[noteCount];
				for (int note = 0; note < noteCount; note++)
					noteGains[note] = 1f;
				ApplyLowFrequencyGain(noteGains, noteFrequencies);
			}

			for (int note = 0; note != noteCount; note++)
			{
				int bin = noteBinIndices[note];
				int from = bin - OnsetWindowRadius;
				if (from < 0)
					from = 0;
				// The window runs from the note's bin minus the radius to its bin plus the radius
				// plus widening. For note index 3, bin 21 spans 20 to 22, or 20 to 23 with
				// widening.
				int to = bin + OnsetWindowRadius + widening;
				if (to >= saliences.Length)
					to = saliences.Length - 1;

				float salience = -8888f;
				bin = from;
				for (; bin <= to; bin++)
				{
					if (salience < saliences[bin])
						salience = saliences[bin];
				}
				Frames[FrameIndex].noteSals[note] = salience;
			}
		}
	}
}
