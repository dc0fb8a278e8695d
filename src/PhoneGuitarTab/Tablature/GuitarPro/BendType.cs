namespace PhoneGuitarTab.Tablature.GuitarPro
{
	/// <summary>
	/// Guitar Pro's bend types by their file codes; the tremolo-bar codes 6 to 11 have no names here.
	/// </summary>
	public enum BendType
	{
		None = 0,
		Bend = 1,
		BendRelease = 2,
		BendReleaseBend = 3,
		Prebend = 4,
		PrebendRelease = 5
	}
}
