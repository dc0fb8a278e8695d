namespace PhoneGuitarTab.Tablature
{
	/// <summary>
	/// One measure of a TabTrack; the tab model holds measures only as a list so far.
	/// </summary>
	public class TabMeasure
	{
	}
}
