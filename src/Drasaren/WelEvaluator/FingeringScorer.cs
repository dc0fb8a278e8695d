/*
 * Turns the events before a given index into one bounded score. ComputeScore builds eight features
 * per event: a constant, fret jumps, chord size, newly seen note patterns and chord shapes, and
 * how many strings bend. It scales these by how closely events follow each other and reduces the
 * weighted sums to one value capped at maxScore. HashFrets and NormalizeFrets turn fret sets into
 * integers that ComputeScore folds into two seen-tables of 9973 entries. Both tables are cleared
 * at the start of each call, so a pattern counts as new at most once per call.
 */
using UnityEngine;

namespace Drasaren.WelEvaluator
{
public class FingeringScorer {
	bool[] fourLetterWords;
	bool[] pitchCombSpotted;
	int chordStringCount;
	sbyte[] activeNoteValsSS;
	
	/// <summary>
	/// Upper bound on the value ComputeScore returns.
	/// </summary>
	public float maxScore = 15f;
	int inputCount = 8;
	
	float moreRecentChordSpread = 0.85f;
	float secondsUntilNextEvent = 2f;

	/// <summary>
	/// One weight per feature column, in column order; the constructor rescales them.
	/// </summary>
	float[] weightVectorNN = new float[] { -56.7185f, 	-56.8584f, 		-56.9912f, 	-56.9633f, 	
	-56.9821f, 	-56.3817f, 		-56.9345f, 	-56.6713f};
	
	public FingeringScorer(int stringCount, float offsetBefore, float offsetAfter) {
		chordStringCount = stringCount;
		fourLetterWords 	= new bool[9973];
		pitchCombSpotted 	= new bool[9973];
		
		activeNoteValsSS 	= new sbyte[chordStringCount];
		
		// Each weight becomes offsetAfter * w + offsetBefore, so offsetAfter 0.5 and offsetBefore
		// 1 turn -56.7185 into -27.35925. The array comes from a field initializer, so each
		// instance rescales its own copy.
		for (int i=0;i<weightVectorNN.Length;i++) {
			weightVectorNN[i] = offsetAfter*weightVectorNN[i] + offsetBefore;
		}
	}
	
	/// <summary>
	/// Hashes the fret values into a single integer.
	/// </summary>
	/// <returns>The four letter word.</returns>
	public int HashFrets(sbyte[] frets) {
		// Reads the frets as digits of a base-24 number, each shifted by one so that -1 becomes 0.
		// For example, frets {0, 2, -1} give 1 + 24*3 + 576*0 = 73.
		int ret = 0;
		int fac = 1;
		for (int i = 0; i < frets.Length; i++) {
			ret = ret + fac*(1 + frets[i]);
			fac = fac * 24;
		}
		return ret;
	}
	
	/// <summary>
	/// Shifts the played frets so that the lowest played fret becomes 1, then hashes the result.
	/// </summary>
	/// <param name="frets">Fret per string, -1 if not played.</param>
	/// <param name="chordActiveStringCount">Number of strings with a fret above zero.</param>
	/// <param name="lowestFret">Lowest fret above zero, -1 if none.</param>
	/// <param name="fourLetterWord">Hash of the shifted frets.</param>
	public void NormalizeFrets(sbyte[] frets, out int chordActiveStringCount, out sbyte lowestFret, out int fourLetterWord) {
		// Two minimums are tracked. lowestFret counts only frets above zero, while
		// lowestPlayedFret also counts open strings. The value 99 means none was found and is
		// turned into -1.
		chordActiveStringCount = 0;
		lowestFret = 99;
		int lowestPlayedFret = 99;
		for (int sIdx=0;sIdx<chordStringCount;sIdx++) 
		{
			if (frets[sIdx] != -1 && lowestPlayedFret > frets[sIdx]) {
				lowestPlayedFret = frets[sIdx];
			}
			if (frets[sIdx] > 0) {
				chordActiveStringCount++;
				if (lowestFret > frets[sIdx]) 
				{
					lowestFret = frets[sIdx];
				}
			}
		}
		if (lowestFret == 99) {
			lowestFret = -1;
		}
		if (lowestPlayedFret == 99) {
			lowestPlayedFret = -1;
		}

		for (int sIdx=0;sIdx<chordStringCount;sIdx++) 
		{
			// The shift only happens when no played string is open, so frets {3, 5, -1} become {1,
			// 3, -1}, while a chord with an open string is hashed unchanged. The result goes into
			// a buffer that each call overwrites.
			if (lowestPlayedFret > 0 && frets[sIdx] != -1) {
				activeNoteValsSS[sIdx] = (sbyte)(frets[sIdx] - lowestPlayedFret + 1);
			} else {
				activeNoteValsSS[sIdx] = frets[sIdx];
			}
			
		}
		fourLetterWord = HashFrets(activeNoteValsSS);
	}
	
