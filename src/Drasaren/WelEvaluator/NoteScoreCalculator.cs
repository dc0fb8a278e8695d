/*
 * Scores one expected note event from microphone analysis frames by computing four onset features
 * and testing them against thresholds. ApplyNoteScore calls ComputeOnsetFeatures, which first uses
 * FrameEvaluator.TryEvaluateFrame to locate the onset frame by onsetStrength. It then measures a
 * loudness ratio and an averaged crosstalk ratio over the next few frames. It also derives a
 * peakiness value from note saliences summed over the same span and smoothed by
 * SmoothWithBoxFilter. The array fields are scratch buffers reused across calls and reallocated
 * only when the needed size changes, so one instance cannot serve two calls at once.
 */
namespace Drasaren.WelEvaluator {

    using UnityEngine;

    public class NoteScoreCalculator {

        /// <summary>
        /// Scratch buffers: summedSaliences is sized to noteCount and smoothedSaliences to the
        /// smoothed range. The three padded arrays share one padded length and are reallocated
        /// together.
        /// </summary>
        private float[] summedSaliences;
        private float[] paddedValues;
        private float[] paddedWeights;
        private float[] cumulativeSums;
        private float[] smoothedSaliences;

        public NoteScoreCalculator() {}

        /// <summary>
        /// Writes results into events[eventIndex]: state becomes 0 when accepted and
        /// ExerciseEvent.UnsetFret otherwise. interOnsetFrames is passed by ref and is reset to 0
        /// only when an accepted onset needed no shift toward a later peak.
        /// </summary>
        public void ApplyNoteScore(int eventIndex, int writeFrame, int stopFrame, EvaluationMode mode, float timeTolerance, FrameData[] frames, ExerciseEvent[] events, int eventCount, int lowestNote, int firstNote, int noteCount, ref int interOnsetFrames, int maxShiftFrames) {
            events[eventIndex].ResetEvaluation();

            int frameIndex, shiftFrames;
            float onsetStrength, loudnessRatio, crosstalkRatio, peakiness;
            bool delayed;
            this.ComputeOnsetFeatures(out frameIndex, out onsetStrength, out loudnessRatio, out peakiness, out crosstalkRatio, out delayed, eventIndex, writeFrame, stopFrame, mode, timeTolerance, frames, events, eventCount, lowestNote, firstNote, noteCount, interOnsetFrames, maxShiftFrames, out shiftFrames);

            bool forceAccept = false;

            // The four thresholds come from positions 0 to 3 of BendTables.PercussiveThresholds,
            // in the order onset, loudness, peakiness and crosstalk, so that table must hold at
            // least four entries.
            float onsetThreshold = BendTables.PercussiveThresholds[0];
            float loudnessThreshold = BendTables.PercussiveThresholds[1];
            float peakinessThreshold = BendTables.PercussiveThresholds[2];
            float crosstalkThreshold = BendTables.PercussiveThresholds[3];

            // The crosstalk ratio is stored in vibratoScore whether or not the event is accepted.
            events[eventIndex].vibratoScore = crosstalkRatio;

            // && binds tighter than ||, so forceAccept alone accepts. Otherwise all four features
            // must pass: crosstalk must strictly exceed its threshold while the others may equal
            // theirs, and a delayed onset is rejected.
            if (forceAccept || onsetStrength >= onsetThreshold && loudnessRatio >= loudnessThreshold && peakiness >= peakinessThreshold && crosstalkRatio > crosstalkThreshold && delayed == false) {

                // On acceptance the onset frame's timestamp, a fixed 100 and the onset strength go
                // into slideScore, bendScore and releaseScore respectively.
                events[eventIndex].slideScore = frames[frameIndex].timeStamp;
                events[eventIndex].bendScore = 100f;
                events[eventIndex].releaseScore = onsetStrength;
                if (shiftFrames == 0) {
                    interOnsetFrames = 0;
                }
                events[eventIndex].state = 0;
            }
            else {
                events[eventIndex].state = ExerciseEvent.UnsetFret;
            }
        }

