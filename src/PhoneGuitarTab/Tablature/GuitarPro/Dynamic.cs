namespace PhoneGuitarTab.Tablature.GuitarPro
{
	/// <summary>
	/// Note dynamics, the same values as ChordEvent.Dynamic (Guitar Pro's file codes 1 to 8 less 1).
	/// </summary>
	public enum Dynamic
	{
		Invalid = -1,
		PPP = 0,
		PP = 1,
		P = 2,
		MP = 3,
		MF = 4,
		F = 5,
		FF = 6,
		FFF = 7
	}
}
