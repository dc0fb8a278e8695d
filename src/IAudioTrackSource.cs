/// <summary>
/// Transport of one playable audio track; ExerciseAudioTrack drives it and calls ManualUpdate once a
/// frame.
/// </summary>
public interface IAudioTrackSource
{
    void Play();
    void Pause();
    void Stop();
    void SeekTo(System.TimeSpan position);
    System.TimeSpan PlaybackPosition { get; }
    System.TimeSpan Length { get; }
    bool ContainsAudio { get; }
    bool HasData { get; }
    bool IsPlaying { get; }
    bool Mute { get; set; }
    float Volume { get; set; }
    float Speed { get; set; }
    bool SpeedAffectsPitch { get; }
    void ManualUpdate();
}
