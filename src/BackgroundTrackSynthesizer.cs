/*
 * Owns the list of track synthesizers for a song, creates each one as a child GameObject of this
 * singleton, and passes playback commands on to them. ExerciseTrackId and MetronomeTrackId are
 * indices into that list, with -1 meaning none, and background playback skips both. Sample
 * collections are looked up by MIDI program, with the drum collection stored last. Start must run
 * before any track is added, because it creates the list.
 */
using System.Collections.Generic;
using UnityEngine;
using TabInfo = PhoneGuitarTab.Tablature.GuitarPro.GuitarProSong;

public class BackgroundTrackSynthesizer : SingletonBehaviour<BackgroundTrackSynthesizer>
{
	public InstrumentSampleCollection[] sampleCollections;

	public int ExerciseTrackId { get; set; }
	public int MetronomeTrackId { get; set; }

	public List<INotesTrackSynthesizer> TrackSynthesizers { get; private set; }
	
	void Start()
	{
		ExerciseTrackId = -1;
		MetronomeTrackId = -1;

		TrackSynthesizers = new List<INotesTrackSynthesizer>();

		RegisterSingleton();
	}
	
	void OnDestroy()
	{
		UnregisterSingleton();
	}

	public INotesTrackSynthesizer GetExerciseTrackSynthesizer()
	{
		if (ExerciseTrackId >= 0)
			return TrackSynthesizers[ExerciseTrackId];

		return null;
	}
	
	public INotesTrackSynthesizer GetMetronomeTrackSynthesizer()
	{
		if (MetronomeTrackId >= 0)
			return TrackSynthesizers[MetronomeTrackId];

		return null;
	}

	public void PlaybackBackgroundTracks(bool doPlay)
	{
		for (int i = 0; i < TrackSynthesizers.Count; ++i)
		{
			if (i != MetronomeTrackId && i != ExerciseTrackId)
			{
				TrackSynthesizers [i].SetDoPlay (doPlay);
			}
		}
	}

	/// <summary>
	/// sampleCollections holds one collection per General MIDI program, in program order, and the
	/// drums last; a program past the ones given plays the first.
	/// </summary>
	public InstrumentSampleCollection GetSampleCollectionForMidiInstrument(int midiInstrument)
	{
		// The drum slot is excluded as well: with 129 collections, programs 0 to 127 map to
		// themselves, while 128, -1 or 300 map to 0.
		return sampleCollections[midiInstrument >= 0 && midiInstrument < sampleCollections.Length - 1 ? midiInstrument : 0];
	}
	
	public InstrumentSampleCollection GetDrumSampleCollection()
	{
		return sampleCollections[sampleCollections.Length - 1];
	}

	public void SetPlaybackPositionInSeconds(double playbackPositionSeconds)
	{
		int tracksCount = TrackSynthesizers.Count;
		for (int i = 0; i < tracksCount; ++i)
			TrackSynthesizers[i].SetCurrentPlaybackPositionSeconds(playbackPositionSeconds);
	}



	public GuitarProTrackSynthesizer InstantiateGPTrackSynthesizer(TabInfo gpf, int gpTrackId, GuitarProTimeGrid timeGrid, InstrumentSampleCollection sampleCollection, int maxPolyphony)
	{
		GameObject newTrackSynthesizerGO = new GameObject(sampleCollection.name);
		// Parenting keeps the track synthesizers grouped under this object; DestroyTrackPlayers
		// removes them by destroying these GameObjects.
		newTrackSynthesizerGO.transform.parent = transform;

		GuitarProTrackSynthesizer retGpts = newTrackSynthesizerGO.AddComponent<GuitarProTrackSynthesizer>();
		retGpts.MidiPlayer.InstrumentSamples = sampleCollection;
		retGpts.MidiPlayer.SetMaxPolyphony (maxPolyphony);

		retGpts.SetGuitarProFileAndTrack (gpf, gpTrackId, timeGrid);

		TrackSynthesizers.Add (retGpts);

		return retGpts;
	}

	public GPMetronomePlayer AddMetronomePlayer()
	{
		GameObject newMetronomeTrackGO = new GameObject("Metronome player");
		newMetronomeTrackGO.transform.parent = transform;
		
		GPMetronomePlayer retGpmp = newMetronomeTrackGO.AddComponent<GPMetronomePlayer>();
		// No polyphony is set here; the player sets up its own voices.
		retGpmp.MidiPlayer.InstrumentSamples = GetDrumSampleCollection();
		retGpmp.SetDoPlay (false);
		
		TrackSynthesizers.Add(retGpmp);

		// The metronome is the entry just appended, so its id is the last index in the list.
		MetronomeTrackId = TrackSynthesizers.Count - 1;

		return retGpmp;
	}
	
	public void DestroyTrackPlayers()
	{
		// The ids are reset because the indices they hold point at entries that are about to be
		// cleared.
		ExerciseTrackId = -1;
		MetronomeTrackId = -1;
		
		for (int t = 0; t < TrackSynthesizers.Count; ++t)
		{
			Component trackSynthesizerAsComponent = TrackSynthesizers[t] as Component;
			GameObject.Destroy(trackSynthesizerAsComponent.gameObject);
		}
		
		TrackSynthesizers.Clear ();
	}

	public void NormalizeTrackVolumes()
	{
		// Starting at 0.1 caps the gain at 10. Example: volumes of 0.5 and 0.25 give k = 2 and
		// become 1.0 and 0.5; if every volume is 0, they all stay 0.
		float volumeMax = 0.1f;
		for(int t = 0; t < TrackSynthesizers.Count; ++t)
		{
			float trackVolume = TrackSynthesizers[t].GetTrackVolume();
			if(trackVolume > volumeMax)
			{
				volumeMax = trackVolume;
			}
		}

		float k = 1.0f / volumeMax;

		for(int t = 0; t < TrackSynthesizers.Count; ++t)
		{
			float trackVolume = TrackSynthesizers[t].GetTrackVolume();
			TrackSynthesizers[t].SetTrackVolume(trackVolume * k);
		}
	}
}
