namespace PhoneGuitarTab.Tablature.GuitarPro
{
	public class BendPoint
	{
		/// <summary>
		/// Where in the note the point lies, 0 to 60.
		/// </summary>
		public int Position { get; set; }
		/// <summary>
		/// Height in quarter tones.
		/// </summary>
		public int Value { get; set; }
	}
}
