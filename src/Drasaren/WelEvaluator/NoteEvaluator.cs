/*
 * Decides, one audio frame at a time, which exercise events are open for evaluation. Evaluate
 * rebuilds two lists of event indices on every call: candidates whose time window contains the
 * frame, and completed events whose window ends within the look-ahead or has already passed. In
 * waitForNote mode, both lists are just the given indices. Callers then test events with the
 * IsMatch overloads or walk a list with NextCandidate or NextCompleted, which share one cursor
 * that ResetCursor sets back. Window lengths come from CalculateAutomarkEvalWindowSize, which
 * follows chains of bend events through ExerciseEvaluator.FindChordAreaEnd.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// A container and supporting methods for running logic that performs automatic marking.
    /// </summary>
    public class NoteEvaluator
    {
        // In seconds.
        public const float SingleStringEvalWeight = 0.08f;
        /// <summary>
        /// MaxEvalWindow is the longest window an unfinished bend expression can give an event.
        /// BendHoldWeight is added after a bend chain that has not been matched. ExtraSpanWeight is
        /// the window for chords and for events with no sounding string.
        /// </summary>
        public const float MaxEvalWindow = 2f;
        public const float BendHoldWeight = 0.2f;
        public const float ExtraSpanWeight = 0.2f;

        /// <summary>
        /// The indices last passed to Evaluate; IsMatch in waitForNote mode fails while this is
        /// null.
        /// </summary>
        private int[] waitForNote = null;
        /// <summary>
        /// Bounds start at -1 and -2, so the range test in IsMatch fails until Evaluate adds an
        /// event.
        /// </summary>
        private int firstMatchingToleratedIndexInChordList = -1;
        private int lastMatchingToleratedIndexInChordList  = -2;
        private int firstMatchingToleratedIndexInSingleNoteList = -1;
        private int lastMatchingToleratedIndexInSingleNoteList = -2;
        /// <summary>
        /// Event count from the last Evaluate call, used as the search limit when window sizes
        /// follow bend chains.
        /// </summary>
        private int loadedEventsCount = -1;

        // active sets
        private List<int> toleratedChordEvalEventIndices = new List<int>();
        private List<int> toleratedSingleNoteEventIndices = new List<int>();
        /// <summary>
        /// Cursor into whichever list NextCandidate or NextCompleted walks; -1 means before the
        /// first entry.
        /// </summary>
        private int atLeastToleratedChordEvalEventIndex = -1;

        public NoteEvaluator()
        {

        }

        /// <summary>
        /// A tiny positive threshold built from Mathf.Epsilon. ClampDelta uses it to treat a limit
        /// of almost zero as no limit.
        /// </summary>
        static float MN = 0.1f * Mathf.Sqrt(100.0f * Mathf.Epsilon);

        /// <summary>
        /// Resets the cursor used to walk through the tolerated event indices.
        /// </summary>
        public void ResetCursor()
        {
            atLeastToleratedChordEvalEventIndex = -1;
        }

        public List<int> GetCandidateIds()
        {
            return toleratedChordEvalEventIndices;
        }

        /// <summary>
        /// The cursor is shared with NextCompleted, so interleaving the two calls advances one
        /// position across both lists.
        /// </summary>
        public int NextCandidate()
        {
            return GetLowestIndexWithValidEval(toleratedChordEvalEventIndices);
        }

        public int NextCompleted()
        {
            return GetLowestIndexWithValidEval(toleratedSingleNoteEventIndices);
        }

        /// <summary>
        /// Advances the cursor and returns the event index stored at it, or -1 if the list is exhausted.
        /// </summary>
        int GetLowestIndexWithValidEval(List<int> list)
        {
            // With list {4, 7, 9} and the cursor at -1, successive calls return 4, 7, 9 and then
            // -1 until ResetCursor. An empty or null list returns -1 without moving the cursor.
            if (list == null || list.Count == 0)
            {
                return -1;
            }
            if (atLeastToleratedChordEvalEventIndex < list.Count - 1)
            {
                atLeastToleratedChordEvalEventIndex = atLeastToleratedChordEvalEventIndex + 1;
            }
            else
            {
                return -1;
            }
            return list[atLeastToleratedChordEvalEventIndex];
        }

        /// <summary>
        /// Checks whether the given event is among the candidates of the current evaluation step.
        /// </summary>
        public bool IsMatch(int eventIndex, EvaluationMode evaluationMode)
        {
            bool eventPasses = false;

            // In silentMode, the first and last index bounds reject quickly before the linear
            // search. In waitForNote mode those bounds are never set, so only the list is
            // searched. Any other mode never matches.
            if (evaluationMode == EvaluationMode.silentMode)
            {
                if (eventIndex >= firstMatchingToleratedIndexInChordList
                    && eventIndex <= lastMatchingToleratedIndexInChordList)
                {
                    eventPasses = DoesEventIndexMatchWindow(eventIndex, toleratedChordEvalEventIndices);
                }
            }
            else if (evaluationMode == EvaluationMode.waitForNote)
            {
                if (waitForNote != null)
                {
                    eventPasses = DoesEventIndexMatchWindow(eventIndex, toleratedChordEvalEventIndices);
                }
            }

            return eventPasses;
        }

        /// <summary>
        /// Checks whether the given event is among the events whose evaluation window is complete.
        /// </summary>
        public bool IsMatch(int eventIndex, ExerciseEvent exerciseEvent, EvaluationMode evaluationMode)
        {
            // Same test as the other overload, but against the completed list and its bounds.
            bool eventPasses = false;

            if (evaluationMode == EvaluationMode.silentMode)
            {
                if (eventIndex >= firstMatchingToleratedIndexInSingleNoteList
                    && eventIndex <= lastMatchingToleratedIndexInSingleNoteList)
                {
                    eventPasses = DoesEventIndexMatchWindow(eventIndex, toleratedSingleNoteEventIndices);
                }
            }
            else if (evaluationMode == EvaluationMode.waitForNote)
            {
                if (waitForNote != null)
                {
                    eventPasses = DoesEventIndexMatchWindow(eventIndex, toleratedSingleNoteEventIndices);
                }
            }

            return eventPasses;
        }

        bool DoesEventIndexMatchWindow(int ch, List<int> toleratedChordEvalEvents)
        {
            if (toleratedChordEvalEvents == null)
            {
                return false;
            }
            // A linear search, so each call costs up to the list length, which Evaluate caps at
            // half of maxChordMatchCount.
            for (int i = 0; i < toleratedChordEvalEvents.Count; i++)
            {
                if (toleratedChordEvalEvents[i] == ch)
                {
                    return true;
                }
            }
            return false;
        }

        public void Evaluate(float clientOffset, ExerciseEvent[] events, int exLen, 
            FrameData[] audioData, int frC,
            float timeWithOffset, int hopSize, float sampleRate,
            float lookAheadHops, 
            EvaluationMode evaluationMode,
            int[] waitForNote, int maxChordMatchCount)
        {
            // Both lists and their bounds are reset on every call, so results from an earlier
            // frame never carry over.
            toleratedChordEvalEventIndices.Clear();
            toleratedSingleNoteEventIndices.Clear();
            this.firstMatchingToleratedIndexInChordList = -1;
            this.lastMatchingToleratedIndexInChordList = -2;
            this.firstMatchingToleratedIndexInSingleNoteList = -1;
            this.lastMatchingToleratedIndexInSingleNoteList = -2;


            this.loadedEventsCount = exLen;
            this.waitForNote = waitForNote;
            // The frame timestamp is read before the mode check, so frC must index a valid frame
            // in either mode.
            float dtAtFrame = audioData[frC].timeStamp;

            if (evaluationMode == EvaluationMode.silentMode)
            {
                // Look-ahead in seconds, for example 512 / 44100 * 4 ≈ 0.046.
                float lookAheadS = hopSize / sampleRate * lookAheadHops;

                // Events are scanned in index order, and the early stop further down relies on
                // their times ascending.
                for (int chI = 0; chI < this.loadedEventsCount; chI++)
                {
                    ExerciseEvent ch = events[chI];
                    bool isPending = !ch.isResolved;
                    // Resolved events get no window; they only take part in the stop test further
                    // down.
                    float evalWindowSize = (isPending) ? CalculateAutomarkEvalWindowSize(chI, events, clientOffset) : -1.0f;

                    bool isBend = (isPending) ? ch.IsBendEvent() : false;
                    bool inWindow = false;
                    // A pending event is a candidate while the frame lies after its time minus
                    // clientOffset and before its time plus clientOffset plus its window. Non-bend
                    // events also need timeWithOffset not to have passed them. For example, time
                    // 10, offset 0.05 and window 0.08 give the span 9.95 to 10.13.
                    if (isPending && dtAtFrame > ch.time - clientOffset)
                    {
                        if (timeWithOffset <= ch.time || isBend)
                        {
                            if (dtAtFrame < ch.time + clientOffset + evalWindowSize)
                            {
                                if (firstMatchingToleratedIndexInChordList < 0)
                                {
                                    firstMatchingToleratedIndexInChordList = chI;
                                }
                                lastMatchingToleratedIndexInChordList = chI;
                                toleratedChordEvalEventIndices.Add(chI);

                                // The event also counts as completed once the frame plus
                                // look-ahead reaches the window end. With the span above and a
                                // 0.046 look-ahead, frame 10.03 is not yet complete, but frame
                                // 10.09 is.
                                if (dtAtFrame + lookAheadS >= ch.time + clientOffset + evalWindowSize)
                                {
                                    if (firstMatchingToleratedIndexInSingleNoteList < 0)
                                    {
                                        firstMatchingToleratedIndexInSingleNoteList = chI;
                                    }
                                    lastMatchingToleratedIndexInSingleNoteList = chI;
                                    toleratedSingleNoteEventIndices.Add(chI);
                                }

                                inWindow = true;
                            }
                        }
                    }

                    // This handles every event that is neither in its window nor a passed pending
                    // non-bend. A pending one the frame has passed goes into both lists, while any
                    // event still ahead of the frame ends the scan.
                    if (!inWindow && !(isPending && timeWithOffset > ch.time && !isBend))
                    {
                        if (isPending && dtAtFrame > ch.time)
                        {
                            if (firstMatchingToleratedIndexInChordList < 0)
                            {
                                firstMatchingToleratedIndexInChordList = chI;
                            }
                            lastMatchingToleratedIndexInChordList = chI;
                            toleratedChordEvalEventIndices.Add(chI);

                            if (firstMatchingToleratedIndexInSingleNoteList < 0)
                            {
                                firstMatchingToleratedIndexInSingleNoteList = chI;
                            }
                            lastMatchingToleratedIndexInSingleNoteList = chI;
                            toleratedSingleNoteEventIndices.Add(chI);
                        }
                        else if (dtAtFrame < ch.time)
                        {
                            break;
                        }
                    }

                    // The scan stops when either list reaches half of maxChordMatchCount; for
                    // example, 20 allows 10 entries.
                    int maxPossMatchCnt = maxChordMatchCount / 2;
                    if (toleratedChordEvalEventIndices.Count >= maxPossMatchCnt
                    || toleratedSingleNoteEventIndices.Count >= maxPossMatchCnt)
                    {
                        break;
                    }
                }
            }
            else if (evaluationMode == EvaluationMode.waitForNote)
            {
                // Without indices, both lists stay empty.
                if (this.waitForNote == null)
                {
                    return;
                }
                // Each given index is added to both lists unchanged, with no time test; the size
                // cap is checked on the candidate list only.
                for (int i = 0; i < this.waitForNote.Length; i++)
                {
                    int wIdx = this.waitForNote[i];
                    toleratedChordEvalEventIndices.Add(wIdx);
                    toleratedSingleNoteEventIndices.Add(wIdx);

                    int maxPossMatchCnt = maxChordMatchCount / 2;
                    if (toleratedChordEvalEventIndices.Count >= maxPossMatchCnt)
                    {
                        Debug.LogError("The list of events to evaluate is too long.");
                        break;
                    }
                }
            }
            else
            {
                Debug.LogError("Unknown evaluation mode.");
            }
        }

        float CalculateAutomarkEvalWindowSize(int chordIndex, ExerciseEvent[] events, float clientOffset)
        {
            ExerciseEvent ch = events[chordIndex];
            // A bend or release event extends its window to the end of the next bend's window
            // found by FindChordAreaEnd, recursing along the chain; with no next bend, the window
            // is the event's own duration. For example, an event at 5.0 with a next bend at 5.5
            // whose window is 0.4 spans 0.9, or 1.1 with BendHoldWeight when not yet matched.
            if (ch.IsBendEvent())
            {
                bool hasBeenMatched;
                bool appliesNextBend;
                int nextBendIndex = ExerciseEvaluator.FindChordAreaEnd(out hasBeenMatched, out appliesNextBend, chordIndex, events, this.loadedEventsCount);
                if (nextBendIndex == -1)
                {
                    return ch.duration;
                }
                else
                {
                    float ws = events[nextBendIndex].time + CalculateAutomarkEvalWindowSize(nextBendIndex, events, clientOffset) - ch.time;
                    if (hasBeenMatched)
                    {
                        return ws;
                    }
                    return ws + BendHoldWeight;
                }
            }
            else
            {
                // Get max alternative bend time:
                bool hasAlternatives = false;
                // Any expression not yet marked complete switches the event to the
                // alternative-bend window.
                Expression[] alternativeBendExpressions = ch.expressions;
                if (alternativeBendExpressions != null)
                {
                    for (int sI = 0; sI < alternativeBendExpressions.Length; sI++)
                    {
                        if (alternativeBendExpressions[sI] != null && !alternativeBendExpressions[sI].isComplete)
                        {
                            hasAlternatives = true;
                            break;
                        }
                    }
                }
                // With nothing pending, one sounding string gets SingleStringEvalWeight, and
                // chords or percussive events get ExtraSpanWeight.
                int stVInC = ch.activeStringCount;
                if (!hasAlternatives)
                {
                    if (stVInC == 1)
                    {
                        return SingleStringEvalWeight;
                    }
                    else if (stVInC > 1)
                    {
                        return ExtraSpanWeight;
                    }
                    else if (stVInC == 0)
                    {
                        return ExtraSpanWeight;
                    }
                    else
                    {
                        Debug.LogError("Illegal activeStringCount " + stVInC);
                        return 0f;
                    }
                }
                else
                {
                    // Any bend expression sets the window to MaxEvalWindow, which is then cut to
                    // duration plus clientOffset; duration 1.5 and offset 0.05 give 1.55. Non-bend
                    // expressions only log an error and add nothing, so with no bend the result is
                    // 0 unless duration plus offset is below 0.
                    float maxATms = 0f;
                    for (int altI = 0; altI < alternativeBendExpressions.Length; altI++)
                    {
                        if (alternativeBendExpressions[altI] != null)
                        {
                            if (alternativeBendExpressions[altI].IsBend())
                            {
                                maxATms = maxATms < MaxEvalWindow ? MaxEvalWindow : maxATms;
                            }
                            else
                            {
                                Debug.LogError("Eval window size for non-bend expressions needs to be defined here.");
                            }
                        }
                    }

                    float durationWithOffset = ch.duration + clientOffset;
                    return maxATms > durationWithOffset ? durationWithOffset : maxATms;
                }
            }
        }

        /// <summary>
        /// Limits the window to half the distance to the previous event.
        /// </summary>
        /// <param name="t">Normal or bend evaluation window in seconds.</param>
        /// <param name="events">Events of the piece, sorted by time ascending.</param>
        /// <param name="chordIndex">Index of the event within the events.</param>
        public static float ClampDelta(float t, ExerciseEvent[] events, int chordIndex)
        {
            // Events at 1.0 and 1.3 with t = 0.2 give a limit of 0.15, which is returned. The
            // first event keeps t, and so does a limit of almost zero, as when two events share a
            // time.
            float limit = chordIndex == 0 ? t : 0.5f * (events[chordIndex].time - events[chordIndex - 1].time);
            float ret = (t < limit || Mathf.Abs(limit) < MN) ? t : limit;
            return ret;
        }

        /// <summary>
        /// Limits the window to half the distance to the next event.
        /// </summary>
        /// <param name="t">Normal or bend evaluation window in seconds.</param>
        /// <param name="events">Events of the piece, sorted by time ascending.</param>
        /// <param name="chordIndex">Index of the event within the events.</param>
        public static float ClampDelta(float t, ExerciseEvent[] events, int chordIndex, int numberOfChordsOfPiece)
        {
            // The last event keeps t; every other event follows the same rule as the other
            // overload, using the gap to the next event.
            float limit = (chordIndex == numberOfChordsOfPiece - 1) ? t : 0.5f * (events[chordIndex + 1].time - events[chordIndex].time);
            float ret = (t < limit || Mathf.Abs(limit) < MN) ? t : limit;
            return ret;
        }
    }
}
