/*
 * Turns one Guitar Pro track into note events timed in audio seconds and plays them as sampled
 * MIDI notes while the host reports the playback position. SetGuitarProFileAndTrack must follow
 * LoadSong on the grid; it builds noteGroupsList, sorted by start time, with tied notes folded
 * into longer durations. Once SetDoPlay(true) is set, each SetCurrentPlaybackPositionSeconds call
 * finds the next event and schedules it up to 50 ms early through the player added in Awake. Bent
 * notes get a coroutine that reshapes their source's pitch while they sound.
 */
using UnityEngine;
using LanleTor;
using System.Collections;
using System.Collections.Generic;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine.UI;

public class GuitarProTrackSynthesizer : MonoBehaviour,INotesTrackSynthesizer
{
	public AudioSampleMidiPlayer MidiPlayer { get; private set;}
	public PhoneGuitarTab.Tablature.GuitarPro.GuitarProSong GuitarProFile { get; private set;}
	public int TrackIndexToPlay { get; private set;}
	public GuitarProTimeGrid GpTimeGrid { get; private set;}

	int[] openStringMidiNotes;

	void Awake()
	{
		if(MidiPlayer == null)
		{
			MidiPlayer = gameObject.AddComponent<AudioSampleMidiPlayer>();
		}
	}
	
	bool doPlay = false;
	/// <summary>
	/// Ignored when song or grid is null; the grid must already be loaded, since the whole
	/// rolled-out range is converted at once.
	/// </summary>
	public void SetGuitarProFileAndTrack(PhoneGuitarTab.Tablature.GuitarPro.GuitarProSong song, int tracktoPlay, GuitarProTimeGrid bpGrid)
	{
		if(song == null)
		{
			return;
		}

		if(bpGrid == null)
		{
			return;
		}

		GuitarProFile = song;
		this.GpTimeGrid = bpGrid;
		TrackIndexToPlay = tracktoPlay;
		// MIDI note of each open string, indexed by note.StringIndex.
		openStringMidiNotes = GuitarProFile.Body.Tracks[TrackIndexToPlay].StringTuning;

		noteGroupsList = GetAudioTimedNotesForTrack(GuitarProFile,GpTimeGrid,TrackIndexToPlay,0,(GpTimeGrid.RolledOutMeasureIds.Length-1));
	}

	/// <summary>
	/// Covers rolled-out positions measureIndexStart to measureIndexEnd inclusive.
	/// </summary>
	public static List<AudioTimedNotes> GetAudioTimedNotesForTrack(GuitarProSong song, GuitarProTimeGrid bpGrid, int trackId,int measureIndexStart,int measureIndexEnd)
	{
		List<AudioTimedNotes> noteGroupsList = new List<AudioTimedNotes>();
		AudioTimedNotesStartTimeComparer comparer = new AudioTimedNotesStartTimeComparer ();
		int trackCount = song.Body.Tracks.Length;
		PhoneGuitarTab.Tablature.GuitarPro.MeasureTrack[] measureTrackPairArray = song.Body.MeasureTrackPairs;
		for(int i = measureIndexStart;i <= measureIndexEnd;i++)
		{
            // This value indexes Body.Measures and MeasureTrackPairs, while the grid is queried
            // with the rolled-out position i.
            int rolledOutMeasureIndex = bpGrid.RolledOutMeasureIdAt(i);

            PhoneGuitarTab.Tablature.GuitarPro.GuitarProMeasure measure = song.Body.Measures[rolledOutMeasureIndex];
            float totalBeatsForMeasure = GuitarProHelpers.GetNumericTimeSignature((int)measure.NumeratorSignature, (int)measure.DenominatorSignature);
			PhoneGuitarTab.Tablature.GuitarPro.MeasureTrack measurePair = measureTrackPairArray[rolledOutMeasureIndex * trackCount + trackId];

			List<PhoneGuitarTab.Tablature.GuitarPro.GuitarProBeat> beatsList= measurePair.Beats;
			int totalBeats = beatsList.Count;

			// Resets per measure; the wraps below keep it under the measure length if durations
			// overrun.
			float currentBeatInMeasure = 0;

			for(int j=0;j<totalBeats;j++)
			{
				PhoneGuitarTab.Tablature.GuitarPro.GuitarProBeat currentBeat = beatsList[j];
                float beatDur = GuitarProHelpers.GetBeatDuration(currentBeat);
                
                // Rests and empty beats yield no event but still advance the position.
                if(currentBeat.RestBit || currentBeat.EmptyBit)
				{
					currentBeatInMeasure += beatDur;
					if(currentBeatInMeasure >= totalBeatsForMeasure)
					{
						currentBeatInMeasure -= totalBeatsForMeasure;
					}
					continue;
				}
                
				float beginTime = bpGrid.AudioTimeAtMeasureBeat(i,currentBeatInMeasure);
				// An end past the measure length carries over inside AudioTimeAtMeasureBeat: beat
				// 3 plus 1 in a 4-beat measure ends at beat 0 of measure i+1.
				float endTime = bpGrid.AudioTimeAtMeasureBeat(i,currentBeatInMeasure+beatDur);

				AudioTimedNotes pair = new AudioTimedNotes(currentBeat,beginTime,endTime);

				int index = noteGroupsList.BinarySearch(pair,comparer);

				if(index < 0)
				{
					index = ~index;
				}
				// On an equal start time the new event goes before the one found.
				noteGroupsList.Insert(index,pair);
				currentBeatInMeasure += beatDur;
				if(currentBeatInMeasure >= totalBeatsForMeasure)
				{
					currentBeatInMeasure -= totalBeatsForMeasure;
				}
			}
		}

		ProcessTiedNotes(noteGroupsList);
		return noteGroupsList;
	}

