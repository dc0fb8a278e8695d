/*
 * Draws a 512 by 8 strip of exercise progress into the texture shown by this object's RawImage:
 * yellow vertical lines at section starts and, on each string's row, a colored bar that fades
 * across each note. Changes to the exercise or the audio track trigger a full redraw, while
 * evaluation changes redraw only the events the song reports as changed. SetPixel writes reach the
 * GPU only on Apply, which full redraws call at once and evaluation updates call at most once per
 * second.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class ExerciseEventMiniMarkers : MonoBehaviour
{
	private Texture2D markersTexture;
	private Color clearColor = new Color(1f, 1f, 1f, 0f);
	/// <summary>
	/// Holds one color per string, refilled for each event by MarkEventId and sized for six
	/// strings.
	/// </summary>
	private Color[] colorsPerString = new Color[6];
	
	private float lastTimeEvaluationsChanged;

	
	void Awake()
	{
		markersTexture = new Texture2D(512, 8, TextureFormat.ARGB32, false);
	}

	void Start()
	{	
		RawImage rawImage = base.gameObject.GetComponent<RawImage>();
		rawImage.texture = markersTexture;

		// register for these event so the mini markers will be updated
		MessageBus.Subscribe(MessageBus.MessageType.ExerciseEventEvaluationsChanged, new MessageBus.EventSignature(this.EvaluationsChanged));
		MessageBus.Subscribe(MessageBus.MessageType.ExerciseDefinitionChanged, new MessageBus.EventSignature(this.ExerciseDataChanged));
		MessageBus.Subscribe(MessageBus.MessageType.ExerciseAudioTrackChanged, new MessageBus.EventSignature(this.ExerciseDataChanged));

		// call for the first time
		this.ExerciseDataChanged(null, null);
	}
	
	void OnDestroy()
	{
		// unregister from these events
		MessageBus.Unsubscribe(MessageBus.MessageType.ExerciseEventEvaluationsChanged, new MessageBus.EventSignature(this.EvaluationsChanged));
		MessageBus.Unsubscribe(MessageBus.MessageType.ExerciseDefinitionChanged, new MessageBus.EventSignature(this.ExerciseDataChanged));
		MessageBus.Unsubscribe(MessageBus.MessageType.ExerciseAudioTrackChanged, new MessageBus.EventSignature(this.ExerciseDataChanged));
	}
	
	void EvaluationsChanged(Object sender, string data)
	{
		if(SingletonBehaviour<MainGameplayController>.Instance.NoFeedbackToUser)
		{
			return;
		}
		
		ExerciseSong currentExercise = LanleTor.ExerciseAudioHost.GetExerciseSong();
		List<int> eventsToUpdate = currentExercise.GetEvaluationChanges();
		UpdateAllMarkers(eventsToUpdate);
		
		// update texture at most once per second to avoid large amount of useless processing
		float time = Time.time;
		// Example: if the texture was last applied at 3.0, an update at 3.5 is drawn but not
		// applied, and an update at 4.2 applies both.
		if (this.lastTimeEvaluationsChanged + 1 < time)
		{
			markersTexture.Apply();
			this.lastTimeEvaluationsChanged = time;
		}
	}
	
	void ExerciseDataChanged(Object sender, string data)
	{
		// Clearing first removes the previous exercise's markers, and sections are drawn before
		// notes so that note bars overwrite section lines on the rows they share.
		ClearTexture();
		MarkSections();
		UpdateAllMarkers();
		markersTexture.Apply();
	}
	
	void MarkSections()
	{
		float texWidth = markersTexture.width;
		
		ExerciseSong exData = LanleTor.ExerciseAudioHost.GetExerciseSong();
		
		for(int m = 0; m < exData.GetSectionCount(); ++m)
		{
			float sectionMarkerTime = exData.GetSectionStart(m);
			// Example: a section starting a quarter of the way through lands at pixel 0.25 * 512 =
			// 128.
			float sectionMarkerPos = exData.GetPositionFraction(sectionMarkerTime) * texWidth;
			
			// draw a vertical line
			for(int i = 0; i < markersTexture.height; ++i)
			{
	    		markersTexture.SetPixel((int)(sectionMarkerPos), i, Color.yellow);
			}
		}
	}

	void UpdateAllMarkers(List<int> updateList = null)
	{
		TabBlocks tabBlocks = SingletonBehaviour<TabBlocks>.GetInstance();
		if (tabBlocks == null)
			return;

		ExerciseSong exData = LanleTor.ExerciseAudioHost.GetExerciseSong();

		float tWidth = markersTexture.width;

		// A null list means every note is redrawn; otherwise only the listed event ids are
		// redrawn.
		if (updateList == null)
		{
			int eventsCount = exData.GetTotalNotes();
			for(int e = 0; e != eventsCount; ++e)
			{
				MarkEventId(exData, tabBlocks, e, tWidth);
			}
		}
		else 
		{
			for(int e = 0; e < updateList.Count; ++e)
			{
				MarkEventId(exData, tabBlocks, updateList[e], tWidth);
			}
		}
	}


	// -----------------------------------
	//	Utils
	// -----------------------------------

	static void SetSingleColorToBuffer(Color[] colorsPerString, Color32 color)
	{
		int bufferSize = colorsPerString.Length;
		for(int e = 0; e != bufferSize; ++e)
		{
			colorsPerString[e] = color;
		}
	}
	
	void MarkEventId(ExerciseSong exData, TabBlocks tabBlocks, int eventId, float tWidth )
	{
		int beginPixel = (int)(exData.GetPositionFraction(exData.GetTargetTime(eventId)) * tWidth);
		int endPixel = (int)(exData.GetPositionFraction(exData.GetNoteEndTime(eventId)) * tWidth);
		
		sbyte[] fretBuffer = exData.GetCurrentFrets(eventId);

		bool useChordRules = tabBlocks.ShouldUseChord(eventId);

		int bufferSize = fretBuffer.Length;
		
		var tabColors = tabBlocks.tabColors;

		// A resolved note shows pass or fail in one color on all strings; otherwise chords use
		// their chord-name color and single notes get one color per finger.
		if (exData.IsResolved(eventId))
		{
			bool evalPassed = exData.IsCorrect(eventId, true);
			Color ec = evalPassed ? tabColors.successfullChordBlockColor : tabColors.failedChordBlockColor;
			SetSingleColorToBuffer(colorsPerString, ec);
		}
		else if (useChordRules)
		{
			Color cc = tabColors.GetColorForChordName(exData.GetNoteText(eventId));
			SetSingleColorToBuffer(colorsPerString, cc);
		}
		else
		{
			sbyte[] fingerBuffer = exData.GetTargetFrets(eventId);
			for(int f = 0; f != bufferSize; ++f)
			{
				colorsPerString[f] = tabColors.GetColorForFingerId(fingerBuffer[f]);
			}
		}

		// Alpha fades across the bar: pixels 10 to 13 give a step of 0.25, so a color starting at
		// alpha 1 goes 1, 0.75, 0.5, 0.25.
		float alphaStep = 1.0f / (endPixel - beginPixel + 1);


		for(int f = 0; f != bufferSize; ++f)
		{
			// Strings are read in reverse, so buffer index 5 is drawn on row 1 and index 0 on row
			// 6, leaving rows 0 and 7 for section lines only. A negative fret means that string is
			// not drawn.
			int fretId = fretBuffer[5 - f];
			
			if(fretId < 0)
			{
				continue;
			}
			
			Color c = colorsPerString[5 - f];
			
			for(int i = beginPixel; i <= endPixel; ++i)
			{
				markersTexture.SetPixel(i, f+1, c);
				c.a -= alphaStep;
			}
		}
	}
	
	void ClearTexture()
	{
		int width = markersTexture.width;
		int height = markersTexture.height;
		for(int x = 0; x != width; ++x)
		{
			for(int y = 0; y < height; ++y)
			{
				markersTexture.SetPixel(x, y, clearColor);
			}
		}
	}
}
