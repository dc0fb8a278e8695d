/*
 * Captures the audio passing through this filter into a 16384-sample mono ring buffer, mixing
 * stereo down to mono. It counts processed mono samples and keeps a playback-clock estimate,
 * nextTime. The clock is advanced by each callback's duration, scaled by adjustPlayback, and
 * pulled back toward the wall clock when it drifts. Other code reads the newest samples through
 * ReadSamples and the clock through GetPlaybackClock.
 */
using UnityEngine;
using System;

[AddComponentMenu("Drasaren/DSP/GameAudioRecorder")]
public class GameAudioRecorder : MonoBehaviour
{
	RingBuffer recordedData;
	int numSamplesReadProcessed;
	int DSPBufferLength;
	int DSPNumBuffers;

	/// <summary>
	/// DateTime ticks are 100 ns, so multiplying by 1e-7 gives seconds.
	/// </summary>
	const double timerDividend = 0.0000001;
	public int outputSampleRate;
	double is_1_InverseSampleRate;
	/// <summary>
	/// Drift of 15 ms counts toward the slow nudge below; drift of 0.1 s counts toward a hard
	/// resync.
	/// </summary>
	const double maxTimeSkew = 0.015;
	
	double nextTime;
	int skewDirectionPersistence;
	int skewPersistence;
	float adjustPlayback = 1;

	void Awake()
	{
		recordedData = new RingBuffer(16384);
		outputSampleRate = AudioSettingsHelper.GetOutputSampleRate();

		is_1_InverseSampleRate = 1.0 / outputSampleRate;
		numSamplesReadProcessed = 0;
		nextTime = 0;
	}

	static int instanceCount = 0;

	void Start()
	{
		instanceCount++;

		AudioSettingsHelper.GetDspBufferSize(out DSPBufferLength, out DSPNumBuffers);
		Debug.Log("AudioSettings.outputSampleRate " + AudioSettingsHelper.GetOutputSampleRate() + " DSPBufferLength " + DSPBufferLength + " DSPNumBuffers " + DSPNumBuffers);
	}

	void OnDestroy()
	{
		instanceCount--;
	}
	
	public int GetSampleCount()
	{
		return numSamplesReadProcessed;
	}

	public void ReadSamples(float[] samples, int size)
	{
		// Skips older data so only the newest size samples are read, e.g. 1000 available with size
		// 256 skips 744.
		if(recordedData.ReadCapacity - size > 0)
			BufferExtensions.SkipRead(recordedData, recordedData.ReadCapacity - size);
		
		BufferExtensions.ReadInto(recordedData, samples, 0, size);
	}
	
	public double GetPlaybackClock()
	{
		return nextTime;
	}

	public void SetPlaybackRate(float playback)
	{
		adjustPlayback = playback;
	}

	void OnAudioFilterRead(float[] samples, int channels)
	{
		if (samples.Length == 0)
			return;
		if (recordedData == null)
			return;

		int numSamples = samples.Length;
		int numFrames = numSamples / channels;
		
		DateTime now = DateTime.Now;
		double nowTime = (now.Ticks * timerDividend);
		
		// Predicted clock after this block, e.g. 1024 frames at 48000 Hz with rate 1 adds about
		// 0.0213 s.
		double lastTime = nextTime + numFrames * is_1_InverseSampleRate * adjustPlayback;
		
		if(nowTime > lastTime + maxTimeSkew)
		{
			++skewDirectionPersistence;
		}
		else
        {
			skewDirectionPersistence = 0;
		}
		
		if (nowTime > lastTime + 0.1)
		{
			++skewPersistence;
		}
		else
		{
			skewPersistence = 0;
		}
		
		// Snaps to wall time if the prediction is ahead of it, or after more than 3 consecutive
		// blocks over 0.1 s behind. After more than 20 consecutive blocks over 15 ms behind, it
		// adds 1 ms beyond the prediction; otherwise it keeps the prediction.
		if (nowTime < lastTime || skewPersistence > 3)
		{
			nextTime = nowTime;
		}
		else if(skewDirectionPersistence > 20)
		{
			nextTime = lastTime + 0.001;
		}
		else
		{
			nextTime = lastTime;
		}
		
		// Blocks with any other channel count still update the clock but are neither stored nor
		// counted.
		if (channels == 1)
		{
			BufferExtensions.WriteFromArray(recordedData, samples, 0, numSamples);
			numSamplesReadProcessed += samples.Length;
		}
		else if (channels == 2)
		{
			recordedData.WriteMonoFromInterleavedStereo(samples, 0, numSamples, true);
			// Counts frames rather than samples, so the total matches the mono samples written, as
			// in the branch above.
			numSamplesReadProcessed += numFrames;
		}
	}
}
