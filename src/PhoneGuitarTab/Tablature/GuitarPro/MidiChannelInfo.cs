namespace PhoneGuitarTab.Tablature.GuitarPro
{
	public class MidiChannelInfo
	{
		/// <summary>
		/// General MIDI program.
		/// </summary>
		public int Instrument { get; set; }
		/// <summary>
		/// Guitar Pro's channel volume, 0 to 16.
		/// </summary>
		public int Volume { get; set; }
	}
}
