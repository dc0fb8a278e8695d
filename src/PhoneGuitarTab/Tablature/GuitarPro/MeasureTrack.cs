using System.Collections.Generic;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
	/// <summary>
	/// The beats one track plays in one measure.
	/// </summary>
	public class MeasureTrack
	{
		public List<GuitarProBeat> Beats { get; set; }
	}
}
