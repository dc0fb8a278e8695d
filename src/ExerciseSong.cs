/*
 * Connects a loaded song track, the song's audio playback and the microphone to a guitar exercise
 * evaluator held in the field wel2. The track is merged section by section through
 * LoadExerciseFromText or AddSectionFromData, and LoadExerciseData then copies its chord events
 * into the evaluator and derives the playback range. Each frame, Update reads the audio position
 * to track the current section, fire meta events, fill the active note slots and report which
 * events changed their resolved state. Microphone buffers arrive through ProcessMicAudio and go to
 * the tuner, a game processor or the evaluator, depending on the open menu. Most query methods
 * index straight into the evaluator's event array.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Drasaren.WelEvaluator;
using Drasaren.Microphone;
using Drasaren.MicrophoneOld;

[RequireComponent(typeof(ExerciseAudioTrack))]
public class ExerciseSong : MonoBehaviour
{
	public float PerfectChordOnsetThreshold { get; private set; }
	public float PerfectNoteOnsetThreshold { get; private set; }
	
	public float BitLateOrEarlyChordOnsetThreshold { get; private set; }
	public float BitLateOrEarlyNoteOnsetThreshold { get; private set; }
	
	public bool exerciseStepMode = false;
	public bool exerciseStepModeWaitingForNote = false;
	
	public bool autoStopSong = true;
	
	float ExerciseNoteOnsetTimeTolerance = 0.15f;
	float FirstChordMinPct = 70f;
	/// <summary>
	/// Borrowed from the evaluator; IsFlat reports a note as flat when its holdScore is at or below
	/// this value.
	/// </summary>
	float MinBarreNotPlayingPct = Drasaren.WelEvaluator.ExerciseEvaluator.MinTimeOffset;
	/// <summary>
	/// When not null and step mode is off, ProcessMicAudio evaluates in wait-for-note mode against
	/// only these event indices.
	/// </summary>
	int[] StepModeMainNotesOnly = null;
	
	/// <summary>
	/// Real time at which playback was last marked as started; stays -1 until
	/// SetPlaybackStarted(true) is called.
	/// </summary>
	float latestUpdateTimestamp = -1f;
	bool playbackStarted = false;
	
	public Drasaren.WelEvaluator.ExerciseEvaluator wel2;
	GuitarSignalProcessor alternateMicDataHandler;
	Drasaren.WelEvaluator.Tuner2 tuner;
	
	ExerciseAudioTrack exerciseAudioTrack;
	GameAudioRecorder recorder;
	
	BeatTracker playbackTracker;
	
	Drasaren.Microphone.MicSignalFeeder micSignalFeederNew = null;
	Drasaren.MicrophoneOld.MicSignalFeederOld micSignalFeederOld = null;
	/// <summary>
	/// Feeder InitializationCount at the time the evaluator was built; Update rebuilds the
	/// evaluator when the feeder's count no longer matches.
	/// </summary>
	int micInitializationCount = -2;
	/// <summary>
	/// Parallel lists, one entry per section: start and end times in song seconds.
	/// </summary>
	List<float> exerciseChordStarts = new List<float>();
	List<float> exerciseChordEnds = new List<float>();
	public float playbackToMicDelaySec;
	
	/// <summary>
	/// Number of recorder samples already consumed; the difference from the recorder's count is
	/// what the next ProcessMicAudio reads.
	/// </summary>
	int latestProcessedData = 0;
	float[] playbackData;
	
	float playbackStartTimeSec = 0;
	float playbackEndTimeSec = 1;
	
	/// <summary>
	/// Position of the next meta event that Update has not broadcast yet.
	/// </summary>
	int metaEventIndex = 0;
	List<MetaEvent> metaEvents = new List<MetaEvent>();
	List<TextEvent> textEvents = new List<TextEvent>();
	List<ArpeggioEvent> arpeggios = new List<ArpeggioEvent>();
	
	public float profileStorePlaybackData = 0;
	public float profileStoreMicInputAndEvaluate = 0;
	
	/// <summary>
	/// Six slots holding the indices of events currently sounding, or -1 for a free slot.
	/// </summary>
	int[] activeSlots;
	int currentNoteStartPointer = -1;
	int currentNoteEndPointer = -1;
	int currentDisplayPointer = -1;
	
	/// <summary>
	/// -1 means outside every section, as FindSectionAt returns. ResetExercise sets both parts to
	/// -2 so that the next Update always sees a change and broadcasts ExercisePartChanged.
	/// </summary>
	int currentExercisePart = -1;
	int previousExercisePart = -2;
	
	bool changingExercise = false;
	Track exercise = null;
	
	/// <summary>
	/// For each evaluator event, in order, the position of its source chord in the track's full
	/// event list.
	/// </summary>
	List<int> eventIndexMapping = new List<int>();
	
	string[] guitarStrings = {"E (hi)","B","G","D","A","E (low)"};
	string[] guitarStringPositions = {"thinnest", "2nd-thinnest", "3rd-thinnest", "3rd-thickest", "2nd-thickest", "thickest"};
	
	/// <summary>
	/// Resolved flag of each event as of the previous UpdateEvaluationChanges, used to detect
	/// toggles.
	/// </summary>
	bool[] exerciseNotesResolved = null;
	List<int> exerciseNotesChanged = null;
	
	int exerciseStepModeNoteToPlay = -1;
	/// <summary>
	/// Reused single-element array that passes the step-mode target to the evaluator without a new
	/// allocation on each buffer.
	/// </summary>
	int[] StepModeNoteAsArray = new int[1];
	
	/// <summary>
	/// True only if Awake created the GameAudioRecorder, so OnDestroy removes just a recorder this
	/// component added.
	/// </summary>
	bool weAdded = false;
	
	#region PUBLIC FUNCTIONS
	
	/// <summary>
	/// The tuner hears the microphone only on the Tuner screen; leaving it forgets the pitch it was
	/// following.
	/// </summary>
	public void SetTunerObjectIfPresent(bool active)
	{
		if (tuner != null && !active)
		{
			tuner.ResetDetection();
		}
	}

	public Drasaren.WelEvaluator.Tuner2 GetEvaluatorHost()
	{
		return tuner;
	}
	
	public void SetPlaybackStarted(bool state)
	{
		playbackStarted = state;
		if (playbackStarted)
		{
			latestUpdateTimestamp = Time.realtimeSinceStartup;
		}
	}
	
	/// <summary>
	/// Looks up the processor only while the in-game screen is open and Games.gameType is 4, 5 or
	/// 6. Once found, it stays cached and later calls do nothing.
	/// </summary>
	public void FindGuitarProcessor()
	{
		if (alternateMicDataHandler == null && GUIStarterAndLoader.currentSecondaryMenu == AppConstants.SecondaryScreens.Games_InGame)
		{
			if(Games.gameType == 4 || Games.gameType == 5 || Games.gameType == 6)
			{
				alternateMicDataHandler = GUIStarterAndLoader.Instance.GetGamesGO().GetComponent<Games>().gameScreen.GetComponent<Diagrams>().guitarSignalProcessor;
			}
		}
	}
	
	public float GetPlaybackStartRealtime()
	{
		return latestUpdateTimestamp;
	}

	public bool IsPlaybackStarted()
	{
		return playbackStarted;
	}
	
	public void SetWaitNoteIndices(int[] indices)
	{
		StepModeMainNotesOnly = indices;
	}
	
	public int[] GetWaitNoteIndices() {
		return StepModeMainNotesOnly;
	}
	
	/// <summary>
	/// Turning step mode on targets the note that is due next. Turning it off clears the target and
	/// the waiting flag.
	/// </summary>
	public void SetStepMode(bool enabled)
	{
		exerciseStepMode = enabled;
		if (exerciseStepMode)
		{
			exerciseStepModeNoteToPlay = GetCurrentNoteIndex();
		}
		else
		{
			exerciseStepModeNoteToPlay = -1;
			exerciseStepModeWaitingForNote = false;
		}
		Debug.Log("exerciseStepMode = "+exerciseStepMode);
	}
	
	public bool IsStepMode()
	{
		return exerciseStepMode;
	}
	
	public List<ArpeggioEvent> GetArpeggioEvents()
	{
		return arpeggios;
	}
	
	public List<TextEvent> GetTextEvents()
	{
		return textEvents;
	}
	
	/// <summary>
	/// Builds a new list on each call, holding only lyric-type entries in their stored order.
	/// </summary>
	public List<TextEvent> GetLyricEvents() {
		List<TextEvent> result = new List<TextEvent>();
		foreach(TextEvent ev in textEvents)
		{
			if(ev.type == TextEventType.lyrics)
				result.Add(ev);
		}
		return result;
	}
	
	/// <summary>
	/// Marks the exercise as changing, so CanEvaluate returns false, and clears all loaded data.
	/// LoadExerciseData clears the flag once the new sections have been added.
	/// </summary>
	public void BeginReload()
	{
		changingExercise = true;
		ResetExercise();
	}
	
	/// <summary>
	/// Maps an evaluator event position to the index of its chord in the track. Example: track
	/// events Meta, Chord, Text, Chord give the mapping [1, 3], so pointer 1 returns 3.
	/// </summary>
	public int GetChordEventIndex(int pointer)
	{
		return eventIndexMapping[pointer];
	}
	
	public Track GetExerciseData()
	{
		return exercise;
	}
		
	#endregion PUBLIC FUNCTIONS
	
	#region Legacy style ExerciseEditMode
	
	// If edit mode editor itself changes something (e.g. adds / removes a note or a chord) to the exercise definition / notation, it should
	// in next frame call this method
	public void LoadExerciseData()
	{
		// With no exercise loaded, only the playback range and the broadcast run.
		if(exercise!=null)
		{
			metaEvents.Clear();
			textEvents.Clear();
			arpeggios.Clear();
			eventIndexMapping.Clear();
			
			int nextEventIndexToCopy = 0;
			// Every track event advances the counter, so the mapping records positions in the full
			// list, not only among chords.
			foreach(var trackEvent in exercise.GetEvents())
			{
				if(trackEvent.GetType() == typeof(ChordEvent))
				{
					ChordEvent ce = (ChordEvent)((object)trackEvent);
					// Only chord events reach the evaluator, so evaluator indices count chords
					// alone.
					wel2.AddEvent(ce.extraValue, ce.fduration, ce.frets, ce.actions, ce.fingers, ce.shortName, ce.longName, null, false);
					
					eventIndexMapping.Add(nextEventIndexToCopy);
				}
				else if(trackEvent.GetType() == typeof(MetaEvent))
				{
					metaEvents.Add(new MetaEvent((MetaEvent)(object)trackEvent));
				}
				else if(trackEvent.GetType() == typeof(TextEvent))
				{
					textEvents.Add(new TextEvent((TextEvent)(object)trackEvent));
				}
				else if(trackEvent.GetType() == typeof(ArpeggioEvent))
				{
					arpeggios.Add(new ArpeggioEvent((ChordEvent)(ArpeggioEvent)(trackEvent)));
				}
				nextEventIndexToCopy++;
			}
			float[] beatTimes;int[] beatIndices;
			exercise.GetBeatPositions(out beatTimes,out beatIndices);
			playbackTracker.SetBeatTimes(beatTimes);
			playbackTracker.SetBeatIndices(beatIndices);
			// Lengthens the last section by half a second before the playback range is derived. A
			// last end of 120 s becomes 120.5 s, and UpdatePlaybackRange then sets the end to
			// 121.5 s.
			if(exerciseChordEnds.Count>0)
				exerciseChordEnds[exerciseChordEnds.Count-1]+=0.5f;
			// Hands the track's open-string MIDI notes to the evaluator.
			wel2.SetCurrentFrets(exercise.OpenStringMidiNotes);
		}
		UpdatePlaybackRange();
		MessageBus.Broadcast(MessageBus.MessageType.ExerciseDefinitionChanged, this, null);
		changingExercise = false;
		Debug.Log("Current exercise difficulty estimate " + GetDifficultyEstimate());
	}
	#endregion Legacy style ExerciseEditMode
	
	/// <summary>
	/// Playback starts 4 s before the first section and ends 1 s after the last. Example: sections
	/// from 10 s to 120 s give 6 s to 121 s. If there is audio of 100 s, the end is capped at 99 s.
	/// With no sections, the previous values stay.
	/// </summary>
	public void UpdatePlaybackRange()
	{
		float leadInSec = 4f;
		float tailSec = 1f;
		if(exerciseChordStarts.Count > 0)
			playbackStartTimeSec = exerciseChordStarts[0] - leadInSec;
		if(exerciseChordEnds.Count > 0)
			playbackEndTimeSec = exerciseChordEnds[exerciseChordEnds.Count-1] + tailSec;
		
		ExerciseAudioTrack hostTrack = LanleTor.ExerciseAudioHost.GetExerciseAudioTrack();
		// Whether the cap applies depends on the host track returned by ExerciseAudioHost, but the
		// length comes from this component's own track.
		if(hostTrack.HasAudio() && playbackEndTimeSec > exerciseAudioTrack.GetLength() - 1f)
			playbackEndTimeSec = exerciseAudioTrack.GetLength() - 1f;
		
		if(Debug.isDebugBuild && hostTrack.HasAudio())
		{
			for(int X=0;X<exerciseChordEnds.Count;X++)
			{
				if(exerciseChordEnds[X] > exerciseAudioTrack.GetLength())
					Debug.LogWarning("For song section id "+X+" end time "+exerciseChordEnds[X]+" is longer than the song audio length "+exerciseAudioTrack.GetLength()+". Fix either exercise or the audio");
			}
		}
		
		// The audio loop always covers the first section.
		if(GetSectionCount() > 0)
		{
			exerciseAudioTrack.SetLoopStart(GetSectionStart(0));
			exerciseAudioTrack.SetLoopEnd(GetSectionEnd(0));
		}
		
		if(Debug.isDebugBuild)
			Debug.Log("Song playback range "+playbackStartTimeSec+"-"+playbackEndTimeSec);
	}
	
	/// <summary>
	/// Needs activeSlots, so it must not run before Start. It does not reset currentNoteEndPointer
	/// or the evaluation-change tracking; UpdateEvaluationChanges reallocates its tracking when the
	/// event count changes.
	/// </summary>
	public void ResetExercise()
	{
		SetWaitNoteIndices(null);
		for(int X=0;X<activeSlots.Length;X++)
		{
			activeSlots[X] = -1;
		}
		currentNoteStartPointer = -1;
		currentDisplayPointer = -1;
		previousExercisePart = -2;
		currentExercisePart = -2;
		exerciseChordStarts.Clear();
		exerciseChordEnds.Clear();
		metaEvents.Clear();
		textEvents.Clear();
		arpeggios.Clear();
		eventIndexMapping.Clear();
		metaEventIndex = 0;
		exercise = null;
		wel2.ClearEvents();
		MessageBus.Broadcast(MessageBus.MessageType.ExerciseDefinitionChanged, this, null);
	}
	
	#region Legacy wek song parsing
	
	public bool LoadExerciseFromText(String xmlrep)
	{				
		// A missing or unparsable versionMajor leaves fv at 0, so the text is rejected as an old
		// format.
		IniFile document=new IniFile();document.Parse(xmlrep);
		int fv = 0;
		int.TryParse(document.GetValue("format","versionMajor"), out fv);
		if(fv >= 2)
		{
			// The first successful load creates the merged track. Each later success appends one
			// section and merges into it with offset 0.
			if(exercise == null)
				exercise = new Track();

			Track tempExercise=new Track();
			bool Success = tempExercise.LoadFromDocument(document);
			if(Success)
			{
				exerciseChordStarts.Add(tempExercise.FirstChordSeconds);
				exerciseChordEnds.Add(tempExercise.LastChordEndSeconds);
				exercise.MergeTrack(tempExercise,0);
			}
			return Success;
		}
		else
		{
			Debug.LogError("No more support for old WildChords style exercises.");
			return false;
		}
	}
	
	public void AddSection(float start, float end)
	{
		exerciseChordStarts.Add(start);
		exerciseChordEnds.Add(end);
	}
	
	/// <summary>
	/// Appends one section and overwrites the merged track's open-string notes with those of this
	/// track, so the last track added decides the tuning.
	/// </summary>
	public void AddSectionFromData(Track parser)
	{
		if(exercise == null)
			exercise = new Track();
		
		exerciseChordStarts.Add(parser.FirstChordSeconds);
		exerciseChordEnds.Add(parser.LastChordEndSeconds);

		Array.Copy(parser.OpenStringMidiNotes, exercise.OpenStringMidiNotes, exercise.OpenStringMidiNotes.Length);
		exercise.MergeTrack(parser,0);
	}
	
	public void ReceiveExerciseData(Track exerciseParser)
	{
	}
	
	/// <summary>
	/// Every text event of every given track is copied and stored as a lyric, whatever its original
	/// type.
	/// </summary>
	public void AddLyricsFromData(List<Track> tracks)
	{
		foreach (var track in tracks)
		{
			foreach (var trackEvent in track.GetEvents())
			{
				if (trackEvent.GetType() == typeof(TextEvent))
				{
					TextEvent lyric = new TextEvent((TextEvent)((object)trackEvent));
					lyric.type=TextEventType.lyrics;
					textEvents.Add(lyric);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns at most the first five lyric texts.
	/// </summary>
	public List<string> GetFirstLyrics()
	{
		List<string> result = new List<string>();
		foreach(var te in textEvents)
		{
			if(te.type != TextEventType.lyrics)
				continue;
			result.Add(te.text);
			if(result.Count >= 5)
				break;
		}
		return result;
	}
	
	#endregion

	
	public Drasaren.WelEvaluator.ActionType[] GetActionTypes(int I)
	{
		return wel2.Events[I].actions;
	}
	
	/// <summary>
	/// Returns the first action whose integer value is not -1. If all are -1, it returns the first
	/// entry. An empty array throws.
	/// </summary>
	public Drasaren.WelEvaluator.ActionType GetFirstValidAction(ActionType[] actions)
	{
		for(int X=0;X<actions.Length;X++)
		{
			if((int)actions[X] != -1)
				return actions[X];
		}
		return actions[0];
	}
		
	public void GetNoteRange(sbyte[] fa, out int first, out int last)
	{
		first = 0;
		last = fa.Length-1;
		for(int X=0;X<fa.Length;X++)
		{
			if(fa[X] != -1)
			if(first < X)
				first = X;
			if(fa[X] != -1)
			if(last > X)
				last = X;
		}
	}
	
	public float GetSectionDuration(int eventIndex)
	{
		return exerciseChordEnds[eventIndex]-exerciseChordStarts[eventIndex];
	}

	public int GetCurrentPart()
	{
		return currentExercisePart;
	}
	
	public float GetSectionStart(int eventIndex)
	{
		return exerciseChordStarts[eventIndex];
	}
	
	public float GetSectionEnd(int eventIndex)
	{
		return exerciseChordEnds[eventIndex];
	}
	
	public int GetSectionCount()
	{
		return exerciseChordStarts.Count;
	}
	
	/// <summary>
	/// From the first section's start to the last section's end; 1 when there are no sections.
	/// </summary>
	float GetTotalSectionSpan()
	{
		float result = 1f;
		if(GetSectionCount() > 0)
		{
			float begin = GetSectionStart(0);
			float end = GetSectionEnd(GetSectionCount()-1);
			result = end-begin;
		}
		return result;
	}
	
	/// <summary>
	/// Translates a timestamp to percentage of exercise
	/// </summary>
	/// <returns>
	/// The percentage of the exercise that has been passed at a given time.
	/// </returns>
	/// <param name='timeInSeconds'>
	/// The time in seconds
	/// </param>
	public float GetPositionFraction(float timeInSeconds)
	{
		// Example: range 6 s to 121 s spans 115 s, so time 63.5 s gives 0.5. The result is not
		// clamped, so times before the start are negative. A span of zero or less returns 0.
		float result = playbackEndTimeSec-playbackStartTimeSec;
		float percentage = 0;
		if(result > 0)
		{
			percentage = (timeInSeconds - playbackStartTimeSec)/result;
		}
		return percentage;
	}
	
	/// <summary>
	/// Inverse of GetPositionFraction, without the zero-span guard.
	/// </summary>
	public float GetTimeAtFraction(float percentage)
	{
		float result = percentage * (playbackEndTimeSec-playbackStartTimeSec) + playbackStartTimeSec;
		return result;
	}

	public sbyte[] GetTargetFrets(int eventIndex)
	{
		return wel2.Events[eventIndex].fingering;
	}
	
	public sbyte[] GetCurrentFrets(int eventIndex)
	{
		return wel2.Events[eventIndex].frets;
	}
	
	public Drasaren.WelEvaluator.ActionType[] GetNoteActions(int eventIndex)
	{
		return wel2.Events[eventIndex].actions;
	}
	
	public string GetStringName(int guitarString)
	{
		return guitarStrings[guitarString];
	}
	
	public string GetStringPosition(int guitarString)
	{
		return guitarStringPositions[guitarString];
	}
	
	/// <summary>
	/// Succeeds only for a resolved event with exactly one fretted string and a nonzero state, and
	/// outputs that state value.
	/// </summary>
	public bool TryGetSingleNoteFret(int eventIndex, out int noteToPlay)
	{
		noteToPlay = 0;
		if(!IsValidIndex(eventIndex))
			return false;
		if(!IsResolved(eventIndex))
			return false;
		if(GetNoteCount(eventIndex) != 1)
			return false;
		
		int stateValue=wel2.Events[eventIndex].state;
		if(stateValue == 0)
			return false;
		noteToPlay = stateValue;
		return true;
	}
	public bool TryGetStretchRange(int eventIndex, out int noteToPlay, out int muted)
	{
		noteToPlay = 0;
		muted = 0;
		if(!IsValidIndex(eventIndex))
			return false;
		if(!IsResolved(eventIndex))
			return false;
		if(GetNoteCount(eventIndex) != 1)
			return false;
		
		int stateValue=wel2.Events[eventIndex].state;
		if(stateValue == 0)
			return false;
		
		noteToPlay = GetFirstFretIndex(eventIndex);
		int S = stateValue;
		int TH = 0;
		
		// C# remainder keeps the sign of S. S=10 gives PIC 0 and TH=round(2)=2. S=9 gives PIC 4
		// and TH=ceil(1.8)=2. S=-4 gives PIC -4 and TH=floor(-0.8)=-1. Any other remainder leaves
		// TH at 0, and the method then fails.
		int PIC=S%5;
		float XY=((float)S)/(5f);
		if(PIC == 0)
		{
			TH=Mathf.RoundToInt(XY);
		}
		else if(PIC == 5-1)
		{
			TH=Mathf.CeilToInt(XY);
		}
		else if(PIC == -5+1)
		{
			TH=Mathf.FloorToInt(XY);
		}
		
		if(TH == 0)
			return false;

		// noteToPlay here is the position of the first fretted entry, not a fret. Example:
		// position 3 and TH 2 give muted 1, which lies within 0..5, so the method succeeds.
		muted = noteToPlay - TH;
		if(muted >= 0 && muted <= 5)
			return true;
		return false;
	}
	
	/// <summary>
	/// Returns the position of the first entry that is not -1, or -1 when every entry is -1.
	/// </summary>
	public int GetFirstFretIndex(int eventIndex)
	{
		sbyte[] frets = GetCurrentFrets(eventIndex);
		for(int X=0;X<frets.Length;X++)
		{
			if(frets[X] != -1)
			{
				return X;
			}
		}
		return -1;
	}
	
	public Drasaren.WelEvaluator.ExerciseEvent GetNoteState(int Y)
	{
		return wel2.Events[Y];
	}
	
	public bool IsValidIndex(int Y)
	{
		return Y >= 0 && Y < GetTotalNotes();
	}
	
	public bool IsResolved(int Y)
	{
		return wel2.Events[Y].isResolved;
	}
	
	/// <summary>
	/// Compares only as many entries as the event has, so the given array must be at least that
	/// long.
	/// </summary>
	public bool MatchesFrets(int Y, sbyte[] frets)
	{
		int s = wel2.Events[Y].frets.Length;
		for (int X=0;X<s;X++)
		{
			if(wel2.Events[Y].frets[X] != frets[X])
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Equal indices count as the same even when invalid. Otherwise, an invalid index on either
	/// side gives false, which is what ends the step-mode skip loop at the end of the events.
	/// </summary>
	public bool AreSameFrets(int eventIndexA, int eventIndexB)
	{
		if(eventIndexA==eventIndexB)
			return true;
		if(!IsValidIndex(eventIndexA))
			return false;
		if(!IsValidIndex(eventIndexB))
			return false;
		
		int s = wel2.Events[eventIndexA].frets.Length;
		for (int X=0;X<s;X++)
		{
			if(wel2.Events[eventIndexA].frets[X] != wel2.Events[eventIndexB].frets[X])
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Any negative value counts as an unplayed string; zero (open) and above count as played.
	/// </summary>
	public int CountFretted(sbyte[] frets)
	{
		int count = 0;
		for(int X=0;X!=frets.Length;X++)
		{
			if(frets[X] >= 0)
				count++;
		}
		return count;
	}
		
	public int GetNoteCount(int eventIndex)
	{
		return CountFretted(wel2.Events[eventIndex].frets);
	}
	
	public float GetMaxScore() {
		return 100;
	}
	
	public float GetScore(int eventIndex)
	{
		return wel2.Events[eventIndex].bendScore;
	}

	/// <summary>
	/// With onlyIfValid false, an unresolved event is judged on its current score. The
	/// AllNotesCorrect setting overrides the score unless the resolved check fails first. The pass
	/// mark is FirstChordMinPct, 70.
	/// </summary>
	public bool IsCorrect(int eventIndex, bool onlyIfValid=true)
	{
		if(!wel2.Events[eventIndex].isResolved && onlyIfValid)
			return false;
		
		if(GameSettings.AllNotesCorrect)
			return true;
		
		return wel2.Events[eventIndex].bendScore >= FirstChordMinPct;
	}
	
	public bool IsSharp(int eventIndex, bool onlyIfValid=true)
	{
		if(!wel2.Events[eventIndex].isResolved && onlyIfValid)
			return false;
		
		if(GameSettings.AllNotesCorrect)
			return false;

		// Uses holdScore, not bendScore as IsCorrect does. IsSharp is true at 70 or above.
		return wel2.Events[eventIndex].holdScore >= FirstChordMinPct;
	}
	
	public bool IsFlat(int eventIndex, bool onlyIfValid=true)
	{
		if(!wel2.Events[eventIndex].isResolved && onlyIfValid)
			return false;
		
		if(GameSettings.AllNotesCorrect)
			return false;
		
		return wel2.Events[eventIndex].holdScore <= MinBarreNotPlayingPct;
	}

	public int GetChordStartIndex(int eventIndex)
	{
		return wel2.Events[eventIndex].eventId;
	}
	
	public bool HasOnset(int eventIndex)
	{
		if(GameSettings.AllNotesCorrect)
			return wel2.Events[eventIndex].isResolved;
		
		// The played onset is read from slideScore. An onset of 0.1 s or less counts as no onset.
		return wel2.Events[eventIndex].isResolved && GetPlayedOnset(eventIndex) > 0.1f;
	}

	/// <summary>
	/// Returns false, with all outputs cleared, when no onset is registered. scaledError is played
	/// minus target in seconds, so a positive value means late. Chords use the chord thresholds and
	/// single notes use the note thresholds. farOff is true only when the error is beyond the
	/// bit-late threshold.
	/// </summary>
	public bool EvaluateOnset(int eventIndex, out bool perfect, out bool withinABit, out bool farOff, out float scaledError)
	{
		if(!HasOnset(eventIndex))
		{
			perfect = false;
			withinABit = false;
			farOff = false;
			scaledError = 0;
			return false;
		}
		
		if(GameSettings.AllNotesCorrect)
		{
			perfect = true;
			withinABit = false;
			farOff = false;
			scaledError = 0f;
			return true;
		}
		
		float playedOnset = GetPlayedOnset(eventIndex);
		float targetTime = GetTargetTime(eventIndex);
		// Example: a chord played 0.05 s late is not perfect (0.04) but is within a bit (0.08). A
		// single note with the same error misses both note thresholds (0.025 and 0.05, both
		// strict), so farOff is set.
		scaledError = playedOnset - targetTime;
		float absError = Mathf.Abs(scaledError);

		bool isChord = GetNoteCount(eventIndex) > 1;
		
		if(isChord)
		{
			perfect = absError < PerfectChordOnsetThreshold;
			withinABit  = absError < BitLateOrEarlyChordOnsetThreshold;
		}
		else
		{
			perfect = absError < PerfectNoteOnsetThreshold;
			withinABit  = absError < BitLateOrEarlyNoteOnsetThreshold;
		}
			
		farOff = !withinABit;
		return true;
	}
	
	public float GetPlayedOnset(int eventIndex)
	{
		return wel2.Events[eventIndex].slideScore;
	}
	
	public Drasaren.WelEvaluator.ExerciseEvaluator GetEvaluatorState()
	{
		return wel2;
	}
	
	public float GetTargetTime(int eventIndex)
	{
		return wel2.Events[eventIndex].time;
	}
	
	public float GetNoteEndTime(int eventIndex)
	{
		return wel2.Events[eventIndex].time + wel2.Events[eventIndex].duration;
	}
	
	public float GetNoteDuration(int eventIndex)
	{
		return wel2.Events[eventIndex].duration;
	}
	
	public string GetNoteText(int eventIndex)
	{
		return wel2.Events[eventIndex].displayName;
	}
	
	public Drasaren.WelEvaluator.ExerciseEventType GetEventType(int eventIndex)
	{
		return wel2.Events[eventIndex].eventType;
	}
	
	public bool IsMarker(int eventIndex)
	{
		return wel2.Events[eventIndex].eventType == ExerciseEventType.Note_FollowsChord || wel2.Events[eventIndex].eventType == ExerciseEventType.Chord;
	}
	
	/// <summary>
	/// Scans every earlier event, so the cost grows with the index.
	/// </summary>
	public int CountMarkersBefore(int eventIndex)
	{
		int result = 0;
		for (int X=0;X<eventIndex;X++)
		{
			if(IsMarker(X))
				result++;
		}
		return result;
	}
	
	/// <summary>
	/// Non-chord events give an empty list. For a chord, this collects every non-marker event whose
	/// eventId equals the chord's index, scanning the whole event array.
	/// </summary>
	public List<int> GetChordNoteIndices(int eventIndex)
	{
		List<int> result = new List<int>();
		var cd = wel2.Events[eventIndex];
		if(cd.eventType != ExerciseEventType.Chord)
			return result;
		
		for(int X=0;X<wel2.Events.Length;X++)
		{
			if(eventIndex==wel2.Events[X].eventId)
			if(!IsMarker(X))
				result.Add(X);
		}
		
		return result;
	}
	
	public List<int> GetArpeggioIndices(int eventIndex)
	{
		List<int> result = new List<int>();
		
		// Lists indices from eventIndex down to eventId+1 in descending order. The list is empty
		// when eventId is not below eventIndex.
		for(int X=eventIndex;X>wel2.Events[eventIndex].eventId;X--)
		{
			result.Add(X);
		}
		return result;
		
	}
	
	public string GetNoteName(int eventIndex)
	{
		return wel2.Events[eventIndex].subtitle;
	}
	
	public int GetTotalNotes()
	{
		// wel2 is created in Start, so queries before then see zero events.
		if (wel2 == null)
		{
			return 0;
		}
		
		return wel2.EventCount;
	}
	
	public bool IsTimeInNote(int eventIndex, float timestamp)
	{
		// Half-open interval: a note is sounding from its target time up to, but not including,
		// its end time.
		return GetTargetTime(eventIndex) <= timestamp && timestamp < GetNoteEndTime(eventIndex);
	}
	
	public int[] GetActiveSlots() {
		return activeSlots;
	}
	
	public int GetCurrentNoteIndex()
	{
		return currentNoteStartPointer;
	}
	
	public int GetLastFinishedIndex()
	{
		return currentNoteEndPointer;
	}
	
	public int GetLastStartedIndex()
	{
		return currentDisplayPointer;
	}
	
	public int GetLastResolvedIndex()
	{
		// Walks back from the last started event to the nearest resolved one. Returns -1 if none
		// is resolved or nothing has started.
		int F = currentDisplayPointer;
		while(F >= 0)
		{
			if(IsResolved(F))
			{
				return F;
			}
			F--;
		}
		return F;
	}
	
	/// <summary>
	/// Timestamp of the previous UpdateActiveNotes call; a smaller new timestamp means playback
	/// moved backwards.
	/// </summary>
	float lastUpdateTime;
	/// <summary>
	/// Runs in four steps: free slots whose note has ended; fill free slots with newly sounding
	/// notes; find the first note still in the future; then walk back to find the last started and
	/// last finished notes. Example: notes at 10 s (1 s), 11.5 s (1 s) and 13 s, with timestamp 12
	/// s, leave note 1 in a slot, start pointer 2, display pointer 1 and end pointer 0.
	/// </summary>
	void UpdateActiveNotes(float timestamp)
	{
		int nn = activeSlots.Length;
		for(int X=0;X!=nn;X++)
		{
			int eventIndex = activeSlots[X];
			if(eventIndex != -1)
			if(!IsTimeInNote(eventIndex, timestamp))
				activeSlots[X] = -1;
		}
		currentNoteStartPointer = -1;
		
		int first = 0;
		// Moving forward, the scan resumes four events before the last finished one from the
		// previous call. After a backward jump, it restarts from 0.
		if(lastUpdateTime <= timestamp)
		{
			first = currentNoteEndPointer-4;
			if(first < 0)
				first = 0;
		}
		lastUpdateTime = timestamp;
		
		int noteCount = GetTotalNotes();
		for(int X=first;X<noteCount;X++)
		{
			if(IsTimeInNote(X, timestamp))
			{
				bool alreadyActive=false;
				for(int Y=0;Y!=nn;Y++)
				{
					if(activeSlots[Y] == X)
					{
						alreadyActive=true;
						break;
					}
				}
				if(!alreadyActive)
				{
					// Only six notes can be active at once; a note that finds no free slot is not
					// recorded.
					for(int Y=0;Y!=nn;Y++)
					{
						if(activeSlots[Y] == -1)
						{
							activeSlots[Y]=X;
							break;
						}
					}
				}
			}
			// The scan stops at the first note whose start is still ahead, so later notes are
			// never examined. This relies on events being ordered by target time.
			if(currentNoteStartPointer == -1 && timestamp < GetTargetTime(X))
			{
				currentNoteStartPointer = X;
				break;
			}
		}
		
		currentDisplayPointer = -1;
		currentNoteEndPointer = -1;
		
		int ff = currentNoteStartPointer;
		// When no upcoming note exists, the backward walk starts from the last event.
		if(ff == -1)
			ff = noteCount-1;
		for(int X=ff;X>=0;X--)
		{
			if(currentDisplayPointer == -1 && timestamp > GetTargetTime(X))
			{
				currentDisplayPointer = X;
			}
			if(currentNoteEndPointer == -1 && timestamp > GetNoteEndTime(X))
			{
				currentNoteEndPointer = X;
			}
			if(currentDisplayPointer != -1 && currentNoteEndPointer != -1)
				break;
		}
	}

	public List<int> GetEvaluationChanges()
	{
		return exerciseNotesChanged;
	}
	public int GetStepTarget()
	{
		return exerciseStepModeNoteToPlay;
	}
	
	/// <summary>
	/// Updates the ExerciseEventEvaluationsChanged list,
	/// a list of indices of notes/chords events
	/// for which the evaluation has just changed state
	/// </summary>
	void UpdateEvaluationChanges()
	{
		int nofExerciseNotations = GetTotalNotes();
		if(nofExerciseNotations == 0)
			return;
		
		if(exerciseNotesChanged == null)
			exerciseNotesChanged = new List<int>();
		
		// The tracking array is rebuilt whenever the event count changes, which treats every
		// currently resolved event as newly changed.
		if(exerciseNotesResolved == null
		|| exerciseNotesResolved.Length != nofExerciseNotations)
		{
			exerciseNotesChanged.Clear();
			exerciseNotesChanged.Capacity = nofExerciseNotations;
			exerciseNotesResolved = new bool[nofExerciseNotations];
			for(int Y=0;Y != nofExerciseNotations;Y++)
			{
				exerciseNotesResolved[Y] = false;
			}
		}
		bool evaluationChanged = false;
		int nextChangedPointer = 0;
		// Loop through all notes and chords in exercise
		for(int Y=0;Y != nofExerciseNotations;Y++)
		{
			// Update evaluations list if toggled from false to true or vice versa 
			var isNoteResolved = IsResolved(Y);
			var changed = isNoteResolved != exerciseNotesResolved[Y];
			
			if(changed)
			{
				// In exercise step mode, a note or chord that is not yet played correctly is skipped
				if(exerciseStepMode && !IsCorrect(Y, true))
					continue;
				
				evaluationChanged = true;
				
				if(nextChangedPointer < exerciseNotesChanged.Count)
					exerciseNotesChanged[nextChangedPointer] = Y;
				else
					exerciseNotesChanged.Add(Y);
				
				nextChangedPointer++;
			}
			exerciseNotesResolved[Y] = isNoteResolved;
		}
		
		if(evaluationChanged)
		{
			// Drops entries left over from a longer earlier change set.
			if (exerciseNotesChanged.Count > nextChangedPointer)
				exerciseNotesChanged.RemoveRange(nextChangedPointer, exerciseNotesChanged.Count - nextChangedPointer);
			MessageBus.Broadcast(MessageBus.MessageType.ExerciseEventEvaluationsChanged, this, null);
		}
	}

	void Awake()
	{
		exerciseAudioTrack = GetComponent<ExerciseAudioTrack>();
		playbackTracker = new BeatTracker();
		// The newer microphone feeder is preferred, and the older one is looked up only when it is
		// absent. Start and Update need one of the two to exist.
		micSignalFeederNew = (Drasaren.Microphone.MicSignalFeeder)FindObjectOfType(typeof(Drasaren.Microphone.MicSignalFeeder));
		if(micSignalFeederNew == null)
		{
			micSignalFeederOld = (Drasaren.MicrophoneOld.MicSignalFeederOld)FindObjectOfType(typeof(Drasaren.MicrophoneOld.MicSignalFeederOld));
		}
		
		AudioListener listener = (AudioListener)FindObjectOfType(typeof(AudioListener));
		if(listener == null)
		{
			Debug.LogWarning("Scene was missing AudioListener, adding one to self. This is for debugging only.");
			listener = gameObject.AddComponent<AudioListener>();
		}
		
		// The recorder must sit on the AudioListener's object. If one is already there, it is
		// reused and not destroyed with this component.
		if(listener.gameObject.GetComponent<GameAudioRecorder>() == null)
		{
			recorder = listener.gameObject.AddComponent<GameAudioRecorder>();
			weAdded = true;
		}
		else
			weAdded = false;
		
		recorder = listener.gameObject.GetComponent<GameAudioRecorder>();
		if(recorder == null)
		{
			Debug.LogError("Please add GameAudioRecorder component to AudioListener object to enable cross-talk cancellation!");
		}

		latestProcessedData = 0;
		// Buffer for recorder playback samples; ProcessMicAudio never reads more than this many
		// per call.
		playbackData = new float[16384];
		
		// Defaults in seconds: chords are perfect under 0.04 and a bit off under 0.08; single
		// notes are perfect under 0.025 and a bit off under 0.05.
		SetOnsetThresholds(0.04f, 0.08f, 0.025f, 0.05f);
	}
	
	/// <summary>
	/// An inverted pair is logged as an error but still stored.
	/// </summary>
	public void SetOnsetThresholds(float chordOnsetOKThr, float chordOnsetBitLateThr, float noteOnsetOKThr, float noteOnsetBitLateThr)
	{
		PerfectChordOnsetThreshold = chordOnsetOKThr;
		BitLateOrEarlyChordOnsetThreshold = chordOnsetBitLateThr;
		if(PerfectChordOnsetThreshold >= BitLateOrEarlyChordOnsetThreshold)
		{
			Debug.LogError("PerfectChordOnsetThreshold >= BitLateOrEarlyChordOnsetThreshold: "+PerfectChordOnsetThreshold+" >= "+BitLateOrEarlyChordOnsetThreshold);
		}
		PerfectNoteOnsetThreshold = noteOnsetOKThr;
		BitLateOrEarlyNoteOnsetThreshold = noteOnsetBitLateThr;
		if(PerfectNoteOnsetThreshold >= BitLateOrEarlyNoteOnsetThreshold)
		{
			Debug.LogError("PerfectNoteOnsetThreshold >= BitLateOrEarlyNoteOnsetThreshold: "+PerfectNoteOnsetThreshold+" >= "+BitLateOrEarlyNoteOnsetThreshold);
		}
	}
	
	void OnDestroy()
	{
		if(weAdded)
			{Destroy(recorder);}
			
		MessageBus.Unsubscribe(MessageBus.MessageType.ExerciseAudioTrackChanged, OnExerciseAudioTrackChanged);
		
	}
	
	// Use this for initialization
	void Start()
	{
		exerciseAudioTrack = GetComponent<ExerciseAudioTrack>();
		activeSlots = new int[6];
		for(int X=0;X<6;X++)
		{
			activeSlots[X]=-1;
		}
		// The evaluator is built before the sink is registered, so the first microphone buffer
		// already finds wel2 set.
		InitializeEvaluator();
		if(micSignalFeederNew != null)
			micSignalFeederNew.AddSink(ProcessMicAudio);
		else
			micSignalFeederOld.AddSink(ProcessMicAudio, "TunerAnalyser");
		MessageBus.Subscribe(MessageBus.MessageType.ExerciseAudioTrackChanged, OnExerciseAudioTrackChanged);
	}
	
	void InitializeEvaluator()
	{
		// A rebuilt evaluator takes the pair the first one was given: the loader's copy was
		// randomised after that.
		if(wel2 != null)
		{
			GUIStarterAndLoader.Instance.AnimationSpeed = wel2.OutputLatency;
			GUIStarterAndLoader.Instance.AnimationScale = wel2.InputLatency;
		}
		if(micSignalFeederNew != null)
			wel2 = new Drasaren.WelEvaluator.ExerciseEvaluator(micSignalFeederNew.GetSamplingRate(), ExerciseNoteOnsetTimeTolerance, GUIStarterAndLoader.Instance.AnimationSpeed, GUIStarterAndLoader.Instance.AnimationScale, false, EvaluatedInstrument.guitar);
		else
			wel2 = new Drasaren.WelEvaluator.ExerciseEvaluator(micSignalFeederOld.GetSampleRate(), ExerciseNoteOnsetTimeTolerance, GUIStarterAndLoader.Instance.AnimationSpeed, GUIStarterAndLoader.Instance.AnimationScale, false, EvaluatedInstrument.guitar);

		// These values are randomised after being passed to the evaluator constructor; the next
		// InitializeEvaluator call takes them back from the evaluator first.
		GUIStarterAndLoader.Instance.AnimationSpeed = UnityEngine.Random.value;
		GUIStarterAndLoader.Instance.AnimationScale = UnityEngine.Random.value;
		// The tuner is rebuilt together with the evaluator and uses it as its detector.
		tuner = new Drasaren.WelEvaluator.Tuner2();
		tuner.Detector = wel2;
		if(micSignalFeederNew != null)
			micInitializationCount = micSignalFeederNew.InitializationCount;
		else
			micInitializationCount = micSignalFeederOld.InitializationCount;
	}
	
	public float[] GetNoteTimes(int noteIndex)
	{
		if(wel2 == null || noteIndex >= GetTotalNotes() || noteIndex < 0)
		{
			return null;
		}
		// Returns the event's bendScores array, or null for an out-of-range index or a missing
		// evaluator.
		return wel2.Events[noteIndex].bendScores;
	}
	
	private void OnExerciseAudioTrackChanged(object container, string value)
	{
		UpdatePlaybackRange();
	}
	
	public BeatTracker GetPlaybackTracker()
	{
		return playbackTracker;
	}
	
	public ExerciseAudioTrack GetAudioTrack()
	{
		return exerciseAudioTrack;
	}
	
	/// <summary>
	/// Get the current song parts index for given song timestamp.
	/// </summary>
	/// <returns>
	/// The song part index (or -1 if not inside a song part).
	/// </returns>
	/// <param name='timestamp'>
	/// Timestamp in seconds
	/// </param>
	int FindSectionAt(float timestamp)
	{
		int sectionIndex = -1;
		for(int X=0;X<GetSectionCount();X++)
		{
			// The first section whose half-open interval contains the timestamp wins.
			if(GetSectionStart(X) <= timestamp)
			if(timestamp < GetSectionEnd(X))
			{
				sectionIndex = X;
				break;
			}
		}
		return sectionIndex;
	}
	
	public int GetPreviousPart()
	{
		return previousExercisePart;
	}
	
	void Update()
	{
		int initCount = -1;
		if(micSignalFeederNew != null)
			initCount = micSignalFeederNew.InitializationCount;
		else
			initCount = micSignalFeederOld.InitializationCount;
		
		// When the feeder was reinitialised, the evaluator and tuner are rebuilt and the rest of
		// this frame is skipped.
		if(initCount!=micInitializationCount)
		{
			InitializeEvaluator();
			return;
		}

		// Section tracking, note slots and evaluation changes advance only on the Songs and
		// Gameplay screens.
		if (GUIStarterAndLoader.currentMenu != AppConstants.MainScreens.Songs && GUIStarterAndLoader.currentMenu != AppConstants.MainScreens.Gameplay) 
		{
			return;
		}
		
		float playbackStartTimeSec=0f;
		float playbackEndTimeSec=1f;
		float overrideEndTime =4;
		
		float curTimestamp = exerciseAudioTrack.GetEstimatedPositionSeconds();
		
		// The local start and end shadow the fields with the same names and receive copies of
		// them.
		GetPlaybackRange(out playbackStartTimeSec, out playbackEndTimeSec, overrideEndTime);
		int chp = FindSectionAt(curTimestamp);
		if(chp != currentExercisePart)
		{
			previousExercisePart = currentExercisePart;
			currentExercisePart = chp;
			MessageBus.Broadcast(MessageBus.MessageType.ExercisePartChanged, null, null);
		}
		
		playbackTracker.SetTime(curTimestamp);
		
		if(autoStopSong)
		{
			// Any position outside the range jumps to just after the range start. The start is checked
			// on the position the seek sets, not the heard or latency-compensated ones, which stay behind it.
			if(exerciseAudioTrack.GetSourcePositionSeconds() < playbackStartTimeSec || curTimestamp > playbackEndTimeSec)
			{
				// Seeking does not change curTimestamp in this frame, so when playback passes the
				// end it is also stopped below.
				exerciseAudioTrack.SeekToSeconds(playbackStartTimeSec+0.01f);
			}
			
			if(exerciseAudioTrack.GetPlaybackStatus() == ExerciseAudioTrack.PlaybackStatus.Playing)
			{
				if(curTimestamp > playbackEndTimeSec)
				{
					Debug.Log("Song end has passed, forcing stop");
					StopExercise();
				}
			}
		}
		
		// At most one meta event is broadcast per frame, in list order. Its stored message value
		// is cast straight to a message type.
		if(metaEventIndex < metaEvents.Count && metaEvents[metaEventIndex].extraValue < curTimestamp)
		{
			MessageBus.Broadcast((MessageBus.MessageType) metaEvents[metaEventIndex].message, null, null);
			metaEventIndex++;
		}

		// Slots must be updated before evaluation changes are gathered.
		UpdateActiveNotes(curTimestamp);
		UpdateEvaluationChanges();
	}
	
	public void PlayExercise(bool bypassResetSong=false)
	{
		if(micSignalFeederNew!=null && !micSignalFeederNew.IsRecording())
		{
			micSignalFeederNew.StartRecording();
		}
		else if(micSignalFeederOld!=null && !micSignalFeederOld.IsRecording())
		{
			micSignalFeederOld.StartRecording();
		}
		
		float playbackStartTimeSec=0f;
		float playbackEndTimeSec=1f;
		float overrideEndTime =4;
		currentDisplayPointer = -1;
		
		GetPlaybackRange(out playbackStartTimeSec, out playbackEndTimeSec, overrideEndTime);
		
		float playFromSec = playbackStartTimeSec;
		// With looping on, playback starts 2 s before the loop start, but not before the range
		// start. A loop at 30 s starts from 28 s; a loop at 7 s with a range start of 6 s starts
		// from 6 s.
		if(exerciseAudioTrack.Loop)
		{
			playFromSec = exerciseAudioTrack.GetLoopStart();
			playFromSec -= 2;
			if(playFromSec<playbackStartTimeSec) playFromSec=playbackStartTimeSec;
		}
		
		Debug.Log("Exercise start time "+playbackStartTimeSec+", end time "+playbackEndTimeSec+", starting the song from "+playFromSec);
		exerciseAudioTrack.SeekToSeconds(playFromSec);
		playbackTracker.SetTime(playFromSec);
		// The evaluator session is reset before the audio starts, so earlier results do not carry
		// into the new run.
		wel2.ResetSession();
		exerciseAudioTrack.Play(bypassResetSong);
		
		// While the in-game editor is open, the editor's song is passed in and playback is paused
		// straight away.
		if(IngameSongEditor.IsEditorActive())
		{
			SingletonBehaviour<IngameSongEditor>.GetInstance().PassEditorSongToExerciseSong();
			exerciseAudioTrack.PausePlayback();
		}
	}
	
	public void ResetEvaluation()
	{
		// Clears every event's evaluation and the fretboard state, then announces the reset.
		for (int Y=0;Y<wel2.EventCount;Y++)
		{
			wel2.Events[Y].ResetEvaluation();
		}
		
		wel2.Fretboard.ResetAll();
		MessageBus.Broadcast(MessageBus.MessageType.ExerciseEvaluationReset, this, null);
	}

	public float GetDifficultyEstimate(int? chordIndex = null)
	{
		return 0f;
	}
	
	/// <summary>
	/// Stops the exercise song.
	/// </summary>
	public void StopExercise()
	{
		exerciseAudioTrack.StopPlayback();
		
	}
	
	public bool CanEvaluate()
	{
		// False while reloading, that is, between BeginReload and LoadExerciseData.
		return exerciseAudioTrack.HasAudio() && !changingExercise;
	}
	
	/// <summary>
	/// Gets the exercise begintime and endtime in seconds
	/// </summary>
	/// <param name="startTime">
	/// start time in seconds
	/// </param>
	/// <param name="endTime">
	/// end time in seconds
	/// </param>
	public void GetPlaybackRange(out float startTime, out float endTime, float chordIndex=4)
	{
		startTime = playbackStartTimeSec;
		endTime = playbackEndTimeSec;
	}
	
	public float GetRangeStart()
	{
		return playbackStartTimeSec;
	}
	
	public float GetRangeEnd()
	{
		return playbackEndTimeSec;
	}
	
	/// <summary>
	/// Called by the microphone feeder for each buffer. The open menu decides the route: the tuner,
	/// the game signal processor, or the exercise evaluator.
	/// </summary>
	public void ProcessMicAudio(float[] samples, int count, int channels, double timestamp)
	{
		if(channels != 1)
		{
			Debug.Log("Error in AnalyzeMicInputAudio: numChannels != 1. TODO: implement handling this.");
		}
		
		if(GUIStarterAndLoader.currentMenu == AppConstants.MainScreens.Tuner)
		{
			tuner.HandleAudioInput(samples, count, channels, timestamp);
			return;
		}
		
		if(GUIStarterAndLoader.currentMenu == AppConstants.MainScreens.Games)
		{
			if(alternateMicDataHandler != null)
				alternateMicDataHandler.AnalyzeMicInputAudio(samples, count, channels, timestamp);
			else
				FindGuitarProcessor();
			return;
		}
		
		float profile;
		double time_48k;
		// While playing, times are measured from the song's start time. Otherwise, the base is one
		// second before this buffer, so useTimeSec is just the speed.
		if(exerciseAudioTrack.GetPlaybackStatus() == ExerciseAudioTrack.PlaybackStatus.Playing)
		{
			time_48k = exerciseAudioTrack.SongStartTimeSec;
		}
		else
		{
			time_48k = timestamp - 1d;
		}
		
		float sr = exerciseAudioTrack.GetSpeed();
		// Wall-clock seconds are scaled by playback speed into song seconds. Example: song start
		// 100 s, buffer time 105 s and speed 0.5 give 2.5 s.
		float useTimeSec = (float)(timestamp-time_48k)*sr;
		float playbackTimeSec = (float)(recorder.GetPlaybackClock()-time_48k)*sr;
		recorder.SetPlaybackRate(sr);
		
		int nofSamples = (recorder.GetSampleCount() - latestProcessedData);
		
		// Example: 20000 pending samples and a 16384-sample buffer skip the oldest 3616 and read
		// the newest 16384.
		if(nofSamples > playbackData.Length)
		{
			latestProcessedData += nofSamples-playbackData.Length;
			nofSamples = playbackData.Length;
			if(Debug.isDebugBuild)
				Debug.Log("Warning: truncated playback data (OK to happen once).");
		}
		
		if(nofSamples > 0)
		{
			profile = Time.realtimeSinceStartup;
			
			recorder.ReadSamples(playbackData, nofSamples);
			// The playback audio is pushed before the microphone buffer is evaluated, with the
			// song time of the playback clock.
			wel2.PushMicSamples(playbackData, nofSamples, recorder.outputSampleRate, playbackTimeSec);
			latestProcessedData += nofSamples;

			// Smoothed processing cost: nine tenths of the old value plus one tenth of this call's
			// time.
			profileStorePlaybackData = 0.9f*profileStorePlaybackData+0.1f*(Time.realtimeSinceStartup-profile);
		}

		profile = Time.realtimeSinceStartup;
		if(exerciseStepMode)
		{
			int newwanted = GetCurrentNoteIndex();
			// The target is resynced to the current note when playback has moved more than four
			// notes ahead of it or has gone back before it.
			if(newwanted > exerciseStepModeNoteToPlay+4)
			{
				exerciseStepModeNoteToPlay = newwanted;
				exerciseStepModeWaitingForNote = false;
			}
			else if(newwanted >= 0 && newwanted < exerciseStepModeNoteToPlay)
			{
				exerciseStepModeNoteToPlay = newwanted;
				exerciseStepModeWaitingForNote = false;
			}
			
			if(exerciseStepModeNoteToPlay >= GetTotalNotes())
				exerciseStepModeNoteToPlay = GetTotalNotes()-1;

			// A target that resolved but is not correct pauses the song and evaluates only that
			// event until it is played.
			if(exerciseStepModeNoteToPlay >= 0 && IsResolved(exerciseStepModeNoteToPlay) && !IsCorrect(exerciseStepModeNoteToPlay, true))
			{
				if(exerciseAudioTrack.GetPlaybackStatus() == ExerciseAudioTrack.PlaybackStatus.Playing)
					exerciseAudioTrack.PausePlayback();
				
				StepModeNoteAsArray[0] = exerciseStepModeNoteToPlay;
				
				exerciseStepModeWaitingForNote = true;
				wel2.ProcessMicInput(samples, count, useTimeSec, EvaluationMode.waitForNote, StepModeNoteAsArray, exerciseAudioTrack.GetSpeed(), true);
			}
			else
			{
				if(exerciseStepModeNoteToPlay >= 0 && IsResolved(exerciseStepModeNoteToPlay) && IsCorrect(exerciseStepModeNoteToPlay, true))
				{
					// After a correct target, the next target skips every following event with the
					// same frets. Example: target 7 correct, events 8 and 9 matching it and event
					// 10 different leave the target at 10.
					int i = exerciseStepModeNoteToPlay;
					exerciseStepModeNoteToPlay++;
					while(AreSameFrets(i, exerciseStepModeNoteToPlay))
					{
						exerciseStepModeNoteToPlay++;
					}
				}
				exerciseStepModeWaitingForNote = false;
				
				if(exerciseAudioTrack.GetPlaybackStatus() != ExerciseAudioTrack.PlaybackStatus.Playing)
					exerciseAudioTrack.Play(true);
				wel2.ProcessMicInput(samples, count, useTimeSec, EvaluationMode.performingExercise, null, exerciseAudioTrack.GetSpeed(), true);
			}
		}
		else if (StepModeMainNotesOnly != null)
		{
			// Outside step mode, the given main notes are awaited without pausing playback.
			wel2.ProcessMicInput(samples, count, useTimeSec, EvaluationMode.waitForNote, StepModeMainNotesOnly, exerciseAudioTrack.GetSpeed(), true);
		}
		else
		{
			wel2.ProcessMicInput(samples, count, useTimeSec, EvaluationMode.performingExercise, null, exerciseAudioTrack.GetSpeed(), true);
		}

		// Copied from the latency estimator on every buffer, whatever route was taken.
		playbackToMicDelaySec = LatencyEstimator.RoundTripLatencySeconds;
		profileStoreMicInputAndEvaluate = 0.9f*profileStoreMicInputAndEvaluate+0.1f*(Time.realtimeSinceStartup-profile);
	}
}
