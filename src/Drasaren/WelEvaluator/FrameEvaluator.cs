/*
 * Finds, in a ring buffer of analysis frames, the frame that best matches an expected exercise
 * event and reads one chosen property from it. TryEvaluateFrame picks a search window from the
 * evaluation mode and then calls FindPeakFrameInInterval. That method uses FindFrameBeforeTime to
 * walk backwards to the start of the window, then scans forward for the highest value of the
 * selected FrameDataProperty. Indices wrap modulo frames.Length, and every walk halts at
 * stopFrame, so stopFrame is the limit no search crosses. GetFrameValue reads one frame's value
 * for the same property choices.
 */
namespace Drasaren.WelEvaluator {

    using UnityEngine;

    public static class FrameEvaluator {

        /// <summary>
        /// Returns the delayed flag and writes the chosen frame, its property value and the forward
        /// shift to the local peak. On an unknown mode or event type it logs, returns false and
        /// leaves frameIndex at -1, which callers must not use as an index.
        /// </summary>
        public static bool TryEvaluateFrame(out int frameIndex, out float frameValue, int eventIndex, ExerciseEventType eventType, EvaluationMode mode, float timeTolerance, int writeFrame, int stopFrame, int eventCount, ExerciseEvent[] events, FrameData[] frames, int interOnsetFrames, int maxShiftFrames, out int shiftFrames, float lookbackTime, FrameDataProperty property, int propertyIndex = -1, float propertyParameter = -1f) {
            frameIndex = -1;
            frameValue = -1f;
            shiftFrames = 0;
            bool delayed = false;

            if (mode != EvaluationMode.free && mode != EvaluationMode.waitForNote) {
                UnityEngine.Debug.LogError("Unknown evaluation mode");
                return delayed;
            }

            if (eventType != ExerciseEventType.punch && eventType != ExerciseEventType.sal && eventType != ExerciseEventType.sal_offset && eventType != ExerciseEventType.note) {
                UnityEngine.Debug.LogError("Unknown ExerciseEventType.");
                return delayed;
            }

            // The two ClampDelta overloads give separate early and late widths, so each window is
            // [centre - earlyTolerance, centre + lateTolerance].
            float earlyTolerance = NoteEvaluator.ClampDelta(timeTolerance, events, eventIndex);
            float lateTolerance = NoteEvaluator.ClampDelta(timeTolerance, events, eventIndex, eventCount);

            // Free mode centres the window on the event's scheduled time and takes the highest
            // property value there; delayed stays false.
            if (mode == EvaluationMode.free) {
                frameValue = FindPeakFrameInInterval(out frameIndex, writeFrame, stopFrame, events[eventIndex].time - earlyTolerance, events[eventIndex].time + lateTolerance, frames, property, propertyIndex, propertyParameter);
            }
            else if (mode == EvaluationMode.waitForNote && eventType != ExerciseEventType.sal) {
                // Steps back maxShiftFrames from writeFrame, adding frames.Length before the
                // modulo so a negative difference wraps: with 100 frames, writeFrame 3 and
                // maxShiftFrames 5 gives (3 - 5 + 100) % 100 = 98.
                int startFrame = (writeFrame - maxShiftFrames + frames.Length) % frames.Length;
                // Walks further back to the earliest frame whose timestamp is within lookbackTime
                // of the start frame; that frame becomes the reference onset.
                frameIndex = FindFrameBeforeTime(startFrame, stopFrame, frames[startFrame].timeStamp - lookbackTime, frames);
                frameValue = GetFrameValue(frames[frameIndex], property, propertyIndex, propertyParameter);

                int peakFrame;
                // Searches the tolerance window around the reference frame's own timestamp for a
                // stronger value.
                float peakValue = FindPeakFrameInInterval(out peakFrame, frameIndex, stopFrame, frames[frameIndex].timeStamp - earlyTolerance, frames[frameIndex].timeStamp + lateTolerance, frames, property, propertyIndex, propertyParameter);
                // Forward ring distance from the reference frame to the peak. The modulo keeps it
                // in 0..frames.Length-1, so a peak that lies before the reference frame shows up
                // as a large shift rather than a negative one, and it then fails the
                // maxShiftFrames test.
                shiftFrames = (peakFrame - frameIndex + frames.Length) % frames.Length;
                // if local peak around ch1Onset plays a significantly smaller peak, shift to follow peak
                if (frameValue < peakValue - NumericLimits.MinimumEpsilon && shiftFrames >= 0 && shiftFrames <= maxShiftFrames) {
                    frameIndex = peakFrame;
                    frameValue = peakValue;
                }

                // Delayed is true in two cases: a stronger peak exists but lies beyond
                // maxShiftFrames (after an adopted shift the two values are equal, so this test
                // fails), or a nonzero interOnsetFrames is below
                // ExerciseEvaluator.waitModeMinInterOnsetIntervalFrames. The mode test is always
                // true inside this branch.
                delayed = frameValue < peakValue - NumericLimits.MinimumEpsilon || (mode == EvaluationMode.waitForNote && interOnsetFrames != 0 && interOnsetFrames < ExerciseEvaluator.waitModeMinInterOnsetIntervalFrames);
            }
            else if (mode == EvaluationMode.waitForNote && eventType == ExerciseEventType.sal) { // start looking in recent past
                int lastFrame = (writeFrame - 1 + frames.Length) % frames.Length;
                // For sal events the centre sits max(timeTolerance, lookbackTime) before the
                // newest written frame. The window is plus or minus timeTolerance, not the clamped
                // widths, and delayed stays false.
                float searchCenter = frames[lastFrame].timeStamp - Mathf.Max(timeTolerance, lookbackTime);
                frameValue = FindPeakFrameInInterval(out frameIndex, writeFrame, stopFrame, searchCenter - timeTolerance, searchCenter + timeTolerance, frames, property, propertyIndex, propertyParameter);
            }

            return delayed;
        }

