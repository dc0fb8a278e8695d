namespace PhoneGuitarTab.Tablature.GuitarPro
{
	public class GuitarProTrack
	{
		public string Name { get; set; }
		public bool IsDrumsTrack { get; set; }
		/// <summary>
		/// Index into the song's MidiChannels (port * 16 + channel, from 0).
		/// </summary>
		public int Channel { get; set; }
		public int StringNumber { get; set; }
		/// <summary>
		/// Open-string MIDI notes, index 0 the highest string, one per string.
		/// </summary>
		public int[] StringTuning { get; set; }
	}
}
