/// <summary>
/// A backing track that plays notes in time with the song: BackgroundTrackSynthesizer switches it on,
/// follows the playback position and sets its volume.
/// </summary>
public interface INotesTrackSynthesizer
{
    bool GetDoPlay();
    void SetDoPlay(bool doIt);
    void SetCurrentPlaybackPositionSeconds(double timeSec);
    float GetTrackVolume();
    void SetTrackVolume(float volume);
}
