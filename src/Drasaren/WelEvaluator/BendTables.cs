using System.Collections.Generic;

namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// Coefficient tables of the note, bend and chord scores, and the ranks of known chords.
	///
	/// No trained data exists, so every table holds the plainest values that make the rules work:
	/// a score is 100 times the share of the salience that lies on the expected note or string (a
	/// played target scores 100, silence and a wrong note score near 0); biases, mean and neighbour
	/// weights are 0 except the neighbour weight of single notes, which takes off what a stronger
	/// neighbouring note has; thresholds ask for half of a clean note's value. Rank 0 is the single
	/// note row; ranks 1 and up are the open chords of the chord library, in standard tuning; a chord
	/// whose rank is negative (derived) uses the same values.
	/// </summary>
	public static class BendTables
	{
		const int StringCount = 6;

		/// <summary>
		/// Known chord keys (frets from the lowest string to the highest, x for a muted string), by
		/// rank from 1.
		/// </summary>
		static readonly string[] chordKeys = { "320003", "xx0232", "022000", "x32010", "x02220", "022100", "x02210", "xx3211", "xx0231" };

		static readonly int RankCount = chordKeys.Length + 1;

		/// <summary>
		/// Percussive note thresholds: onset strength, loudness ratio, peakiness, crosstalk ratio.
		/// </summary>
		public static readonly float[] PercussiveThresholds = { 0.5f, 0.5f, 0.5f, 0.5f };

		/// <summary>
		/// Per rank, five blocks of StringCount: note, mean, bias, neighbour weights and the
		/// second-neighbour limit.
		/// </summary>
		public static readonly float[] NoteWeights = Blocks(30, RankCount, new[] { 100f, 0f, 0f, -100f, 0f });

		/// <summary>
		/// Pass, onset, relative onset and crosstalk thresholds of single notes. A clean pluck's onset
		/// strength (its salience rise over the score curve) is about 0.3, so its threshold is 0.15.
		/// </summary>
		public static readonly float[,] NoteThresholds = Row(Blocks(4 * StringCount, 1, new[] { 50f, 0.15f, 0.5f, 0.5f }));

		/// <summary>
		/// Per rank, three blocks of StringCount: bend onset salience, mean and constant weights.
		/// </summary>
		public static readonly float[] BendOnsetWeights = Blocks(30, RankCount, new[] { 100f, 0f, 0f });

		/// <summary>
		/// Bend minimums: amplitude, relative diffSal, normalised diffSal, RMS ratio. The evaluator
		/// scales the diffSal ones by 0.7; a clean pluck's relative diffSal is about 0.3, so 0.2
		/// asks for half of it.
		/// </summary>
		public static readonly float[,] BendMinimums = Row(Blocks(4 * StringCount, 1, new[] { 0.01f, 0.2f, 0.5f, 0.5f }));

		/// <summary>
		/// Per known rank, five fingerings of StringCount frets in standard tuning, highest string
		/// first; -100 for a string not played, so it stays below 0 in any tuning.
		/// </summary>
		public static readonly int[] KnownFingerings = BuildFingerings();

		/// <summary>
		/// Scoring type of each known rank and of each derived rank (by its magnitude): 0, the
		/// clamped weighted sum.
		/// </summary>
		public static readonly int[] ChordScoringTypes = new int[RankCount];
		public static readonly int[] DerivedChordScoringTypes = new int[RankCount + StringCount];

		/// <summary>
		/// Per rank: score, punch and crosstalk thresholds; -1 uses the defaults. A strum's punch (the
		/// mean of its strings' largest one-frame salience rise) is about 0.18 when the strings start
		/// together, but falls when they start apart or softer: strings 30 ms apart at half the level
		/// give about 0.04, so the threshold is 0.02. The score threshold keeps a wrong chord out.
		/// </summary>
		public static readonly float[] ChordThresholds = Fill(3 * RankCount, -1f);
		public static readonly float[] DefaultChordThresholds = { 50f, 0.02f, 0.5f };

		/// <summary>
		/// Chord string weights (shared equally by the strings the rank's chord plays, so a chord
		/// played clean scores 100), mute weights (0) and bias (0), 13 per rank; the derived table is
		/// for derived ranks, which play the strings of the known rank of the same magnitude.
		/// </summary>
		public static readonly float[,] ChordStringWeights = Row(ChordWeights(RankCount));
		public static readonly float[,] DerivedChordStringWeights = Row(ChordWeights(RankCount + StringCount));

		/// <summary>
		/// Positive string score weights: salience 100, mean, bias and neighbour 0; 24 per rank.
		/// </summary>
		public static readonly float[,] PositiveStringWeights = Row(Blocks(24, RankCount, new[] { 100f, 0f, 0f, 0f }));
		public static readonly float[,] DerivedPositiveStringWeights = Row(Blocks(24, RankCount + StringCount, new[] { 100f, 0f, 0f, 0f }));

		/// <summary>
		/// Negative (mute) string score weights: all 0, so no string is judged muted by these tables.
		/// </summary>
		public static readonly float[,] NegativeStringWeights = new float[1, 24 * RankCount];
		public static readonly float[,] DerivedNegativeStringWeights = new float[1, 24 * (RankCount + StringCount)];

		/// <summary>
		/// The rank of a known chord key, or -1.
		/// </summary>
		public static int GetChordRank(string chordKey)
		{
			int index = System.Array.IndexOf(chordKeys, chordKey);
			return index < 0 ? -1 : index + 1;
		}

		/// <summary>
		/// The rank of the known chord whose played strings are the same and whose frets differ the
		/// least (in standard tuning), or -1 when none plays the same strings.
		/// </summary>
		public static int FindNearestRank(sbyte[] frets, sbyte[] tuning, sbyte[] referenceTuning)
		{
			int best = -1;
			int bestDistance = int.MaxValue;
			for (int rank = 1; rank < RankCount; rank++)
			{
				int distance = 0;
				for (int s = 0; s < StringCount && distance != int.MaxValue; s++)
				{
					int known = KnownFingerings[s + 5 * StringCount * rank];
					bool played = frets[s] != -1;
					if (played != known >= 0)
					{
						distance = int.MaxValue;
					}
					else if (played)
					{
						distance += System.Math.Abs(frets[s] + tuning[s] - referenceTuning[s] - known);
					}
				}
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = rank;
				}
			}
			return best;
		}

		static float[] ChordWeights(int ranks)
		{
			float[] table = new float[13 * ranks];
			for (int rank = 0; rank < ranks; rank++)
			{
				string key = rank > 0 && rank <= chordKeys.Length ? chordKeys[rank - 1] : "000000";
				int muted = key.Length - key.Replace("x", "").Length;
				for (int s = 0; s < StringCount; s++)
				{
					if (key[StringCount - 1 - s] != 'x')
					{
						table[s + 13 * rank] = 1f / (StringCount - muted);
					}
				}
			}
			return table;
		}

		static int[] BuildFingerings()
		{
			int[] table = new int[5 * StringCount * RankCount];
			for (int rank = 0; rank < RankCount; rank++)
			{
				for (int f = 0; f < 5; f++)
				{
					for (int s = 0; s < StringCount; s++)
					{
						int fret = -100;
						if (rank > 0)
						{
							char c = chordKeys[rank - 1][StringCount - 1 - s];
							fret = c == 'x' ? -100 : c - '0';
						}
						table[s + f * StringCount + 5 * StringCount * rank] = fret;
					}
				}
			}
			return table;
		}

		/// <summary>
		/// A table of strides of strideLength values, each made of blocks of StringCount values:
		/// block k holds blockValues[k], blocks past them 0.
		/// </summary>
		static float[] Blocks(int strideLength, int strides, float[] blockValues)
		{
			List<float> table = new List<float>();
			for (int r = 0; r < strides; r++)
			{
				for (int i = 0; i < strideLength; i++)
				{
					int block = i / StringCount;
					table.Add(block < blockValues.Length ? blockValues[block] : 0f);
				}
			}
			return table.ToArray();
		}

		static float[] Fill(int count, float value)
		{
			float[] table = new float[count];
			for (int i = 0; i < count; i++)
			{
				table[i] = value;
			}
			return table;
		}

		static float[,] Row(float[] values)
		{
			float[,] table = new float[1, values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				table[0, i] = values[i];
			}
			return table;
		}
	}
}