        /// <summary>
        /// Reads one frame's value for the property. Indexed properties use propertyIndex, and
        /// propertyParameter is never read here. diffSals or an unknown property logs an error and
        /// yields 0.
        /// </summary>
        public static float GetFrameValue(FrameData frame, FrameDataProperty property, int propertyIndex = -1, float propertyParameter = -1f) {
            if (property == FrameDataProperty.nDiffSals) {
                return frame.nDiffSals[propertyIndex];
            } else if (property == FrameDataProperty.chordPunches) {
                return frame.chordPunches[propertyIndex];
            } else if (property == FrameDataProperty.onsetStrength) {
                return frame.onsetStrength;
            } else if (property == FrameDataProperty.diffSals) {
                UnityEngine.Debug.LogError("GetFrameDataProperty functionality to be defined for .diffSals field.");
                return 0f;
            } else if (property == FrameDataProperty.maxDiffSal) {
                return frame.maxDiffSal;
            } else {
                UnityEngine.Debug.LogError("GetFrameDataProperty unknown FrameDataProperty.");
                return 0f;
            }
        }

        /// <summary>
        /// Walks backwards from startFrame while timestamps are at or after time and returns the
        /// earliest such frame, which is the first frame of a window starting at time. It stops at
        /// stopFrame without taking it, unless stopFrame is startFrame, and stops at a negative
        /// timestamp. If startFrame already lies before time, it returns startFrame. Example:
        /// timestamps 0.80, 0.90 and 1.00 at frames 0, 1 and 2, with startFrame 2 and time 0.85,
        /// give frame 1.
        /// </summary>
        public static int FindFrameBeforeTime(int startFrame, int stopFrame, float time, FrameData[] frames) {
            int current = startFrame;
            int found = startFrame;
            while (frames[current].timeStamp >= time && current != stopFrame && frames[current].timeStamp >= 0) {
                found = current;
                --current;
                // Wraps from index 0 to the last slot so the walk follows the ring backwards.
                if (current == -1) {
                    current = frames.Length - 1;
                }
            }

            return found;
        }

