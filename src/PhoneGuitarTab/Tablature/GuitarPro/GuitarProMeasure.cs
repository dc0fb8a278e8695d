namespace PhoneGuitarTab.Tablature.GuitarPro
{
	/// <summary>
	/// A measure header: every measure carries the time signature in effect, its marker, and its
	/// repeat signs.
	/// </summary>
	public class GuitarProMeasure
	{
		public byte NumeratorSignature { get; set; }
		public byte DenominatorSignature { get; set; }
		/// <summary>
		/// Null when the measure has no marker.
		/// </summary>
		public Marker PresenceMarker { get; set; }
		public bool RepeatOpen { get; set; }
		/// <summary>
		/// How many times the repeat closed here is played again; 0 for no repeat close.
		/// </summary>
		public int RepeatClose { get; set; }
		/// <summary>
		/// Bit n set: this measure is played on pass n + 1 of the enclosing repeat; 0 when the
		/// measure is not an alternate ending.
		/// </summary>
		public int AlternateEndings { get; set; }

		public class Marker
		{
			public string Name { get; set; }
		}
	}
}
