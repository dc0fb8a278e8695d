namespace PhoneGuitarTab.Tablature.GuitarPro
{
	/// <summary>
	/// Guitar Pro's finger codes.
	/// </summary>
	public enum Fingering
	{
		None = -1,
		Thumb = 0,
		Index = 1,
		MiddleFinger = 2,
		RingFinger = 3,
		LittleFinger = 4
	}
}