        /// <summary>
        /// frameIndex and onsetStrength come straight from TryEvaluateFrame, using a 0.2 lookback
        /// and the onsetStrength property. The other features are measured from frames at or after
        /// frameIndex within 0.2 of its timestamp, never crossing stopFrame.
        /// </summary>
        public void ComputeOnsetFeatures(out int frameIndex, out float onsetStrength, out float loudnessRatio, out float peakiness, out float crosstalkRatio, out bool delayed, int eventIndex, int writeFrame, int stopFrame, EvaluationMode mode, float timeTolerance, FrameData[] frames, ExerciseEvent[] events, int eventCount, int lowestNote, int firstNote, int noteCount, int interOnsetFrames, int maxShiftFrames, out int shiftFrames) {

            delayed = FrameEvaluator.TryEvaluateFrame(out frameIndex, out onsetStrength, eventIndex, ExerciseEventType.note, mode, timeTolerance, writeFrame, stopFrame, eventCount, events, frames, interOnsetFrames, maxShiftFrames, out shiftFrames, 0.2f, FrameDataProperty.onsetStrength);

            float maxLoudness = frames[frameIndex].loudness;
            float minLoudness = -1f;
            crosstalkRatio = 0f;
            int count = 0;

            int frame = frameIndex;
            int step = 0;
            // Covers at most eight frames. Steps 0 to 3 give the maximum loudness, seeded with the
            // onset frame, and the crosstalk average. Steps 4 to 7 give the minimum loudness: step
            // 4 sets it outright and later steps can only lower it.
            while (frames[frame].timeStamp <= frames[frameIndex].timeStamp + 0.2f && frame != stopFrame && step < 8) {
                if (maxLoudness < frames[frame].loudness && step < 4) {
                    maxLoudness = frames[frame].loudness;
                }
                // minLoudness starts at -1, so during steps 0 to 3 the outer test holds only for
                // loudness below -1, and the inner step check then blocks the update.
                if (minLoudness > frames[frame].loudness || step == 4) {
                    if (step >= 4) {
                        minLoudness = frames[frame].loudness;
                    }
                }

                if (step < 4) {
                    crosstalkRatio += frames[frame].rmsMicMinusCrosstalk / (frames[frame].rmsMicTotal + NumericLimits.MinimumEpsilon);
                    ++count;
                }
                ++step;
                ++frame;
                if (frame == frames.Length) {
                    frame = 0;
                }
            }

            // Example: maxLoudness 2 and minLoudness 0.5 give about 4. If the walk ends before
            // step 4, minLoudness is still -1, the divisor is close to -1, and the ratio takes the
            // opposite sign of maxLoudness.
            loudnessRatio = maxLoudness / (minLoudness + NumericLimits.MinimumEpsilon);
            crosstalkRatio /= count;

            // noteSals is indexed from lowestNote, so this offset maps index 0 of summedSaliences
            // to firstNote; for example, lowestNote 40 and firstNote 45 read noteSals[5] onward.
            int noteOffset = firstNote - lowestNote;
            if (summedSaliences == null || summedSaliences.Length != noteCount) {
                summedSaliences = new float[noteCount];
            }

            for (int i = 0; i < noteCount; ++i) {
                summedSaliences[i] = 0f;
            }

            frame = frameIndex;
            // Uses the same 0.2 span as the loudness walk but without the eight-step cap, summing
            // each note's salience over those frames.
            while (frames[frame].timeStamp <= frames[frameIndex].timeStamp + 0.2f && frame != stopFrame) {
                for (int note = 0; note < noteCount; ++note)
                    summedSaliences[note] += frames[frame].noteSals[note + noteOffset];
                ++frame;
                if (frame == frames.Length) {
                    frame = 0;
                }
            }

            int filterLength = 5;
            int passes = 3;
            SmoothWithBoxFilter(summedSaliences, 0, summedSaliences.Length - 1, ref this.smoothedSaliences, filterLength, passes);

            float maxResidual = 0f;
            float maxSalience = 0f;
            for (int i = 0; i < summedSaliences.Length; ++i) {
                float residual = summedSaliences[i] - this.smoothedSaliences[i];
                maxResidual = (maxResidual < residual) ? residual : maxResidual;
                maxSalience = (maxSalience < summedSaliences[i]) ? summedSaliences[i] : maxSalience;
            }
            // Peakiness is 1 minus the largest excess of a summed salience over its smoothed
            // value, divided by the largest summed salience. A flat profile smooths to itself and
            // gives 1. A single note of 1 among zeros, far from the ends, smooths to 19/125 =
            // 0.152 after three width-5 passes, so peakiness comes out at about 0.152.
            peakiness = 1f - maxResidual / maxSalience;
        }

