/*
 * Tracks a looping beat position driven by the audio DSP clock. Each frame, Update measures the
 * dspTime elapsed since the last frame and, while doPlay is set, converts it to beats at the
 * current tempo. It then wraps the position into the loop length. Awake sets the tempo to 120 BPM,
 * and enabling the component restarts the elapsed-time measurement.
 */
using UnityEngine;
public class AudioBeatTimer : MonoBehaviour
{
	public bool doPlay;

	private double beatsPerSecond;

	private double beatsPerMinute;

	private double secondsPerBeat;

	private double currentBeat;

	private double previousDSPTime;

	private double loopLengthInBeats = 4.0;

	public double LoopLengthInBeats
	{
		get
		{
			return this.loopLengthInBeats;
		}
		set
		{
			this.loopLengthInBeats = value;
		}
	}

	private void Awake()
	{
		this.SetTempoBPM(120.0);
	}

	private void OnEnable()
	{
		this.ResetDSPTimer();
	}

	public void ResetDSPTimer()
	{
		this.previousDSPTime = AudioSettings.dspTime;
	}

	/// <summary>
	/// At 120 BPM this gives 2 beats per second and 0.5 seconds per beat.
	/// </summary>
	public void SetTempoBPM(double bpm)
	{
		this.beatsPerMinute = bpm;
		this.beatsPerSecond = this.beatsPerMinute / 60.0;
		this.secondsPerBeat = 1.0 / this.beatsPerSecond;
	}

	public double GetTempoBPM()
	{
		return this.beatsPerMinute;
	}

	public double GetLatestDSPTime()
	{
		return this.previousDSPTime;
	}

	public double GetCurrentBeat()
	{
		return this.currentBeat;
	}

	public void SetCurrentBeat(double newBeat)
	{
		this.currentBeat = newBeat;
		// Wrapping is by repeated subtraction, so a position exactly equal to the loop length
		// stays unwrapped; loopLengthInBeats must be positive for the loop to end.
		while (this.currentBeat > this.loopLengthInBeats)
		{
			this.currentBeat -= this.loopLengthInBeats;
		}
	}

	private void Update()
	{
		double dspTime = AudioSettings.dspTime;
		double num = dspTime - this.previousDSPTime;
		this.previousDSPTime = dspTime;
		if (this.doPlay)
		{
			double num2 = num * this.beatsPerSecond;
			this.AdvanceLoopPositionByBeats(num2);
		}
	}

	private void AdvanceLoopPositionByBeats(double beatsToAdvance)
	{
		this.currentBeat += beatsToAdvance;
		while (this.currentBeat > this.loopLengthInBeats)
		{
			this.currentBeat -= this.loopLengthInBeats;
		}
	}

	public double BeatsToSeconds(double beats)
	{
		return beats * this.secondsPerBeat;
	}

	public double SecondsToBeats(double seconds)
	{
		return seconds * this.beatsPerSecond;
	}

	public double GetBeatsUntilPosition(double beatPosition)
	{
		// This is the forward distance within the loop: with a 4-beat loop at beat 3.5, target 1
		// gives -2.5 + 4 = 1.5 beats.
		double num = beatPosition - this.currentBeat;
		if (num < 0.0)
		{
			num += this.loopLengthInBeats;
		}
		return num;
	}
}
