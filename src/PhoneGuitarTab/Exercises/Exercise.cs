namespace PhoneGuitarTab.Exercises
{
	/// <summary>
	/// The exercises' namespace, which the song editor imports; no exercise type is used yet.
	/// </summary>
	public class Exercise
	{
	}
}
