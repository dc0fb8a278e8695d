/*
 * Two IAudioTrackSource implementations live here. One wraps a Unity AudioSource playing a clip.
 * The other is a silent clock that counts playback time from the audio DSP clock. The AudioSource
 * version hands transport, volume, mute and speed to the source and reads position from its sample
 * counter, and its ManualUpdate does nothing. The clock version advances only inside ManualUpdate,
 * so its position stands still unless that is called regularly while it plays.
 */
using UnityEngine;
using System;

class AudioSourceTrack : IAudioTrackSource {
	AudioSource audioSource;
	TimeSpan length;
	/// <summary>
	/// Holds 1/frequency, e.g. about 22.7 microseconds for a 44100 Hz clip, and turns timeSamples
	/// into seconds.
	/// </summary>
	double secondsPerSample;
	
	public AudioSourceTrack(AudioSource audioSource, AudioClip clip) {
		if (clip == null) {
			throw new ArgumentNullException("clip");
		}
		if (audioSource == null) {
			throw new ArgumentNullException("source");
		}
		// A zero or negative frequency is rejected because secondsPerSample divides by it.
		if (clip.frequency <= 0) {
			throw new ArgumentOutOfRangeException("clip.frequency");
		}
		
		this.audioSource = audioSource;
		// With playOnAwake off, playback starts only through Play.
		this.audioSource.playOnAwake = false;
		this.audioSource.clip = clip;
		this.length = TimeSpan.FromSeconds(clip.length);
		this.secondsPerSample = 1d / clip.frequency;
	}
	
	public bool ContainsAudio {
		get {
			return true;
		}
	}
	
	public bool HasData {
		get {
			return true;
		}
	}
	
	public bool IsPlaying {
		get { return audioSource.isPlaying; }
	}
	
	public void ManualUpdate () { }
	
	public void Play() {
		audioSource.Play();
	}
	
	public void Pause() {
		audioSource.Pause();
	}
	
	public void Stop() {
		audioSource.Stop();
	}
	
	public void SeekTo(TimeSpan timeSpan) {
		audioSource.time = (float)timeSpan.TotalSeconds;
	}
	
	public TimeSpan PlaybackPosition {
		// Position comes from the sample counter, e.g. timeSamples 88200 at 44100 Hz gives 2
		// seconds.
		get { return TimeSpan.FromSeconds(audioSource.timeSamples * secondsPerSample); }
	}
	
	public TimeSpan Length {
		get { return length;   }
	}
	
	public float Volume {
		get { return audioSource.volume; }
		set { audioSource.volume = value;  }
	}
	
	public bool Mute {
		get { return audioSource.mute; }
		set { audioSource.mute = value;  }
	}
	
	/// <summary>
	/// Speed is mapped to pitch, so changing it also shifts pitch, which SpeedAffectsPitch reports.
	/// </summary>
	public float Speed {
		get { return audioSource.pitch; }
		set { audioSource.pitch = value;  }
	}
	
	public bool SpeedAffectsPitch {
		get { return true;}
	}
}

class ClockTrack : IAudioTrackSource {
	bool isPlaying;
	double seconds;
	double lastDspTime;

	public ClockTrack() {
		// Starting from the current DSP time means the first ManualUpdate while playing adds only
		// the time since construction.
		lastDspTime = AudioSettings.dspTime;
	}

	public void ManualUpdate() {
		var dspTimeNow = AudioSettings.dspTime;
		if (isPlaying) {
			// Elapsed DSP time is scaled by Speed, e.g. 0.02 s at Speed 0.5 adds 0.01 s.
			seconds += (dspTimeNow - lastDspTime) * Speed;
		}
		// This is updated even while paused, so the paused gap is not counted after Play.
		lastDspTime = dspTimeNow;
	}

	public void Play() {
		isPlaying = true;
	}

	public void Pause() {
		isPlaying = false;
	}

	public void Stop() {
		isPlaying = false;
		seconds = 0.0;
	}

	public void SeekTo(TimeSpan timeSpan) {
		seconds = timeSpan.TotalSeconds;
	}

	public TimeSpan PlaybackPosition {
		get { return TimeSpan.FromSeconds(seconds); }
	}

	public TimeSpan Length {
		// Length is zero because the clock has no clip.
		get { return TimeSpan.Zero; }
	}

	public bool ContainsAudio {
		get { return false; }
	}

	public bool HasData {
		get { return true; }
	}

	public bool IsPlaying {
		get { return isPlaying;  }
	}

	public bool Mute{ get; set; }
	public float Volume{ get; set; }
	public float Speed{ get; set; }

	public bool SpeedAffectsPitch {
		get { return false; }
	}

}
