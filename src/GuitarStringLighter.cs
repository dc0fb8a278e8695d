/*
 * Each frame, colors the six guitar strings from the current exercise song and pushes only the
 * colors that changed to every light setter. Strings with a fret in the previewed note get
 * upcomingColor. Strings in the first active slot get a color fading from lightUpColor toward
 * clearColor as playback passes the note. The string that TryGetStretchRange reports for the last
 * started note gets wrongStringColor and a "played" animation. Colors are staged in
 * nextStringColors during Update, then ApplyUpdatedColors copies the changed entries into
 * updatedStringColors. SetSkipUpdate pauses the whole pass.
 */
using UnityEngine;

public class GuitarStringLighter : SingletonBehaviour<GuitarStringLighter>
{
	/// <summary>
	/// The kinds of string light, by their index in guitarStringLightSetters.
	/// </summary>
	public enum GtrStringLinesType
	{
		Bars
	}

	[HideInInspector]
	public GuitarStringLightSetterToRenderer[] guitarStringLightSetters;

	public Color lightUpColor = new Color(0.0f, 1.0f, 0.0f, 0.5f);
	public Color upcomingColor = new Color(0.5f, 0.5f, 0.0f, 0.5f);
	public Color clearColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);
	public Color wrongStringColor = new Color(1.0f, 0.0f, 0.0f, 0.5f);

	/// <summary>
	/// Colors wanted for this frame, one per string; later writes in Update override earlier ones,
	/// so the wrong-string color set last wins.
	/// </summary>
	private Color[] nextStringColors;
	/// <summary>
	/// Colors last sent to the setters; ApplyUpdatedColors compares against these so unchanged
	/// strings cost no setter calls.
	/// </summary>
	private Color[] updatedStringColors;

	/// <summary>
	/// Event id whose wrong string is currently shown. It is only updated when TryGetStretchRange
	/// succeeds, so an event without a result is checked again every frame.
	/// </summary>
	private int previousHighlighterWrongStringEventId = -2;
	private int currentWrongStringId = -1;
	private bool skipUpdate;
	private GtrStringObjects gtrStringsRef;
	
	void Awake()
	{
		// The arrays are fixed at six strings, so any string index passed to SetColorsForString
		// must be 0 to 5.
		nextStringColors = new Color[6];
		updatedStringColors = new Color[6];

		for (int i =0; i < updatedStringColors.Length; i++)
		{
			updatedStringColors [i] = Color.black;
			nextStringColors [i] = Color.black;
		}
	}

	// Use this for initialization
	void Start()
	{
		RegisterSingleton ();

		// May stay null if no GtrStringObjects exists; both animation calls check for that.
		gtrStringsRef = FindObjectOfType(typeof(GtrStringObjects)) as GtrStringObjects;
		
		// Stages clearColor against the black in updatedStringColors, so the first
		// ApplyUpdatedColors pushes every string.
		ClearAllStrings();
	}
	
	void OnDestroy()
	{
		UnregisterSingleton ();
	}

	public void SetSkipUpdate(bool aState)
	{
		skipUpdate = aState;
	}

	// Update is called once per frame
	void Update()
	{
		if(skipUpdate)
			return;

		ExerciseSong song = LanleTor.ExerciseAudioHost.GetExerciseSong();
			
		if( song == null )
			return;

		int currentPreviewingCountdownEventId = song.GetCurrentNoteIndex();
		if(currentPreviewingCountdownEventId >= 0)
		{
			sbyte[] frets = song.GetCurrentFrets(currentPreviewingCountdownEventId);
			for(int stringId = 0; stringId < frets.Length; stringId++)
			{
				// Skipped so the preview pass does not overwrite the wrong-string color still held
				// in nextStringColors from an earlier frame.
				if(stringId == currentWrongStringId)
					continue;
				
				if(frets[stringId] >= 0)
					SetColorsForString(stringId, upcomingColor);
				else
					SetColorsForString(stringId, clearColor);
			}
		}
		else
		{
			ClearAllStrings();
		}
			
		int[] closestEventIds = song.GetActiveSlots();
		int closestEventId = closestEventIds[0];
		
		if( closestEventId >= 0 )
		{
			float eventTime = song.GetTargetTime( closestEventId );
			ExerciseAudioTrack audioData = LanleTor.ExerciseAudioHost.GetExerciseAudioTrack();
			float songTime = audioData.GetEstimatedPositionSeconds();
				
			float lightUpDurationMsec = 2.00f;
			// This is a lerp factor, not milliseconds. With a song time of 10.2 s and an event at
			// 10.0 s it is 0.4; before the event it clamps to 0 (full lightUpColor), and it caps
			// at 0.8 so the color never reaches clearColor.
			float timeToEventMsec = ( songTime - eventTime ) * lightUpDurationMsec;
			const float maximumFadeAmount = 0.8f;
			timeToEventMsec = Mathf.Clamp( timeToEventMsec, 0.0f, maximumFadeAmount );
			
			sbyte[] frets = song.GetCurrentFrets( closestEventId );
			Color currentColor = Color.Lerp( lightUpColor, clearColor, timeToEventMsec );
			for(int stringIndex = 0; stringIndex < frets.Length; stringIndex++)
			{
				if( frets[stringIndex] >= 0 )
					SetColorsForString( stringIndex, currentColor );
			}
		}
			
		if(currentPreviewingCountdownEventId < 0 && closestEventId < 0)
			ClearAllStrings();
			
		// Only a change of event id triggers a new wrong-string lookup; the previous string's
		// animation is returned to idle first.
		int wrongStringEventId = song.GetLastStartedIndex();
		if(previousHighlighterWrongStringEventId != wrongStringEventId)
		{
			// release old
			if (gtrStringsRef != null)
				gtrStringsRef.PlayStringAnimation(currentWrongStringId, "idle");

			// show new
			currentWrongStringId = -1;
			int errorFretId;
			int errorStringId;
			if(song.TryGetStretchRange(wrongStringEventId, out errorFretId, out errorStringId))
			{
				SetColorsForString(errorStringId, wrongStringColor);
				currentWrongStringId = errorStringId;
				previousHighlighterWrongStringEventId = wrongStringEventId;

				if (gtrStringsRef != null)
					gtrStringsRef.PlayStringAnimation(currentWrongStringId, "played");
			}
		}
		
		// Runs last, so every override above is settled before anything reaches the renderers.
		ApplyUpdatedColors();
	}
	
	public void ApplyUpdatedColors()
	{
		int stringCount = updatedStringColors.Length;
		
		for(int i = 0; i < stringCount; i++)
		{
			// Per-string change detection: setters are called only for strings whose staged color
			// differs from the last applied one, and then for every non-null setter.
			if(updatedStringColors[i] != nextStringColors[i])
			{
				for(int j = 0; j != guitarStringLightSetters.Length; ++j)
				{
					GuitarStringLightSetterToRenderer guitarStringSetter = guitarStringLightSetters[j];
					if(guitarStringSetter != null)
						guitarStringSetter.SetGuitarStringColor(i, nextStringColors[i]);
				}
				updatedStringColors[i] = nextStringColors[i];
			}
		}
	}
	
	/// <summary>
	/// Only stages the color; nothing is visible until ApplyUpdatedColors runs.
	/// </summary>
	public void SetColorsForString(int stringIndex, Color newColor)
	{
		nextStringColors[stringIndex] = newColor;
	}
	
	void ClearAllStrings()
	{
		for (int i = 0; i < 6; i++)
			SetColorsForString(i, clearColor);
	}
}
