/*
 * Scores one chord event by averaging, over a short window after the detected strum, per-string
 * salience rows that PopulateChordRows stored in each FrameData, and feeding them through weight
 * tables. PopulateChordRows runs per frame during preprocessing: it claims a chip slot per chord
 * key, writes normalized salience for the played notes, negative salience for five alternative
 * fingerings and a strum-onset ("punch") curve. EvaluateChordEvent later finds that slot by
 * chordKey, builds positive and mute scores per string, and combines them with ComputeChordScore.
 * It then gates the result with thresholds and strum strength, writes it into the ExerciseEvent,
 * and propagates holdScore through EvaluateNegativeSignals. Frame indices wrap around the end of
 * frd, and all scratch arrays are instance fields reused on every call.
 */
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Evaluates chord events in the score
    /// </summary>
    public class ChordEvaluator
    {
        /// <summary>
        /// Number of chord slots per frame in chordPointsChips and chordPunches; EvaluateChordEvent
        /// searches with the literal 22, so the two must stay equal.
        /// </summary>
        public const int ChipSlotCount = 22;
        private const float PunchWindow = 0.05f;

        /// <summary>
        /// When true, fingerings come from ChordFingering.FindFretPositions even for chords that
        /// have a table row in BendTables.KnownFingerings.
        /// </summary>
        private bool alwaysComputeFingering;
        /// <summary>
        /// Positive salience weight is chordPowNormalizer + chordPowStretcher * table value; no
        /// other weight is transformed this way.
        /// </summary>
        private float chordPowNormalizer;
        private float chordPowStretcher;
        private int stringCount;
        /// <summary>
        /// While set, GetChordThresholds replaces the punch threshold with overrideValue; stays set
        /// until ClearOverride.
        /// </summary>
        private bool hasOverride;
        private float overrideValue;
        /// <summary>
        /// When true, the acceptance test in EvaluateChordEvent skips the strum-frame and
        /// punch-threshold checks; onset, score and crosstalk checks still apply.
        /// </summary>
        private bool force;
        /// <summary>
        /// Seconds back from the current event within which earlier events with the same chordKey
        /// may lend a higher per-string score.
        /// </summary>
        private float sameChordWindow = 0.5f;

        /// <summary>
        /// MIDI note per string from FretsToMidi, -1 where the string is not played.
        /// </summary>
        private int[] midiNotes = new int[ExerciseEvaluator.StringCount];
        /// <summary>
        /// Five alternative fingerings, stored at index string + stringCount * fingering; -1 marks
        /// a string unused in that fingering.
        /// </summary>
        private sbyte[] fingeringFrets = new sbyte[ExerciseEvaluator.StringCount * 5];
        /// <summary>
        /// Same layout as fingeringFrets, filled by ChordFingering when no table fingering is used.
        /// </summary>
        private sbyte[] computedFrets = new sbyte[ExerciseEvaluator.StringCount * 5];
        /// <summary>
        /// Per-string positive score on a 0–100 scale; copied into the event's bendScores.
        /// </summary>
        private float[] stringScores = new float[ExerciseEvaluator.StringCount];
        /// <summary>
        /// Per-string negative score after shaping by scoring type.
        /// </summary>
        private float[] negativeScores = new float[ExerciseEvaluator.StringCount];
        /// <summary>
        /// Per-string positive score after borrowing from earlier same-chord events; this is what
        /// ComputeChordScore weights.
        /// </summary>
        private float[] finalStringScores = new float[ExerciseEvaluator.StringCount];
        /// <summary>
        /// Per-string mute score, kept in [-100, 0] or tanh range depending on scoring type; for
        /// type 3 it holds a per-slot minimum.
        /// </summary>
        private float[] muteScores = new float[ExerciseEvaluator.StringCount];
        private float[] stringWeights = new float[ExerciseEvaluator.StringCount];
        private float[] muteWeights = new float[ExerciseEvaluator.StringCount];
        /// <summary>
        /// For the current string, sum over the window of negative salience for each of the five
        /// fingerings.
        /// </summary>
        private float[] negSalSums = new float[5];
        /// <summary>
        /// Filled by ChordFingering.ComputeFretDegrees; each entry is used as an index into
        /// muteScores, so it must lie below stringCount.
        /// </summary>
        private int[] degreeIndices = new int[ExerciseEvaluator.StringCount * 5];
        /// <summary>
        /// Per-note salience sums for IsOtherChordDominant; frames' noteSals must hold at most 120
        /// entries.
        /// </summary>
        private float[] noteSalSums = new float[120];
        private float[] maxStringScores = new float[ExerciseEvaluator.StringCount];
        /// <summary>
        /// IsOtherChordDominant reports dominance when ComputeBendScore reaches this value.
        /// </summary>
        private float dominanceThreshold = 0.5f;
        /// <summary>
        /// Scratch flags for the twelve pitch classes, shared by MarkPitchClasses and
        /// AllPitchClassesCovered.
        /// </summary>
        private bool[] pitchClassUsed = new bool[12];

        public ChordEvaluator(float chordPowNormalizer, float chordPowStretcher)
        {
            this.chordPowNormalizer = chordPowNormalizer;
            this.chordPowStretcher = chordPowStretcher;
            // Every scratch array is sized from the same constant, so stringCount always matches
            // their lengths.
            this.stringCount = ExerciseEvaluator.StringCount;
        }

        public void SetOverride(float value)
        {
            this.overrideValue = value;
            this.hasOverride = true;
        }

        public void ClearOverride()
        {
            this.hasOverride = false;
        }

        public void SetForce(bool value)
        {
            // Affects every following EvaluateChordEvent call until changed.
            this.force = value;
        }

        /// <summary>
        /// This method evaluates the performance of a chord event.
        /// </summary>
        /// @param eventIndex Index of the event in the event list
        /// @param frameIndex Index of the event in the @FrameData list
        /// @param endFrameIndex End index of the event in the @FrameData list
        /// @param eventList A list with all events
        /// @param frd Peak sal data for all frames
        /// @param openStringNotes All open string notes
        public void EvaluateChordEvent(int eventIndex, int frameIndex, int endFrameIndex, EvaluationMode mode, EvaluatedInstrument instrument, ExerciseEvent[] eventList, int eventCount, float strumTolerance, FrameData[] frd, float[] noteWeights, sbyte[] openStringNotes, int noteOffset, int rangeStart, int rangeEnd, ref int pendingIndex, int scanSize, NoteScoreCalculator noteScorer)
        {

            ExerciseEvent stcCurEv = eventList[eventIndex];

            // An eventId of -1 means the event has no chord chip: the dominance check and the
            // negative-signal pass are skipped, and in chordTransitionOnly mode strings may borrow
            // earlier scores.
            bool chordChipMissing = stcCurEv.eventId == -1 ? true : false;

            // Cleared first, so any event field this method does not write keeps what
            // ResetEvaluation leaves.
            stcCurEv.ResetEvaluation();

            // midiNotes feeds the piano string lookup and the dominance check below.
            this.FretsToMidi(stcCurEv.frets, openStringNotes, midiNotes);

            //select row index for chord chips
            string chipName = stcCurEv.chordKey;
            int idx_chord = 0;
            // Linear search, with ordinal comparison, for the slot PopulateChordRows stored under
            // this chordKey in the frame at frameIndex; the same slot index is then read across
            // all window frames.
            for (; idx_chord != 22 && !frd[frameIndex].chordPointsChips[idx_chord].Equals(chipName, System.StringComparison.Ordinal); idx_chord++)
            {
            }
            if (idx_chord == 22)
            {
                Debug.LogWarning("Error (evaluateChordEvent): did not find chordChip!");
                // Scoring then continues with whatever row 21 holds.
                idx_chord = 21;   /* last row, since it is empty */
            }

            //chord transition
            int chordIndex = stcCurEv.chordRank;
            // Never changes here, so every weight table is read from its first row.
            int tableRow = 0;
            // A negative rank has no table fingering, so ChordFingering supplies the five
            // fingerings into computedFrets.
            if (chordIndex < 0 || alwaysComputeFingering)
            {
                int fingeringCount;
                ChordType rootType, familyType;
                ChordFingering.FindFretPositions(stcCurEv.frets, openStringNotes, 5, ref computedFrets, out fingeringCount, out rootType, out familyType);
            }

            // GetStringWeights overwrites this for every string, but its index does not depend on
            // the string, so each string yields the same bias.
            float bias = 0.0f;

            for (int s = 0; s != this.stringCount; s++)
            {
                for (int f = 0; f < 5; f++)
                {
                    if (chordIndex < 0 || alwaysComputeFingering)
                    {
                        // A negative chordRank means the chord has no row in
                        // BendTables.KnownFingerings, so fingerings computed by ChordFingering are
                        // used instead.
                        fingeringFrets[s + this.stringCount * f] = computedFrets[s + this.stringCount * f];
                    }
                    else
                    {
                        // Table entries are absolute notes; subtracting the open-string note and
                        // adding ExerciseEvaluator.StandardTuning gives a fret, and any negative result
                        // becomes -1 (unused).
                        fingeringFrets[s + this.stringCount * f] = (sbyte)(BendTables.KnownFingerings[s + f * this.stringCount + 5 * this.stringCount * chordIndex] - openStringNotes[s] + ExerciseEvaluator.StandardTuning[s]);
                        // Any result below zero is forced to -1, for example a raw -3 becomes -1,
                        // so later code only needs to test for -1.
                        if (fingeringFrets[s + this.stringCount * f] < 0)
                        {
                            fingeringFrets[s + this.stringCount * f] = -1;
                        }
                    }
                }
            }

            int strumFrame;
            float strumValue;
            int strumOffset;
            // Finds the strum frame and its strength on the chordPunches curve of slot idx_chord;
            // a true return fails the acceptance test unless force is set, and strumOffset 0 later
            // clears pendingIndex.
            bool frameFlag = FrameEvaluator.TryEvaluateFrame(out strumFrame, out strumValue, eventIndex, ExerciseEventType.chord, mode, strumTolerance, frameIndex, endFrameIndex,
                                       eventCount, eventList, frd, pendingIndex, scanSize, out strumOffset, 0.2f, FrameDataProperty.chordPunches, idx_chord, -1f);

            // Scoring type picks the shaping: 0, 1 and 4 clamp, 2 uses tanh, 3 keeps per-fingering
            // mute minima; ranks outside both tables keep type 0.
            int scoringType = 0;
            if (chordIndex >= 0 && chordIndex < BendTables.ChordScoringTypes.Length)
            {
                scoringType = BendTables.ChordScoringTypes[chordIndex];
            }
            if (chordIndex < 0 && -chordIndex < BendTables.DerivedChordScoringTypes.Length)
            {
                // A negative rank indexes the derived table by its magnitude, so rank -4 reads
                // entry 4.
                scoringType = BendTables.DerivedChordScoringTypes[-chordIndex];
            }
            if (scoringType == 3)
            {
                // For type 3 mute scores start at 0 and are only lowered, by the minimum over
                // fingerings computed per string below.
                ChordFingering.ComputeFretDegrees((int)stcCurEv.pitchClass, fingeringFrets, openStringNotes, ref degreeIndices);
                for (int s = 0; s < this.stringCount; s++)
                {
                    this.muteScores[s] = 0.0f;
                }
            }

            // These three averages are accumulated only while scoring string 0 and then reused for
            // all later strings.
            float meanSalRatio = 0.0f;
            float crosstalkRatio = 0.0f;
            float crosstalkLevel = 0.0f;
            sbyte stringBit = 1;
            // Bit i marks string i as played but scoring below 70; only strings 0–6 are added,
            // which keeps the mask within the seven positive bits of an sbyte.
            sbyte quietStringMask = 0;
            for (int stringIdx = 0; stringIdx < this.stringCount; stringIdx++)
            {
                int tableString = stringIdx;
                if (instrument == EvaluatedInstrument.piano)
                {
                    // For piano the weights come from the string nearest to the note rather than
                    // the string index itself.
                    tableString = ExerciseEvaluator.FindNearestString((sbyte)midiNotes[stringIdx]);
                }
                float posSalWeight, posMeanWeight, posBias, posNegWeight, negSalWeight, negMeanWeight, negBias, negNegWeight;

                this.GetStringWeights(tableRow, chordIndex, tableString, out this.stringWeights[stringIdx], out this.muteWeights[stringIdx], out bias,
                                      out posSalWeight, out posMeanWeight, out posBias, out posNegWeight,
                                      out negSalWeight, out negMeanWeight, out negBias, out negNegWeight);

                // Stays 0 for unplayed strings, because only strings with a fret add salience
                // below.
                float stringSal = 0.0f;
                for (int k = 0; k < 5; k++)
                {
                    this.negSalSums[k] = 0.0f;
                }

                int frameCount = 0;
                int stcIndex = strumFrame;
                // average over a window after the strum starts
                while (frd[stcIndex].timeStamp <= frd[strumFrame].timeStamp + 0.2f && stcIndex != endFrameIndex)
                {
                    // Ratio of mean to peak salience in this frame; averaged to form meanSalRatio.
                    float momAvg = frd[stcIndex].meanSal / frd[stcIndex].maxSal;
                    if (stringIdx == 0)
                    {
                        meanSalRatio += momAvg;
                        // The epsilon keeps the ratio finite when total microphone RMS is zero.
                        crosstalkRatio += frd[stcIndex].rmsMicMinusCrosstalk / (frd[stcIndex].rmsMicTotal + NumericLimits.MinimumEpsilon);
                        crosstalkLevel += frd[stcIndex].rmsMicMinusCrosstalk;
                    }

                    if (stcCurEv.frets[stringIdx] != -1)
                    {
                        stringSal += frd[stcIndex].chordStringSals[stringIdx + this.stringCount * idx_chord];
                    }

                    for (int k = 0; k < 5; k++)
                    {
                        this.negSalSums[k] += frd[stcIndex].chordStringNegSals[k][stringIdx + this.stringCount * idx_chord];
                    }
                    frameCount++;

                    // increment
                    stcIndex++;
                    // check if we are at end of arrays
                    if (stcIndex == frd.Length)
                    {
                        stcIndex = 0;
                    }
                }

                // Sums become means; frameCount counts every frame visited in the window.
                stringSal /= frameCount;
                if (stringIdx == 0)
                {
                    meanSalRatio /= frameCount;
                    crosstalkRatio /= frameCount;
                    crosstalkLevel /= frameCount;
                }

                // Takes the fingering with the largest summed negative salience, then turns that
                // sum into a mean.
                float maxNegSal = 0.0f;
                for (int k = 0; k < 5; k++)
                {
                    if (maxNegSal < this.negSalSums[k])
                    {
                        maxNegSal = this.negSalSums[k];
                    }
                }
                maxNegSal /= frameCount;

                // Linear model for evidence that the string is wrong or muted.
                float negScore = negSalWeight * stringSal + negMeanWeight * meanSalRatio + negBias + negNegWeight * maxNegSal;
                // Types 0, 1 and 4 clamp to [-100, 0]; for example -130 becomes -100 and 5 becomes
                // 0.
                if (scoringType <= 1 || scoringType == 4)
                {
                    if (negScore < -100f)
                    {
                        negScore = -100f;
                    }
                    if (negScore > 0f)
                    {
                        negScore = 0f;
                    }
                    this.muteScores[stringIdx] = negScore;
                }
                else if (scoringType == 2)
                {
                    // (e^(2x)-1)/(e^(2x)+1) is tanh(x); muteScores keeps the tanh value, while
                    // negScore becomes 100 times it when negative, e.g. x = -0.5 gives about
                    // -46.2, and 0 otherwise.
                    negScore = UnityEngine.Mathf.Exp(2f * negScore);
                    negScore = (negScore - 1f) / (negScore + 1f);
                    this.muteScores[stringIdx] = negScore;
                    negScore = negScore < 0f ? 100f * negScore : 0f;
                }
                else if (scoringType == 3)
                {
                    // Type 3 drops the neg term from the base, adds each fingering's own mean
                    // negative salience, and keeps the lowest value per target slot; negScore
                    // itself stays the unclamped linear value.
                    float baseScore = negSalWeight * stringSal + negMeanWeight * meanSalRatio + negBias;
                    for (int k = 0; k < 5; k++)
                    {
                        int fretIdx = stringIdx + this.stringCount * k;
                        if (fingeringFrets[fretIdx] != -1)
                        {
                            float nonMuteDiff = baseScore + negNegWeight * this.negSalSums[k] / frameCount;
                            if (this.muteScores[this.degreeIndices[fretIdx]] > nonMuteDiff)
                            {
                                this.muteScores[this.degreeIndices[fretIdx]] = nonMuteDiff;
                            }
                        }
                    }
                }

                this.negativeScores[stringIdx] = negScore;

                float negInput = negScore;
                // For every type above 0 the positive model sees the raw max negative salience
                // instead of the shaped negative score.
                if (scoringType > 0)
                {
                    negInput = maxNegSal;
                }

                float posScore = posSalWeight * stringSal + posMeanWeight * meanSalRatio + posBias + posNegWeight * negInput;

                if (scoringType == 2)
                {
                    // tanh in (-1, 1) is mapped so -1 gives 0, 0 gives 70 and 1 gives 100; for
                    // example tanh 0.5 gives 85.
                    posScore = UnityEngine.Mathf.Exp(2f * posScore);
                    posScore = (posScore - 1f) / (posScore + 1f);
                    this.stringScores[stringIdx] = posScore < 0f ? 70f * (1f + posScore) : 70f + 30f * posScore;
                }
                else
                {
                    // Other types clamp the linear score to [0, 100].
                    if (posScore < 0f)
                    {
                        posScore = 0f;
                    }

                    if (posScore > 100f)
                    {
                        posScore = 100f;
                    }
                    this.stringScores[stringIdx] = posScore;
                }

                if (this.stringScores[stringIdx] < 70f && stcCurEv.frets[stringIdx] != -1 && stringIdx < 7)
                {
                    quietStringMask += stringBit;
                }
                stringBit *= 2;

                // For type 2 this stores the tanh value, while stringScores holds the 0–100
                // mapping.
                stcCurEv.pitchScores[stringIdx] = posScore;

                if (chordChipMissing && mode == EvaluationMode.chordTransitionOnly)
                {
                    // Walks back over consecutive earlier events with the same chordKey whose time
                    // lies within sameChordWindow, stopping at the first that differs or is too
                    // old.
                    for (int prev = eventIndex - 1; prev >= 0 && (eventList[prev].chordKey.Equals(stcCurEv.chordKey, System.StringComparison.Ordinal) && eventList[prev].time > stcCurEv.time - sameChordWindow); prev--)
                    {
                        ExerciseEvent prevStrTiming = eventList[prev];
                        // Borrows only from an earlier event with positive bendScore, and only
                        // when this string's negative score is above -70.
                        if (prevStrTiming.pitchScores[stringIdx] > posScore && prevStrTiming.bendScore > 0f && negScore > -70f)
                        {
                            posScore = prevStrTiming.pitchScores[stringIdx];
                        }
                    }
                }

                this.finalStringScores[stringIdx] = posScore;
            }

            // Uses finalStringScores, so borrowed scores count here, while bendScores below keep
            // the unborrowed values.
            float chordScore = this.ComputeChordScore(scoringType, this.finalStringScores, this.stringWeights, bias, this.muteScores, this.muteWeights);

            float scoreThreshold, punchThreshold, crosstalkThreshold;
            this.GetChordThresholds(out scoreThreshold, out punchThreshold, out crosstalkThreshold, chordIndex, mode);

            bool forceAccept = false;
            bool onsetAccepted = true;
            // Only for the literal key "000000", an onset ratio above 1.35 from the note scorer
            // rejects the chord.
            if (stcCurEv.chordKey.Equals("000000", System.StringComparison.Ordinal))
            {
                float onsetRatio = 0.0f;
                int onsetFrame;
                float onsetFeatureA, onsetFeatureB, onsetFeatureC;
                bool onsetFlag;
                int onsetIndex;
                noteScorer.ComputeOnsetFeatures(out onsetFrame, out onsetFeatureA, out onsetRatio, out onsetFeatureC, out onsetFeatureB, out onsetFlag,
                                                eventIndex, frameIndex, endFrameIndex, mode, strumTolerance, frd, eventList, eventCount,
                                                noteOffset, rangeStart, rangeEnd, pendingIndex, scanSize, out onsetIndex);
                if (onsetRatio > 1.35f)
                {
                    onsetAccepted = false;
                }
            }
            for (int i = 0; i < this.stringCount; i++)
            {
                stcCurEv.bendScores[i] = this.stringScores[i];
            }

            // state holds the quiet-string mask for now; it is replaced below once bendScore is
            // known.
            stcCurEv.state = quietStringMask;
            // crosstalkRatio is kept in vibratoScore.
            stcCurEv.vibratoScore = crosstalkRatio;

            // With a chip and a low score, a dominant other chord sets holdScore to -100, which
            // EvaluateNegativeSignals treats as negative; otherwise any played string at 70 or
            // more lifts the chord score to 100.
            if (!chordChipMissing && chordScore < 70f)
            {
                bool otherChordDominant = this.IsOtherChordDominant(strumFrame, endFrameIndex, midiNotes, noteOffset, frd, noteWeights);
                bool playedStringAudible = this.AnyPlayedStringAudible(stcCurEv.frets, this.stringScores);
                if (otherChordDominant)
                {
                    stcCurEv.holdScore = -100f;
                }
                else if (playedStringAudible)
                {
                    chordScore = 100f;
                }
            }

            // Accepts when the strum passes (or force is set), the onset check passes, the score
            // reaches 70 (or scoreThreshold in chordTransitionOnly mode), and crosstalkRatio
            // reaches its threshold.
            if (forceAccept || ((this.force || (!frameFlag && strumValue >= punchThreshold)) && onsetAccepted
                && ((mode == EvaluationMode.chordTransitionOnly && chordScore >= scoreThreshold) || chordScore >= 70f)
                && crosstalkRatio >= crosstalkThreshold))
            {
                // slideScore and every releaseScores entry take the strum frame's timestamp;
                // releaseScore takes the strum strength.
                stcCurEv.slideScore = frd[strumFrame].timeStamp;
                stcCurEv.bendScore = chordScore;
                stcCurEv.releaseScore = strumValue;
                for (int i = 0; i < this.stringCount; i++)
                {
                    stcCurEv.releaseScores[i] = frd[strumFrame].timeStamp;
                }
                // A strum found at offset 0 clears the caller's pending index through the ref
                // parameter.
                if (strumOffset == 0)
                {
                    pendingIndex = 0;
                }
            }

            if (stcCurEv.bendScore >= 70f)
            {
                // A passing score clears the mask; a failing one with an empty mask gets
                // UnsetFret, so state 0 always means passed.
                stcCurEv.state = 0;
            }
            else if (stcCurEv.state == 0)
            {
                stcCurEv.state = ExerciseEvent.UnsetFret;
            }

            // evaluate neg signals
            if (!chordChipMissing)
            {
                // Needs eventId as the group's first event, so it only runs when the chip is
                // present.
                this.EvaluateNegativeSignals(eventIndex, eventList, eventCount, scoringType, this.stringWeights, bias);
            }
        }

        private float ComputeChordScore(int scoringType, float[] scores, float[] weights, float bias, float[] mutes, float[] muteFactors)
        {
            // Weighted sum of string scores, minus 100 times bias, plus mute weights times mute
            // scores clamped to [-100, 0].
            float aiu = 0;

            for (int py = 0; py < this.stringCount; py++)
            {
                aiu += weights[py] * scores[py];
            }

            aiu -= 100f * bias;

            // EvaluateNegativeSignals passes null for both, which drops the mute term.
            if (mutes != null && muteFactors != null)
            {
                for (int q = 0; q < this.stringCount; q++)
                {
                    float y = mutes[q];
                    y = y < -100f ? -100f : y;
                    y = y > 0f ? 0f : y;
                    aiu += muteFactors[q] * y;
                }
            }
            // Types 1 to 3 map tanh of the sum so 0 gives 70, saturating near 100 for large sums;
            // other types clamp to [0, 100]. For example six weights of 0.2 on scores of 80 and
            // bias 0.1 give 86, returned as 86 for type 0 and about 100 for type 2.
            if (scoringType > 0 && scoringType < 4)
            {
                float zSlope;
                zSlope = UnityEngine.Mathf.Exp(2f * aiu);
                zSlope = (zSlope - 1f) / (zSlope + 1f);

                float d12;
                d12 = zSlope < 0f ? 70.0f * (1.0f + zSlope) : 70.0f + 30.0f * zSlope;
                return d12;
            }
            else
            {
                float zSlope;
                zSlope = aiu < 0f ? 0f : aiu;
                zSlope = zSlope > 100f ? 100f : zSlope;

                return zSlope;
            }
        }

        /// <summary>
        /// Evaluate neg signals to avoid that final chord score is too high
        /// </summary>
        /// @param currentEventIdx Index of the event in the event list
        /// @param eventList A list with all events
        private void EvaluateNegativeSignals(int currentEventIdx, ExerciseEvent[] eventList, int eventCount, int scoringType, float[] weights, float bias)
        {
            ExerciseEvent current = eventList[currentEventIdx];
            // eventId is read as the index of the group's first event; every loop stops just above
            // it.
            int firstEvent = current.eventId;
            if (firstEvent == -1)
            {
                return;
            }
            // Index of the last event overlapping the group; reaching it with a low holdScore
            // marks the group negative.
            int o = ExerciseEvaluator.FindLastOverlap(firstEvent, eventList, eventCount);
            if (current.bendScore >= 70f)  // evaluate neg signals
            {
                // For each string, the best pitch score from this event and earlier accepted
                // events back toward firstEvent, stopping at the first event with negative
                // holdScore.
                for (int h = 0; h < this.stringCount; h++)
                {
                    this.maxStringScores[h] = current.pitchScores[h];
                    for (int fk = currentEventIdx - 1; fk > firstEvent && eventList[fk].holdScore >= 0f; fk--)
                    {
                        ExerciseEvent previous = eventList[fk];
                        if (this.maxStringScores[h] < previous.pitchScores[h] && previous.bendScore > 0f)
                        {
                            this.maxStringScores[h] = previous.pitchScores[h];
                        }
                    }
                }

                // Scores those per-string maxima without mute terms, using the same type and bias.
                float gp = this.ComputeChordScore(scoringType, this.maxStringScores, weights, bias, null, null);

                // Raises holdScore of accepted events in the same range to that combined score,
                // never lowering it.
                for (int k = currentEventIdx; k > firstEvent && eventList[k].holdScore >= 0f; k--)
                {
                    if (eventList[k].bendScore > 0f && eventList[k].holdScore < gp)
                    {
                        eventList[k].holdScore = gp;
                    }
                }
            }

            if (current.holdScore < 0f || (currentEventIdx == o && current.holdScore < 70f))   // set all previous to neg
            {
                // The current event and every earlier group event whose bendScore or holdScore is
                // below 70 get MinTimeOffset.
                current.holdScore = ExerciseEvaluator.MinTimeOffset;
                for (int j = currentEventIdx - 1; j > firstEvent; j--)
                {
                    if (eventList[j].bendScore < 70f || eventList[j].holdScore < 70f)
                    {
                        eventList[j].holdScore = ExerciseEvaluator.MinTimeOffset;
                    }
                }
            }
        }

        /// <summary>
        /// Check if another chord is sounding during the current chord.
        /// </summary>
        /// @param startFrame Index of the first frame
        /// @param endFrame Index of the end frame
        /// @param notes A list with the played notes per string
        /// @param noteOffset Offset of the note array
        /// @param frames The frame data
        /// @param weights Weights per note
        private bool IsOtherChordDominant(int startFrame, int endFrame, int[] notes, int noteOffset,
                       FrameData[] frames, float[] weights)
        {
            // Note count comes from frame 0, so every frame must carry the same number of notes.
            int noteCount = frames[0].noteSals.Length;
            for (int n = 0; n < noteCount; n++)
            {
                this.noteSalSums[n] = 0.0f;
            }

            int frame = startFrame;
            // Same 0.2 s window from startFrame as EvaluateChordEvent, with wrap-around at the end
            // of frames.
            while (frames[frame].timeStamp <= frames[startFrame].timeStamp + 0.2f &&
                   frame != endFrame)
            {
                FrameData data = frames[frame];
                for (int n = 0; n < noteCount; n++)
                {
                    this.noteSalSums[n] += data.noteSals[n];
                }
                frame++;
                // check if we are at end of arrays
                if (frame == frames.Length)
                {
                    frame = 0;
                }
            }

            float playedMax = 0.0f;
            int playedMaxIdx = 0;
            // find max height among played notes
            for (int s = 0; s < this.stringCount; s++)
            {
                if (notes[s] != -1)
                {
                    int noteIndex = notes[s] - noteOffset;
                    if (playedMax < this.noteSalSums[noteIndex])
                    {
                        playedMax = this.noteSalSums[noteIndex];
                        playedMaxIdx = noteIndex;
                    }
                }
            }

            // remove played notes and their octaves
            for (int s = 0; s < this.stringCount; s++)
            {
                if (notes[s] != -1)
                {
                    int noteIndex = notes[s] - noteOffset;
                    // Clears the note and octaves up to five above and below, skipping
                    // out-of-range indices; for index 20 it clears 8, 20, 32, 44 and higher where
                    // present.
                    for (int i = -60; i <= 60; i += 12)
                    {
                        int tmpNoteIndex = noteIndex + i;

                        if (tmpNoteIndex >= 0 && tmpNoteIndex < noteCount)
                        {
                            this.noteSalSums[tmpNoteIndex] = 0.0f;
                        }
                    }
                }
            }

            float otherMax = 0.0f;
            int otherMaxIdx = 0;
            // Loudest remaining note after removing played notes; index 0 if nothing remains.
            for (int n = 0; n < noteCount; n++)
            {
                if (otherMax < this.noteSalSums[n])
                {
                    otherMax = this.noteSalSums[n];
                    otherMaxIdx = n;
                }
            }

            bool b1 = false;
            // Compares played and other maxima, each with its note weight, and reports dominance
            // at or above dominanceThreshold.
            float score = ExerciseEvaluator.ComputeBendScore(b1, playedMax, weights[playedMaxIdx], otherMax, weights[otherMaxIdx]);
            return score >= this.dominanceThreshold;
        }

        private bool AnyPlayedStringAudible(sbyte[] frets, float[] scores)
        {
            bool found = false;
            // Scans all strings without stopping early; the result is the same either way.
            for (int i = 0; i < this.stringCount; i++)
            {
                if (frets[i] != -1 && scores[i] >= 70f)
                {
                    found = true;
                }
            }
            return found;
        }

        //useful in the evaluation phase
        private void MarkPitchClasses(sbyte[] frets, sbyte[] neckOffset)
        {
            for (int i = 0; i < 12; i++)
            {
                this.pitchClassUsed[i] = false;
            }

            for (int i = 0; i < this.stringCount; i++)
            {
                if (frets[i] != -1)
                {
                    int offset = frets[i] + neckOffset[i];
                    this.pitchClassUsed[offset % 12] = true;
                }
            }
        }

        //useful in the preprocessing phase
        private bool AllPitchClassesCovered(sbyte[] frets, sbyte[] neckOffset)
        {
            for (int i = 0; i < this.stringCount; i++)
            {
                if (frets[i] != -1)
                {
                    int offset = frets[i] + neckOffset[i];
                    this.pitchClassUsed[offset % 12] = false;
                }
            }

            for (int i = 0; i < 12; i++)
            {
                if (this.pitchClassUsed[i])
                {
                    return false;
                }
            }

            return true;
        }

        ///Count number of audible and muted strings
        private void CountStrings(out int audibleStrings, out int mutedStrings, float[] scores)
        {
            audibleStrings = 0;
            mutedStrings = 0;
            for (int i = 0; i < this.stringCount; i++)
            {
                if (scores[i] < 0f)
                {
                    mutedStrings++;
                }
                else if (scores[i] >= 70f)
                {
                    audibleStrings++;
                }
            }
        }

        /// <summary>
        /// Used in the preprocessing phase.
        /// </summary>
        public void PopulateChordRows(int frameIndex, int endFrameIndex, NoteEvaluator noteEvaluator, EvaluationMode mode, float strumTolerance, float punchScale,
                      FrameData[] frd, ExerciseEvent[] eventList, sbyte[] neckOffset, int noteOffset, float[] noteLevels, float[] noteGains)
        {
            // first reset all strings for all chords
            for (int chip = 0; chip < ChipSlotCount; chip++)
            {
                frd[frameIndex].chordPointsChips[chip] = string.Empty;
                int j = this.stringCount * chip;
                for (int j1 = 0; j1 < this.stringCount; j1++)
                {
                    int effectIndexStrings = j1 + j;
                    frd[frameIndex].chordStringSals[effectIndexStrings] = 0.0f;
                    for (int k = 0; k < 5; k++)
                    {
                        frd[frameIndex].chordStringNegSals[k][effectIndexStrings] = 0.0f;
                    }
                }
                frd[frameIndex].chordPunches[chip] = 0f;
            }

            // Visits each candidate event from noteEvaluator until it returns -1.
            noteEvaluator.ResetCursor();
            while (true)
            {
                int candidate = noteEvaluator.NextCandidate();
                if (candidate == -1)
                {
                    break;
                }
                ExerciseEvent eventCandidate = eventList[candidate];
                // Only events with more than one active string get a chord row.
                if (eventCandidate.activeStringCount > 1)
                {
                    this.FretsToMidi(eventCandidate.frets, neckOffset, this.midiNotes);
                    string chordDefinitionForScoring = eventCandidate.chordKey;
                    // Index of the previous frame with wrap, e.g. frameIndex 0 in a buffer of 100
                    // gives 99.
                    int anchorFrame = (frameIndex - 1 + frd.Length) % frd.Length;
                    int v = 0;
                    // Reuses the slot the previous frame used for this key, keeping the index
                    // stable across frames that EvaluateChordEvent reads with one slot index.
                    for (; v != ChipSlotCount
                            && !frd[anchorFrame].chordPointsChips[v].Equals(chordDefinitionForScoring,
                                    System.StringComparison.Ordinal); v++)
                    {
                    }
                    // no row yet: find a row that is free in both frames
                    if (v == ChipSlotCount)
                    {
                        v = 0;

                        // A new key needs a slot empty in both frames, so it does not take one
                        // still tied to the previous frame's key.
                        for (; v != ChipSlotCount
                                && (frd[anchorFrame].chordPointsChips[v].Length != 0
                                    || frd[frameIndex].chordPointsChips[v].Length != 0); v++)
                        {
                        }
                        if (v == ChipSlotCount)
                        {
                            UnityEngine.Debug.LogWarning("Could not find free row for chord chip!");
                            // With no free slot the last one is overwritten.
                            v = ChipSlotCount - 1; /* last row */
                        }
                    }
                    frd[frameIndex].chordPointsChips[v] = chordDefinitionForScoring;
                    int chordTransitionAid = eventCandidate.chordRank;
                    // Same fingering choice as EvaluateChordEvent; the two must stay in step.
                    if (chordTransitionAid < 0 || alwaysComputeFingering)
                    {
                        int fingeringCount;
                        ChordType rootType, familyType;
                        ChordFingering.FindFretPositions(eventCandidate.frets, neckOffset, 5, ref computedFrets, out fingeringCount, out rootType,
                             out familyType);
                    }
                    for (int li = 0; li != this.stringCount; li++)
                    {
                        for (int ofv = 0; ofv < 5; ofv++)
                        {
                            if (chordTransitionAid >= 0 && !alwaysComputeFingering)
                            {
                                fingeringFrets[li + this.stringCount * ofv] = (sbyte)(BendTables.KnownFingerings[li + ofv * this.stringCount + 5 * this.stringCount * chordTransitionAid]
                                                             - neckOffset[li] + ExerciseEvaluator.StandardTuning[li]);
                                if (fingeringFrets[li + this.stringCount * ofv] < 0)
                                {
                                    fingeringFrets[li + this.stringCount * ofv] = -1;
                                }
                            }
                            else
                            {
                                fingeringFrets[li + this.stringCount * ofv] = computedFrets[li + this.stringCount * ofv];
                            }
                        }
                    }

                    for (int i = 0; i != this.stringCount; i++)
                    {
                        if (eventCandidate.frets[i] != -1)
                        {
                            // set score for string chart
                            float p3 = frd[frameIndex].noteSals[midiNotes[i] - noteOffset] / frd[frameIndex].maxSal;
                            // Salience is divided by the frame's peak and capped at 1; only played
                            // strings get a value.
                            if (p3 > 1.0f)
                            {
                                p3 = 1.0f;
                            }
                            frd[frameIndex].chordStringSals[i + this.stringCount * v] = p3;
                        }
                        for (int j = 0; j < 5; j++)
                        {
                            // set neg score for string chart
                            float p5 = 0.0f;
                            if (fingeringFrets[i + this.stringCount * j] != -1)
                            {
                                // Note index of this fingering's fret on string i, relative to
                                // noteOffset.
                                int besides = fingeringFrets[i + this.stringCount * j] + neckOffset[i] - noteOffset;
                                float stringMultBarSal = 1.0f;
                                // Below that level a gain correction applies: unplayed strings
                                // divide by the alternative note's gain, and a played string with
                                // a lower alternative note scales by the gain ratio, e.g. gains 2
                                // and 4 give 0.5.
                                if (noteLevels[besides] < 182f)
                                {
                                    if (eventCandidate.frets[i] == -1)
                                    {
                                        stringMultBarSal = 1.0f / noteGains[besides];
                                    }
                                    else if (besides < midiNotes[i] - noteOffset)
                                    {
                                        stringMultBarSal = noteGains[midiNotes[i] - noteOffset] / noteGains[besides];
                                    }
                                }
                                p5 = stringMultBarSal * frd[frameIndex].noteSals[besides] / frd[frameIndex].maxSal;
                                if (p5 > 1.0f)
                                {
                                    p5 = 1.0f;
                                }
                            }
                            frd[frameIndex].chordStringNegSals[j][i + this.stringCount * v] = p5;
                        }
                    }
                    // Tolerance from ClampDelta limits how far before the event time the backward
                    // search may go.
                    float min4 = NoteEvaluator.ClampDelta(strumTolerance, eventList, candidate);
                    int lastPunch = frameIndex;
                    // Walks back from frameIndex while frames lie within 0.05 s, after event time
                    // minus min4, not at endFrameIndex and with non-negative timestamps;
                    // anchorFrame ends on the earliest passing frame.
                    while (frd[lastPunch].timeStamp >= frd[frameIndex].timeStamp - 0.05f
                           && frd[lastPunch].timeStamp > eventCandidate.time - min4 && lastPunch != endFrameIndex &&
                           frd[lastPunch].timeStamp >= 0f) // search backwards
                    {
                        anchorFrame = lastPunch;
                        lastPunch = lastPunch - 1;
                        if (lastPunch == -1)
                        {
                            lastPunch = frd.Length - 1;
                        }
                    }
                    lastPunch = anchorFrame;
                    // From there, every frame up to endFrameIndex gets a punch value for slot v.
                    while (lastPunch != endFrameIndex)
                    { // search forwards
                        int maxSalsForSlopeIndex = lastPunch;
                        // Finds the earliest frame within 0.05 s before lastPunch as the start of
                        // its local window.
                        while (frd[maxSalsForSlopeIndex].timeStamp >= frd[lastPunch].timeStamp - 0.05f &&
                               maxSalsForSlopeIndex != endFrameIndex) // search backwards
                        {
                            anchorFrame = maxSalsForSlopeIndex;
                            maxSalsForSlopeIndex = maxSalsForSlopeIndex - 1;
                            if (maxSalsForSlopeIndex == -1)
                            {
                                maxSalsForSlopeIndex = frd.Length - 1;
                            }
                        }
                        frd[lastPunch].chordPunches[v] = 0f;
                        for (int punchScore = 0; punchScore < this.stringCount; punchScore++)
                        {
                            if (eventCandidate.frets[punchScore] != -1)
                            {
                                maxSalsForSlopeIndex = anchorFrame;
                                float maxInWindow = 0.0f;
                                // search forwards
                                while (frd[maxSalsForSlopeIndex].timeStamp <= frd[lastPunch].timeStamp + 0.05f &&
                                       maxSalsForSlopeIndex != endFrameIndex)
                                {
                                    float diffTime = frd[maxSalsForSlopeIndex].timeStamp - frd[lastPunch].timeStamp;
                                    // Weight 0.01 - dt² is 0.01 at dt 0 and 0.0075 at dt 0.05, so
                                    // peaks near the frame count most.
                                    diffTime = 0.01f - diffTime * diffTime;
                                    float diffValue = diffTime * frd[maxSalsForSlopeIndex].nDiffSals[midiNotes[punchScore] - noteOffset];
                                    if (maxInWindow < diffValue)
                                    {
                                        maxInWindow = diffValue;
                                    }
                                    maxSalsForSlopeIndex = maxSalsForSlopeIndex + 1;
                                    if (maxSalsForSlopeIndex == frd.Length)
                                    {
                                        maxSalsForSlopeIndex = 0;
                                    }
                                }
                                // Punch value sums each played string's weighted peak in the
                                // window.
                                frd[lastPunch].chordPunches[v] += maxInWindow;
                            }
                        }
                        // If every played string peaks at 1 exactly on this frame, the sum 0.01 *
                        // n divided by 0.01 * n * punchScale gives 1 / punchScale.
                        frd[lastPunch].chordPunches[v] /= 0.01f * eventCandidate.activeStringCount * punchScale;
                        lastPunch = lastPunch + 1; // increment
                        if (lastPunch == frd.Length) // check if we are at end of arrays
                        {
                            lastPunch = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Methods converts fret indices to a list of midi notes.
        /// </summary>
        /// @param frets Current fret indices
        /// @param neckOffset A list of open string notes
        /// @param inputMidi The resulting midi notes
        private void FretsToMidi(sbyte[] frets, sbyte[] neckOffset, int[] inputMidi)
        {
            // Mismatched lengths are only logged; the loop still runs over frets.Length.
            if (frets.Length != neckOffset.Length || frets.Length != inputMidi.Length)
            {
                UnityEngine.Debug.LogError("Violating the requirement frets.Length == openStringNotes.Length == MIDI.Length");
            }

            for (int i = 0; i < frets.Length; i++)
            {
                if (frets[i] != -1)
                {
                    // For example fret 3 on an open note of 40 gives 43.
                    inputMidi[i] = frets[i] + neckOffset[i];
                }
                else
                {
                    inputMidi[i] = -1;
                }
            }
        }

        private void GetChordThresholds(out float scoreThreshold, out float punchThreshold, out float crosstalkThreshold, int chordAid,
                       EvaluationMode evaluationMode)
        {
            // Three thresholds per chord in ChordThresholds; a negative first entry, or a negative
            // rank, falls back to DefaultChordThresholds.
            if (chordAid < 0 || BendTables.ChordThresholds[3 * chordAid] < 0f)
            {
                scoreThreshold = BendTables.DefaultChordThresholds[0];
                punchThreshold = BendTables.DefaultChordThresholds[1];
                crosstalkThreshold = BendTables.DefaultChordThresholds[2];
            }
            else
            {
                scoreThreshold = BendTables.ChordThresholds[0 + 3 * chordAid];
                punchThreshold = BendTables.ChordThresholds[1 + 3 * chordAid];
                crosstalkThreshold = BendTables.ChordThresholds[2 + 3 * chordAid];
            }

            // waitForNote mode and ranks -9 to -7 use a punch threshold of 0.05.
            if (evaluationMode == EvaluationMode.waitForNote || (chordAid >= -9 && chordAid <= -7))
            {
                punchThreshold = 0.05f;
            }

            // Applied last, so an override beats both the table and the special cases above.
            if (this.hasOverride)
            {
                punchThreshold = this.overrideValue;
            }
        }

        private void GetStringWeights(int tableRow, int chordAid, int stringIndex, out float stringWeight, out float muteWeight,
                       out float bias, out float positiveSalWeight, out float positiveMeanWeight, out float positiveBias,
                       out float positiveNegWeight, out float negativeSalWeight, out float negativeMeanWeight,
                       out float negativeBias, out float negativeNegWeight)
        {
            if (chordAid >= 0)
            {
                // The chord string weight tables hold 13 entries per chord: string weights, then
                // mute weights, then one bias at offset 2 * stringCount (this layout needs
                // stringCount 6).
                stringWeight = BendTables.ChordStringWeights[tableRow, stringIndex + 13 * chordAid];
                muteWeight = BendTables.ChordStringWeights[tableRow, stringIndex + this.stringCount + 13 * chordAid];
                bias = BendTables.ChordStringWeights[tableRow, 2 * this.stringCount + 13 * chordAid];

                // The positive and negative string weight tables hold 24 entries per chord: sal,
                // mean, bias and neg weights, one group of stringCount each.
                positiveSalWeight = this.chordPowNormalizer + this.chordPowStretcher * BendTables.PositiveStringWeights[tableRow, stringIndex + 24 * chordAid];
                positiveMeanWeight = BendTables.PositiveStringWeights[tableRow, stringIndex + 1 * this.stringCount + 24 * chordAid];
                positiveBias = BendTables.PositiveStringWeights[tableRow, stringIndex + 2 * this.stringCount + 24 * chordAid];
                positiveNegWeight = BendTables.PositiveStringWeights[tableRow, stringIndex + 3 * this.stringCount + 24 * chordAid];

                negativeSalWeight = BendTables.NegativeStringWeights[tableRow, stringIndex + 24 * chordAid];
                negativeMeanWeight = BendTables.NegativeStringWeights[tableRow, stringIndex + 1 * this.stringCount + 24 * chordAid];
                negativeBias = BendTables.NegativeStringWeights[tableRow, stringIndex + 2 * this.stringCount + 24 * chordAid];
                negativeNegWeight = BendTables.NegativeStringWeights[tableRow, stringIndex + 3 * this.stringCount + 24 * chordAid];
            }
            else
            {
                // Derived tables use the same layout, indexed by the rank's magnitude; rank -3 and
                // string 2 read string weight index 41.
                int negIdx = -chordAid;
                stringWeight = BendTables.DerivedChordStringWeights[tableRow, stringIndex + 13 * negIdx];
                muteWeight = BendTables.DerivedChordStringWeights[tableRow, stringIndex + this.stringCount + 13 * negIdx];
                bias = BendTables.DerivedChordStringWeights[tableRow, 2 * this.stringCount + 13 * negIdx];

                positiveSalWeight = this.chordPowNormalizer + this.chordPowStretcher * BendTables.DerivedPositiveStringWeights[tableRow, stringIndex + 24 * negIdx];
                positiveMeanWeight = BendTables.DerivedPositiveStringWeights[tableRow, stringIndex + 1 * this.stringCount + 24 * negIdx];
                positiveBias = BendTables.DerivedPositiveStringWeights[tableRow, stringIndex + 2 * this.stringCount + 24 * negIdx];
                positiveNegWeight = BendTables.DerivedPositiveStringWeights[tableRow, stringIndex + 3 * this.stringCount + 24 * negIdx];

                negativeSalWeight = BendTables.DerivedNegativeStringWeights[tableRow, stringIndex + 24 * negIdx];
                negativeMeanWeight = BendTables.DerivedNegativeStringWeights[tableRow, stringIndex + 1 * this.stringCount + 24 * negIdx];
                negativeBias = BendTables.DerivedNegativeStringWeights[tableRow, stringIndex + 2 * this.stringCount + 24 * negIdx];
                negativeNegWeight = BendTables.DerivedNegativeStringWeights[tableRow, stringIndex + 3 * this.stringCount + 24 * negIdx];
            }
        }
    }
}