	/// <summary>
	/// Lengthens each event whose sounding notes are all continued by tie notes on the same strings
	/// in following events. Example: strings 1 and 3 in A, ties on 1 and 3 in B, a tie only on 1 in
	/// C: A ends where B ends.
	/// </summary>
	public static void ProcessTiedNotes(List<AudioTimedNotes> noteGroupsList)
	{
		int beatCount = noteGroupsList.Count;
		List<GuitarProNote2> nonTieNotesList = new List<GuitarProNote2>();

		for(int i=0;i<beatCount;i++)
		{
			AudioTimedNotes current = noteGroupsList[i];
			nonTieNotesList.Clear();
			for(int n = 0; n < current.beat.Notes.Length; n++)
			{
				GuitarProNote2 note = (current.beat.Notes[n]);
				// Tie and dead notes are not held from this event, so later events need not
				// continue them.
				if(note.IsTieNote == false && note.IsDeadNote == false)
				{
					nonTieNotesList.Add(note);
				}
			}

			int candidateEndTime = -1;
			for(int j=i+1;j<beatCount;j++)
			{
				AudioTimedNotes next = noteGroupsList[j];
				// calculate intersection
				int ties = 0;
				for(int cn=0;cn < nonTieNotesList.Count;cn++)
				{
					GuitarProNote2 matchTommorowNote = nonTieNotesList[cn];
					for(int n = 0; n < next.beat.Notes.Length; n++)
					{
						GuitarProNote2 note = (next.beat.Notes[n]);
						if(note.IsTieNote == true && note.StringIndex == matchTommorowNote.StringIndex)
						{
							ties++;
							break;
						}
					}
				}

				bool hasAllTies = (ties == nonTieNotesList.Count);

				if(hasAllTies)
				{
					candidateEndTime = j;
				}
				else
				{
					break;
				}
			}

			if(candidateEndTime != -1)
			{
				current.endTime = noteGroupsList[candidateEndTime].endTime;
			}
		}
	}

	public static float GetGainForDynamic(Dynamic dyn)
	{
		float gain = 1.0f;
		// FFF down to PPP map to 1.0 down to 0.3 in steps of 0.1; Invalid and other values play at
		// full gain.
		switch(dyn)
		{
		case Dynamic.FFF:gain = 1.0f;break;
		case Dynamic.FF:	gain =0.9f; break;
		case Dynamic.F:	gain= 0.8f; break;
		case Dynamic.MF:	gain= 0.7f; break;
		case Dynamic.MP:	gain= 0.6f; break;
		case Dynamic.P:	gain= 0.5f; break;
		case Dynamic.PP:	gain= 0.4f; break;
		case Dynamic.PPP:	gain= 0.3f; break;
		case Dynamic.Invalid:	gain= 1.0f; break;
		default: gain = 1.0f; break;
		}
		return gain;
	}

	public void PlayGPBeat (PhoneGuitarTab.Tablature.GuitarPro.GuitarProBeat beat, float timeToEvent, float duration)
	{
		GuitarProNote2[] array = beat.Notes;
		int arraySize = array.Length;
		for (int i = 0; i < arraySize; i++)
		{
			GuitarProNote2 note = beat.Notes [i];

			// Tie notes are skipped because ProcessTiedNotes already lengthened the note they
			// continue.
			if (note.IsDeadNote || note.IsGhostNote || note.IsTieNote) {
				continue;
			}

			// Open string plus fret: 40 plus fret 5 gives 45.
			float	midiNote = openStringMidiNotes[note.StringIndex] + note.FretNumber;
			float gain = GetGainForDynamic(note.Dynamic);

			int playerId = MidiPlayer.PlayMidiNote (midiNote, timeToEvent, duration, gain);

			// A negative id means no source was started, so there is nothing to bend.
			if(playerId >= 0 && note.Effects != null && note.Effects.Bend != null)
			{
				int soundId = 0;
				// The pitch ratio is measured against the first instrument sample's MIDI note.
				float sampleMidiNote = MidiPlayer.InstrumentSamples.soundSamples[soundId].midiNote;
				AudioSource bendAudioSrc = MidiPlayer.GetAudioSourceById (playerId);
				StartCoroutine (ChangeBendPitchWhilePlaying (bendAudioSrc, midiNote, sampleMidiNote, note.Effects.Bend, timeToEvent, duration));
			}
		}
	}

