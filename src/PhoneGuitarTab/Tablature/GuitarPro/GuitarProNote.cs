namespace PhoneGuitarTab.Tablature.GuitarPro
{
	/// <summary>
	/// The effects of a note.
	/// </summary>
	public class GuitarProNote
	{
		public bool HammerOnPullOff { get; set; }
		public Slide Slide { get; set; }
		/// <summary>
		/// Null when the note is not bent.
		/// </summary>
		public BendEffect Bend { get; set; }
	}
}
