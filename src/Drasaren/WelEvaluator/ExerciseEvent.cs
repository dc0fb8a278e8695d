/*
 * Holds one timed step of an exercise as per-string arrays of frets, fingering, actions and
 * optional expressions, together with the scores an evaluation writes into it. BuildKey derives
 * the chord key, the count of sounding strings and the pitch class from the frets. GetEventType,
 * GetSingleNoteMidi, GetSingleNoteStringId and UpdateChordRank all read the count BuildKey leaves
 * behind, so BuildKey has to run again whenever the frets change. ResetEvaluation clears the
 * scoring state so an event can be evaluated again. TrySetSingleNote rebuilds the whole event as
 * one picked note and then calls both of them in turn.
 */
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Describes a single event of an exercise for a string instrument. It may be just one played note or a chord.
    /// </summary>
    public class ExerciseEvent {
        /// <summary>
        /// eventType is only set explicitly, for example to singleNote by TrySetSingleNote, and it
        /// is the field IsBendEvent reads. GetEventType instead derives a type from the sounding
        /// strings.
        /// </summary>
        public ExerciseEventType eventType;
        public int eventId;
        public string displayName;
        public string subtitle;

        public float time;
        public float duration;
        /// <summary>
        /// Fret per string, where -1 means the string is not played; every method here checks for
        /// -1 before using a value.
        /// </summary>
        public sbyte[] frets;
        public sbyte[] fingering;
        /// <summary>
        /// Action per string. Strings marked muted or deadNote keep their fret but are not counted
        /// as sounding.
        /// </summary>
        public ActionType[] actions;
        /// <summary>
        /// Either null or one entry per string, where a null entry means that string carries no
        /// expression.
        /// </summary>
        public Expression[] expressions;
        /// <summary>
        /// Set once an event has been scored. NoteEvaluator gives resolved events no window, and
        /// ResetEvaluation sets this back to false.
        /// </summary>
        public bool isResolved;
        public float[] bendScores;
        public float[] holdScores;
        public float[] releaseScores;
        public sbyte activeCount;
        public float accumulated;
        public sbyte state;
        public float[] pitchScores;
        public float bendScore;
        public float holdScore;
        public float releaseScore;
        public float slideScore;
        public float vibratoScore;
        public float sustainScore;
        /// <summary>
        /// chordKey, activeStringCount and pitchClass are written by BuildKey, and chordRank is
        /// written by UpdateChordRank.
        /// </summary>
        public string chordKey;
        public int activeStringCount;
        public int chordRank;
        public sbyte pitchClass;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="numStr">Number of strings.</param>
        public ExerciseEvent(int numStr) {
            // Every per-string array gets numStr entries, and later loops take that length as the
            // string count. expressions starts as null, and a pitchClass of -1 marks it unknown
            // until BuildKey runs.
            eventType = ExerciseEventType.undefined;
            eventId = -1;
            displayName = string.Empty;
            subtitle = string.Empty;
            time = 0f;
            duration = 0f;
            frets     = new sbyte[numStr];
            fingering      = new sbyte[numStr];
            actions     = new ActionType[numStr];
            expressions = null;
            isResolved = false;
            bendScores = new float[numStr];
            activeCount = 0;
            accumulated = 0f;
            state = 0;
            pitchScores = new float[numStr];
            holdScores = new float[numStr];
            releaseScores = new float[numStr];
            bendScore = 0f;
            holdScore = 0f;
            releaseScore = 0f;
            slideScore = 0f;
            vibratoScore = 0f;
            sustainScore = 0f;
            chordKey = string.Empty;
            activeStringCount 		  = 0;
            chordRank = 0;
            pitchClass = -1;
        }

        public static sbyte UnsetFret = -127;
		
		/// <summary>
		/// Turns this event into a single note on the string with the highest open pitch that can reach the given note.
		/// </summary>
		/// <param name="midiNote">MIDI note to play.</param>
		/// <param name="tuning">MIDI value of each open string.</param>
        /// <returns>True if a string can play the note, false otherwise.</returns>
		public bool TrySetSingleNote(int midiNote, sbyte[] tuning)
		{
			bool hasFoundValidStringPress = true;
			int highestOpenStringValue = -1;
			int selectedString = -1;
			// With open strings 40, 45, 50, 55, 59, 64 and note 62, string 4 (open 59) wins and
			// gets fret 3. When open pitches are equal, the strict comparison keeps the first
			// string.
			for (int s=0; s < this.frets.Length;s++) {
				if (tuning[s] <= midiNote && tuning[s] > highestOpenStringValue) {
					highestOpenStringValue = tuning[s];
					selectedString = s;
				}
			}

			// All strings are cleared before the chosen one is set, so nothing from the earlier
			// content survives. When no string fits, every string is left unplayed and the method
			// returns false.
			for (int s=0;s < this.frets.Length;s++) {
				this.frets[s] = -1;
                this.actions[s] = ActionType.none;
				fingering[s] = -1;
			}
			if (selectedString == -1) {
				hasFoundValidStringPress = false;
			} else {
				this.frets[selectedString] = (sbyte)(midiNote - tuning[selectedString]);
				this.actions[selectedString] = ActionType.pick;
                fingering[selectedString]  = 1;
			}
			
			// The event is reshaped as a one-second single note at time 1, whether or not a string
			// was found.
			this.eventType = ExerciseEventType.singleNote;
			this.displayName = string.Empty;
			this.subtitle = string.Empty;
			time = 1.0f; 
			duration = 1.0f;
			this.expressions = null;

			// Earlier scores are cleared and the key is rebuilt against
			// ExerciseEvaluator.StandardTuning. This also sets activeStringCount to 1 or 0, which
			// the single-note getters rely on.
			ResetEvaluation();
						
			BuildKey(tuning, ExerciseEvaluator.StandardTuning);
						
			return hasFoundValidStringPress;
		}

        /// <summary>
        /// Compares only what is played: frets and actions per string, and expressions by type and
        /// extent. Time, duration, fingering and scores are ignored. The loops run over this
        /// event's string and expression counts, so other must have at least as many of each.
        /// </summary>
        public bool EqualsEvent(ExerciseEvent other)
        {
            if (other == null) {
                return false;
            }
            for (int s = 0; s < this.frets.Length; s++) {
                if (this.frets[s] != other.frets[s] || this.actions[s] != other.actions[s]) {
                    return false;
                }
            }
            // The events differ when exactly one of them has an expressions array; when both are
            // null they can still match.
            if ((this.expressions != null && other.expressions == null) || (this.expressions == null && other.expressions != null)) {
                return false;
            }
            if (this.expressions != null && other.expressions != null) {
                for (int s = 0; s < this.expressions.Length; s++) {
                    if ((this.expressions[s] != null && other.expressions[s] == null) || (this.expressions[s] == null && other.expressions[s] != null)) {
                        return false;
                    }
                    if (this.expressions[s] != null && other.expressions[s] != null && !this.expressions[s].IsSameAs(other.expressions[s])) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Zeroes the bend, hold, release, slide and vibrato scores, the counters and the
        /// per-string score arrays, and returns each expression to its reset state. The notes,
        /// timing and chord key stay as they are.
        /// </summary>
        public void ResetEvaluation()
        {
            this.isResolved = false;
            this.bendScore = 0f;
            this.holdScore = 0f;
            this.releaseScore = 0f;
            this.slideScore = 0f;
            this.vibratoScore = 0f;
            this.activeCount = 0;
            this.accumulated = 0f;
            this.state = 0;
            // One loop clears all four per-string score arrays, which the constructor creates with
            // the same length.
            for (int s = 0; s < this.bendScores.Length; s++) {
                this.bendScores[s] = 0f;
                this.releaseScores[s] = 0f;
                this.holdScores[s] = 0f;
                this.pitchScores[s] = 0f;
            }
            if (this.expressions != null) {
                for (int s = 0; s < this.bendScores.Length; s++) {
                    if (this.expressions[s] != null) {
                        this.expressions[s].ResetState();
                    }
                }
            }
        }
		
	/// <summary>
	/// Determines whether this instance is a bend or release event.
	/// </summary>
	public bool IsBendEvent() {
		if (this.eventType == ExerciseEventType.bendEvent || this.eventType == ExerciseEventType.releaseEvent) {
			return true;
		}
		return false;
	}

        /// <summary>
        /// Derives a type from the sounding-string count left by the last BuildKey rather than
        /// reading eventType. No sounding string gives percussive and several give chord. One
        /// string gives singleNote when there are no expressions, or singleNoteWithBend when any
        /// expression is a bend. A single note whose expressions contain no bend keeps the
        /// undefined result.
        /// </summary>
        public ExerciseEventType GetEventType()
        {
            ExerciseEventType type = ExerciseEventType.undefined;
            if (this.activeStringCount == 0) {
                type = ExerciseEventType.percussive;
            } else if (this.activeStringCount == 1) {
                if (this.expressions != null) {
                    for (int s = 0; s < this.expressions.Length; s++) {
                        if (this.expressions[s] != null && this.expressions[s].IsBend()) {
                            type = ExerciseEventType.singleNoteWithBend;
                        }
                    }
                } else {
                    type = ExerciseEventType.singleNote;
                }
            } else if (this.activeStringCount > 1) {
                type = ExerciseEventType.chord;
            }
            return type;
        }
		
		/// <summary>
		/// Builds the chord key, counts the active strings and determines the pitch class.
		/// </summary>
		/// <param name="tuning">MIDI value of each open string.</param>
        /// <param name="referenceTuning">Tuning the chord key is expressed against.</param>
        public void BuildKey(sbyte[] tuning, sbyte[] referenceTuning)
        {
            // Both outputs are reset first because the loop appends to the key and adds to the
            // count string by string.
            chordKey = string.Empty;
            activeStringCount = 0;
            string upperLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string lowerLetters = "abcdefghijklmnopqrstuvwxyz";
            // Strings are written from the last index down to the first, one character each. cx
            // shifts each fret into the reference tuning, so on a string tuned two semitones below
            // the reference, fret 3 is written as 1.
            for (int i=this.frets.Length-1; i >= 0 ;i--) {
                sbyte cx =(sbyte)(tuning[i] - referenceTuning[i]);
                // Muted and dead strings still get a character in the key but are not counted as
                // sounding.
                if (this.frets[i] != -1 && actions[i] != ActionType.muted && actions[i] != ActionType.deadNote) {
                    activeStringCount++;
                }
                // Shifted values 0 to 9 become digits, 10 to 35 become A to Z (12 gives C), -1 to
                // -26 become a to z (-1 gives a), and anything else becomes a question mark. An
                // unplayed string is always x, whatever cx is.
                if (this.frets[i] == -1) { 
                    chordKey += "x";
                } else if (this.frets[i] + cx >= 0 && this.frets[i] + cx <= 9) {
                    chordKey += this.frets[i] + cx;
                } else if (this.frets[i] + cx >= 10 && this.frets[i] + cx <= 35) {
                    chordKey += upperLetters[this.frets[i] + cx - 10];
                } else if (this.frets[i] + cx <= -1 && this.frets[i] + cx >= -26) {
                    chordKey += lowerLetters[-(this.frets[i] + cx +1)];
                } else {
                    chordKey += "?";
                }
            }
            if (activeStringCount == 0) {
                pitchClass = -1;
            } else if (activeStringCount == 1) { 
                pitchClass = (sbyte)(GetSingleNoteMidi(tuning) % 12);
            } else {
                string chordName = string.Empty;
                ChordType ctAhead;
                ChordType ctAfter;
                int[] scaleDegrees = null;
                ChordFingering.IdentifyChord(this.frets, tuning, out chordName, out pitchClass, out ctAhead, out ctAfter, ref scaleDegrees);
            }

        }
        
        /// <summary>
        /// Describes the event's time, notes and expressions.
        /// </summary>
        /// <param name="tuning">If given, the notes are written as MIDI values of this tuning, otherwise as frets.</param>
        public string ToDebugString(sbyte[] tuning = null) {
            // Time is rounded to two decimals: 1.23456 becomes 123 hundredths and prints as 1.23.
            string ret = "at " + (Mathf.RoundToInt(100f*time)/100f) + ": ";
            for (int i=0; i < this.frets.Length ; i++) {
                // With a tuning given, each played string prints open pitch plus fret; unplayed
                // strings always print -1.
                if (tuning != null && this.frets[i] != -1) {
                    ret = ret + (this.frets[i] + tuning[i]) + ", ";
                } else {
                    ret = ret + this.frets[i] + ", ";
                }
            }
            if (expressions != null) {
                ret += "; ";
                for (int i=0; i < this.frets.Length; i++) {
                    if (expressions[i] != null) {
                        // Each expression is written with its string index, type and extent after
                        // the semicolon.
                        ret = ret + " s."+i+ expressions[i].type +" extent "+expressions[i].extent; 
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Rebuilds the key first so the rank matches the current frets. Zero or one sounding
        /// string gives rank 0. A chord takes its rank from the BendTables lookup of the key. When
        /// that lookup is negative, the nearest table rank is stored negated (7 becomes -7), or the
        /// negated sounding-string count when no nearest rank is found.
        /// </summary>
        public void UpdateChordRank(sbyte[] tuning, sbyte[] referenceTuning)
        {
            BuildKey(tuning, referenceTuning);
            if (this.activeStringCount == 0) {
                this.chordRank = 0;
            } else if (this.activeStringCount == 1) {
                this.chordRank = 0;
            } else if (this.activeStringCount > 1) {
                this.chordRank = BendTables.GetChordRank(chordKey);
                if (this.chordRank < 0) {
                    int nearestRank = BendTables.FindNearestRank(this.frets, tuning, referenceTuning);
                    if (nearestRank >= 0) {
                        this.chordRank = -nearestRank;
                    } else {
                        this.chordRank = -this.activeStringCount;
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 when the tuning and fret arrays differ in length. A sounding-string count
        /// other than one only logs a warning, and the scan still runs. The result is open pitch
        /// plus fret, so open 45 with fret 5 gives 50; it is -1 when nothing sounds.
        /// </summary>
        public sbyte GetSingleNoteMidi(sbyte[] tuning)
        {
            int guitarStringCount = tuning.Length;
            if (guitarStringCount != this.frets.Length) {
                UnityEngine.Debug.LogWarning("getSingleNoteMIDIValue: stringCount mismatch.");
                return -1;
            }
            if (this.activeStringCount != 1) {
                UnityEngine.Debug.LogWarning("getSingleNoteMIDIValue called for non-single-note.");
            }
            sbyte ret = -1;
            // Returns the first fretted string that is not muted or dead, even when more are active.
            for (int sIdx=0;sIdx < guitarStringCount;sIdx++) { 
                    if (this.frets[sIdx] != -1 && actions[sIdx] != ActionType.muted && actions[sIdx] != ActionType.deadNote) {
                        ret = (sbyte)(tuning[sIdx] + this.frets[sIdx]);
                        return ret;
                    }
            }
            return ret;
        }

        /// <summary>
        /// Unlike GetSingleNoteMidi, any count other than one returns -1 at once. Otherwise the
        /// method returns the index of the first sounding string.
        /// </summary>
        public int GetSingleNoteStringId() {
            if (this.activeStringCount != 1) {
                UnityEngine.Debug.LogWarning("getSingleNoteActiveStringId called for non-single-note.");
                return -1;
            }
            int guitarStringCount = this.frets.Length;
            int ret = -1;
            for (int sIdx=0;sIdx < guitarStringCount;sIdx++) { 
                if (this.frets[sIdx] != -1 && actions[sIdx] != ActionType.muted && actions[sIdx] != ActionType.deadNote) {
                    ret = sIdx;
                    break;
                }
            }
            return ret;
        }
    }
}
