/*
 * Tracks a bend's pitch through a ring buffer of salience frames with a Viterbi-style search over
 * the expanded states of a BendModel, advancing one EvaluateExpression call at a time as new
 * frames arrive. ResetState must run before each note. The first call then configures each state's
 * bin range, locates the onset and seeds frame 0. Later calls resume from lastFrame, keeping
 * running scores, back-pointers and per-frame peaks in the fields. After the onset window,
 * CheckOnset tests the traced path; when the note ends, TraceBack rebuilds the best path for
 * FindStateFrames, IsWithinRange and HasStableState to inspect before Finish records acceptance or
 * a reject reason.
 */
using Drasaren.VectorToolsAPI;
using System;
using UnityEngine;


namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// The BendEvaluator class contains the algorithm for online and offline evaluation of bend-style guitar expressions, including bend,
    /// bend-hold, bend-release, bend-hold-release and pre-bend-release. It uses dynamic programming to find the optimal state
    /// path based on the salience evidence stored in the frame data. Found paths are trimmed and checked to compute
    /// user playing data like in-tuneness. The object is reset per guitar note, and EvaluateExpression is called per frame
    /// until there are no frames left.
    /// </summary>
    public class BendEvaluator
    {
        private const float SalienceRatio = 0.95f;

        private const bool StrictOnsetCheck = true;

        private const int ReferenceFrames = 10;

        /// <summary>
        /// Fraction of the reference salience below which a frame's peak marks the note's end; with
        /// referenceSal 2.0 and ratio 0.3, a frame peak under 0.6 ends the note.
        /// </summary>
        public float endThresholdRatio = 0.3f;

        /// <summary>
        /// Ratio FindEndFrame uses when choosing the last frame checked for weak samples in the
        /// final pass.
        /// </summary>
        public float finalEndThresholdRatio = 0.3f;

        private const float WaitModeMinRelativeDiffSal = 0.15f;

        private const float WaitModeMinNormalizedDiffSal = 0.4f;

        private const float WaitModeMinOnsetStrength = 5f;

        /// <summary>
        /// Frames tolerated after the end frame before the search stops. EvaluateExpression
        /// overwrites it on every call (5, or 8 or 6 for bend and bend-hold), and twice this value
        /// caps the run of frames spent in the goal tail.
        /// </summary>
        public int maxGapFrames = 8;

        private bool allowGoalTailEnd;

        /// <summary>
        /// Consecutive strong frames required in the release goal. Only bend and bend-hold calls
        /// reassign it, so other types use whatever value it last held, which is 2 at first.
        /// </summary>
        public int releaseStabilityFrames = 2;

        private float maxDuration;

        /// <summary>
        /// Expanded models indexed by ExpressionType value, one array per bend evaluation mode;
        /// entries for non-bend types stay null, and EvaluateExpression rejects those types.
        /// </summary>
        private BendModel[] exerciseModels;

        private BendModel[] trainerModels;

        private int maxFrames;

        /// <summary>
        /// One bin range per expanded state, sized for the largest model and reconfigured on each
        /// note's first call; the bounds are search positions, not frame bins.
        /// </summary>
        private BendStateRange[] stateRanges;

        /// <summary>
        /// Best search position per state per frame, indexed state + stateCount * frame; TraceBack
        /// starts from it.
        /// </summary>
        private sbyte[] bestPositions;

        /// <summary>
        /// Running path scores for only two frames, alternating on frame % 2, laid out as bin +
        /// searchBins * (state + stateCount * slot).
        /// </summary>
        private float[] scores;

        /// <summary>
        /// Predecessor state and position for every bin, state and frame, indexed bin + searchBins
        /// * (state + stateCount * frame); frame 0 holds -1. Positions are held as sbyte, so they
        /// range from 0 to 127.
        /// </summary>
        private sbyte[] backStates;

        private sbyte[] backPositions;

        /// <summary>
        /// Scales the table minimum for onset amplitude in CheckOnset.
        /// </summary>
        public float amplitudeScale = 0.7f;

        /// <summary>
        /// Scales the table minimums for relative and normalized onset diff salience; waitForNote
        /// mode replaces both with fixed values.
        /// </summary>
        public float noiseScale = 0.7f;

        /// <summary>
        /// Peak salience in the search window for each frame counted from the onset, filled as
        /// frames are processed.
        /// </summary>
        private float[] frameMaxSals;

        /// <summary>
        /// Path arrays, together with pathRms, pathStates and pathPositions, indexed by frame from
        /// the onset; each TraceBack with store set overwrites them.
        /// </summary>
        private float[] pathSals;

        private float[] pathRms;

        private int[] pathStates;

        /// <summary>
        /// Running maximum of frameMaxSals over the first ten frames after the onset; -1 until the
        /// first frame is measured.
        /// </summary>
        private float referenceSal = -1f;

        /// <summary>
        /// A tiny positive value that keeps divisions finite and requires a strict score gain when
        /// the best state is chosen.
        /// </summary>
        private readonly float epsilon = 0.1f * Mathf.Sqrt(100f * Mathf.Epsilon);

        private int[] pathPositions;

        private int binsPerSemitone;

        private bool initialized;

        private bool onsetChecked;

        private bool onsetAccepted;

        /// <summary>
        /// Ring-buffer index of the onset frame. Frame numbers elsewhere count from it, so the ring
        /// index of a frame is (onsetFrame + frame) % frames.Length.
        /// </summary>
        private int onsetFrame;

        private float onsetDiffSal;

        /// <summary>
        /// Last frame processed, so the next call resumes at lastFrame + 1; -1 before frame 0 is
        /// seeded.
        /// </summary>
        private int lastFrame;

        /// <summary>
        /// Latest frame, and the state at it, where a state from the last pre-tail source state
        /// onward had a reachable score; -1 if none did.
        /// </summary>
        private int tailState;

        private int tailFrame;

        /// <summary>
        /// Expanded position of the next goal to confirm; -1 once no goal remains.
        /// </summary>
        private int nextGoal;

        /// <summary>
        /// Frame before the peak salience first fell below the end threshold; -1 while the note is
        /// still sounding.
        /// </summary>
        private int endFrame;

        /// <summary>
        /// Consecutive frames whose best state lies beyond the last pre-tail source state.
        /// </summary>
        private int tailRunLength;

        public BendEvaluationMode bendEvaluationMode { get; set; }

        /// <summary>
        /// The search window spans lowerSearchBins below the reference bin and upperSearchBins
        /// above it; searchBins counts both sides plus the reference bin.
        /// </summary>
        private int lowerSearchBins;

        private int upperSearchBins;

        private int searchBins;

        public BendEvaluator(int binsPerSemitone, int maxBendSemitones, float frameDuration, float maxDuration, BendEvaluationMode mode)
        {
            bendEvaluationMode = mode;
            this.maxDuration = maxDuration;
            // Models are built first because the state arrays are sized by the largest expanded
            // state count.
            int maxStates = BuildModels();
            stateRanges = new BendStateRange[maxStates];
            for (int state = 0; state < maxStates; state++)
            {
                stateRanges[state] = new BendStateRange();
            }
            this.binsPerSemitone = binsPerSemitone;
            // With 10 bins per semitone and a 2-semitone maximum bend, this gives 9 bins below, 10
            // * 3 - 1 = 29 above, and 39 positions in all.
            this.lowerSearchBins = this.binsPerSemitone - 1;
            upperSearchBins = this.binsPerSemitone * (maxBendSemitones + 1) - 1;
            searchBins = this.lowerSearchBins + 1 + upperSearchBins;
            // With a maxDuration of 2 s and 0.01 s frames, 200 frames are buffered per note.
            maxFrames = Mathf.CeilToInt(this.maxDuration / frameDuration);
            bestPositions = new sbyte[maxStates * maxFrames];
            // Scores keep only two frames, while back-pointers keep every frame for the final
            // trace.
            scores = new float[searchBins * maxStates * 2];
            backStates = new sbyte[searchBins * maxStates * maxFrames];
            backPositions = new sbyte[searchBins * maxStates * maxFrames];
            pathSals = new float[maxFrames];
            pathRms = new float[maxFrames];
            frameMaxSals = new float[maxFrames];
            measuredPitchCurveMIDI = new float[maxFrames];
            pathStates = new int[maxFrames];
            pathPositions = new int[maxFrames];
        }

        public float[] measuredPitchCurveMIDI { get; private set; }

        /// <summary>
        /// Builds the exercise and trainer model for each bend type among the first seven
        /// ExpressionType values. Each state is expanded into one copy per frame of its duration,
        /// and the method returns the largest expanded state count.
        /// </summary>
        private int BuildModels()
        {
            int typeCount = 7;
            exerciseModels = new BendModel[typeCount];
            trainerModels = new BendModel[typeCount];
            // A reusable Expression lets IsBend classify each type value.
            Expression probe = new Expression((ExpressionType)(-1), 0f);
            int maxStates = -1;
            for (int type = 0; type < typeCount; type++)
            {
                probe.type = (ExpressionType)type;
                if (probe.IsBend())
                {
                    BendModel baseModel = new BendModel((ExpressionType)type, BendEvaluationMode.performingExercise);
                    exerciseModels[type] = new BendModel(baseModel, copyStatesToModelDuration: true);
                    if (maxStates < exerciseModels[type].stateCount)
                    {
                        maxStates = exerciseModels[type].stateCount;
                    }
                    baseModel = new BendModel((ExpressionType)type, BendEvaluationMode.bendTrainer);
                    trainerModels[type] = new BendModel(baseModel, copyStatesToModelDuration: true);
                    if (maxStates < trainerModels[type].stateCount)
                    {
                        maxStates = trainerModels[type].stateCount;
                    }
                }
            }
            return maxStates;
        }

        /// <summary>
        /// Looks for the onset in diffSals over state 0's bins, widened by half a semitone each
        /// way. Positions are converted back to frame bins by subtracting binOffset and clamped to
        /// the frame's bin count, and the onset counts as found only when the returned value is
        /// positive.
        /// </summary>
        private bool FindOnset(ExerciseEvent[] events, int firstEvent, int eventIndex, int currentFrame, int frameEnd, float startDelay, EvaluationMode mode, FrameData[] frames, int binOffset, out int foundFrame, out float foundValue)
        {
            int halfWidth = this.binsPerSemitone / 2;
            int lowBin = stateRanges[0].minSample - binOffset - halfWidth;
            if (lowBin < 0)
            {
                lowBin = 0;
            }
            int highBin = stateRanges[0].maxSample - binOffset + halfWidth;
            if (highBin >= frames[currentFrame].diffSals.Length)
            {
                highBin = frames[currentFrame].diffSals.Length - 1;
            }
            int searchOffset = 0;
            int foundEvent = 0;
            FrameEvaluator.TryEvaluateFrame(out foundFrame, out foundValue, eventIndex, ExerciseEventType.suddenBottomFret, mode, startDelay, currentFrame, frameEnd, firstEvent, events, frames, 999, searchOffset, out foundEvent, 0.08f, FrameDataProperty.diffSals, lowBin, highBin);
            return foundValue > 0f;
        }

        /// <summary>
        /// Returns the peak salience and its bin across the whole search window around
        /// referenceBin, for the frame that lies frame steps after startFrame in the ring buffer.
        /// While frame is below referenceFrames it also raises referenceSal, so the reference
        /// becomes the loudest of the first ten frames.
        /// </summary>
        private float GetFrameMaxSal(int startFrame, int frame, int referenceFrames, int referenceBin, FrameData[] frames, out int peakBin)
        {
            int ringFrame = (startFrame + frame) % frames.Length;
            int lowBin = (referenceBin - this.lowerSearchBins) < 0 ? 0 : referenceBin - this.lowerSearchBins;
            int highBin = (referenceBin + upperSearchBins) >= frames[startFrame].sals.Length ? frames[startFrame].sals.Length - 1 : referenceBin + upperSearchBins;
            float maxSal = -1f;
            peakBin = 0;
            for (int bin = lowBin; bin <= highBin; bin++)
            {
                if (maxSal < frames[ringFrame].sals[bin])
                {
                    maxSal = frames[ringFrame].sals[bin];
                    peakBin = bin;
                }
            }
            if (frame < referenceFrames && referenceSal < maxSal)
            {
                referenceSal = maxSal;
            }
            return maxSal;
        }

        /// <summary>
        /// A reference of -1 means referenceSal is used.
        /// </summary>
        private bool IsBelowThreshold(int frame, float ratio, float reference = -1f)
        {
            if (reference == -1f)
            {
                reference = referenceSal;
            }
            return frameMaxSals[frame] < reference * ratio;
        }

        /// <summary>
        /// Returns the frame before the first one, up to lastCandidate, whose peak falls below
        /// ratio times the running maximum of the first ten peaks, or lastCandidate if none does.
        /// Example: peaks 2.0, 1.8, 0.5 with ratio 0.3 give a threshold of 0.6, so frame 2 falls
        /// below and 1 is returned.
        /// </summary>
        private int FindEndFrame(int lastCandidate, float ratio)
        {
            float reference = -1f;
            for (int frame = 0; frame <= lastCandidate; frame++)
            {
                if (frame < 10 && reference < frameMaxSals[frame])
                {
                    reference = frameMaxSals[frame];
                }
                if (IsBelowThreshold(frame, ratio, reference))
                {
                    return frame - 1;
                }
            }
            return lastCandidate;
        }

        /// <summary>
        /// Follows back-pointers from a state's best position at a frame down to frame 0. It can
        /// store the path, and it can require every sample to reach 95% of its frame's peak. At
        /// frame 0 a weak sample is tolerated when the frame-1 position lies inside the starting
        /// state's range. Returns whether the check passed, which is true whenever check is off.
        /// </summary>
        private bool TraceBack(int state, int stateCount, int frame, int startFrame, FrameData[] frames, int binOffset, bool store, bool check, BendModel model = null)
        {
            bool valid = true;
            int position = bestPositions[state + stateCount * frame];
            int ringFrame = (startFrame + frame) % frames.Length;
            int currentState = state;
            if (store)
            {
                pathPositions[frame] = position;
                pathStates[frame] = currentState;
                // Subtracting binOffset turns a search position into an index of the frame's
                // salience array.
                pathSals[frame] = frames[ringFrame].sals[position - binOffset];
                pathRms[frame] = frames[ringFrame].rmsMicMinusCrosstalk;
            }
            if (check && !IsStrongEnough(frames[ringFrame].sals[position - binOffset], frameMaxSals[frame]))
            {
                valid = false;
            }
            frame--;
            ringFrame = (startFrame + frame) % frames.Length;
            while (frame >= 0)
            {
                // Pointers stored at frame + 1 give the state and position at frame, so frame 0's
                // own -1 pointers are never read.
                int backOffset = this.searchBins * (currentState + stateCount * (frame + 1));
                currentState = backStates[position + backOffset];
                int previousPosition = position;
                position = backPositions[position + backOffset];
                if (store)
                {
                    pathPositions[frame] = position;
                    pathStates[frame] = currentState;
                    pathSals[frame] = frames[ringFrame].sals[position - binOffset];
                    pathRms[frame] = frames[ringFrame].rmsMicMinusCrosstalk;
                }
                if (check && !IsStrongEnough(frames[ringFrame].sals[position - binOffset], frameMaxSals[frame]) && (frame > 0 || previousPosition < stateRanges[currentState].minSample || previousPosition > stateRanges[currentState].maxSample))
                {
                    valid = false;
                }
                frame--;
                // Steps back one frame in the ring buffer, wrapping from 0 to its last index.
                ringFrame--;
                if (ringFrame == -1)
                {
                    ringFrame = frames.Length - 1;
                }
            }
            return valid;
        }

        /// <summary>
        /// A sample is strong when it reaches 95% of the frame's peak; a peak of 2.0 needs at least
        /// 1.9.
        /// </summary>
        private bool IsStrongEnough(float salience, float frameMaxSal)
        {
            return salience >= 0.95f * frameMaxSal;
        }

        /// <summary>
        /// One Viterbi step for one state. Each bin in the state's range takes the best
        /// previous-frame score from any allowed predecessor state within the step window and
        /// records that predecessor in backStates and backPositions. It then adds this frame's
        /// salience at the bin. Returns the best score and sets bestBin to its position.
        /// </summary>
        private float UpdateState(int state, int frame, int ringFrame, int stateCount, BendModel model, BendStateRange[] ranges, FrameData[] frames, int binOffset, float[] maxSals, out sbyte bestBin)
        {
            int firstBin = ranges[state].minSample;
            int lastBin = ranges[state].maxSample;
            int backOffset = this.searchBins * (state + stateCount * frame);
            int scoreOffset = this.searchBins * (state + stateCount * (frame % 2));
            // -88888 marks an unreachable score. A bin with no reachable predecessor stays far
            // below zero after its salience is added, so callers require a positive score.
            float bestScore = -88888f;
            bestBin = 0;
            for (int bin = firstBin; bin <= lastBin; bin++)
            {
                scores[bin + scoreOffset] = -88888f;
                // A previous bin p may lead to this bin when bin - p lies within [minDelta,
                // maxDelta], hence the window from bin - maxDelta to bin - minDelta; bin 20 with
                // deltas 0 to 3 allows 17 to 20.
                int lowBin = bin - ranges[state].maxDelta;
                if (lowBin < 0)
                {
                    lowBin = 0;
                }
                int highBin = bin - ranges[state].minDelta;
                if (highBin >= this.searchBins)
                {
                    highBin = this.searchBins - 1;
                }
                for (sbyte previousState = 0; previousState < stateCount; previousState = (sbyte)(previousState + 1))
                {
                    if (model.transitions[previousState, state])
                    {
                        float previousBest = -88888f;
                        int previousBin = -1;
                        // Slot of the previous frame in the two-frame score buffer.
                        int previousOffset = this.searchBins * (previousState + stateCount * ((frame - 1) % 2));
                        for (int candidate = lowBin; candidate <= highBin; candidate++)
                        {
                            if (previousBest < scores[candidate + previousOffset])
                            {
                                previousBest = scores[candidate + previousOffset];
                                previousBin = candidate;
                            }
                        }
                        // Using <= lets a later predecessor state win a tie.
                        if (scores[bin + scoreOffset] <= previousBest)
                        {
                            scores[bin + scoreOffset] = previousBest;
                            backStates[bin + backOffset] = previousState;
                            backPositions[bin + backOffset] = (sbyte)previousBin;
                        }
                    }
                }
                scores[bin + scoreOffset] += frames[ringFrame].sals[bin - binOffset];
                if (bestScore < scores[bin + scoreOffset])
                {
                    bestScore = scores[bin + scoreOffset];
                    bestBin = (sbyte)bin;
                }
            }
            // Bins outside this state's range are reset to the sentinel so the next frame cannot
            // step from left-over scores.
            SampleCopier.Fill(scores, 1, -88888f, scoreOffset, firstBin);
            SampleCopier.Fill(scores, 1, -88888f, (lastBin + 1) + scoreOffset, this.searchBins - (lastBin + 1));
            return bestScore;
        }

        /// <summary>
        /// Scores the onset from the traced path and frame features. It accepts only when
        /// amplitude, RMS ratio, relative and normalized diff salience and onset strength all
        /// exceed their minimums and the start is valid. It runs once, after a path covering the
        /// first 0.08 s past the onset has been stored in pathPositions and pathStates.
        /// </summary>
        private bool CheckOnset(ExerciseEvent[] events, int eventIndex, int expressionIndex, Expression expression, EvaluationMode mode, int[] positions, FrameData[] frames, int binOffset, float diffSalNormalizer, float amplitudeBias, float amplitudeWeight, out ExpressionRejectReason rejectReason)
        {
            bool startValid = true;
            // A weak first sample is tolerated when frames 1 and 2 both fit the starting state's
            // range and step limits; IsWithinRange takes the state first and the frame second.
            if (!IsStrongEnough(frames[this.onsetFrame].sals[positions[0] - binOffset], frameMaxSals[0]) && (!IsWithinRange(pathStates[0], 1) || !IsWithinRange(pathStates[0], 2)))
            {
                startValid = false;
            }
            float relativeDiffSal = this.onsetDiffSal / diffSalNormalizer;
            float normalizedDiffSal = this.onsetDiffSal / frames[this.onsetFrame].maxDiffSal;
            float onsetStrength = frames[this.onsetFrame].onsetStrength;
            // Onset strength is the maximum over the onset frame and the two frames before it,
            // wrapping in the ring buffer.
            for (int offset = -2; offset <= 0; offset++)
            {
                float strength = frames[(this.onsetFrame + offset + frames.Length) % frames.Length].onsetStrength;
                if (onsetStrength < strength)
                {
                    onsetStrength = strength;
                }
            }
            float salRatio = 0f;
            float meanRatio = 0f;
            float rmsRatio = 0f;
            int count = 0;
            int ringFrame = this.onsetFrame;
            // Averages ratios over the frames within 0.08 s of the onset, with positions[count]
            // indexing the stored path by frame from the onset. The loop ends at the first later
            // frame, which exists because the caller runs only after such a frame has arrived.
            while (frames[ringFrame].timeStamp <= frames[this.onsetFrame].timeStamp + 0.08f)
            {
                salRatio += frames[ringFrame].sals[positions[count] - binOffset] / frames[ringFrame].maxSal;
                meanRatio += frames[ringFrame].meanSal / frames[ringFrame].maxSal;
                rmsRatio += frames[ringFrame].rmsMicMinusCrosstalk / (frames[ringFrame].rmsMicTotal + epsilon);
                count++;
                ringFrame++;
                if (ringFrame == frames.Length)
                {
                    ringFrame = 0;
                }
            }
            // count is at least 1, since the onset frame itself lies within the window.
            salRatio /= (float)count + epsilon;
            meanRatio /= (float)count + epsilon;
            rmsRatio /= (float)count + epsilon;
            int chordRank = events[eventIndex].chordRank;
            int stringCount = ExerciseEvaluator.StringCount;
            // BendOnsetWeights is read in blocks of 30 per chord rank, with the salience,
            // mean-salience and constant weights stringCount apart.
            float salWeight = amplitudeBias + amplitudeWeight * BendTables.BendOnsetWeights[expressionIndex + 30 * chordRank];
            float meanWeight = BendTables.BendOnsetWeights[expressionIndex + stringCount + 30 * chordRank];
            float constantWeight = BendTables.BendOnsetWeights[expressionIndex + 2 * stringCount + 30 * chordRank];
            float amplitude = salWeight * salRatio + meanWeight * meanRatio + constantWeight * 1f;
            // Amplitude is clamped to the range 0 to 100.
            if (amplitude < 0f)
            {
                amplitude = 0f;
            }
            if (amplitude > 100f)
            {
                amplitude = 100f;
            }
            // The measured values, including the onset time stamp, are written into the event's
            // score fields.
            events[eventIndex].vibratoScore = rmsRatio;
            events[eventIndex].slideScore = frames[this.onsetFrame].timeStamp;
            events[eventIndex].releaseScores[expressionIndex] = frames[this.onsetFrame].timeStamp;
            events[eventIndex].bendScores[expressionIndex] = amplitude;
            events[eventIndex].releaseScore = normalizedDiffSal;
            events[eventIndex].holdScores[expressionIndex] = relativeDiffSal;
            int row = 0;
            // Minimums come from row 0 of BendMinimums, whose columns are grouped stringCount
            // apart: amplitude, relative diff salience, normalized diff salience and RMS ratio.
            float minAmplitude = amplitudeScale * BendTables.BendMinimums[row, expressionIndex + stringCount * 0];
            float minRmsRatio = BendTables.BendMinimums[row, expressionIndex + stringCount * 3];
            float minRelativeDiffSal = noiseScale * BendTables.BendMinimums[row, expressionIndex + stringCount * 1];
            float minNormalizedDiffSal = noiseScale * BendTables.BendMinimums[row, expressionIndex + stringCount * 2];
            float minOnsetStrength = 0f;
            if (mode == EvaluationMode.waitForNote)
            {
                minRelativeDiffSal = 0.15f;
                minNormalizedDiffSal = 0.4f;
                minOnsetStrength = 5f;
            }
            if (amplitude >= minAmplitude && rmsRatio > minRmsRatio && relativeDiffSal > minRelativeDiffSal && normalizedDiffSal > minNormalizedDiffSal && onsetStrength > minOnsetStrength && startValid)
            {
                rejectReason = ExpressionRejectReason.none;
                return true;
            }
            rejectReason = ExpressionRejectReason.noteOnsetNotFound;
            return false;
        }

        /// <summary>
        /// Reset object before using it for the next note.
        /// </summary>
        public void ResetState()
        {
            initialized = false;
            onsetChecked = false;
            onsetAccepted = false;
            this.onsetFrame = -1;
            this.onsetDiffSal = -1f;
            this.lastFrame = -1;
            referenceSal = -1f;
            this.tailFrame = -1;
            this.tailState = -1;
            nextGoal = -1;
            this.endFrame = -1;
            tailRunLength = 0;
            // -1 marks curve frames not measured for this note.
            for (int frame = 0; frame < measuredPitchCurveMIDI.Length; frame++)
            {
                measuredPitchCurveMIDI[frame] = -1f;
            }
        }

        /// <summary>
        /// Process the available player frames of one expression in online mode and finish the evaluation when this is the final call.
        /// </summary>
        public void EvaluateExpression(ExerciseEvent[] events, int firstEvent, int eventIndex, int expressionIndex, int currentFrame, int frameEnd, bool isFinal, float startDelay, EvaluationMode mode, FrameData[] frames, float[] curve, int referenceBin, int binResolution, float diffSalNormalizer, float amplitudeBias, float amplitudeWeight, sbyte[] fretOffsets)
        {
            // realtimeScore waits until the frame time passes the event time plus startDelay. Both
            // modes stop once the expression is complete, so calls after Finish return at once.
            switch (mode)
            {
                case EvaluationMode.realtimeScore:
                    if (frames[currentFrame].timeStamp <= ((events[eventIndex].time) + startDelay) || events[eventIndex].expressions[expressionIndex].isComplete)
                    {
                        return;
                    }
                    break;
                case EvaluationMode.waitForNote:
                    if (events[eventIndex].expressions[expressionIndex].isComplete)
                    {
                        return;
                    }
                    break;
                default:
                    Debug.LogError("Invalid EvaluationMode.");
                    return;
            }
            Expression expression = events[eventIndex].expressions[expressionIndex];
            // The expression type value indexes the model arrays, and a null entry means a
            // non-bend type.
            int typeIndex = (sbyte)expression.type;
            if (exerciseModels[typeIndex] == null)
            {
                UnityEngine.Debug.LogWarning("Expression type is not a bend.");
                return;
            }
            float extent = expression.extent;
            BendModel model = null;
            if (bendEvaluationMode == BendEvaluationMode.performingExercise)
            {
                model = exerciseModels[typeIndex];
            }
            else if (bendEvaluationMode == BendEvaluationMode.bendTrainer)
            {
                model = trainerModels[typeIndex];
            }
            // Gap and stability settings are reassigned on every call from the type and bend mode.
            maxGapFrames = 5;
            if (expression.type == ExpressionType.bend || expression.type == ExpressionType.bendHold)
            {
                if (bendEvaluationMode == BendEvaluationMode.performingExercise)
                {
                    maxGapFrames = 8;
                    releaseStabilityFrames = 2;
                }
                else if (bendEvaluationMode == BendEvaluationMode.bendTrainer)
                {
                    maxGapFrames = 6;
                    releaseStabilityFrames = 4;
                }
            }
            int stateCount = model.stateCount;
            // Search position = frame bin + binOffset, so position lowerSearchBins is
            // referenceBin; 9 bins below with referenceBin 50 gives binOffset -41, and position 9
            // maps to bin 50.
            int binOffset = this.lowerSearchBins - referenceBin;
            if (!initialized)
            {
                // ResetEvaluation clears the event, but in waitForNote mode a resolved flag
                // survives.
                bool wasResolved = mode == EvaluationMode.waitForNote && events[eventIndex].isResolved;
                events[eventIndex].ResetEvaluation();
                events[eventIndex].isResolved = wasResolved;
                // bendTo counts goal states, and for a bend model that is two: its start and its
                // goal. bendFrom is advanced once per confirmed goal toward bendTo.
                expression.bendTo = model.CountGoalStates();
                nextGoal = model.FindGoalPosition(0);
                for (int state = 0; state < stateCount; state++)
                {
                    stateRanges[state].ConfigureRange(model.states[state], model.stateDurations[state], referenceBin, extent, binResolution, this.lowerSearchBins, upperSearchBins, frames[0].sals.Length, binOffset, bendEvaluationMode, mode);
                }
                // The onset frame becomes frame 0 of this note; without an onset the expression is
                // rejected at once.
                bool onsetFound = FindOnset(events, firstEvent, eventIndex, currentFrame, frameEnd, startDelay, mode, frames, binOffset, out this.onsetFrame, out this.onsetDiffSal);
                if (!onsetFound)
                {
                    Finish(events[eventIndex], expression, false, ExpressionRejectReason.diffSalTooLowForBend);
                    return;
                }
                initialized = true;
            }
            int frame = this.lastFrame + 1;
            int ringFrame = (this.onsetFrame + frame) % frames.Length;
            int peakBin = 0;
            // Frame 0 seeds the trellis. Only state 0 gets scores, equal to the onset frame's
            // saliences over its range, with -1 back-pointers that end TraceBack; every other
            // state stays unreachable.
            if (frame == 0)
            {
                frameMaxSals[frame] = GetFrameMaxSal(this.onsetFrame, frame, 10, referenceBin, frames, out peakBin);
                for (int state = 0; state < stateCount; state++)
                {
                    int scoreOffset = this.searchBins * (state + stateCount * (frame % 2));
                    SampleCopier.Fill(scores, 1, -88888f, scoreOffset, this.searchBins);
                    int backOffset = this.searchBins * (state + stateCount * frame);
                    if (state == 0)
                    {
                        for (int bin = stateRanges[state].minSample; bin <= stateRanges[state].maxSample; bin++)
                        {
                            scores[bin + scoreOffset] = frames[this.onsetFrame].sals[bin - binOffset];
                            backStates[bin + backOffset] = -1;
                            backPositions[bin + backOffset] = -1;
                        }
                    }
                }
                this.lastFrame = 0;
                frame++;
                ringFrame = (this.onsetFrame + frame) % frames.Length;
            }
            // Expanded position of the last goal, used to locate the goal frame at the end.
            int goalPosition = model.FindGoalPosition(expression.bendTo - 1);
            int bestState = -1;
            // Processes frames until the available ones run out at frameEnd, the buffers fill, or
            // maxDuration has passed since the onset.
            while (ringFrame != frameEnd && frame < maxFrames && frames[ringFrame].timeStamp <= frames[this.onsetFrame].timeStamp + maxDuration)
            {
                frameMaxSals[frame] = GetFrameMaxSal(this.onsetFrame, frame, 10, referenceBin, frames, out peakBin);
                float bestScore = -1f;
                float stateScore = -1f;
                for (int state = 0; state < stateCount; state++)
                {
                    stateScore = UpdateState(state, frame, ringFrame, stateCount, model, stateRanges, frames, binOffset, frameMaxSals, out bestPositions[state + stateCount * frame]);
                    // The epsilon margin keeps the earlier state on near ties.
                    if (bestScore + epsilon < stateScore)
                    {
                        bestScore = stateScore;
                        bestState = state;
                    }
                    // Once the onset is accepted, any reachable state at or past the next goal
                    // triggers a checked trace-back. If every sample on that path is strong, the
                    // goal counts as reached and nextGoal moves to the following one, or to -1
                    // when none remain.
                    if (nextGoal != -1 && state >= nextGoal && onsetAccepted && stateScore > 0f)
                    {
                        bool goalReached = TraceBack(state, stateCount, frame, this.onsetFrame, frames, binOffset, store: false, check: true, model: model);
                        if (goalReached)
                        {
                            expression.bendFrom++;
                            nextGoal = model.FindGoalPosition(expression.bendFrom);
                        }
                    }
                    // tailStart counts source states, so the tail test goes through
                    // stateSourceIndex. In a bend model, whose bendGoalTail has source index 3,
                    // states from bendGoal on set the tail; models without a tail use their last
                    // source state.
                    if (model.stateSourceIndex[state] >= model.tailStart - 1 && stateScore > 0f)
                    {
                        tailFrame = frame;
                        tailState = state;
                    }
                }
                this.lastFrame = frame;
                // The onset is checked once, on the first frame more than 0.08 s after it, using
                // the best path so far.
                if (!onsetChecked && frames[ringFrame].timeStamp > frames[this.onsetFrame].timeStamp + 0.08f)
                {
                    ExpressionRejectReason rejectReason;
                    if (bestScore > 0f)
                    {
                        TraceBack(bestState, stateCount, frame, this.onsetFrame, frames, binOffset, store: true, check: false);
                        onsetAccepted = CheckOnset(events, eventIndex, expressionIndex, expression, mode, pathPositions, frames, binOffset, diffSalNormalizer, amplitudeBias, amplitudeWeight, out rejectReason);
                    }
                    else
                    {
                        onsetAccepted = false;
                        rejectReason = ExpressionRejectReason.noteOnsetNotFound;
                    }
                    onsetChecked = true;
                    if (!onsetAccepted)
                    {
                        Finish(events[eventIndex], expression, false, rejectReason);
                        return;
                    }
                }
                // Counts consecutive frames whose best state lies strictly past tailStart - 1,
                // that is inside bendGoalTail; with maxGapFrames 8, the 17th such frame rejects
                // the note. Models without that state never count.
                if (bestState != -1 && model.stateSourceIndex[bestState] > model.tailStart - 1)
                {
                    tailRunLength++;
                    if (tailRunLength > maxGapFrames + maxGapFrames)
                    {
                        Finish(events[eventIndex], expression, false, ExpressionRejectReason.pitchTrackBroken);
                        return;
                    }
                }
                else
                {
                    tailRunLength = 0;
                }
                // The end frame is fixed the first time the peak drops below endThresholdRatio of
                // referenceSal.
                if (this.endFrame == -1 && IsBelowThreshold(frame, endThresholdRatio))
                {
                    this.endFrame = frame - 1;
                }
                // Stops maxGapFrames after the end, or when no state has a reachable score and
                // bestScore keeps its starting -1.
                if (((this.endFrame != -1 && frame > this.endFrame + maxGapFrames) || bestScore < 0f))
                {
                    break;
                }
                frame++;
                ringFrame++;
                if (ringFrame == frames.Length)
                {
                    ringFrame = 0;
                }
            }
            // Rebuilds the path to the last processed frame and converts it into a MIDI pitch
            // curve up to the end frame.
            if (onsetChecked && onsetAccepted && bestState != -1)
            {
                int baseNote = events[eventIndex].frets[expressionIndex] + fretOffsets[expressionIndex];
                TraceBack(bestState, stateCount, this.lastFrame, this.onsetFrame, frames, binOffset, store: true, check: false);
                int curveEnd = ((this.endFrame == -1) ? this.lastFrame : Math.Min(this.endFrame, this.lastFrame));
                for (int curveFrame = 0; curveFrame <= curveEnd; curveFrame++)
                {
                    int bin = pathPositions[curveFrame] - binOffset;
                    float peak = InterpolatePeak(bin, frames[(this.onsetFrame + curveFrame) % frames.Length].sals);
                    // Example: referenceBin 50, binResolution 10, an interpolated peak of 60.4 and
                    // base note 64 give (60.4 - 50) / 10 + 64 = 65.04.
                    measuredPitchCurveMIDI[curveFrame] = (peak - referenceBin) / binResolution + baseNote;
                }
                // maxBend is read before smoothing, so it holds the raw pitch at the curve end.
                events[eventIndex].expressions[expressionIndex].maxBend = measuredPitchCurveMIDI[curveEnd];
                float smoothing = 0.7f;
                float smoothedSum = 0f;
                float weightSum = 0f;
                // Exponential smoothing with weight normalization: after n samples weightSum is 1
                // - 0.7^n, so the first value passes unchanged (0.3x / 0.3) and early values are
                // not pulled toward zero.
                for (int curveFrame = 0; curveFrame <= curveEnd; curveFrame++)
                {
                    smoothedSum = (1f - smoothing) * measuredPitchCurveMIDI[curveFrame] + smoothing * smoothedSum;
                    weightSum = 1f - smoothing + smoothing * weightSum;
                    measuredPitchCurveMIDI[curveFrame] = smoothedSum / weightSum;
                }
            }
            // Returns to wait for more frames when every available frame is consumed and the note
            // has not ended by more than maxGapFrames. Only a final realtimeScore call goes on to
            // the decision, so waitForNote keeps waiting.
            if (ringFrame == frameEnd && ((this.endFrame == -1 || this.lastFrame <= this.endFrame + maxGapFrames) && (!isFinal || mode != EvaluationMode.realtimeScore)))
            {
                return;
            }
            // From here the note is decided, starting from the path retraced to the latest tail
            // frame.
            if (this.tailFrame == -1)
            {
                Finish(events[eventIndex], expression, false, ExpressionRejectReason.bendGoalNotReached);
                return;
            }
            TraceBack(tailState, stateCount, this.tailFrame, this.onsetFrame, frames, binOffset, store: true, check: false);
            int unusedFrame;
            // goalFrame is the first path frame in the first copy of the last goal's source state,
            // or -1.
            int goalFrame = FindStateFrames(model.stateSourceIndex[goalPosition], model, this.tailFrame, out unusedFrame, out unusedFrame, false);
            // The end lies at most maxGapFrames before the tail frame unless the goal came later:
            // tailFrame 30, goalFrame 12 and maxGapFrames 8 give min(30, max(12, 22)) = 22.
            // FindEndFrame may then move it earlier to a salience drop.
            this.endFrame = Math.Min(this.tailFrame, Math.Max(goalFrame, this.tailFrame - maxGapFrames));
            this.endFrame = FindEndFrame(this.endFrame, endThresholdRatio);
            if (onsetChecked && !onsetAccepted)
            {
                Finish(events[eventIndex], expression, false, ExpressionRejectReason.diffSalTooLowForBend);
                return;
            }
            if (goalFrame == -1 || goalFrame > this.endFrame)
            {
                Finish(events[eventIndex], expression, false, ExpressionRejectReason.bendGoalNotReached);
                return;
            }
            // Frame 0 is skipped when frames 1 and 2 fit the starting state, matching the onset
            // check.
            int firstChecked = 0;
            if (IsWithinRange(pathStates[0], 1) && IsWithinRange(pathStates[0], 2))
            {
                firstChecked = 1;
            }
            int lastChecked = this.endFrame;
            // lastChecked stops maxGapFrames before the final-threshold end, but never before the
            // goal frame.
            lastChecked = FindEndFrame(this.endFrame, finalEndThresholdRatio);
            lastChecked = Math.Max(goalFrame, lastChecked - maxGapFrames);
            // tailEnd is the last frame, counted from the first arrival in the tail goal state,
            // whose positions stay within that state's bins and step limits.
            int tailGoal = (allowGoalTailEnd && model.states[stateCount - 1] == BendState.bendGoalTail) ? model.tailStart : (model.tailStart - 1);
            int tailEnd;
            FindStateFrames(tailGoal, model, this.tailFrame, out unusedFrame, out tailEnd, false);
            int weakFrames = 0;
            // A frame is weak if it lies past tailEnd or below 95% of its peak. One weak frame is
            // tolerated, except at frame 0, or at lastChecked when it reaches endFrame, tailEnd is
            // not beyond it, or the next frame is also weak. A rejection reports a broken track if
            // a goal was still unconfirmed, and garbage after the end otherwise.
            for (frame = firstChecked; frame <= lastChecked; frame++)
            {
                int checkedFrame = (this.onsetFrame + frame) % frames.Length;
                if (frame > tailEnd || !IsStrongEnough(frames[checkedFrame].sals[pathPositions[frame] - binOffset], frameMaxSals[frame]))
                {
                    weakFrames++;
                    if (weakFrames > 1 || (frame == firstChecked && frame == 0) || (frame == lastChecked && (lastChecked >= this.endFrame || tailEnd <= lastChecked || !IsStrongEnough(frames[(checkedFrame + 1) % frames.Length].sals[pathPositions[frame + 1] - binOffset], frameMaxSals[frame + 1]))))
                    {
                        ExpressionRejectReason rejectReason;
                        if (expression.bendFrom < expression.bendTo)
                        {
                            rejectReason = ExpressionRejectReason.pitchTrackBroken;
                        }
                        else
                        {
                            rejectReason = ExpressionRejectReason.garbageAfterExpressionEnd;
                        }
                        Finish(events[eventIndex], expression, false, rejectReason);
                        return;
                    }
                }
                // Passing through the last goal's position marks all goals as reached.
                if (pathStates[frame] == goalPosition)
                {
                    expression.bendFrom = expression.bendTo;
                }
            }
            // Requires a run of releaseStabilityFrames strong frames in the release goal, for
            // models that have one.
            if (releaseStabilityFrames > 1)
            {
                int releaseState;
                // Searches downward for the last releaseGoal state, ending at -1 when the model
                // has none.
                for (releaseState = stateCount - 1; releaseState >= 0 && model.states[releaseState] != BendState.releaseGoal; releaseState--)
                {
                }
                if (releaseState >= 0 && model.states[releaseState] == BendState.releaseGoal && !HasStableState(releaseStabilityFrames, BendState.releaseGoal, model, this.onsetFrame, this.endFrame, stateCount, binOffset, frames))
                {
                    Finish(events[eventIndex], expression, false, ExpressionRejectReason.tooShortReleaseTailEnd);
                    return;
                }
            }
            Finish(events[eventIndex], expression, true, ExpressionRejectReason.none);
        }

        /// <summary>
        /// Finds the first expanded state equal to targetState and the span of path frames around
        /// its first visit up to searchEnd. Returns true once requiredFrames consecutive frames in
        /// that span are strong; with 2 required, the sequence strong, weak, strong, strong
        /// succeeds on the fourth frame.
        /// </summary>
        private bool HasStableState(int requiredFrames, BendState targetState, BendModel model, int startFrame, int searchEnd, int stateCount, int binOffset, FrameData[] frames)
        {
            int position;
            for (position = 0; position < stateCount && model.states[position] != targetState; position++)
            {
            }
            if (position == stateCount)
            {
                return false;
            }
            int stateId = model.stateSourceIndex[position];
            int firstFrame;
            int finalFrame;
            FindStateFrames(stateId, model, searchEnd, out firstFrame, out finalFrame, true);
            if (firstFrame == -1 || finalFrame == -1)
            {
                return false;
            }
            int stableCount = 0;
            for (int frame = firstFrame; frame <= finalFrame; frame++)
            {
                int ringFrame = (startFrame + frame) % frames.Length;
                stableCount = IsStrongEnough(frames[ringFrame].sals[pathPositions[frame] - binOffset], frameMaxSals[frame]) ? (stableCount + 1) : 0;
                if (stableCount == requiredFrames)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first path frame up to searchEnd in the first expanded copy of source state
        /// stateId, or -1. From there finalFrame extends forward, and with findStart firstFrame
        /// extends backward, while positions fit that state's range and step limits. Both stay -1
        /// when the state is never visited.
        /// </summary>
        private int FindStateFrames(int stateId, BendModel model, int searchEnd, out int firstFrame, out int finalFrame, bool findStart = true)
        {
            int count = model.stateCount;
            int position;
            for (position = 0; position < count && model.stateSourceIndex[position] != stateId; position++)
            {
            }
            if (model.stateSourceIndex[position] != stateId)
            {
                UnityEngine.Debug.LogError("stateIdBeforeCopying=" + stateId + " not found.");
            }
            int frame;
            for (frame = 0; frame <= searchEnd && pathStates[frame] != position; frame++)
            {
            }
            int foundFrame = -1;
            firstFrame = -1;
            finalFrame = -1;
            if (pathStates[frame] == position)
            {
                foundFrame = frame;
                if (findStart)
                {
                    while (frame >= 0 && IsWithinRange(position, frame))
                    {
                        firstFrame = frame;
                        frame--;
                    }
                }
                finalFrame = foundFrame;
                frame = foundFrame + 1;
                while (frame <= searchEnd && IsWithinRange(position, frame))
                {
                    finalFrame = frame;
                    frame++;
                }
            }
            return foundFrame;
        }

        /// <summary>
        /// True when the path position at frame lies in the state's bin range and, after frame 0,
        /// its step from the previous frame lies within the state's delta limits; a range of 10 to
        /// 20 with deltas 0 to 3 accepts 12 then 15 but not 12 then 16.
        /// </summary>
        private bool IsWithinRange(int state, int frame)
        {
            if (pathPositions[frame] >= stateRanges[state].minSample && pathPositions[frame] <= stateRanges[state].maxSample)
            {
                return frame == 0 || (frame > 0 && pathPositions[frame] - pathPositions[frame - 1] >= stateRanges[state].minDelta && pathPositions[frame] - pathPositions[frame - 1] <= stateRanges[state].maxDelta);
            }
            return false;
        }

        /// <summary>
        /// Records the result: bendStart as 100 or 0, bendFrom set to bendTo on acceptance, and the
        /// reject reason, also stored as the event state. isComplete makes later EvaluateExpression
        /// calls return immediately.
        /// </summary>
        private void Finish(ExerciseEvent exerciseEvent, Expression expression, bool accepted, ExpressionRejectReason rejectReason)
        {
            expression.bendStart = (accepted ? 100f : 0f);
            if (accepted)
            {
                expression.bendFrom = expression.bendTo;
            }
            expression.rejectReason = rejectReason;
            exerciseEvent.state = (sbyte)rejectReason;
            expression.isComplete = true;
        }

        /// <summary>
        /// Fits a parabola through the bin and its neighbours, taking a missing edge neighbour as
        /// 0, and returns the bin itself for offsets beyond 0.9 bins. Example: neighbours 1 and 2
        /// around 3 give a slope of 0.5, a curvature of -1.5 and an offset of 0.5 / 3, about 0.17.
        /// </summary>
        private float InterpolatePeak(int bin, float[] values)
        {
            float center = values[bin];
            float left = (bin <= 0) ? 0f : values[bin - 1];
            float right = (bin >= values.Length - 1) ? 0f : values[bin + 1];
            float slope = (right - left) / 2f;
            float curvature = (right + left) / 2f - center;
            float offset = (0f - slope) / (2f * curvature);
            if (offset > 0.9f)
            {
                return bin;
            }
            if (offset < -0.9f)
            {
                return bin;
            }
            return (float)bin + offset;
        }
    }
}
