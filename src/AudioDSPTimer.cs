/*
 * Records the audio DSP time each frame and the DSP seconds elapsed since the previous frame or
 * the last reset.
 */
using UnityEngine;

public class AudioDSPTimer : MonoBehaviour
{
	public double LastSetDSPTimeSeconds
	{
		get;
		private set;
	}

	public double LastFrameDurationSeconds
	{
		get;
		private set;
	}

	private void Awake()
	{
		this.ResetLastSetDSPTime();
	}

	private void OnEnable()
	{
		this.ResetLastSetDSPTime();
	}

	private void Update()
	{
		double dspTime = AudioSettings.dspTime;
		// The first frame after a reset measures from the reset time.
		this.LastFrameDurationSeconds = dspTime - this.LastSetDSPTimeSeconds;
		this.LastSetDSPTimeSeconds = dspTime;
	}

	public void ResetLastSetDSPTime()
	{
		this.LastSetDSPTimeSeconds = AudioSettings.dspTime;
	}
}
