/*
 * Karplus-Strong plucked-string synthesis runs in Unity's audio filter callback. Starting a note
 * sets the delay length to sampling rate / f0 and fills the line with noise passed through the
 * pick-direction filter. With an excitation clip, the line is cleared instead and the normalized
 * clip is added in over the following samples. Each output sample is read from the line, smoothed
 * by the brightness filter, scaled by the decay and written back, then passed through a final
 * low-pass. KeyboardController's static NoteOn and NoteOff events start and stop notes, and the
 * OnGUI sliders change coefficients live.
 */
using UnityEngine;
using Drasaren.VectorToolsAPI;

public class KarplusStrong : MonoBehaviour {

	public AudioClip excitationAudioClip;

	float[] excitation;
	int excitationReadPos;

	float pickDirection = 0.9f;
	float brigthness = 0.05f;
	float decayTimeT60 = 20.0f;

	/// <summary>
	/// Fixed at 4096 samples, and SamplingRate / f0 must fit in it, e.g. at 48000 Hz f0 can go down
	/// to about 11.7 Hz.
	/// </summary>
	float[] delayLine;
	int delayLength;
	int readPos;

	/// <summary>
	/// Brightness filter coefficients. They sum to 1, so a constant signal passes at unchanged
	/// level.
	/// </summary>
	float brigthness_b0;
	float brigthness_b1;
	float decayMultiplier = 0.9f;
	/// <summary>
	/// Used in place of decayMultiplier once a note is stopped. Its slider range is 0.8 to 0.95.
	/// </summary>
	float releaseDecay = 0.9f;
	float finalLowPass_b0 = 0.2f;

	float prevOutputSample = 0.0f;
	float prevSample = 0.0f;

	BiquadFilter pickDirectionFilter;
	public int SamplingRate { get; set; }
	public bool CurrentlyPlaying { get; private set; }
	bool DecayOn { get; set; }

	void Awake () {
		SamplingRate = AudioSettings.outputSampleRate;
		delayLine = new float[4096];
		if (excitationAudioClip != null) {
			excitation = new float[excitationAudioClip.samples];
			excitationAudioClip.GetData(excitation, 0);
			NormalizeAudio(excitation, excitation.Length);
		}
				
		pickDirectionFilter = new BiquadFilter();
		pickDirectionFilter.NumeratorCoefficients = new float[1];
		pickDirectionFilter.DenominatorCoefficients = new float[2];
		pickDirectionFilter.ResetState();
		SetPickDirection(pickDirection);

		SetBrightness(brigthness);
		DecayOn = true;

		KeyboardController.NoteOn += PlayMidiNote;
		KeyboardController.NoteOff += StopMidiNote;
	}

	void OnDestroy() {
		KeyboardController.NoteOn -= PlayMidiNote;
		KeyboardController.NoteOff -= StopMidiNote;
	}

	public void SetBrightness (float b) {
		brigthness = b;
		// E.g. brightness 0.05 gives b1 0.475 and b0 0.525, and brightness 1 gives b0 1 and b1 0,
		// which means no smoothing.
		brigthness_b1 = ((1.0f - brigthness) / 2.0f);
		brigthness_b0 = 1.0f - brigthness_b1;
	}

	static void NormalizeAudio (float[] array, int length) {

		// Starting at 0.001 keeps a near-silent clip from causing a divide by zero, since quieter
		// peaks are scaled by at most 1000. Otherwise the largest magnitude becomes 1.
		float scaler = 0.001f;
		for (int i = 0; i < length; i++) {
			if (array[i] > scaler) {
				scaler = array[i];
			}
			else if (array[i] < -scaler) {
				scaler = -array[i];
			}
		}

		scaler = 1.0f / scaler;
		for (int i = 0; i < length; i++) {
			array[i] *= scaler;
		}
	}

	void RandomExcitation (float f0) {
		// The period is truncated to whole samples, so pitch is quantized, e.g. 48000/440 = 109.09
		// becomes 109, which sounds at about 440.4 Hz.
		delayLength = (int)((float)SamplingRate / f0);
		Debug.Log("DelayLength = " + delayLength + " for f0 = " + f0 + ", fs = " + SamplingRate);
		// Uniform noise is scaled from 0..1 to -1..1.
		for (int i = 0; i < delayLength; i++) {
			float rnd = (UnityEngine.Random.value - 0.5f) * 2.0f;
			delayLine[i] = rnd;
		}
		// The filter runs in place over only the active part of the line.
		pickDirectionFilter.ProcessBlock(delayLine, delayLine, delayLength);
		if (DecayOn) {
			// Each sample goes around the loop f0 times a second, so 0.001^(1/(f0*T60)) reaches
			// -60 dB after T60 seconds, e.g. f0 440 and T60 20 give about 0.99922.
			decayMultiplier = Mathf.Pow(0.001f, 1.0f / (f0 * decayTimeT60));
		} else {
			decayMultiplier = 1.0f;
		}
		Debug.Log("Decay multiplier set to " + decayMultiplier);
	}

