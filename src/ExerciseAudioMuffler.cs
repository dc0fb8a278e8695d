/*
 * Muffles this object's AudioSource with a low-pass filter whose cutoff drifts with the score
 * multiplier, except in practice mode. Start adds the filter, waits for the scoring singleton's
 * calculator to exist, then subscribes to multiplier changes. The handler only sets a drift rate,
 * and Update applies that rate each frame while the source is playing.
 */
using System.Collections;
using UnityEngine;

public class ExerciseAudioMuffler : MonoBehaviour
{
	private AudioLowPassFilter	audioLowPassFilter;
	private float				audioLowPassChange;
	private AudioSource			audioSource;

	public float	minCutoffFrequency						= 1000f;
	public float	maxCutoffFrequency						= 18000f;
	
	private IEnumerator Start()
	{
		if(audioLowPassFilter == null)
		{
			audioLowPassFilter = this.gameObject.AddComponent<AudioLowPassFilter>();
		}
		audioLowPassFilter.enabled = false;
		// Yields one frame at a time until ScoringHandler and its score calculator both exist, so
		// the subscription below has a target.
		while(SingletonBehaviour<ScoringHandler>.Instance == null || SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator == null)
		{
			yield return null;
		}
		audioSource = this.GetComponent<AudioSource>();
		SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator.OnScoreMultiplierChanged += HandleOnScoreMultiplierChanged;
	}

	void OnDestroy()
	{
		if(SingletonBehaviour<ScoringHandler>.Instance != null && SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator != null)
		{
			SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator.OnScoreMultiplierChanged -= HandleOnScoreMultiplierChanged;
		}
	}

	private void HandleOnScoreMultiplierChanged(int multiplier)
	{
		// When practice mode is on, the notes should be 'played' normally.
		if (SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode) 
		{
			return;
		}

		// Above a multiplier of 2, the cutoff rises by 4000 Hz per second; otherwise it falls by
		// 12000 Hz per second.
		if(multiplier > 2)
		{
			audioLowPassChange = 4000;
		}
		else
		{
			audioLowPassChange = -12000;
		}
	}
	
	private void Update()
	{
		// When practice mode is on, the notes should be 'played' normally.
		if (SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode) 
		{
			ResetMuffling();
			return;
		}

		if(audioSource == null)
		{
			return;
		}
		if(audioSource.isPlaying == false)
		{
			return;
		}
		// Example: at 18000 Hz, with a 0.1-second frame and a rate of -12000 Hz per second, the
		// cutoff drops to 16800; the clamp stops it at minCutoffFrequency.
		float calculatedCutoffFrequency = audioLowPassFilter.cutoffFrequency + Time.deltaTime*audioLowPassChange;
		audioLowPassFilter.cutoffFrequency = Mathf.Clamp(calculatedCutoffFrequency, minCutoffFrequency, maxCutoffFrequency);
		
		bool shouldBeEnabled = audioLowPassFilter.cutoffFrequency < (maxCutoffFrequency - 10); 
		if(shouldBeEnabled != audioLowPassFilter.enabled)
		{
			audioLowPassFilter.enabled = shouldBeEnabled;
		}

	}

	private void ResetMuffling()
	{
		audioLowPassFilter.enabled = false;
		audioLowPassFilter.cutoffFrequency = maxCutoffFrequency;
		audioLowPassChange = 0;
	}
}
