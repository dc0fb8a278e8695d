/*
 * Plucked-string synthesis runs in Unity's audio callback using a fractional-length delay line
 * whose output is inverted on each pass. An excitation, either a one-sample impulse or a clip's
 * samples, is added in from the start of each note. The summed sample goes to a one-pole output
 * filter, and through a one-zero loop filter and the decay back into the StringLoop. Notes come
 * from KeyboardController's static events, and the OnGUI sliders adjust decay and both filters
 * live.
 */
using UnityEngine;
using Drasaren.VectorToolsAPI;

public class PluckedStringSynthesizer : MonoBehaviour {

	public AudioClip excitationAudioClip;
	
	float[] excitation;
	int excitationReadPos;
	StringLoop stringLoop;
	OneZeroFilter stringLoopFilter;
	OnePoleFilter outputIntegrator;
	float Rl;

	float decayTimeT60 = 20.0f;
	float decayMultiplier = 0.9f;
	float releaseDecay = 0.9f;

	public int SamplingRate { get; set; }
	public bool CurrentlyPlaying { get; private set; }
	bool DecayOn { get; set; }

	void Awake () {
		SamplingRate = AudioSettings.outputSampleRate;
		stringLoop = new StringLoop();
		// The initial delay of 1024 holds until the first note sets one from its frequency.
		stringLoop.Allocate(4096);
		stringLoop.Setdelay(1024.0f);
		if (excitationAudioClip == null) {
			CreateImpulseExcitationSignal(1.0f);
		}
		else {
			ReadExcitationSignalFromAudioClip(excitationAudioClip);
		}

		DecayOn = true;
		outputIntegrator = new OnePoleFilter();
		// Rl is still 0 here, so the output filter starts with b0 1 and a1 0 and passes samples
		// through unchanged.
		SetOutputIntegratorController(Rl);
		outputIntegrator.previousOutputSample = 0.0f;

		stringLoopFilter = new OneZeroFilter();
		SetStringLoopControllerValue(0.5f);
		stringLoopFilter.previousInputSample = 0.0f;
		KeyboardController.NoteOn += PlayMidiNote;
		KeyboardController.NoteOff += StopMidiNote;
	}

	void OnDestroy() {
		KeyboardController.NoteOn -= PlayMidiNote;
		KeyboardController.NoteOff -= StopMidiNote;
	}

	public void ReadExcitationSignalFromAudioClip(AudioClip clip) {
		// Clip samples are used as read, without normalizing.
		excitation = new float[clip.samples];
		clip.GetData(excitation, 0);
		excitationReadPos = 0;
	}

	public void CreateImpulseExcitationSignal(float value) {
		excitation = new float[1];
		excitation[0] = value;
		excitationReadPos = 0;
	}

	/// <summary>
	/// E.g. 0.5 averages the current and previous input, and b0 + b1 = 1 keeps a constant signal at
	/// the same level.
	/// </summary>
	public void SetStringLoopControllerValue(float b0) {
		stringLoopFilter.b0 = b0;
		stringLoopFilter.b1 = 1.0f - b0;
	}

	public void SetOutputIntegratorController(float Rl) {
		this.Rl = Rl;
		// In the callback this gives y = (1-Rl)*x + Rl*y[n-1], so Rl 0 passes the signal through
		// and values near 0.99 smooth it heavily.
		outputIntegrator.b0 = 1.0f - Rl;
		outputIntegrator.a1 = -Rl;
	}

	public void SetFundamentalFrequency(float f0) {
		// The loop inverts its output, so a period takes two passes: the delay is half a period
		// and may be fractional, e.g. 48000/261.6/2 ≈ 91.7; it must fit in the 4096 buffer.
		stringLoop.Setdelay(SamplingRate / (2f * f0));
		if (DecayOn) {
			// Per pass, two a period: -60 dB after decayTimeT60 seconds.
			decayMultiplier = Mathf.Pow(0.001f, 1.0f / (2f * f0 * decayTimeT60));
		} else {
			decayMultiplier = 1.0f;
		}
	}

