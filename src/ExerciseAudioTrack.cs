/// <summary>
/// Plays one exercise's backing audio through an AudioTrackProxy and a PitchShiftFilter, and turns
/// the source's coarse position into a smooth per-frame song position. Each Update fades volume,
/// feeds the pitch filter, smooths latency and re-derives SongStartTime, the wall-clock instant at
/// which song time zero was heard. Position is then wall time since that instant scaled by speed,
/// and playback loops back once it passes loopEnd. Seek, Play and source changes clear
/// SongStartTime so the next estimate replaces it outright. Loop bounds are beat-snapped and
/// clamped to the song's sections through ExerciseAudioHost.
/// </summary>
[UnityEngine.RequireComponent(typeof(UnityEngine.AudioSource))]
public class ExerciseAudioTrack : SingletonBehaviour<ExerciseAudioTrack> {
private int startTimeDriftCount;
private TimedInterpolator volumeInterpolator;
private ExerciseAudioTrack.PlaybackStatus playbackStatus;
private float loopStart;
private UnityEngine.AudioSource audioSource;
private AudioTrackProxy trackProxy;
private PitchShiftFilter pitchShiftFilter;
private System.TimeSpan playbackPosition;
private System.TimeSpan estimatedPosition;
private ExerciseAudioTrack.ExerciseAudioTrackCallback<float> onLooped;
private ExerciseAudioTrack.ExerciseAudioTrackCallback<float> onPositionSet;
/// <summary>
/// Source position seen on the previous start-time update; a smaller new value means the source
/// jumped back and forces the start time to be retaken.
/// </summary>
private System.TimeSpan lastPlaybackPosition = System.TimeSpan.Zero;
private System.TimeSpan smoothedRoundTripLatency = System.TimeSpan.Zero;
private float loopEnd = 15f;
/// <summary>
/// Both start at MinValue, so the first playing frame sees a huge gap and resets the frame
/// smoothing instead of blending from year one.
/// </summary>
private System.DateTime lastFrameTime = System.DateTime.MinValue;
private System.DateTime smoothedFrameTime = System.DateTime.MinValue;
private System.TimeSpan smoothedFrameDelta = System.TimeSpan.Zero;
public event ExerciseAudioTrack.ExerciseAudioTrackCallback<float> OnExerciseAudioTrackLooped {
// Synchronized locks the instance, so concurrent subscribe and unsubscribe calls cannot lose
// handlers.
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
add {
onLooped += value;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
remove {
onLooped -= value;
}
}public event ExerciseAudioTrack.ExerciseAudioTrackCallback<float> OnSongPositionInSecondsSet {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
add {
onPositionSet += value;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
remove {
onPositionSet -= value;
}
}public System.DateTime SongStartTime {
get;
private set;
}
    public double SongStartTimeSec { 
        get { 
            // Seconds counted from DateTime.MinValue, so a cleared start time reads as 0.
            return System.TimeSpan.FromTicks(SongStartTime.Ticks).TotalSeconds;
        }
    }
    public float MasterVolume { 
        get;
        set;
    }
    public float CurrentVolume { 
        get { 
            return trackProxy.Volume;
        }
    }
    public bool Mute { 
        get { 
            return trackProxy.Mute;
        } 
        set { 
            trackProxy.Mute = value;
        } 
    }
    public bool Loop { 
        get;
        set;
    }
    public double PlaybackSpeed { 
        get;
        private set;
    }
    public double PlaybackSpeedInverse { 
        get;
        private set;
    }
    public int TransposeSemitones { 
        get;
        set;
    }
    public float GetLoopStart() {
        return loopStart;
    }
    public float GetLoopEnd() {
        return loopEnd;
    }
    public bool HasAudio() {
        return trackProxy.ContainsAudio;
    }
    public ExerciseAudioTrack.PlaybackStatus GetPlaybackStatus() {
        return playbackStatus;
    }
    public float GetLength() {
        return (float)trackProxy.Length.TotalSeconds;
    }
    public float GetPlaybackPositionSeconds() {
        return (float)playbackPosition.TotalSeconds;
    }
    /// <summary>
    /// The source's own position, where a seek puts it: what is heard lags it by the pitch
    /// filter's delay.
    /// </summary>
    public float GetSourcePositionSeconds() {
        return (float)trackProxy.PlaybackPosition.TotalSeconds;
    }
    public float GetSpeed() {
        return trackProxy.Speed;
    }
    public float GetEstimatedPositionSeconds() {
        return (float)estimatedPosition.TotalSeconds;
    }
    public void SetLoopStart(float seconds) {
        // The start is held at least 4 seconds before the song end, then snapped to a beat. If it
        // reaches the end, the end is pushed 4 seconds past it. Example: song 0 to 60, end 50,
        // request 58 gives start 56 before snapping, and the end moves to 60.
        loopStart = SnapAndClamp(this.ClampToSongRange(seconds, 0f, 4f));
        if (loopStart >= loopEnd) {
            loopEnd = SnapAndClamp(loopStart + 4f);
        }
    }
    public void SetLoopEnd(float seconds) {
        // Mirror of SetLoopStart: the end stays at least 4 seconds after the song start, and a
        // start at or past it is pulled 4 seconds earlier.
        loopEnd = SnapAndClamp(this.ClampToSongRange(seconds, 4f, 0f));
        if (loopEnd <= loopStart) {
            loopStart = SnapAndClamp(loopEnd - 4f);
        }
    }
    public void SetClip(UnityEngine.AudioClip clip) {
        this.ReplaceSource(
            () => {
                // A null clip swaps in a ClockTrack source rather than leaving the proxy without
                // one.
                if (clip != null) {
                    trackProxy.SetSource(new AudioSourceTrack(audioSource, clip));
                } else {
                    trackProxy.SetSource(new ClockTrack());
                }
            }
        );
    }
    private void ReplaceSource(System.Action setSource) {
        // Playing audio is stopped first. The loop end is then reset to the new source's full
        // length, and the start time is cleared for re-estimation. pitchShiftFilter is used here
        // and is only added in Start.
        if (playbackStatus == ExerciseAudioTrack.PlaybackStatus.Playing) {
            this.StopPlayback();
        }
        pitchShiftFilter.AudioSourceOverride = null;
        setSource();
        pitchShiftFilter.enabled = true;
        loopEnd = this.GetLength();
        this.ResetSongStartTime();
    }
    public void ClearClip() {
        this.SetClip(null);
        // SetClip(null) runs the full reset with a ClockTrack, and the proxy's source is then
        // removed entirely.
        trackProxy.SetSource(null);
    }
    public void StopPlayback() {
        trackProxy.Stop();
        playbackStatus = ExerciseAudioTrack.PlaybackStatus.Stopped;
    }
    public void PausePlayback() {
        // The fade toward 0 is only started here; the proxy pauses at once.
        volumeInterpolator.Start(0f, 0.4f);
        trackProxy.Pause();
        playbackStatus = ExerciseAudioTrack.PlaybackStatus.Paused;
    }
    public void SeekToSeconds(float seconds) {
        trackProxy.SeekTo(System.TimeSpan.FromSeconds((double)seconds));
        // Until the next frame's estimate, the position read is the one sought.
        playbackPosition = estimatedPosition = System.TimeSpan.FromSeconds((double)seconds);
        // The song's evaluation restarts because the position jumped. The cleared start time is
        // over 100 ms earlier than any estimate, so the next playing update adopts the estimate.
        ExerciseSong song = LanleTor.ExerciseAudioHost.GetExerciseSong();
        if (song != null) {
            song.ResetEvaluation();
        }
        this.ResetSongStartTime();
        if (onPositionSet != null) {
            onPositionSet(seconds);
        }
    }
    public void Play(bool fadeIn = false) {
        this.ResetSongStartTime();
        if (fadeIn) {
            // With fadeIn the volume starts at 0 and is driven up to MasterVolume; otherwise it is
            // set straight to MasterVolume.
            trackProxy.Volume = volumeInterpolator.SetValue(0f, true);
            volumeInterpolator.Start(MasterVolume, 1f);
        } else {
            trackProxy.Volume = volumeInterpolator.SetValue(MasterVolume, false);
        }
        pitchShiftFilter.Reset();
        trackProxy.Play();
        // The status must be Playing before UpdateSongStartTime, which returns early otherwise.
        playbackStatus = ExerciseAudioTrack.PlaybackStatus.Playing;
        UpdateSongStartTime();
    }
    public void SetPlaybackSpeed(float speed) {
        pitchShiftFilter.SetPlaybackSpeed(speed);
        PlaybackSpeed = (double)speed;
        // The inverse converts source time to wall time in UpdateSongStartTime; the start is
        // re-estimated at once so the position follows the new rate.
        PlaybackSpeedInverse = 1d / PlaybackSpeed;
        trackProxy.Speed = speed;
        UpdateSongStartTime();
    }
    private void Awake() {
        RegisterSingleton();
        audioSource = GetComponent<UnityEngine.AudioSource>();
        trackProxy = new AudioTrackProxy();
        SongStartTime = System.DateTime.MinValue;
        MasterVolume = 1f;
        volumeInterpolator = new TimedInterpolator(MasterVolume);
        Loop = false;
        this.ResetSongStartTime();
    }
    private void Start() {
        pitchShiftFilter = gameObject.AddComponent<PitchShiftFilter>();
    }
    private void OnDestroy() {
        UnregisterSingleton();
    }
    private void Update() {
        // Latency and position are updated before trackProxy.ManualUpdate, and the loop check uses
        // the position just computed.
        this.UpdateVolume();
        if (trackProxy.ContainsAudio) {
            pitchShiftFilter.ManualUpdate(trackProxy.SpeedAffectsPitch, PitchMath.SemitonesToRatio(TransposeSemitones));
        }
        this.UpdateLatency();
        this.UpdatePlaybackPosition();
        trackProxy.ManualUpdate();
        if (Loop && playbackPosition.TotalSeconds > loopEnd) {
            // Restarts two seconds before loopStart, floored at 0: loopStart 10 restarts at 8,
            // loopStart 1 at 0. Listeners get that position before the seek runs.
            float restartPosition = UnityEngine.Mathf.Max(loopStart - 2f, 0f);
            if (onLooped != null) {
                onLooped.Invoke(restartPosition);
            }
            this.SeekToSeconds(restartPosition);
        }
    }
    private System.TimeSpan pitchShiftingDelay  {
        get {
            // Zero until Start has added the filter.
            return pitchShiftFilter != null ? pitchShiftFilter.Delay : System.TimeSpan.Zero;
        }
    }
    private float ClampToSongRange(float seconds, float startMargin = 0f, float endMargin = 0f) {
        // A loaded song with at least one section is needed; the margins narrow the range from
        // either end.
        ExerciseSong song = LanleTor.ExerciseAudioHost.GetExerciseSong();
        float songStart = song.GetSectionStart(0);
        float songEnd = song.GetSectionEnd(song.GetSectionCount() - 1);
        return UnityEngine.Mathf.Clamp(seconds, songStart + startMargin, songEnd - endMargin);
    }
    private float SnapAndClamp(float seconds) {
        BeatTracker tempoTrack = LanleTor.ExerciseAudioHost.GetTempoTrack();
        // Without a tempo track the value comes back unchanged, neither snapped nor clamped.
        if (tempoTrack == null) {
            return seconds;
        }
        seconds = tempoTrack.SnapToNearestBeat(seconds);
        return this.ClampToSongRange(seconds, 0f, 0f);
    }
    private void UpdateSongStartTime() {
        System.DateTime now = System.DateTime.Now;
        if (playbackStatus != ExerciseAudioTrack.PlaybackStatus.Playing) {
            return;
        }
        // While the proxy reports it is not playing, an existing estimate is kept; a cleared one
        // is still filled in.
        if (!trackProxy.IsPlaying && SongStartTime != System.DateTime.MinValue) {
            return;
        }
        System.TimeSpan position = trackProxy.PlaybackPosition;
        // Start equals now minus the position in wall time, plus the pitch delay, because what is
        // heard lags the source. Example: position 4 s at speed 2 is 2 s of wall time, and with a
        // 50 ms delay the start is now minus 1.95 s.
        System.DateTime reEstimatedStartTime = now - TimeSpanExtensions.Scale(position, PlaybackSpeedInverse) + pitchShiftingDelay;
        // An estimate later by over 15 ms for more than 20 calls in a row moves the start 1 ms per
        // call, so it creeps later instead of jumping.
        if (reEstimatedStartTime > SongStartTime + System.TimeSpan.FromMilliseconds(15d)) {
            startTimeDriftCount++;
        } else {
            startTimeDriftCount = 0;
        }
        if (startTimeDriftCount > 20) {
            SongStartTime += System.TimeSpan.FromMilliseconds(1d);
        }
        bool tooEarly = SongStartTime < reEstimatedStartTime - System.TimeSpan.FromMilliseconds(100d);
        if (tooEarly && UnityEngine.Debug.isDebugBuild) {
            UnityEngine.Debug.Log("Warning: songStartTimeSec discrepancy. songStartTimeSec < reEstimatedStartTime - 0.1. Correcting...");
        }
        // The start jumps straight to the estimate when the estimate is earlier, when the start is
        // over 100 ms too early (a cleared MinValue included), or when the source position went
        // backwards.
        if (reEstimatedStartTime < SongStartTime || tooEarly || position < lastPlaybackPosition) {
            SongStartTime = reEstimatedStartTime;
        }
        lastPlaybackPosition = position;
    }
    private void ResetSongStartTime() {
        SongStartTime = System.DateTime.MinValue;
    }
    private void UpdateVolume() {
        trackProxy.Volume = volumeInterpolator.Update();
    }
    private void UpdateLatency() {
        System.TimeSpan roundTripLatency = LatencyEstimator.RoundTripLatency;
        // Blended toward the estimator's latest round-trip value each frame with factor 0.99.
        smoothedRoundTripLatency = TimeSpanExtensions.LerpTimeSpan(smoothedRoundTripLatency, roundTripLatency, 0.99);
    }
    private void UpdatePlaybackPosition() {
        if (playbackStatus != ExerciseAudioTrack.PlaybackStatus.Playing) {
            // When not playing, the position comes from the source moved back by the speed-scaled
            // pitch delay, to match what is heard, and floored at zero.
            playbackPosition = TimeSpanExtensions.ClampToZero(trackProxy.PlaybackPosition - TimeSpanExtensions.Scale(pitchShiftingDelay, (double)this.GetSpeed()));
        } else {
            System.DateTime now = System.DateTime.Now;
            System.TimeSpan frameDelta = now - lastFrameTime;
            lastFrameTime = now;
            System.TimeSpan smoothingError = (now - smoothedFrameTime).Duration();
            // A frame gap over 100 ms, or smoothed time straying over 100 ms from the clock,
            // resets smoothed time to the clock. The first playing frame always takes this path.
            if (frameDelta > System.TimeSpan.FromMilliseconds(100d) || smoothingError > System.TimeSpan.FromMilliseconds(100d)) {
                smoothedFrameTime = now;
            } else {
                // Otherwise the frame delta is smoothed, the next frame time is predicted from it,
                // and the clock is blended with that prediction to damp frame jitter.
                smoothedFrameDelta = TimeSpanExtensions.LerpTimeSpan(smoothedFrameDelta, frameDelta, 0.9);
                System.DateTime predictedTime = smoothedFrameTime + smoothedFrameDelta;
                now = TimeSpanExtensions.LerpDateTime(predictedTime, now, 0.9);
                smoothedFrameTime = now;
            }
            UpdateSongStartTime();
            // Position is wall time since the start times speed: 3 s after the start at speed 0.5
            // gives 1.5 s.
            playbackPosition = TimeSpanExtensions.Scale(now - SongStartTime, (double)this.GetSpeed());
        }
        // Subtracts round-trip minus input latency, scaled by speed. Example: position 10 s,
        // smoothed round trip 120 ms, input 40 ms, speed 1 gives 9.92 s.
        estimatedPosition = playbackPosition - TimeSpanExtensions.Scale(smoothedRoundTripLatency - LatencyEstimator.InputLatency, (double)this.GetSpeed());
    }
    public delegate void ExerciseAudioTrackCallback<T>(T parameter);
    public enum PlaybackStatus {
        NoAudio, Playing, Paused, Stopped}
}
