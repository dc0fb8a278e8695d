/*
 * Loads a GuitarProSong, builds its time grid and, when a BackgroundTrackSynthesizer exists,
 * creates one track synthesizer per song track, then silences the exercise track and adds a
 * metronome. Seeking moves the synth and recomputes the current measure from the grid. Start must
 * run before any load or seek because it creates the grid. The synth may be spawned a second
 * later, so a load can happen without it.
 */
using UnityEngine;
using PhoneGuitarTab.Tablature.GuitarPro;

public class GuitarProFilePlayer : MonoBehaviour {
    // Called when the file is loaded or when the file is unloaded (in which case parameter will be null).
    public delegate void GuitarProFilePlayerCallback<T>(T parameter);
    public event GuitarProFilePlayerCallback<GuitarProSong> OnGuitarProFileChanged;

    GuitarProSong guitarProFile;
    public GuitarProSong GuitarProFile {
        get { return guitarProFile; }
        // Listeners fire on every assignment, including the null assignment made when unloading.
        private set { guitarProFile = value; if (OnGuitarProFileChanged != null) OnGuitarProFileChanged(guitarProFile); }
    }

    public int CurrentMeasureId { get; private set; }
    public GuitarProTimeGrid GpTimeGrid { get; private set; }

    void Start() {
        GpTimeGrid = new GuitarProTimeGrid();

        if (BackgroundTrackSynthesizer.GetInstance() == null) {
            CoroutineRunner.GetInstance().StartCoroutine(GamePlayPreloader.LoadPrefabDelayed("BackgroundTrackSynthesizer", 1f));
        }

        // -1 means no measure is known until a seek happens with a loaded grid.
        CurrentMeasureId = -1;
    }

    void OnDestroy() {
        if (BackgroundTrackSynthesizer.Instance != null) {
            Destroy(BackgroundTrackSynthesizer.Instance.gameObject);
        }
    }

    public void SetPlaybackTimeSeconds(float timeInSeconds) {
        var synth = BackgroundTrackSynthesizer.GetInstance();
        if (synth != null) {
            synth.SetPlaybackPositionInSeconds(timeInSeconds);
        }

        UpdateCurrentMeasureId(timeInSeconds);
    }

    void UpdateCurrentMeasureId(float timeInSeconds) {
        // Without measure start times, such as before any song loads, the measure stays -1.
        if (GpTimeGrid.MeasureStartTimes == null) {
            CurrentMeasureId = -1;
            return;
        }

        CurrentMeasureId = SearchUtils.FindPriorElementIndexInIncreasingArray(GpTimeGrid.MeasureStartTimes, timeInSeconds);
    }

    /// <summary>
    /// Maps a rolled-out measure index to its Guitar Pro measure id. With four rolled-out entries,
    /// index 4 or -1 returns -1.
    /// </summary>
    public int GetGuitarProMeasureId(int measureId) {
        if (GpTimeGrid.RolledOutMeasureIds == null) {
            return -1;
        } else if (measureId < 0 || measureId >= GpTimeGrid.RolledOutMeasureIds.Length) {
            return -1;
        } else {
            return GpTimeGrid.RolledOutMeasureIds[measureId];
        }
    }

    public void LoadGuitarProFile(GuitarProSong file, int exerciseTrackId, float initialSecond = 0f) {
        // Old sync data and track players are cleared first, so a null file leaves nothing from
        // the previous song.
        GpTimeGrid.ClearSyncData();
        GuitarProFile = file;

        var synth = BackgroundTrackSynthesizer.GetInstance();
        if (synth != null) {
            synth.DestroyTrackPlayers();
        }

        if (GuitarProFile == null) {
            return;
        }

        GpTimeGrid.LoadSong(GuitarProFile);
        GpTimeGrid.OffsetAudioTimes(initialSecond);

        // File can be loaded without the Synthesizer.
        if (synth == null) {
            return;
        }

        for (int i = 0; i < GuitarProFile.Body.Tracks.Length; i++) {
            GuitarProTrack track = GuitarProFile.Body.Tracks[i];
            bool isDrumTrack = track.IsDrumsTrack;
            // The track's channel number indexes the header's MIDI channel table.
            MidiChannelInfo channel = GuitarProFile.Header.AdditionalInfo.MidiChannels[track.Channel];

            var sampleCollection = isDrumTrack ? synth.GetDrumSampleCollection() : synth.GetSampleCollectionForMidiInstrument(channel.Instrument);
            // Drum tracks get 16 voices and unlimited sample durations, while other tracks get 8
            // voices and limited durations.
            int maxVoices = isDrumTrack ? 16 : 8;

            var trackSynth = synth.InstantiateGPTrackSynthesizer(GuitarProFile, i, GpTimeGrid, sampleCollection, maxVoices);
            trackSynth.MidiPlayer.LimitSampleDurations = !isDrumTrack;
            // A channel volume of 12 gives 0.8, and anything above 15 clamps to 1.
            trackSynth.SetTrackVolume(Mathf.Clamp(channel.Volume / 15f, 0f, 1f));
            if (isDrumTrack) {
                trackSynth.MidiPlayer.UseDrumTrackPanningMap();
            }
        }

        synth.NormalizeTrackVolumes();
        synth.ExerciseTrackId = exerciseTrackId;
        // The exercise track is muted, and its volume is set to 1 after normalization so that
        // normalization does not change it.
        synth.TrackSynthesizers[synth.ExerciseTrackId].SetDoPlay(false);

        synth.TrackSynthesizers[synth.ExerciseTrackId].SetTrackVolume(1f);

        synth.AddMetronomePlayer();
    }
}
