/*
 * Keeps a fixed ring of AudioSource components so that clips can be scheduled on the DSP clock
 * without cutting off one another early. Each call to ScheduleAudioClipPlaybackDSP takes the next
 * source round-robin, stops whatever it was doing, and records its start time, end time and gain.
 * Every frame, Update fades the volume of each source that is within the fade window before its
 * scheduled end. SetMaxPolyphony must be called before scheduling. Until then, scheduling returns
 * false.
 */
using UnityEngine;

public class AudioSourcePool : MonoBehaviour
{
    /// <summary>
    /// Holds the ring of sources. It is null until SetMaxPolyphony has been called.
    /// </summary>
    private AudioSource[] audioSources;
    /// <summary>
    /// Holds the index of the most recently used source. A value of -1 makes the next pick index 0.
    /// </summary>
    private int lastScheduledSourceId;

    /// <summary>
    /// These three arrays are parallel to audioSources, indexed by source. Update uses them to
    /// compute fades.
    /// </summary>
    private double[] scheduledEndTimes;
    private double[] scheduledStartTimes;
    private float[] scheduledGains;
    /// <summary>
    /// Gives the seconds before the scheduled end over which volume ramps down. A negative value
    /// turns fading off.
    /// </summary>
    private double fadeOutTimeInSampleEnd = 0.05;

    public void SetMaxPolyphony(int maxPolyphony)
    {
	    // Any earlier sources are destroyed first, so calling this again replaces the ring instead
	    // of adding to it.
	    if(audioSources != null)
	    {
	        for(int i = 0; i < audioSources.Length; ++i)
	            Destroy(audioSources[i]);
	    }

        audioSources = new AudioSource[maxPolyphony];
        scheduledEndTimes = new double[maxPolyphony];
        scheduledStartTimes = new double[maxPolyphony];
        scheduledGains = new float[maxPolyphony];

        for(int i = 0; i != maxPolyphony; ++i)
        {
            audioSources[i] = this.gameObject.AddComponent<AudioSource>();
            audioSources[i].playOnAwake = false;
            scheduledEndTimes[i] = 0;
            scheduledStartTimes[i] = 0;
            scheduledGains[i] = 0f;
        }

        lastScheduledSourceId = -1;
    }

    /// <summary>
    /// Returns the index after the last one used, wrapping to 0. With 4 sources the order is 0, 1,
    /// 2, 3, 0.
    /// </summary>
    public int GetNextAudioSourceIndex()
    {
        int nextAudioSourceId = this.lastScheduledSourceId + 1;
        if(nextAudioSourceId >= this.audioSources.Length)
            nextAudioSourceId = 0;
        return nextAudioSourceId;
    }

    void Update()
    {
        if (fadeOutTimeInSampleEnd < 0)
            return;

        double dspTime = AudioSettings.dspTime;
        int sourcesCount = this.audioSources.Length;

        for(int i = 0; i < sourcesCount; ++i)
        {
            double secondsUntilEnd = scheduledEndTimes[i] - dspTime;

            // This applies only to sources that have started and are inside the fade window. Once
            // a source is past its end time, secondsUntilEnd is negative, so the volume clamps to
            // 0.
            if (dspTime >= scheduledStartTimes[i] && secondsUntilEnd < fadeOutTimeInSampleEnd)
            {
                // Sets the volume from the time left inside the window, so it reaches zero at the end time.
                double fadeLength = System.Math.Min(fadeOutTimeInSampleEnd, scheduledEndTimes[i] - scheduledStartTimes[i]);
                // For example, with an end at 10.2, a window of 0.05 and the DSP time at 10.175,
                // the fade is 0.025 / 0.05 = 0.5. The volume is then half of the scheduled gain.
                float fade = fadeLength > 0 ? Mathf.Clamp01((float)(secondsUntilEnd / fadeLength)) : 0f;
                audioSources[i].volume = scheduledGains[i] * fade;
            }
        }
    }

    public bool ScheduleAudioClipPlaybackDSP(AudioClip clip, double startTime, double endTime, float pitch = 1.0f, float amplitudeGain = 1.0f, float stereoPan = 0.0f)
    {
        if (audioSources == null)
            return false;

        // Reusing the next source in turn takes over the oldest voice once every source is busy.
        int nextAudioSourceId = GetNextAudioSourceIndex();
        this.lastScheduledSourceId = nextAudioSourceId;
        AudioSource audioSource = audioSources[nextAudioSourceId];
        audioSource.Stop();

        audioSource.clip =    clip;
        audioSource.pitch =   pitch;
        audioSource.volume =  amplitudeGain;
        audioSource.panStereo = stereoPan;
        audioSource.PlayScheduled(startTime);
        audioSource.SetScheduledEndTime(endTime);
        // These values are recorded so that Update can fade this source from its real start and
        // end times.
        scheduledEndTimes[nextAudioSourceId] = endTime;
        scheduledStartTimes[nextAudioSourceId] = startTime;
        scheduledGains[nextAudioSourceId] = amplitudeGain;

        return true;
    }
}
