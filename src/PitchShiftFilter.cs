using UnityEngine;
using System;
using Drasaren.DSPUtilities;

public class PitchShiftFilter : MonoBehaviour
{
	const int bufferLength = 32768;
	/// <summary>
	/// With a 48000 Hz output, a 24576-sample prefill is 0.512 s of delay, which is what Delay
	/// reports.
	/// </summary>
	const int bufferPrefill = 24576;
	
	private StereoBuffer origAudio;
	private StereoBuffer shiftedAudio;
	PitchShifter pitchShifter = null;

	private float[] leftCustomAudioSourceReadBuffer;
	private float[] rightCustomAudioSourceReadBuffer;
	
	private double playbackSpeed;
	private double playbackSpeedInverse;
	private double sampleRateInverse;
	private SampleAccumulator roundingHelper;
	private bool isDebugBuild;
	/// <summary>
	/// Whether the data in the delay buffers are complete. That is, whether midway we had an underrun and feeded zeroes
	/// into the other filters as a result
	/// </summary>
	bool resetPending = false;
	
	public TimeSpan Delay { get; private set; }

	public VolumeAdjustedReader AudioSourceOverride { get; set; }

	void Start()
	{
		isDebugBuild = Debug.isDebugBuild;
		
		float pitch = 4;
		float bufferLengthFactor = 1.5f;
		
		float outputSampleRate = AudioSettings.outputSampleRate;
		sampleRateInverse = 1.0 / outputSampleRate;

		origAudio = new StereoBuffer(bufferLength, true);
		shiftedAudio = new StereoBuffer(bufferLength, true);
		
		readWrapper = new ArrayReadBuffer(null, 0, int.MaxValue);
		writeWrapper = new ArrayWriteBuffer(null, 0, int.MaxValue);
		
		leftCustomReadWrapper = new ArrayReadBuffer(null, 0, int.MaxValue);
		rightCustomReadWrapper = new ArrayReadBuffer(null, 0, int.MaxValue);
		
		int dspBufferLength, dspNumBuffers;
		AudioSettingsHelper.GetDspBufferSize(out dspBufferLength, out dspNumBuffers);
		// Estimate one counter position a spotify audio buffer might need
		int spotifyBufferCapacity = Mathf.CeilToInt(bufferLengthFactor * dspNumBuffers * dspBufferLength);

		leftCustomAudioSourceReadBuffer = new float[spotifyBufferCapacity];
		rightCustomAudioSourceReadBuffer = new float[spotifyBufferCapacity];
		
		pitchShifter = new PitchShifter(outputSampleRate, pitch, origAudio, shiftedAudio);
		roundingHelper = new SampleAccumulator();
		
		// NOTE: I don't know if this preprill is necessary. Basically it is intended to prevent
		// under-run of samples on the output (DAC) side, in the case where the input to the pitch shift filter
		// has until now been unavailable, i.e. not been called.
		shiftedAudio.WriteSilence(bufferPrefill);
	}

	/// <summary>
	/// A speed of zero makes the inverse infinite.
	/// </summary>
	public void SetPlaybackSpeed(float playbackSpeed) 
	{
		this.playbackSpeed = playbackSpeed;
		playbackSpeedInverse = 1.0 / playbackSpeed;
	}

	public void Reset() 
	{
		pitchShifter.Reset();
		origAudio.Reset();
		shiftedAudio.Reset();
		roundingHelper.Reset();
		shiftedAudio.WriteSilence(bufferPrefill);
	}
	
	public void ManualUpdate(bool compensatePlaybackAlways, double currentPlaybackSpeed)
	{
		if (pitchShifter == null) { return; }
		
		if (resetPending)
		{
			// Put into a known, safe state. Otherwise we might forever feed noise
			Reset();
			resetPending = false;
		}
		
		Delay = TimeSpan.FromSeconds(bufferPrefill * sampleRateInverse);
		// Without compensation, the pitch is transposed by the inverse speed: a speed of 0.5 gives
		// transpose 2. With compensation, transpose is 1 and the speed passed on is divided by the
		// set speed.
		double transpose = compensatePlaybackAlways ? 1 : playbackSpeedInverse;
		currentPlaybackSpeed *= compensatePlaybackAlways ? playbackSpeedInverse : 1;
		
		pitchShifter.ProcessAudio(transpose, currentPlaybackSpeed);
	}

	ArrayReadBuffer readWrapper;
	ArrayWriteBuffer writeWrapper;
	ArrayReadBuffer leftCustomReadWrapper;
	ArrayReadBuffer rightCustomReadWrapper;

	void OnAudioFilterRead(float[] samples, int channels)
	{
		if (samples == null || samples.Length == 0 || origAudio == null || shiftedAudio == null)
			return;

		int numSamples = samples.Length;

		if (AudioSourceOverride != null)
		{
			// All custom audio sources only write in stereo. Support may be stretched up to >2 channels
			if (channels != 2)
				throw new Exception("CustomAudioSources (e.g. Spotify) support only stereo for now");
			
			// The number of source frames pulled scales with playbackSpeed relative to the output
			// frames needed.
			int numRequestedSamples = roundingHelper.Accumulate(numSamples / channels, playbackSpeed);
			
			int numRead = AudioSourceOverride.ReadSamples(leftCustomAudioSourceReadBuffer, rightCustomAudioSourceReadBuffer, numRequestedSamples);
			
			// Zero-fills any shortfall so a short read becomes silence instead of stale samples
			// from an earlier block.
			if (numRead != numRequestedSamples)
			{
				Array.Clear(leftCustomAudioSourceReadBuffer, numRead, numRequestedSamples - numRead);
				Array.Clear(rightCustomAudioSourceReadBuffer, numRead, numRequestedSamples - numRead);
			}
			
			leftCustomReadWrapper.SetBuffer(leftCustomAudioSourceReadBuffer, 0, numRequestedSamples);
			rightCustomReadWrapper.SetBuffer(rightCustomAudioSourceReadBuffer, 0, numRequestedSamples);
			
			origAudio.CopyFromReaders(leftCustomReadWrapper, rightCustomReadWrapper);
		}
		else
		{
			readWrapper.SetBuffer(samples, 0, int.MaxValue);
			
			if (channels == 1) {
				origAudio.WriteMono(readWrapper);
			} else if (channels == 2) {
				origAudio.WriteInterleaved(readWrapper);
			}
		}
		
		// Leaves the block unmodified and returns when the input wrapper still has unread samples.
		if (AudioSourceOverride != null
			? (leftCustomReadWrapper.ReadCapacity > 0 || rightCustomReadWrapper.ReadCapacity > 0)
			: readWrapper.ReadCapacity > 0)
		{
			return;
		}
		

		writeWrapper.SetBuffer(samples, 0, int.MaxValue);
		
		if (channels == 1)
			shiftedAudio.ReadMono(writeWrapper);
		else if (channels == 2)
			shiftedAudio.ReadInterleaved(writeWrapper);
		
		// The output block was not fully filled. Flag a Reset for the next ManualUpdate.
		if (writeWrapper.WriteCapacity > 0)
		{
			// this is a strong indication that we are underrunning, and feeding junk (uninitialized delay buffer) into the other filters
			// so chances are that the other filters got crap data and are therefore in a truly fucked up state. Consider them invalid.
			
			resetPending = true;
			
			return;
		}
	}
}