	/// <summary>
	/// Computes the score of the events before the given index, optionally restricted to a time window.
	/// </summary>
	public float ComputeScore(ExerciseEvent[] events, int chordIndex, float? startAt = null, float? endAt = null) {
		// Without both time bounds, the range is every event before chordIndex. With them, events
		// more than 5 ms outside the bounds are dropped from each end, and an empty range scores
		// 0.
		int cStart = 0;
		int cEnd = chordIndex-1;
		if (startAt != null && endAt != null) {
			while (cStart < chordIndex - 1 && events[cStart].time < startAt.Value - 0.005f) {
				cStart++;
			}
			while (cEnd > 0 && events[cEnd].time > endAt.Value + 0.005f) {
				cEnd--;
			}
			if (cStart > cEnd) {
				return 0;
			}
		}

		// Rows are indexed by event position, so only rows cStart to cEnd are filled and read.
		float[,] imatr = new float[chordIndex, inputCount];	
		for (int i=0;i<fourLetterWords.Length;i++) {
			fourLetterWords[i] = false;
		}
		for (int i=0;i<pitchCombSpotted.Length;i++) {
			pitchCombSpotted[i] = false;
		}
		
		sbyte lowestChordMIDINoteValue = 0;
		sbyte prvChordLowestChordMIDINoteValue = 0;
		
		for (int ch = cStart; ch <= cEnd; ch++) {

			for (int i = 0; i < inputCount; i++) {
				imatr[ch,i] = 0f;
			}
			sbyte[] frets = events[ch].frets;

			// Column 0 is a constant input, so its weight acts as a bias. Column 7 holds log(1 +
			// the number of strings bending with a positive extent), so two bending strings give
			// ln 3.
			imatr[ch,0] = 1;
			imatr[ch,7] = 0;
			Expression[] expressions = events[ch].expressions;
			if (expressions != null) {
				int activeStringCountThatBend = 0;
				for (int s=0; s<chordStringCount; s++) {
					if (expressions[s] != null && expressions[s].IsBend()  
						&& expressions[s].extent > 0f) {
						activeStringCountThatBend++;
					}
				}
				imatr[ch,7] = Mathf.Log(1+activeStringCountThatBend);
			}
			if (events[ch].activeStringCount == 1) {
				int idx = 0;
				// For a single note, the first played string is found (the search stops at the
				// last string), and its fret goes into column 2.
				while (frets[idx] == -1 && idx+1 < chordStringCount) {
					idx++;
				}

				sbyte v = frets[idx];
				imatr[ch,2] = v;
			
				// Column 1 is set when the fret hashes of this note and the two before it,
				// weighted 1, 2 and 3, land on a table slot not seen earlier in this call.
				if (ch >= 2) {
					if (events[ch-1].activeStringCount == 1 && events[ch-2].activeStringCount == 1) {
						int fourLetterWord = HashFrets(frets);
						int fourLetterWordPrv1 = HashFrets(events[ch-1].frets);
						int fourLetterWordPrv2 = HashFrets(events[ch-2].frets);
						int pitchCombIdx = (1*fourLetterWord + 2*fourLetterWordPrv1 + 3*fourLetterWordPrv2) % pitchCombSpotted.Length;
						if (!pitchCombSpotted[pitchCombIdx]) {
							pitchCombSpotted[pitchCombIdx] = true;
							imatr[ch,1] = 1;
						}
					}
				}
				
				// Column 3 is the fret jump from the previous lowest fret, taken from the last
				// chord or the last single note depending on which came just before. If this
				// note's fret is not above zero it stays 0, unless the note starts the range.
				if (ch == cStart) {
					imatr[ch,3] = v;
				} else if (events[ch-1].activeStringCount > 1) {
					if (v > 0) {
						imatr[ch,3] = Mathf.Abs( (v - prvChordLowestChordMIDINoteValue) );
					}
				} else if (events[ch-1].activeStringCount == 1 && v > 0) { 
					imatr[ch,3] = Mathf.Abs( (v - lowestChordMIDINoteValue) );
				}

				if (v > 0) {
					lowestChordMIDINoteValue = v;
				}
				
			} else if (events[ch].activeStringCount > 1) {
				// For a chord, column 4 is the sounding-string count. Column 5 flags a normalized
				// shape with at least three sounding strings not seen earlier in this call. Column
				// 6 is the jump of the lowest fret above zero; a chord of only open strings takes
				// the previous chord's value.
				imatr[ch,4] = events[ch].activeStringCount;
				
				int chordActiveStringCount;
				sbyte chordLowestFret;
				int fourLetterWord;
				NormalizeFrets(frets, 
					out chordActiveStringCount, out chordLowestFret, 
					out fourLetterWord);
				if (chordLowestFret == -1) {
					chordLowestFret = prvChordLowestChordMIDINoteValue;
				}
				fourLetterWord %= fourLetterWords.Length;
				
				// New four-letter word?
				if (events[ch].activeStringCount >= 3 && !fourLetterWords[fourLetterWord]) {
					fourLetterWords[fourLetterWord] = true;
					imatr[ch,5] = 1;
				}
							
				if (ch == cStart) {
					imatr[ch,6] = chordLowestFret;
				} else if (events[ch-1].activeStringCount >= 2) {
					imatr[ch,6] = Mathf.Abs( (chordLowestFret - prvChordLowestChordMIDINoteValue) );
				} else if (events[ch-1].activeStringCount == 1)  {
					imatr[ch,6] = Mathf.Abs( (chordLowestFret - lowestChordMIDINoteValue) );
				}
				prvChordLowestChordMIDINoteValue = chordLowestFret;
			}
			// The gap to the previous event is capped at 2 seconds, and the first event of the
			// array is treated as having the capped gap.
			float dsPrv;
			if (ch == 0) {
				dsPrv = secondsUntilNextEvent;
			} else {
				dsPrv = events[ch].time - events[ch-1].time;
			}
			if (dsPrv > secondsUntilNextEvent) {
				dsPrv = secondsUntilNextEvent;
			}
			// Closer events weigh more: with chordIndex 10 and a 0.5 s gap the factor is ln 10 /
			// 1.35 ≈ 1.71. With chordIndex 1 the factor is ln 1 = 0, so every feature is zero and
			// the call returns 0.
			float entryPriority = Mathf.Log(chordIndex)/(moreRecentChordSpread + dsPrv);
			for (int i = 0; i < inputCount; i++) {
				
				imatr[ch,i] = entryPriority*imatr[ch,i];
			}
		}
		
		// Column 7 is then replaced in every row by its root mean square over the range, so the
		// bend feature reflects the whole window rather than one event.
		float intensity = 0;
		for (int ch = cStart; ch <= cEnd; ch++) { 
			float volume = imatr[ch,7];
			intensity += volume*volume;
		}
		intensity /= (cEnd - cStart + 1);
		intensity = Mathf.Sqrt(intensity);
		for (int ch = cStart; ch <= cEnd; ch++) { 
			imatr[ch,7] = intensity;
		}
		
		float onePerLengthFactor = 1f;
		float nnRes = 0;
		float nnSum = 0;
		float nnLS = 0;
		int n;

		for (int ch = cStart; ch <= cEnd; ch++) { 
			float vecProd = 0; 
			
			for (int i = 0 ; i < inputCount; i++) {
				vecProd += imatr[ch,i]*weightVectorNN[i];
			}
			
			nnSum += vecProd;
			nnLS += vecProd*vecProd;
		}		
		n = cEnd - cStart + 1;
		// Mean divided by RMS. An empty range or all-zero products would give 0/0, so they score 0.
		if (n <= 0 || nnLS == 0f) {
			return 0;
		}
		// When the sum is non-zero, dividing by mean over RMS reduces the result to the RMS of the
		// per-event products. For example, products 3 and 4 give sqrt(12.5) ≈ 3.54, before the cap
		// at maxScore.
		onePerLengthFactor = nnSum/n/Mathf.Sqrt(nnLS/n);
		nnRes = nnSum/(n*onePerLengthFactor);
		nnRes = (nnRes <= maxScore) ? nnRes : maxScore;
		return nnRes;
	}
}
}