	/// <summary>
	/// E.g. b 0.9 gives a numerator of 0.1 and a denominator of 1, -0.9.
	/// </summary>
	public void SetPickDirection(float b) {
		pickDirection = b;
		pickDirectionFilter.NumeratorCoefficients[0] = 1.0f - b;
		pickDirectionFilter.DenominatorCoefficients[0] = 1.0f;
		pickDirectionFilter.DenominatorCoefficients[1] = -b;
	}

	static void CopyLeftChannelDataToRight(float[] array) {
		int length = array.Length;
		// Expects interleaved stereo with an even length, where i+1 is the right sample of each
		// frame.
		for (int i = 0; i != length; i+=2) {
			array[i+1] = array[i];
		}
	}

	public void PlayNote(float f0) {
		CurrentlyPlaying = false;
		// With a clip, delayLength and decay are set from f0, then the loop is cleared and the clip
		// is fed in sample by sample from the audio callback.
		if (excitation != null) { // play note from audio clip
			RandomExcitation(f0);
			excitationReadPos = 0; // start rading excitation signal from the beginning 
			SampleCopier.Fill(delayLine, 1, 0.0f, 0, delayLength);
		}
		else { //generate random excitation
			RandomExcitation(f0);
		}
		// Read position and filter memory restart so the new note does not carry state over from
		// the previous one.
		readPos = 0;
		prevSample = 0.0f;
		prevOutputSample = 0.0f;
		
		CurrentlyPlaying = true;
	}
	
	public void StopNote() {
		CurrentlyPlaying = false;
	}

	public void PlayMidiNote(int note) {
		Debug.Log("KarplusStrong: PlayMidiNote " + note);
		PlayNote(KeyboardController.Midi2Hz(note));
	}

	public void StopMidiNote(int note) {
		Debug.Log("KarplusStrong: StopMidiNote " + note);
		StopNote();
	}

	void OnAudioFilterRead (float[] data, int nChannels) {

		int dataLength = data.Length;
		SampleCopier.Fill(data, 1, 0.0f, 0, dataLength);
		// Decay is chosen once per buffer, so a stop takes effect at the next callback.
		float MulDecay = (CurrentlyPlaying) ? decayMultiplier : releaseDecay; 
		// The final low-pass computes y = b0*x + (1-b0)*y[n-1], e.g. b0 0.2 keeps 80% of the
		// previous output and b0 1 passes the signal unchanged.
		float lowPassB1 = 1.0f - finalLowPass_b0;
		// Only the first channel of each frame is computed.
		for (int i = 0; i != dataLength; i+=nChannels) {

			// read from delay register
			float rnd = delayLine[readPos];
			if (excitation != null) {
				if (excitationReadPos < excitation.Length) {
					rnd += excitation[excitationReadPos];
					excitationReadPos++;
				}
			}
			// update read position
			int tmpReadPos = readPos;
			// The read position wraps at delayLength, so only that many entries of the 4096 buffer
			// form the loop.
			readPos++;
			if (readPos >= delayLength) {
				readPos = 0;
			}
			// dst[currentPosition] = decayLength * (b0 * x[n] + b1 * x[n-1]);
			rnd = MulDecay * (brigthness_b0 * rnd + brigthness_b1 * prevSample);
			prevSample = rnd;
			float sample_i = rnd;

			// write back to delay register
			delayLine[tmpReadPos] = sample_i;
			// final lowpass
			sample_i = finalLowPass_b0 * sample_i + lowPassB1 * prevOutputSample;
			prevOutputSample = sample_i;
			data[i] = sample_i;
		}
		// The right channel is copied from the left, and with any other channel count the extra
		// channels stay at zero from the initial fill.
		if (nChannels == 2) {
			CopyLeftChannelDataToRight(data);
		}
	}

	void OnGUI() {
		GUILayout.BeginArea(new Rect(10.0f,10.0f,400.0f,400.0f));
		float brightness_new = GUILayout.HorizontalSlider(brigthness, 0.0f, 1.0f);
		// Coefficients are recomputed only when the slider actually moves.
		if (brightness_new != brigthness) {
			SetBrightness(brightness_new);
		}
		GUILayout.Label("Brightness " + brigthness);
		DecayOn = GUILayout.Toggle(DecayOn, "Decay On");
		if (DecayOn) { 
			// A new T60 applies from the next note, because decayMultiplier is computed when a
			// note starts.
			decayTimeT60 = GUILayout.HorizontalSlider(decayTimeT60, 0.1f, 30.0f);
			GUILayout.Label("Decay T60 (s): " + decayTimeT60);
		}
		releaseDecay = GUILayout.HorizontalSlider(releaseDecay, 0.8f, 0.95f);
		GUILayout.Label("Note release decay " + releaseDecay);
		float pickupPosition_new = GUILayout.HorizontalSlider(pickDirection, 0.0f, 0.99f);
		if (pickupPosition_new != pickDirection) {
			SetPickDirection(pickupPosition_new);
		}
		GUILayout.Label("Pick direction: " + pickDirection);
		finalLowPass_b0 = GUILayout.HorizontalSlider(finalLowPass_b0, 0.001f, 1.0f);
		GUILayout.Label("Final low-pass control: " + finalLowPass_b0);
		GUILayout.EndArea();
	}
}