        /// <summary>
        /// Finds the window's first frame with FindFrameBeforeTime, then scans forward until a
        /// timestamp passes endTime or stopFrame is reached. It returns the largest value and puts
        /// its frame in peakFrame. The first frame's value seeds the maximum even if its timestamp
        /// already exceeds endTime, and the strict comparison keeps the earliest frame on ties. An
        /// unsupported property logs and returns -1, with peakFrame at the first frame.
        /// </summary>
        public static float FindPeakFrameInInterval(out int peakFrame, int startFrame, int stopFrame, float startTime, float endTime, FrameData[] frames, FrameDataProperty property, int propertyIndex = -1, float propertyParameter = -1f) {

            int frame = FindFrameBeforeTime(startFrame, stopFrame, startTime, frames);
            peakFrame = frame;
            float maxValue = -1f;
            if (property == FrameDataProperty.nDiffSals) {
                maxValue = frames[frame].nDiffSals[propertyIndex];
                while (frames[frame].timeStamp <= endTime && frame != stopFrame) {
                    float value = frames[frame].nDiffSals[propertyIndex];
                    // A candidate counts only when its share of the frame's maxDiffSal reaches
                    // propertyParameter; for example, value 0.3 with maxDiffSal 0.6 gives ratio
                    // 0.5, which passes a parameter of 0.5. The seed value from the first frame
                    // skips this test.
                    float ratio = frames[frame].nDiffSals[propertyIndex] / frames[frame].maxDiffSal;
                    if (maxValue < value && ratio >= propertyParameter) {
                        maxValue = value;
                        peakFrame = frame;
                    }
                    ++frame;
                    if (frame == frames.Length) {
                        frame = 0;
                    }
                }
            }
            else if (property == FrameDataProperty.chordPunches) {
                maxValue = frames[frame].chordPunches[propertyIndex];
                while (frames[frame].timeStamp <= endTime && frame != stopFrame) {
                    if (maxValue < frames[frame].chordPunches[propertyIndex]) {
                        maxValue = frames[frame].chordPunches[propertyIndex];
                        peakFrame = frame;
                    }
                    ++frame;
                    if (frame == frames.Length) {
                        frame = 0;
                    }
                }
            }
            else if (property == FrameDataProperty.onsetStrength) {
                maxValue = frames[frame].onsetStrength;
                while (frames[frame].timeStamp <= endTime && frame != stopFrame) {
                    if (maxValue < frames[frame].onsetStrength) {
                        maxValue = frames[frame].onsetStrength;
                        peakFrame = frame;
                    }
                    ++frame;
                    if (frame == frames.Length) {
                        frame = 0;
                    }
                }
            }
            else if (property == FrameDataProperty.maxDiffSal) {
                maxValue = frames[frame].maxDiffSal;
                while (frames[frame].timeStamp <= endTime && frame != stopFrame) {
                    if (maxValue < frames[frame].maxDiffSal) {
                        maxValue = frames[frame].maxDiffSal;
                        peakFrame = frame;
                    }
                    ++frame;
                    if (frame == frames.Length) {
                        frame = 0;
                    }
                }
            }
            else if (property == FrameDataProperty.diffSals) {
                // Here the optional arguments name an inclusive bin range: propertyIndex is the
                // first bin and propertyParameter, truncated to int, is the last. Each frame
                // contributes its largest bin in that range.
                int firstBin = propertyIndex;
                int lastBin = (int)propertyParameter;
                maxValue = frames[frame].diffSals[firstBin];
                while (frames[frame].timeStamp <= endTime && frame != stopFrame) {
                    float[] bins = frames[frame].diffSals;
                    float binMax = bins[firstBin];
                    for (int bin = firstBin + 1; bin <= lastBin; ++bin) {
                        if (binMax < bins[bin]) {
                            binMax = bins[bin];
                        }
                    }
                    if (maxValue < binMax) {
                        maxValue = binMax;
                        peakFrame = frame;
                    }
                    ++frame;
                    if (frame == frames.Length) {
                        frame = 0;
                    }
                }
            }
            else {
                UnityEngine.Debug.LogError("Implement findFrameWithMaximumValueWithinTimeInterval for FrameDataProperty " + property + " here.");
            }
            return maxValue;
        }
    }
}