	public static float ConvertGPBendValueToSemitones(int gpBend)
	{
		// 0.02 semitones per unit: 50 is one semitone, 100 a whole tone.
		return 0.02f * (float)gpBend;
	}

	IEnumerator ChangeBendPitchWhilePlaying (AudioSource bendAudioSrc, float midiNote, float sampleMidiNote, PhoneGuitarTab.Tablature.GuitarPro.BendEffect bend, float timeToEvent, float duration)
	{
		// Waits for the note onset before shaping its pitch.
		yield return new WaitForSeconds (timeToEvent);

		BallPositionInterpolator animationCurve = new BallPositionInterpolator();

		float startTime = Time.realtimeSinceStartup;
		float endTime = startTime;
		for (int i = 0; i < bend.Points.Length; i++)
		{
			// Position is read as a fraction of 60 across the duration; pitch is 2^(semitones/12)
			// relative to the sample. Example: note 45, sample 40, bend 50 gives 2^(6/12) ≈ 1.41.
			float timePosition = (((float)bend.Points [i].Position) / 60.0f) * duration + startTime;
			float bendStrength = Mathf.Pow(2.0f, (midiNote - sampleMidiNote + ConvertGPBendValueToSemitones((int)bend.Points [i].Value)) / 12.0f);
			animationCurve.Add(new BallPositionInterpolator.TimeAndPosition(timePosition
			                                                               , new Vector3(bendStrength, 0f))
			                           );
			endTime = timePosition;
		}

		// Sets the pitch once per frame until the last bend point's time.
		while (startTime < endTime)
		{
			bendAudioSrc.pitch = animationCurve.GetPositionAtTime (startTime).x;
			yield return null;
			startTime = Time.realtimeSinceStartup;
		}


	}

	public bool GetDoPlay()
	{
		return doPlay;
	}

	public void SetDoPlay(bool v)
	{
		doPlay = v;
	}

	/// <summary>
	/// Index of the last played event, so each event triggers once.
	/// </summary>
	int playedEventId = -1;

	List<AudioTimedNotes> noteGroupsList = new List<AudioTimedNotes>();
	AudioTimedNotes searchComparer = new AudioTimedNotes(null,0,0);
	AudioTimedNotesStartTimeComparer notesListTimeComparer = new AudioTimedNotesStartTimeComparer();

	public void SetCurrentPlaybackPositionSeconds(double timeSec)
	{
		if(doPlay == false) return;
		if(GpTimeGrid == null) return;
		if(GuitarProFile == null) return;
		
		searchComparer.startTime = (float)timeSec;
		
		int index = noteGroupsList.BinarySearch(searchComparer,notesListTimeComparer);
		if(index < 0)
		{
			// On a miss this is the first event starting after timeSec, so timeDiff below is not
			// negative.
			index = ~index;
		}
		// Repeat calls while waiting return here; seeking to another event plays that one.
		if(playedEventId == index) 
		{			
			return;
		}

		if(index >= noteGroupsList.Count) return;

		
		AudioTimedNotes curNotes = noteGroupsList[index];
		
		float playbackSpeed = (float)ExerciseAudioHost.GetExerciseAudioTrack().PlaybackSpeedInverse;

		// Scaled by PlaybackSpeedInverse into real seconds.
		float timeDiff = (curNotes.startTime - (float)timeSec)*playbackSpeed;
		if(timeDiff < 0.05f ) // play 50 ms before                
       	{ 
			float duration = (curNotes.endTime-curNotes.startTime)*playbackSpeed;
			PlayGPBeat(curNotes.beat,timeDiff,duration);
			playedEventId = index;
		}
	}

	#region INotesTrackSynthesizer implementation
	public void SetTrackVolume(float v)
	{
		MidiPlayer.trackVolume = v;
	}

	public float GetTrackVolume()
	{
		return MidiPlayer.trackVolume;
	}
	#endregion


	/// <summary>
	/// endTime may be extended by ProcessTiedNotes.
	/// </summary>
	public class AudioTimedNotes
	{
		public GuitarProBeat beat;
		public float startTime;
		public float endTime;

		public AudioTimedNotes(GuitarProBeat beat, float startTime, float endTime)
		{
			this.beat = beat;
			this.startTime = startTime;
			this.endTime = endTime;
		}
	}

	public class AudioTimedNotesStartTimeComparer : IComparer<AudioTimedNotes>
	{
		#region IComparer<AudioTimedNotes> implementation

		public int Compare (AudioTimedNotes x, AudioTimedNotes y)
		{
			return x.startTime.CompareTo(y.startTime);
		}

		#endregion
	}
}
