using UnityEngine;

public class InstrumentSampleCollection : MonoBehaviour
{
	/// <summary>
	/// Samples for this collection.
	/// </summary>
	public InstrumentSoundSample[] soundSamples;

	public float SampleCollectionVolume = 1.0f;

	/// <summary>
	/// Find closest sound sample and pitch modifier for given (guitar) midi note number.
	/// </summary>
	/// <returns>The closest initial sound sample for midi note.</returns>
	/// <param name="midiNoteNum">Midi note number.</param>
	/// <param name="pitchModifierValueOut">Resulting audio pitch modifier value to get the midi note pitch. Outputs 0.0 if no sample was found</param>
	public InstrumentSoundSample GetSoundSampleForMidiNote(int midiNoteNum, out float pitchModifierValueOut)
	{
		pitchModifierValueOut = 0.0f;
		if(soundSamples == null || soundSamples.Length < 1)
		{
			return null;
		}

		// 256 is larger than any difference of two MIDI notes (0..127), so the first sample always
		// wins at least once.
		int smallestDifferenceForSample = 256;
		int bestSampleId = -1;
		for(int i = 0; i < soundSamples.Length; i++)
		{
			int currentDifference = Mathf.Abs(midiNoteNum - soundSamples[i].midiNote);
			// Strict less-than keeps the earlier sample when two are equally close.
			if(currentDifference < smallestDifferenceForSample)
			{
				bestSampleId = i;
				smallestDifferenceForSample = currentDifference;
			}
		}

		// -- we found the sample, now calculate pitch modifier based on the difference in semitones of the midi note to the initial sample.
		int semitoneDifference = midiNoteNum - soundSamples[bestSampleId].midiNote;
		pitchModifierValueOut = GetPitchChangeForSemitoneDifference(semitoneDifference);

		return soundSamples[bestSampleId];
	}



	public float GetPitchChangeForSemitoneDifference(int semitoneDifference)
	{
		// Equal temperament: +12 semitones gives 2.0, -12 gives 0.5, +1 about 1.0595.
		return Mathf.Pow(2.0f, (float)semitoneDifference * (1 / 12.0f));
	}
}
