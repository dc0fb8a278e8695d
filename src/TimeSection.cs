/*
 * Splits a song into named sections at measure markers, counted in rolled-out positions, each with
 * an inclusive range of exercise events. BuildSections derives the measure ranges; event indices
 * start at -1, meaning none.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PhoneGuitarTab.Tablature.GuitarPro;

public class TimeSection 
{
	public TimeSection (String sectionId,int measureIndexFrom,int measureIndexTo,int FirstExerciseEventIndex = -1,int LastExerciseEventIndex = -1) 
	{
		this.SectionId = sectionId;
		this.FirstMeasureIndex = measureIndexFrom;
		this.LastMeasureIndex = measureIndexTo;
		this.FirstExerciseEventIndex = FirstExerciseEventIndex;
		this.LastExerciseEventIndex = LastExerciseEventIndex;
	}

	public String SectionId { get; set; }
	public int FirstMeasureIndex { get; set; }
	public int LastMeasureIndex { get; set; }

	public int FirstExerciseEventIndex { get; set; }
	public int LastExerciseEventIndex { get; set; }

	public int ExerciseEventCount()
	{
		// Inclusive count: events 3 to 7 give 5.
		if (FirstExerciseEventIndex == -1 || LastExerciseEventIndex == -1)
			return 0;

		int numEvents = LastExerciseEventIndex - FirstExerciseEventIndex + 1;

		return numEvents;
	}

	/// <summary>
	/// Each marked measure opens a section named after its marker; later measures extend it until
	/// the next marker. Measures before the first marker join no section, and indices are
	/// rolled-out positions.
	/// </summary>
	public static List<TimeSection> BuildSections(PhoneGuitarTab.Tablature.GuitarPro.GuitarProSong pGuitarProFile )
	{
		GuitarProMeasure[] measures = pGuitarProFile.Body.Measures;
		int[] activeMeasures = GuitarProHelpers.GetRolledOutMeasureIds(measures);

		List<TimeSection> sections = new List<TimeSection> ();

		// parse menu sections
		TimeSection currentSection = null;
	
		int max = activeMeasures.Length;
		for (int iMeasure = 0; iMeasure < max; iMeasure++)
		{
			GuitarProMeasure currentMeasure = measures[activeMeasures[iMeasure]];
			if (currentMeasure.PresenceMarker != null)
			{
				TimeSection sectionInfo = new TimeSection(currentMeasure.PresenceMarker.Name, iMeasure, iMeasure);
				currentSection = sectionInfo;
				sections.Add(sectionInfo);
			}
			
			if (currentSection != null)
			{
				currentSection.LastMeasureIndex = iMeasure;
			}
		}
		
		// if nobody asked us for sections, put a section with the whole gp file. 
		if (sections.Count == 0)
		{
			// Without markers, one section spans every rolled-out measure, 0 to max-1.
			TimeSection defaultSection = new TimeSection("Full song", 0, max-1);
			sections.Add(defaultSection);
		}

		return sections;
	}
}
