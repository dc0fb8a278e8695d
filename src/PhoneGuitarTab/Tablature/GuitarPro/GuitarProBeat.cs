namespace PhoneGuitarTab.Tablature.GuitarPro
{
	public class GuitarProBeat
	{
		public Duration Duration { get; set; }
		public bool DottedNotes { get; set; }
		/// <summary>
		/// Notes in the time of a tuplet (3 for a triplet); 0 for none.
		/// </summary>
		public int NTuplet { get; set; }
		public bool RestBit { get; set; }
		public bool EmptyBit { get; set; }
		/// <summary>
		/// Which strings the beat plays, index 0 the highest.
		/// </summary>
		public bool[] Strings { get; set; }
		/// <summary>
		/// The notes in string order; empty, never null, on a rest.
		/// </summary>
		public GuitarProNote2[] Notes { get; set; }
		/// <summary>
		/// Null when the beat changes nothing.
		/// </summary>
		public MixTable MixTableChange { get; set; }
		/// <summary>
		/// Null when the beat shows no chord.
		/// </summary>
		public Chord ChordDiagram { get; set; }

		public class MixTable
		{
			/// <summary>
			/// Null when the tempo does not change.
			/// </summary>
			public MixTableItem Tempo { get; set; }
		}

		public class MixTableItem
		{
			public int NewValue { get; set; }
		}

		public class Chord
		{
			public string Name { get; set; }
		}
	}
}