        /// <summary>
        /// Applies a number of running-sum box filters, set by passes, of odd width to
        /// source[beginIndex..endIndex] and writes the weighted average into result. result is
        /// replaced through ref when its length differs. A bad width or range is only logged, and
        /// the work goes ahead.
        /// </summary>
        private void SmoothWithBoxFilter(float[] source, int beginIndex, int endIndex, ref float[] result, int filterLength, int passes) {
            if (filterLength % 2 != 1) {
                UnityEngine.Debug.LogError("Use odd convLen");
            }
            if (endIndex >= source.Length || beginIndex < 0 || beginIndex > endIndex) {
                UnityEngine.Debug.LogError("begIndex or endIndex is illegal.");
            }

            int length = endIndex - beginIndex + 1;
            int halfLength = (filterLength - 1) / 2;
            // Each pass widens the support by halfLength on each side, so halfLength * passes
            // zeros at both ends keep every pass inside the array; width 5 and 3 passes give 6
            // slots per side.
            int padding = halfLength * passes;
            if (paddedValues == null || paddedValues.Length != 2 * padding + length) {
                paddedValues = new float[2 * padding + length];
                this.paddedWeights = new float[2 * padding + length];
                this.cumulativeSums = new float[2 * padding + length];
            }

            // Real samples get weight 1 and padding gets weight 0. Filtering the weights alongside
            // the values and dividing at the end turns the window sums into averages over real
            // samples only, so the ends are not pulled toward zero.
            for (int i = 0; i < length; ++i) {
                paddedValues[padding + i] = source[beginIndex + i];
                this.paddedWeights[padding + i] = 1f;
            }
            for (int i = 0; i < padding; ++i) {
                paddedValues[i] = 0f;
                this.paddedWeights[i] = 0f;
                paddedValues[padding + length + i] = 0f;
                this.paddedWeights[padding + length + i] = 0f;
            }

            for (int pass = 0; pass < passes; ++pass) {
                this.cumulativeSums[0] = paddedValues[0];
                for (int i = 1; i < paddedValues.Length; ++i) {
                    this.cumulativeSums[i] = this.cumulativeSums[i - 1] + paddedValues[i];
                }

                // Each sum covers i - halfLength to i + halfLength and uses prefix sums taken
                // before this loop, so writing back in place does not disturb later sums. Starting
                // at 1 + halfLength avoids reading index -1, and the skipped slots at both ends
                // lie in the zero padding.
                for (int i = (1 + halfLength); i < paddedValues.Length - halfLength; ++i) {
                    paddedValues[i] = this.cumulativeSums[i + halfLength] - this.cumulativeSums[i - halfLength - 1];
                }

                this.cumulativeSums[0] = this.paddedWeights[0];
                for (int i = 1; i < this.paddedWeights.Length; ++i) {
                    this.cumulativeSums[i] = this.cumulativeSums[i - 1] + this.paddedWeights[i];
                }
                for (int i = (1 + halfLength); i < this.paddedWeights.Length - halfLength; ++i) {
                    this.paddedWeights[i] = this.cumulativeSums[i + halfLength] - this.cumulativeSums[i - halfLength - 1];
                }
            }

            if (result == null || result.Length != length) {
                result = new float[length];
            }

            for (int i = 0; i < result.Length; ++i) {
                result[i] = paddedValues[i + padding] / this.paddedWeights[i + padding];
            }
        }
    }
}
