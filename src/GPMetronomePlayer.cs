/*
 * Plays a metronome click on each beat time of the exercise tempo track while enabled.
 * SetCurrentPlaybackPositionSeconds is meant to be called repeatedly with the playback position.
 * Each call finds the next beat at or after that position, schedules one click once it is within
 * 50 ms, and remembers the beat so it sounds only once.
 */
using UnityEngine;
using PhoneGuitarTab.Tablature.GuitarPro;
using LanleTor;

[RequireComponent(typeof(AudioSampleMidiPlayer))]
public class GPMetronomePlayer : MonoBehaviour, INotesTrackSynthesizer
{
  public AudioSampleMidiPlayer MidiPlayer { get; private set; }
  private const int clickMidiNote = 76;

  private bool doPlay = false;
  private int lastPlayedBeatId = -1;

  private void Awake()
  {
    if(MidiPlayer == null)
    {
      MidiPlayer = gameObject.AddComponent<AudioSampleMidiPlayer>();
      MidiPlayer.SetMaxPolyphony(4);
      MidiPlayer.LimitSampleDurations = false;
    }
  }

  public bool GetDoPlay()
  {
    return doPlay;
  }

  public void SetDoPlay(bool doIt)
  {
    doPlay = doIt;
  }

  public void SetTrackVolume(float volume)
  {
    MidiPlayer.trackVolume = volume;
  }

  public float GetTrackVolume()
  {
    return MidiPlayer.trackVolume;
  }

  public void SetCurrentPlaybackPositionSeconds(double timeSec)
  {
    if (doPlay == false)
    {
      return;
    }

    BeatTracker tempoTrack = ExerciseAudioHost.GetTempoTrack();
    float[] absoluteReferencePointsTimesSec = tempoTrack.GetBeatTimes();

    // BinarySearch gives the matching index or the complement of the insertion point, so after the
    // flip nextBeatId is the first beat time not earlier than timeSec.
    int nextBeatId = (System.Array.BinarySearch(
      absoluteReferencePointsTimesSec, (float)timeSec));

    if(nextBeatId < 0)
    {
      nextBeatId = ~nextBeatId;
    }

    if (nextBeatId >= absoluteReferencePointsTimesSec.Length)
    {
      // No more sounds:
      return;
    }

    if (nextBeatId == lastPlayedBeatId)
    {
      return;
    }

    float timeFactor = (float)ExerciseAudioHost.GetExerciseAudioTrack().PlaybackSpeedInverse;

    // Scaling by the inverse playback speed turns song time into real time; e.g. 0.04 s of song at
    // factor 1.25 gives 0.05 s, which is still inside the window.
    float timeTilPlayStart = (absoluteReferencePointsTimesSec[nextBeatId] -
      (float)timeSec) * timeFactor;

    if (timeTilPlayStart > 0.05f)
    {
      return;
    }

    MidiPlayer.PlayMidiNote(clickMidiNote, timeTilPlayStart, 0.1f, 1f);

    lastPlayedBeatId = nextBeatId;
  }
}
