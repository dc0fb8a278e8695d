/*
 * Plays MIDI notes through a fixed pool of AudioSource voices on this GameObject, each note taking
 * its sample and pitch from InstrumentSamples. SetMaxPolyphony must run first, because it builds
 * the voice pool and the per-voice arrays that PlayMidiNote, Update and GetFreeAudioSourceIndex
 * all share by index. PlayMidiNote claims a voice, sets its clip, pitch, volume and pan, records
 * when the note should end and schedules it after a delay. Update clears a voice's pending flag
 * once it is playing. When LimitSampleDurations is on, Update also fades out voices that are past
 * their end time and frees them by clearing the clip.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioSampleMidiPlayer : MonoBehaviour, IMidiNotePlayer
{
	public bool LimitSampleDurations	{ get; set; }
	
	public InstrumentSampleCollection InstrumentSamples { get; set; }
	
	// Panning...
	Dictionary<int, float> pansForMidiNotes = null;

	public float instrumentPan = 0;

	/// <summary>
	/// Replaces any previous map with per-note pan overrides keyed by MIDI note number, which
	/// PlayMidiNote uses instead of instrumentPan. Negative values pan left and positive values pan
	/// right, within Unity's -1 to 1 range.
	/// </summary>
	public void UseDrumTrackPanningMap()
	{
		pansForMidiNotes = new Dictionary<int, float>();

		float hatPan = 0.4f;
		float drumsPan = -0.4f;

		pansForMidiNotes[42] = hatPan;
		pansForMidiNotes[44] = hatPan;
		pansForMidiNotes[46] = hatPan;
		pansForMidiNotes[49] = 0.1f;
		pansForMidiNotes[51] = drumsPan;
		pansForMidiNotes[52] = -0.5f;
		pansForMidiNotes[53] = drumsPan;
		pansForMidiNotes[57] = -0.1f;

		pansForMidiNotes[41] = -0.5f;
		pansForMidiNotes[43] = -0.3f;
		pansForMidiNotes[45] = -0.1f;
		pansForMidiNotes[47] = 0.1f;
		pansForMidiNotes[48] = 0.3f;
		pansForMidiNotes[50] = 0.5f;
	}

	AudioSource[] audioSources = null;
	float[] playbackDurations = null;
	float[] playbackEndTimes = null;

	/// <summary>
	/// Set when PlayDelayed is called and cleared once Update sees the voice playing;
	/// GetFreeAudioSourceIndex will not reuse a voice while this flag is set.
	/// </summary>
	bool[] playScheduledButNotStarted = null;

	#region Track Volume
	public float trackVolume = 1;

	#endregion
	
	public void SetMaxPolyphony(int maxPolyphony)
	{
		if(audioSources != null)
		{
			// Loop on all the audio sources and destroy the objects one by one.
			for(int a = 0; a < audioSources.Length; ++a)
			{
				Destroy(this.audioSources[a]);
			}
		}
		
		audioSources = new AudioSource[maxPolyphony];
		playbackDurations = new float[maxPolyphony];
		playbackEndTimes = new float[maxPolyphony];
		playScheduledButNotStarted = new bool[maxPolyphony];
		
		for(int i = 0; i != maxPolyphony; ++i)
		{
			audioSources[i] = gameObject.AddComponent<AudioSource>();
			audioSources[i].playOnAwake = false;
			playbackDurations[i] = 10.0f;
			playbackEndTimes[i] = 0;
			playScheduledButNotStarted[i] = false;
		}
	}

	public AudioSource GetAudioSourceById(int totalInstrumentsPlaying)
	{
			if(audioSources == null)
				return null;

			return audioSources[totalInstrumentsPlaying];
	}

	private void Update()
	{
		if (audioSources == null)
			return;
		
		int audioSourceCount = audioSources.Length;
		for (int i = 0; i < audioSourceCount; ++i)
		{
			if (audioSources[i].isPlaying)
				playScheduledButNotStarted[i] = false;
		}
		
		if (LimitSampleDurations)
		{
			float kSyncTime = GetPlaybackSyncRealTime();
			for (int i = 0; i < audioSourceCount; ++i)
			{
				// Halving once per frame past the end time gives a short fade: starting from 1.0,
				// it takes five frames (0.5, 0.25, 0.125, 0.0625, 0.03125) to drop below 0.05.
				if (audioSources[i].isPlaying && kSyncTime >= playbackEndTimes[i])
				{
					audioSources[i].volume *= 0.5f;
					if (audioSources[i].volume < 0.05f)
					{
						audioSources[i].Stop();
						audioSources[i].clip = null;
					}
				}
			}
		}
	}
	
	private float GetPlaybackSyncRealTime()
	{
		return Time.realtimeSinceStartup;
	}
	
	public int PlayMidiNote(float midiNote, float delay, float duration, float volume)
	{
		if (audioSources == null)
			return -1;
		
		if (midiNote <= 0)
			return -1;
		
		// If every voice is pending, or is playing and ends 100 seconds or more from now, no voice
		// is stolen and the note is dropped.
		int soundSourceIndex = GetFreeAudioSourceIndex();
		if (soundSourceIndex == -1)
			return -1;
		
		AudioSource soundSource = audioSources[soundSourceIndex];
		
		soundSource.Stop();

		float sixteenthNotePitch;

		InstrumentSoundSample sampleForMidiNote = InstrumentSamples.GetSoundSampleForMidiNote((int)midiNote, out sixteenthNotePitch);
		
		// Audio clip...
		soundSource.clip = sampleForMidiNote.audioClips[0];
		soundSource.pitch = sixteenthNotePitch;
		
		if (!LimitSampleDurations)
		{
			// Without the limit, the note lasts as long as the pitched sample: a 2-second clip at
			// pitch 2 lasts 1 second.
			duration = soundSource.clip.length / sixteenthNotePitch;
		}
		
		playbackEndTimes [soundSourceIndex] = GetPlaybackSyncRealTime() + delay + duration;
		
		// Sample volume
		soundSource.volume = sampleForMidiNote.volume * volume * InstrumentSamples.SampleCollectionVolume * trackVolume;
		
		// Pan stereo...
		float panStereo = instrumentPan;
		int midiNoteToInt = (int)(midiNote + 0.5f);
		if (pansForMidiNotes != null && pansForMidiNotes.ContainsKey(midiNoteToInt))
		{
			panStereo = pansForMidiNotes[midiNoteToInt];
		}
		soundSource.panStereo = panStereo;

		playScheduledButNotStarted[soundSourceIndex] = true;

		soundSource.PlayDelayed(delay);
		return soundSourceIndex;
	}
	
	// Returns an index of a free soundsource, or -1 if none is free.
	private int GetFreeAudioSourceIndex()
	{
		int audioSourceCount = audioSources.Length;
		
		for (int i = 0; i < audioSourceCount; ++i)
		{
			if (audioSources[i].clip == null)
			{
				return i;
			}
		}
		
		for (int i = 0; i < audioSourceCount; ++i)
		{
			if (!audioSources[i].isPlaying && !playScheduledButNotStarted[i])
			{
				return i;
			}
		}
		
		// As a last resort, steals the non-pending voice that ends soonest, but only if it ends
		// less than 100 seconds from now; voices already past their end have negative deltas, so
		// they are preferred. Example: with end times of now+2 and now+0.5, the second voice is
		// chosen.
		float bestPlaybackEndTimeDelta = 100;
		int bestPlaybackEndTimeIndex = -1;
		
		float time = GetPlaybackSyncRealTime();

		for (int i = 0; i < audioSourceCount; ++i)
		{
			if (playScheduledButNotStarted[i])
				continue;
			
			float playbackEndTimeDelta = playbackEndTimes[i] - time;
			if (playbackEndTimeDelta < bestPlaybackEndTimeDelta)
			{
				bestPlaybackEndTimeDelta = playbackEndTimeDelta;
				bestPlaybackEndTimeIndex = i;
			}
		}
	
		return bestPlaybackEndTimeIndex;
	}
}
