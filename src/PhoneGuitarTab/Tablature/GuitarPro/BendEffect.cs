namespace PhoneGuitarTab.Tablature.GuitarPro
{
	public class BendEffect
	{
		public BendType Type { get; set; }
		/// <summary>
		/// Height in hundredths of a tone: 100 is a whole tone.
		/// </summary>
		public int Value { get; set; }
		public BendPoint[] Points { get; set; }
	}
}
