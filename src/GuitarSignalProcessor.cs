using System.Collections.Generic;
using Drasaren.WelEvaluator;
using UnityEngine;

/// <summary>
/// Hears whether the chord the microphone games ask for is played. While listening, the microphone
/// audio is gathered in windows and folded into a pitch-class chroma by the project's
/// ChromaExtractor: a loud window whose strongest pitch classes (as many as the chord has, up to
/// three) all belong to the chord is a correct answer, a run of loud windows that are not, once a
/// strum was heard since listening began, is a wrong one (the chord answered before, still
/// ringing, is not). The answer goes to the game's
/// diagram through IGuitarSignal, or to Diagrams where the diagram has none.
/// </summary>
public class GuitarSignalProcessor
{
	/// <summary>
	/// The analysis window in samples: at 4096 the low strings (E2, G2) spill into the next semitone.
	/// </summary>
	const int WindowSize = 8192;

	/// <summary>
	/// RMS below which a window counts as silence.
	/// </summary>
	const float SilenceRms = 0.01f;

	/// <summary>
	/// Loud windows not matching the chord, in a row, that make a wrong answer.
	/// </summary>
	const int WrongWindows = 4;

	/// <summary>
	/// How many times louder than the window before a window with a strum is.
	/// </summary>
	const float StrumRise = 1.5f;

	static readonly int[] OpenStrings = { 64, 59, 55, 50, 45, 40 };

	public bool listen;

	/// <summary>
	/// The index, in the round's chords, of the chord to hear; -1 for none.
	/// </summary>
	public int correctChordNumber = -1;

	readonly Diagrams diagrams;
	readonly List<float> window = new List<float>();
	ChromaExtractor chroma;
	int chromaRate;
	int wrongInARow;
	float lastRms;
	bool strummed;

	public GuitarSignalProcessor(Diagrams diagrams)
	{
		this.diagrams = diagrams;
	}

	public void ListenChord()
	{
		listen = true;
		window.Clear();
		wrongInARow = 0;
		strummed = false;
		lastRms = float.MaxValue;
	}

	public void AnalyzeMicInputAudio(float[] samples, int count, int channels, double timestamp)
	{
		if (!listen || correctChordNumber < 0 || correctChordNumber >= diagrams.RoundChords.Count)
		{
			return;
		}
		for (int i = 0; i + channels <= count * channels && i < samples.Length; i += channels)
		{
			window.Add(samples[i]);
		}
		while (listen && window.Count >= WindowSize)
		{
			float[] frame = window.GetRange(0, WindowSize).ToArray();
			window.RemoveRange(0, WindowSize);
			Judge(frame);
		}
	}

	void Judge(float[] frame)
	{
		double energy = 0;
		foreach (float sample in frame)
		{
			energy += sample * sample;
		}
		float rms = Mathf.Sqrt((float)(energy / frame.Length));
		strummed |= rms > StrumRise * lastRms;
		lastRms = rms;
		if (rms < SilenceRms)
		{
			return;
		}
		int rate = SampleRate();
		if (chroma == null || chromaRate != rate)
		{
			chroma = new ChromaExtractor(rate, WindowSize);
			chromaRate = rate;
		}
		float[,] bars = chroma.ComputeChroma(frame, rate, WindowSize, WindowSize);
		bool[] inChord = PitchClasses(diagrams.RoundChords[correctChordNumber]);
		int chordClasses = 0;
		foreach (bool member in inChord)
		{
			chordClasses += member ? 1 : 0;
		}
		bool matches = chordClasses > 0;
		bool[] taken = new bool[12];
		for (int rank = 0; rank < Mathf.Min(3, chordClasses); rank++)
		{
			int strongest = -1;
			for (int pitchClass = 0; pitchClass < 12; pitchClass++)
			{
				if (!taken[pitchClass] && (strongest < 0 || bars[pitchClass, 0] > bars[strongest, 0]))
				{
					strongest = pitchClass;
				}
			}
			taken[strongest] = true;
			matches &= inChord[strongest];
		}
		if (matches)
		{
			listen = false;
			Answer(true);
		}
		else if (strummed && ++wrongInARow >= WrongWindows)
		{
			listen = false;
			Answer(false);
		}
	}

	void Answer(bool correct)
	{
		Diagrams.IGuitarSignal signal = diagrams.ActiveGuitarSignal();
		if (signal == null)
		{
			if (correct)
			{
				diagrams.CorrectAnswer();
			}
			else
			{
				diagrams.WrongAnswer();
			}
		}
		else if (correct)
		{
			signal.Correct();
		}
		else
		{
			signal.Wrong();
		}
	}

	/// <summary>
	/// The pitch classes a chord's strings sound in standard tuning; at a diagram position n every
	/// played string sounds n - 1 frets higher, as GuitarSynthesizer plays it.
	/// </summary>
	static bool[] PitchClasses(AppConstants.Chords chord)
	{
		bool[] classes = new bool[12];
		for (int i = 0; i < OpenStrings.Length && i < chord.strings.Length; i++)
		{
			int shape = chord.strings[i];
			if (shape < 0)
			{
				continue;
			}
			int fret = chord.fret == 0 ? shape : shape + chord.fret - 1;
			classes[(OpenStrings[i] + fret) % 12] = true;
		}
		return classes;
	}

	static int SampleRate()
	{
		Drasaren.Microphone.MicSignalFeeder feeder = LanleTor.ExerciseAudioHost.GetMicSignalFeeder();
		return feeder != null ? feeder.GetSamplingRate() : AudioSettings.outputSampleRate;
	}
}
