/// <summary>
/// Stands in for a swappable IAudioTrackSource. Transport calls and queries are forwarded to the
/// current inner source, and fixed defaults are returned when none is set. Mute, volume and speed
/// are also kept locally, and SetSource pushes them onto each new source, so values set earlier
/// survive a swap. Get and Set hold the null check for the properties that use them.
/// </summary>
internal class AudioTrackProxy : IAudioTrackSource {

	private IAudioTrackSource inner;
	private bool mute;
	private float volume = 1f;
	private float speed = 1f;

	/// <summary>
	/// Passing null detaches the current source, and the stored mute, volume and speed are kept for
	/// the next one.
	/// </summary>
	public void SetSource(IAudioTrackSource value) {
		inner = value;

		if (value != null) {
			value.Mute = mute;
			value.Volume = volume;
			value.Speed = speed;
		}
	}

	//Interface

	public void Play() { if (inner != null) inner.Play(); }
	public void Pause() { if (inner != null) inner.Pause(); }
	public void Stop() { if (inner != null) inner.Stop(); }

	public System.TimeSpan PlaybackPosition {
		get { return Get(i => i.PlaybackPosition, System.TimeSpan.Zero); }
	}

	public void SeekTo(System.TimeSpan position) { if (inner != null) inner.SeekTo(position); }

	public System.TimeSpan Length {
		get { return Get(i => i.Length, System.TimeSpan.Zero); }
	}

	public bool ContainsAudio {
		get { return Get(i => i.ContainsAudio, false); }
	}

	public bool HasData {
		get { return Get(i => i.HasData, false); }
	}

	public bool IsPlaying {
		get { return Get(i => i.IsPlaying, false); }
	}

	public bool Mute {
		// With no source, getters return the last values set here, or the defaults (not muted,
		// volume and speed 1).
		get { return Get(i => i.Mute, mute); }
		set { Set(delegate(IAudioTrackSource i, bool v) { i.Mute = v; }, ref mute, value); }
	}

	public float Volume {
		get { return Get(i => i.Volume, volume); }
		set { Set(delegate(IAudioTrackSource i, float v) { i.Volume = v; }, ref volume, value); }
	}

	public float Speed {
		get { return Get(i => i.Speed, speed); }
		set { Set(delegate(IAudioTrackSource i, float v) { i.Speed = v; }, ref speed, value); }
	}

	public bool SpeedAffectsPitch {
		get { return Get(i => i.SpeedAffectsPitch, false); }
	}

	//utilities

	public void ManualUpdate() {
		if (inner != null) {
			inner.ManualUpdate();
		}
	}

	T Get<T>(System.Func<IAudioTrackSource, T> valueFunc, T defaultValue) {
		return (inner != null) ? valueFunc(inner) : defaultValue;
	}

	void Set<T>(System.Action<IAudioTrackSource, T> setter, ref T variable, T value) {
		// The local copy is written first, so it is updated even when no source is attached.
		variable = value;

		if (inner != null) {
			setter(inner, value);
		}
	}
}
