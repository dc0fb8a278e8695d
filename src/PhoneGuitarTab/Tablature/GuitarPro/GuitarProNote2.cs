namespace PhoneGuitarTab.Tablature.GuitarPro
{
	/// <summary>
	/// One note of a beat.
	/// </summary>
	public class GuitarProNote2
	{
		/// <summary>
		/// 0 is the highest string.
		/// </summary>
		public int StringIndex { get; set; }
		public int FretNumber { get; set; }
		public bool IsTieNote { get; set; }
		public bool IsDeadNote { get; set; }
		public bool IsGhostNote { get; set; }
		public bool IsDotted { get; set; }
		public Fingering FingeringLeftHand { get; set; }
		public Dynamic Dynamic { get; set; }
		/// <summary>
		/// Null when the note has no effects.
		/// </summary>
		public GuitarProNote Effects { get; set; }
	}
}
