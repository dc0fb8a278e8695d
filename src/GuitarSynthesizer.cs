/*
 * Plays notes and chords by pitch-shifting recorded samples over twelve AudioSources created in
 * Start. Requests arrive through the Diagrams and Games events wired in Awake, become MIDI numbers
 * from an open-string table plus fret, and PlayMidiNote picks the nearest sample from the
 * collection matching the current instrument. Each source keeps the duration its note should
 * sound, and Update halves its volume every frame past that time until it stops.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Plays guitar and ukulele notes and chords from recorded instrument samples.
/// </summary>
public class GuitarSynthesizer : SingletonBehaviour<GuitarSynthesizer>
{
	public InstrumentSampleCollection guitarSamples;
	public InstrumentSampleCollection ukuleleSamples;

	private AudioSource[] stringAudioSources;
	private float[] sourceEventDurations;
	private int latestPlayedSource;

	// open string midi notes, highest string first
	private int[] openStringMidiNoteGuitar = new int[] {64, 59, 55, 50, 45, 40};
	/// <summary>
	/// Ukulele open strings, also highest string first.
	/// </summary>
	private int[] openStringMidiNoteUkulele = new int[] {69, 64, 60, 67};

	/// <summary>
	/// How many strings PlayChord walks; set by ChangeInstrument.
	/// </summary>
	private int amountOfStrings = 6;

	private TuningsAndInstruments.Instrument currentInstrument = TuningsAndInstruments.Instrument.Guitar;

	void Awake()
	{
		RegisterSingleton();
		Diagrams.OnPlayChord += PlayChord;
		Diagrams.OnPlayNote += PlayNote;
		Games.OnPlayChord += PlayChordWithDelay;
	}

	void OnDestroy()
	{
		Diagrams.OnPlayChord -= PlayChord;
		Diagrams.OnPlayNote -= PlayNote;
		Games.OnPlayChord -= PlayChordWithDelay;
		UnregisterSingleton();
	}

	void Start()
	{
		// Twelve sources let two six-string chords overlap before any source is reused.
		stringAudioSources = new AudioSource[12];
		sourceEventDurations = new float[stringAudioSources.Length];

		for(int i = 0; i < stringAudioSources.Length; i++)
		{
			GameObject sourceObject = new GameObject("Gtr synth audio source " + i);
			sourceObject.transform.parent = transform;
			stringAudioSources[i] = sourceObject.AddComponent<AudioSource>();
			stringAudioSources[i].playOnAwake = false;
			// A long default keeps a source from fading before PlayMidiNote gives it a real
			// duration.
			sourceEventDurations[i] = 100f;
		}
	}

	void Update()
	{
		if(stringAudioSources != null && stringAudioSources.Length > 0)
		{
			// fade out sources that have played longer than their event duration
			for(int i = 0; i < stringAudioSources.Length; i++)
			{
				if(stringAudioSources[i].isPlaying && stringAudioSources[i].time > sourceEventDurations[i])
				{
					// From 0.5 the volume drops below 0.05 after four halvings (0.25, 0.125,
					// 0.0625, 0.03125), so fade speed follows frame rate.
					stringAudioSources[i].volume *= 0.5f;
					if(stringAudioSources[i].volume < 0.05f)
					{
						stringAudioSources[i].Stop();
					}
				}
			}
		}
	}

	private int GetFreeAudioSourceIndex()
	{
		for(int i = 0; i < stringAudioSources.Length; i++)
		{
			// Skips the last used source even when idle, so consecutive notes land on different
			// sources.
			if(!stringAudioSources[i].isPlaying && i != latestPlayedSource)
			{
				latestPlayedSource = i;
				return i;
			}
		}

		// no free source, reuse the next one in turn
		latestPlayedSource++;
		// With every source busy this steps round-robin and cuts off whatever that source was
		// playing.
		if(latestPlayedSource >= stringAudioSources.Length)
		{
			latestPlayedSource = 0;
		}
		return latestPlayedSource;
	}

	public void PlayMidiNote(int midiNote, float duration = 1f, float delay = 0f)
	{
		int sourceIndex = GetFreeAudioSourceIndex();
		float pitch = 0f;

		InstrumentSampleCollection samples;
		switch(currentInstrument)
		{
		case TuningsAndInstruments.Instrument.Guitar:
		case TuningsAndInstruments.Instrument.Guitar7:
		case TuningsAndInstruments.Instrument.Guitar8:
		case TuningsAndInstruments.Instrument.Guitar9:
		case TuningsAndInstruments.Instrument.Guitar10:
		case TuningsAndInstruments.Instrument.Guitar12:
		case TuningsAndInstruments.Instrument.GuitarElectric:
			samples = guitarSamples;
			break;
		case TuningsAndInstruments.Instrument.Ukulele:
		case TuningsAndInstruments.Instrument.Cavaquinho:
			samples = ukuleleSamples;
			break;
		default:
			samples = guitarSamples;
			break;
		}

		// Pitch comes back as a ratio: a note 3 semitones above the chosen sample gives 2^(3/12),
		// about 1.19.
		InstrumentSoundSample sample = samples.GetSoundSampleForMidiNote(midiNote, out pitch);
		stringAudioSources[sourceIndex].clip = sample.audioClips[0];
		stringAudioSources[sourceIndex].pitch = pitch;
		sourceEventDurations[sourceIndex] = duration;
		stringAudioSources[sourceIndex].volume = 0.5f;
		stringAudioSources[sourceIndex].PlayDelayed(delay);
	}

	public void ChangeInstrument(TuningsAndInstruments.Instrument instrument)
	{
		currentInstrument = instrument;
		switch(currentInstrument)
		{
		case TuningsAndInstruments.Instrument.Guitar:
		case TuningsAndInstruments.Instrument.Guitar7:
		case TuningsAndInstruments.Instrument.Guitar8:
		case TuningsAndInstruments.Instrument.Guitar9:
		case TuningsAndInstruments.Instrument.Guitar10:
		case TuningsAndInstruments.Instrument.Guitar12:
		case TuningsAndInstruments.Instrument.GuitarElectric:
			amountOfStrings = 6;
			break;
		case TuningsAndInstruments.Instrument.Ukulele:
		// Bass types and Cavaquinho also get four strings here, though only Ukulele switches the
		// note table in GetMidiNoteNumberForFret.
		case TuningsAndInstruments.Instrument.Bass4:
		case TuningsAndInstruments.Instrument.Bass5:
		case TuningsAndInstruments.Instrument.Bass6:
		case TuningsAndInstruments.Instrument.Cavaquinho:
			amountOfStrings = 4;
			break;
		default:
			amountOfStrings = 6;
			break;
		}
	}

	private int GetMidiNoteNumberForFret(int stringIndex, int fret)
	{
		// Ukulele string 0 at fret 2 gives 69 + 2 = 71; every other instrument uses the guitar
		// table.
		if(currentInstrument == TuningsAndInstruments.Instrument.Ukulele)
		{
			return openStringMidiNoteUkulele[stringIndex] + fret;
		}
		return openStringMidiNoteGuitar[stringIndex] + fret;
	}

	public void PlayChord(AppConstants.Chords chord)
	{
		if(chord.strings != null)
		{
			// Walks from the last index down, so with highest-first tables the lowest string is
			// started first.
			for(int i = amountOfStrings - 1; i >= 0; i--)
			{
				// -1 marks a string that is not played.
				if(chord.strings[i] != -1)
				{
					if(chord.fret == 0)
					{
						PlayMidiNote(GetMidiNoteNumberForFret(i, chord.strings[i]), 0.75f, 0f);
					}
					else
					{
						// A nonzero chord.fret makes entry 1 mean that fret itself: entry 2 at
						// fret 5 plays fret 6.
						PlayMidiNote(GetMidiNoteNumberForFret(i, chord.strings[i] + chord.fret - 1), 0.75f, 0f);
					}
				}
			}
		}
	}

	public void PlayNote(int stringIndex, int stringFret, int positionFret)
	{
		if(positionFret == 0)
		{
			PlayMidiNote(GetMidiNoteNumberForFret(stringIndex, stringFret), 0.75f, 0f);
		}
		else
		{
			// Same position rule as PlayChord: string fret 1 at position 3 plays fret 3.
			PlayMidiNote(GetMidiNoteNumberForFret(stringIndex, stringFret + positionFret - 1), 0.75f, 0f);
		}
	}

	private void PlayChordWithDelay(AppConstants.Chords chord, float delay)
	{
		StartCoroutine(PlayChordCoroutine(chord, delay));
	}

	private IEnumerator PlayChordCoroutine(AppConstants.Chords chord, float delay)
	{
		// Runs on this behaviour, so the chord is dropped if the object is deactivated or
		// destroyed before the delay ends.
		yield return new WaitForSeconds(delay);
		PlayChord(chord);
	}
}