	public void PlayNote(float f0) {
		// Neither the loop nor the filter state is cleared, so a new excitation is added on top of
		// any sound still ringing.
		excitationReadPos = 0; // start rading excitation signal from the beginning
		SetFundamentalFrequency(f0);
		CurrentlyPlaying = true;
	}

	
	
	public void StopNote() {
		CurrentlyPlaying = false;
	}

	public void PlayMidiNote(int note) {
		Debug.Log("PluckedStringSynthesizer: PlayMidiNote " + note);
		PlayNote(KeyboardController.Midi2Hz(note));
	}

	public void StopMidiNote(int note) {
		Debug.Log("PluckedStringSynthesizer: StopMidiNote " + note);
		StopNote();
	}

	void OnAudioFilterRead (float[] data, int nChannels) {
		int dataLength = data.Length;
		SampleCopier.Fill(data, 1, 0.0f, 0, dataLength);
		// Decay is chosen once per buffer, so a stop takes effect at the next callback.
		float MulDecay = (CurrentlyPlaying) ? decayMultiplier : releaseDecay; 
		for (int i = 0; i != dataLength; i+=nChannels) {
			float from_our_string = - stringLoop.Get();
			float sample;
			// The index keeps growing after the excitation ends, and the lower bound test keeps it
			// out of range if it ever wraps negative.
			if (0 <= excitationReadPos && excitationReadPos < excitation.Length) {
				sample = from_our_string + excitation[excitationReadPos];
			}
			else {
				sample = from_our_string;
			}
			excitationReadPos++;

			// Sent to output integrator
			float outputIntIn = sample;

			// output
			float outputIntOut = outputIntegrator.b0 * outputIntIn - outputIntegrator.a1 * outputIntegrator.previousOutputSample;
			outputIntegrator.previousOutputSample = outputIntOut;
			data[i] = outputIntOut;

			// string loop
			float stringLoopFilterIn = sample;
			float stringLoopFilterOut = stringLoopFilter.b0 * stringLoopFilterIn + stringLoopFilter.b1 * stringLoopFilter.previousInputSample;
			stringLoopFilter.previousInputSample = stringLoopFilterIn;

			// decay mult.
			stringLoopFilterOut *= MulDecay;
			stringLoop.buffer[stringLoop.ptrCounter] = stringLoopFilterOut;
			stringLoop.Next();
		}
		// The right channel is copied from the left, and with any other channel count the extra
		// channels stay at zero.
		if (nChannels == 2) {
			CopyLeftChannelDataToRight(data);
		}
	}

	static void CopyLeftChannelDataToRight(float[] array) {
		int length = array.Length;
		for (int i = 0; i != length; i+=2) {
			array[i+1] = array[i];
		}
	}

	void OnGUI() {
		GUILayout.BeginArea(new Rect(10.0f,10.0f,400.0f,400.0f));
		DecayOn = GUILayout.Toggle(DecayOn, "Decay On");
		if (DecayOn) { 
			GUILayout.Label("Decay T60 (s): " + decayTimeT60);
			decayTimeT60 = GUILayout.HorizontalSlider(decayTimeT60, 0.1f, 30.0f);
		}

		GUILayout.Label("Note release decay " + releaseDecay);
		releaseDecay = GUILayout.HorizontalSlider(releaseDecay, 0.8f, 0.95f);

		GUILayout.Label("String loop filter B0 " + stringLoopFilter.b0);
		float stringLoopB0 = GUILayout.HorizontalSlider(stringLoopFilter.b0, 0.01f, 0.99f);
		// The loop filter is reset only when the slider actually moves.
		if (stringLoopB0 != stringLoopFilter.b0) {
			SetStringLoopControllerValue(stringLoopB0);
		}
		GUILayout.Label("Output filter B0 " + Rl);
		float outFilterB0 = GUILayout.HorizontalSlider(Rl, 0.0f, 0.99f);
		if (outFilterB0 != Rl) {
			SetOutputIntegratorController(outFilterB0);
		}
		GUILayout.EndArea();
	}
}
