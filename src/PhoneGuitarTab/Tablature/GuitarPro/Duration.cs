namespace PhoneGuitarTab.Tablature.GuitarPro
{
	/// <summary>
	/// Note values by Guitar Pro's file codes (the same as LilyPondExporter.NoteDuration).
	/// </summary>
	public enum Duration : sbyte
	{
		Whole = -2,
		Half = -1,
		Quarter = 0,
		Eighth = 1,
		Sixteenth = 2,
		ThirtySecond = 3,
		SixtyFourth = 4
	}
}
