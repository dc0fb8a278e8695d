namespace PhoneGuitarTab.Tablature.GuitarPro
{
	/// <summary>
	/// Guitar Pro's slide kinds by their file codes.
	/// </summary>
	public enum Slide
	{
		IntoFromAbove = -2,
		IntoFromBelow = -1,
		None = 0,
		ShiftSlide = 1,
		LegatoSlide = 2,
		OutDownward = 3,
		OutUpward = 4
	}
}
