/*
 * Holds one tablature track's index, name, drum flag, string count and measures, with Measures
 * starting as an empty list.
 */
using System;
using System.Collections.Generic;

namespace PhoneGuitarTab.Tablature
{
	public class TabTrack
	{
		public TabTrack()
		{
			Measures = new List<TabMeasure>();
		}

		public int Index { get; set; }
		public string Name { get; set; }
		public bool IsDrum { get; set; }
		public int StringNumber { get; set; }
		public IList<TabMeasure> Measures { get; set; }
	}
}
