using System;
using System.Collections.Generic;
using UnityEngine;
using LanleTor;
using PhoneGuitarTab.Tablature.GuitarPro;

/// <summary>
/// Controller singleton for the main gameplay scene.
/// </summary>
public class MainGameplayController : SingletonBehaviour<MainGameplayController> {


    // // // File player and songs data

    // File player
    private GuitarProFilePlayer guitarProFilePlayer;
    private ExerciseAudioMuffler audioMuffler;

    // The song data from which we parsed the current exercise
    public SongDefinition LoadedSongData { get; private set; }

    // When the song data is parsed, we may just use some of it's stream.
    // So, we keep track of which parts we use from it
    public int[] LoadedPartIds { get; private set; }

    // The notes cache that was loaded while parsing the portion of song data
    public BeatStore LoadedGuitarProNotes { get; private set; }

    // Our editor song data
    public SongDefinition EditorSong { get; private set; }

    // Temporary Base64 data for our editor song
    public string EditorSongBase64 { get; private set; }

    // Song name for editor song, asked from when saving :)
    public string EditorSongFilename { get; set; }

    /// <summary>
    /// Created in the constructor rather than Awake, so it already exists when any Awake or event
    /// handler asks whether the menu is open.
    /// </summary>
    public PauseMenuController pauseMenuController { get; private set; }

    public static event MainGameplayControllerCallback<SongDefinition> OnSongDataLoaded;
    public static event MainGameplayControllerCallback<bool> OnPracticeModeEnabled;
    public static event MainGameplayControllerCallback<bool> OnPlayStatusChanged;
    public static event MainGameplayControllerCallback<bool> OnSongRestarted;
    public static event MainGameplayControllerCallback<bool> OnNoUserFeedbackChanged;
    public static event MainGameplayControllerCallback<bool> OnSongEditorModeChanged;
    public static event MainGameplayControllerCallback<SongDefinition> OnNewSongImported;
    public delegate void MainGameplayControllerCallback<T>(T parameter);
    public bool InMainGamePlay { get; private set; }
    public bool InPracticeMode { get; private set; }
    public bool InSongEditorMode { get; private set; }
    public bool SongReadyToBeSaved { get; set; }
    public bool InTutorial { get; private set; }
    // Song is over, show the closing screen and wait for user to complete the stage
    public bool InSongEndScreen { get; private set; }
    /// <summary>
    /// Set only by EnterMainGameplay; stays true until a later entry passes false.
    /// </summary>
    public bool IsTimingTextsEnabled() {
        return _timingTexts;
    }
    public bool InSkillTest { get; private set; }
    // User is tuning the instrument :)
    public bool InTuner { get; private set; }
    // Suppress all user feedback - this is for demonstration version, 
    // where game runs with prerecorded track and real playing is ignored
    public bool NoFeedbackToUser { get; private set; }

    private bool _timingTexts = true;

    /// <summary>
    /// Starts true and is set again by SetSongData, so the first Play after loading a song goes
    /// through Restart instead of resuming the audio track.
    /// </summary>
    private bool needsRestart = true;

    public MainGameplayController() {
        pauseMenuController = new PauseMenuController(this);
    }

    public static GuitarProFilePlayer GetGuitarProFilePlayer() {
        MainGameplayController instance = MainGameplayController.GetInstance();
        if (instance == null) {
            return null;
        }
        return instance.guitarProFilePlayer;
    }

    /// <summary>
    /// Resets every mode flag and empties the shared audio track, so the scene never starts with a
    /// clip or speed left over from earlier.
    /// </summary>
    void Awake() {
        InPracticeMode = false;
        InTutorial = false;
        InSkillTest = false;
        InSongEndScreen = false;
        InTuner = false;
        NoFeedbackToUser = false;

        // The player component must exist before any song is loaded, since SetSongData and
        // ClearSongData use it without a null check.
        ComponentUtility.AddComponentIfDoesNotExist<GuitarProFilePlayer>(gameObject, ref this.guitarProFilePlayer);

        // Registers only after the player component exists, so GetGuitarProFilePlayer through the
        // singleton finds it.
        RegisterSingleton();

        var audioTrack = ExerciseAudioHost.GetExerciseAudioTrack();
        audioTrack.ClearClip();
        audioTrack.SetPlaybackSpeed(1);
        ComponentUtility.AddComponentIfDoesNotExist<ExerciseAudioMuffler>(audioTrack.gameObject, ref audioMuffler);

        InMainGamePlay = false;
        LoadedSongData = null;
        LoadedPartIds = null;
        LoadedGuitarProNotes = null;
    }

    void OnDestroy() {
        Destroy(audioMuffler);
        UnregisterSingleton();
    }

    // // // Button interface methods

    public void OpenTuner() {
        // Opening twice is ignored, so pausing and closing the menu only happen on the first call.
        if (InTuner) {
            return;
        }

        InTuner = true;

        // The menu is closed before Pause; Pause opens it only when not in the tuner, and InTuner
        // is already true here, so the menu stays shut.
        if (pauseMenuController.IsOpened()) {
            pauseMenuController.Close();
        }

        if (IsPlaying()) {
            Pause();
        }
    }

    public void CloseTuner() {
        if (!InTuner) {
            return;
        }

        InTuner = false;

        // Closing the tuner returns to the pause menu, because opening the tuner paused the song.
        if (!pauseMenuController.IsOpened()) {
            pauseMenuController.Open();
        }
    }

    public void OpenSongEndScreen() {
        if (InSongEndScreen) {
            return;
        }

        // The 3D contents are hidden before Stop, so the end screen is what the user sees while
        // playback listeners run.
        SingletonBehaviour<MGP3DCameraRotator>.Instance.ShowContents(false);

        Stop();

        InSongEndScreen = true;
    }

    public void CloseSongEndScreen() {
        if (!InSongEndScreen) {
            return;
        }

        SingletonBehaviour<MGP3DCameraRotator>.Instance.ShowContents(true);

        InSongEndScreen = false;
    }

    public void SetNoFeedbackForUser(bool noFeedback) {
        // Listeners are told only when the value really changes; setting the same value twice
        // raises nothing.
        if (NoFeedbackToUser != noFeedback) {
            NoFeedbackToUser = noFeedback;

            if (OnNoUserFeedbackChanged != null) {
                OnNoUserFeedbackChanged(NoFeedbackToUser);
            }
        }
    }

    public void ToggleTuner() {
        // The tuner cannot be toggled while the end screen is shown.
        if (InSongEndScreen) {
            return;
        }

        if (InTuner) {
            CloseTuner();
        } else {
            OpenTuner();
        }
    }

    void HandlePracticeModeMenus() {
    }

    public void SetPracticeMode(bool enabled) {
        // Restart runs only on a real change from practice to normal play, so the scored run
        // starts from the beginning; leaving practice mode twice restarts once.
        var changed = (enabled != InPracticeMode);
        InPracticeMode = enabled;

        if (changed && OnPracticeModeEnabled != null) {
            OnPracticeModeEnabled(InPracticeMode);
        }

        HandlePracticeModeMenus();

        if (changed && InPracticeMode == false) {
            Restart();
        }
    }

    public void TogglePracticeMode() {
        if (!InMainGamePlay) {
            return;
        }

        if (InSongEndScreen) {
            return;
        }

        // Practice mode cannot be left while the song editor is open.
        if (InPracticeMode && InSongEditorMode) {
            return;
        }

        if (InTuner) {
            return;
        }

        SetPracticeMode(!InPracticeMode);
    }
    public void SetSongEditorMode(bool enabled) {
        var changed = (InSongEditorMode != enabled);
        InSongEditorMode = enabled;

        if (changed && OnSongEditorModeChanged != null) {
            OnSongEditorModeChanged(InSongEditorMode);
        }
    }
    public bool IsPlaying() {

        return ExerciseAudioHost.IsPlaying();
    }

    void Update() {

        // Tick gameplay forward
        if (IsPlaying()) {

            ExerciseAudioTrack audioTrack = ExerciseAudioHost.GetExerciseAudioTrack();
            // The estimated position decides the song end, while the exact playback position below
            // drives the synthesizer.
            float currentSongTime = audioTrack.GetEstimatedPositionSeconds();

            // Check out if music has ended

            if (currentSongTime > ExerciseAudioHost.GetExerciseSong().GetRangeEnd()) {
                // Past the range end, practice mode loops the song and normal play shows the end
                // screen; this check runs on each frame while playing.
                if (InPracticeMode) {
                    Restart();
                } else {
                    OpenSongEndScreen();
                }
            }

            // Update our internal track synthesizer player

            if (guitarProFilePlayer != null) {

                // Set track position
                float timeSeconds = (float)audioTrack.GetPlaybackPositionSeconds();
                guitarProFilePlayer.SetPlaybackTimeSeconds(timeSeconds);
            }

        }
    }
    public bool IsInTutorial() {
        return false;
    }
    public void TogglePause() {

        // Tuner is always playing, and it has it's own open/close toggler

        if (InTuner) {
            // The tuner keeps audio running and has its own toggle, so pause is ignored there.
            return;
        }

        // Toggle pause on/off

        if (IsPlaying()) {
            Pause();
        } else {
            Play();
        }
    }
    public bool UserRequestedRestart() {

        // Restart is only allowed on exercises

        if (InSkillTest || InTuner) {
            return false;
        }

        // Restart

        return Restart();
    }
    /// <summary>
    /// Always returns true; only UserRequestedRestart refuses, in skill tests and the tuner.
    /// </summary>
    public bool Restart() {

        // Stop and evaluate any recording that might be in progress
        // (Fail it finally, since player did not finish it)
        ExerciseAudioHost.GetExerciseSong().PlayExercise(false);

        // Close now-hidden menus and other stuff, do it IMMEDIATELLY

        if (pauseMenuController.IsOpened()) {
            pauseMenuController.Close();
        }

        if (InSongEndScreen) {
            CloseSongEndScreen();
        }

        // Start exercise (will invoke the SongStarted afterwards)

        if (OnPlayStatusChanged != null) {
            // The play status goes to true here even though this method never starts the audio
            // track itself; the listeners start it.
            OnPlayStatusChanged(true);
        }

        if (OnSongRestarted != null) {
            OnSongRestarted(true);
        }

        return true;
    }
    public void Play() {
        // The flag is cleared after Restart, so only the first Play after a load restarts; later
        // calls resume the paused track.
        if (needsRestart) {
            Restart();
            needsRestart = false;
        } else {
            // Change streaming on
            ExerciseAudioHost.GetExerciseAudioTrack().Play(true);

            // Close potentially open menu
            if (pauseMenuController.IsOpened()) {
                pauseMenuController.Close();
            }

            // Invoke pause/play callbacks

            if (OnPlayStatusChanged != null) {
                OnPlayStatusChanged(true);
            }
        }
    }
    /// <summary>
    /// Used both to pause on request and when the tuner opens; the menu is skipped for the tuner so
    /// it does not cover it.
    /// </summary>
    public void Pause() {

        // Pause streaming
        ExerciseAudioHost.GetExerciseAudioTrack().PausePlayback();

        // Open our pause menu only if user wanted to Pause, not just search

        if (!InTuner) {
            pauseMenuController.Open();
        }

        // Invoke pause/play callbacks

        if (OnPlayStatusChanged != null) {
            OnPlayStatusChanged(false);
        }
    }
    public void Stop() {

        // Change streaming OFF (vs pausing it)

        ExerciseAudioHost.GetExerciseAudioTrack().StopPlayback();

        // Might invoke songEnded, or stageFailed things

        if (OnPlayStatusChanged != null) {
            OnPlayStatusChanged(false);
        }
    }
    /// <summary>
    /// Clears the clip, the synthesizer file and the exercise, then forgets the loaded song. Also
    /// called from CalcualteTrackDifficulty.
    /// </summary>
    public void ClearSongData() {
        var audioTrack = ExerciseAudioHost.GetExerciseAudioTrack();
        audioTrack.SetClip(null);

        guitarProFilePlayer.LoadGuitarProFile(null, 0, 0);

        var song = ExerciseAudioHost.GetExerciseSong();
        song.ResetExercise();

        LoadedSongData = null;
        LoadedPartIds = null;
        LoadedGuitarProNotes = null;
    }
    // Load specific song (or song upload!), and optionally just stream specific parts from it
    public void SetSongData(SongDefinition songData, int[] partIds) {

        // Find out the track we are trying to load
        int trackId = songData.ExerciseTrackId;

        // Set before the track id is chosen, because skill tests are reshuffled and always use
        // track 0.
        this.InSkillTest = songData.IsSkillTest;

        if (songData.IsSkillTest) {

            // Replaces the file stored on the song definition itself, so each load shuffles again.
            songData.GuitarProFile = ChordSequencer.ShufflePhraseTracks(songData.GuitarProFile);

            // Skill tests have only one track inside
            trackId = 0;
        }

        // Load the target track into a cached set of notes we can use

        List<GuitarProBeat> notes = GuitarProHelpers.T(songData.GuitarProFile, trackId);

        // The result is not used further here.
        var notesString = GuitarProHelpers.T(notes);

        // Open the "gameplay file" in the mid-synth, but do not make music till user asks for it

        var startMeasureIndex = 0f;

        // User songs without audio start the synthesizer two measures in; all other songs start at
        // measure 0.
        if (!songData.ContainsAudio && songData.IsUserSong) {
            startMeasureIndex = 2f;
        }

        guitarProFilePlayer.LoadGuitarProFile(songData.GuitarProFile, trackId, startMeasureIndex);

        // Connect the song data to the player, if any was provided
        //
        // The song player will keep track of it's playback time based on the audio clip,
        // and even request the music to be restarted :)
        ExerciseAudioTrack audioTrack = ExerciseAudioHost.GetExerciseAudioTrack();
        audioTrack.SetClip(songData.SongAudioClip);

        // Clear song creation notes
        // Notes can be added to the song, till it's completed.
        ExerciseSong song = ExerciseAudioHost.GetExerciseSong();
        // The exercise is emptied before sections are built, so the event indexes below start at
        // 0.
        song.ResetExercise();
        // Make gp time grid
        TabChordBuilder.PopulateTimings(songData.GuitarProFile, guitarProFilePlayer.GpTimeGrid, ExerciseAudioHost.GetTempoTrack());

        // If there were no selection, just use all of the done music
        if (partIds == null) {
            // A null selection means every time section, in order; for 3 sections that is [0, 1,
            // 2].
            var sections = songData.TimeSections;
            partIds = new int[sections.Count];
            for (var sectionId = 0; sectionId < sections.Count; ++sectionId) {
                partIds[sectionId] = sectionId;
            }
        }

        // Turn them into "song notes"
        TabChordBuilder gpNotesParser = new TabChordBuilder();
        LoadedGuitarProNotes = new BeatStore();
        for (var partId = 0; partId < partIds.Length; ++partId) {
            var part = songData.TimeSections[partIds[partId]];
            // Sections fill one shared note list, so each part records where its notes begin; a
            // part with no notes gets -1 for both indexes.
            part.FirstExerciseEventIndex = song.GetTotalNotes();

            var partNotes = gpNotesParser.BuildChordEvents(song.GetEvaluatorState(), songData.GuitarProFile, guitarProFilePlayer.GpTimeGrid,
                                            trackId, part.FirstMeasureIndex, part.LastMeasureIndex);
            LoadedGuitarProNotes.AddBeats(partNotes);

            float beginTimeS = guitarProFilePlayer.GpTimeGrid.AudioTimeAtMeasureBeat(part.FirstMeasureIndex, 0f);
            // The end time is the start of the measure after the last one, so the whole last
            // measure is included.
            float endTimeS = guitarProFilePlayer.GpTimeGrid.AudioTimeAtMeasureBeat(part.LastMeasureIndex + 1, 0f);

            if (part.FirstExerciseEventIndex == song.GetTotalNotes()) {
                part.FirstExerciseEventIndex = -1;
                part.LastExerciseEventIndex = -1;
            } else {
                // For example, with 12 notes before this part and 20 after it, the indexes are 12
                // and 19.
                part.LastExerciseEventIndex = song.GetTotalNotes() - 1;
            }

            song.AddSection(beginTimeS, endTimeS);
        }

        song.UpdatePlaybackRange();

        // Calculate the timing threshold per case

        if (songData.Level <= 1) {
            song.SetOnsetThresholds(0.1f, 0.14f, 0.08f, 0.12f);
        } else if (songData.Level == 2) {
            song.SetOnsetThresholds(0.08f, 0.12f, 0.06f, 0.10f);
        } else if (songData.Level == 3) {
            song.SetOnsetThresholds(0.06f, 0.09f, 0.04f, 0.07f);
        } else {
            song.SetOnsetThresholds(0.045f, 0.08f, 0.032f, 0.06f);
        }

        Debug.Log("Set timing thresholds for song level " + songData.Level + ". Perfect / a bit off, chords " +
            song.PerfectChordOnsetThreshold + " / " + song.BitLateOrEarlyChordOnsetThreshold + ", notes " +
            song.PerfectNoteOnsetThreshold + " / " + song.BitLateOrEarlyNoteOnsetThreshold);

        // Cool. Trigger reset of the listeners
        MessageBus.Broadcast(MessageBus.MessageType.ExerciseDefinitionChanged, this, null);

        // Playback, or mute, background tracks dependng on if we just want audio playback or feedback that we are playing correctly
        // when played as gameplay...
        BackgroundTrackSynthesizer bgSynthesizer = SingletonBehaviour<BackgroundTrackSynthesizer>.GetInstance();
        if (bgSynthesizer != null) {
            // The synthesized background tracks play only when the song has no recorded audio.
            bgSynthesizer.PlaybackBackgroundTracks(songData.SongAudioClip == null);
        }

        // Loaded data and the event are published last, after the exercise is fully built.
        needsRestart = true;

        LoadedSongData = songData;
        LoadedPartIds = partIds;

        if (OnSongDataLoaded != null) {
            OnSongDataLoaded(LoadedSongData);
        }
    }
    // This should only be used for editor purposes..
    public float CalcualteTrackDifficulty(SongDefinition songData, int trackIndex, int[] partIds) {

        // Load the target track into a cached set of notes we can use

        int trackId = trackIndex;
        List<GuitarProBeat> notes = GuitarProHelpers.T(songData.GuitarProFile, trackId);

        var notesString = GuitarProHelpers.T(notes);

        // Open the "gameplay file" in the mid-synth, but do not make music till user asks for it

        guitarProFilePlayer.LoadGuitarProFile(songData.GuitarProFile, trackId, 0);

        // Clear song creation notes
        // Notes can be added to the song, till it's completed.
        ExerciseSong song = ExerciseAudioHost.GetExerciseSong();
        song.ResetExercise();
        // Make gp time grid
        TabChordBuilder.PopulateTimings(songData.GuitarProFile, guitarProFilePlayer.GpTimeGrid, ExerciseAudioHost.GetTempoTrack());

        // If there were no selection, just use all of the done music
        if (partIds == null) {
            var sections = songData.TimeSections;
            partIds = new int[sections.Count];
            for (var sectionId = 0; sectionId < sections.Count; ++sectionId) {
                partIds[sectionId] = sectionId;
            }
        }

        // Turn them into "song notes"
        TabChordBuilder gpNotesParser = new TabChordBuilder();
        LoadedGuitarProNotes = new BeatStore();
        for (var partId = 0; partId < partIds.Length; ++partId) {
            var part = songData.TimeSections[partIds[partId]];
            part.FirstExerciseEventIndex = song.GetTotalNotes();

            var partNotes = gpNotesParser.BuildChordEvents(song.GetEvaluatorState(), songData.GuitarProFile, guitarProFilePlayer.GpTimeGrid,
                                            trackId, part.FirstMeasureIndex, part.LastMeasureIndex);
            LoadedGuitarProNotes.AddBeats(partNotes);

            float beginTimeS = guitarProFilePlayer.GpTimeGrid.AudioTimeAtMeasureBeat(part.FirstMeasureIndex, 0f);
            float endTimeS = guitarProFilePlayer.GpTimeGrid.AudioTimeAtMeasureBeat(part.LastMeasureIndex + 1, 0f);

            if (part.FirstExerciseEventIndex == song.GetTotalNotes()) {
                part.FirstExerciseEventIndex = -1;
                part.LastExerciseEventIndex = -1;
            } else {
                part.LastExerciseEventIndex = song.GetTotalNotes() - 1;
            }

            song.AddSection(beginTimeS, endTimeS);
        }

        // If estimation throws, 15 is returned as the fallback.
        var diff = 15.0f;
        try {
            diff = ExerciseAudioHost.GetExerciseSong().GetDifficultyEstimate(null);
        } catch (Exception) {

        }

        SingletonBehaviour<MainGameplayController>.Instance.ClearSongData();
        return diff;
    }
    /// <summary>
    /// Play runs while InMainGamePlay is still false; practice mode must be set first, since
    /// leaving it may already restart.
    /// </summary>
    public void EnterMainGameplay(bool practiceMode = false, bool timingTexts = true) {

        _timingTexts = timingTexts;

        ShowMainGameplayElements(true);

        SingletonBehaviour<MGP3DCameraRotator>.Instance.ShowContents(true);

        SetPracticeMode(practiceMode);

        Play();

        InMainGamePlay = true;
    }
    public void ExitMainGameplay() {

        // Close our various "peripheral" menus

        if (InSongEndScreen) {
            CloseSongEndScreen();
        }

        // Stop comes after the menus close and before the song data is cleared, so playback
        // listeners still see the loaded song.
        pauseMenuController.Close();

        InMainGamePlay = false;

        Stop();

        // Clean the active song
        ClearSongData();

        // Might have been uploading a custom song, return from the upload/song-edit screen
        if (InSongEditorMode) {
            SetSongEditorMode(false);
        }

        ShowMainGameplayElements(false);
    }

    public void ShowMainGameplayElements(bool show) {
        SingletonBehaviour<TabBlocks>.Instance.gameObject.SetActive(show);
    }

    public void OnGpFileUpload(string base64Data) {
        // Any earlier upload and the loaded song are dropped before parsing; if the data is not
        // valid Base64 an exception is thrown after that reset.
        ClearSongData();
        ClearSongUploadData();
        EditorSongBase64 = base64Data;
        SongDefinition uploadedSong = new SongDefinition("temp", false);
        uploadedSong.EditorSong = true;
        byte[] bytes = System.Convert.FromBase64String(base64Data);
        uploadedSong.GuitarProFile = SongDefinition.ParseGuitarProBytes(bytes);
        GuitarProHelpers.J(uploadedSong.GuitarProFile);
        this.EditorSong = uploadedSong;
        this.EditorSong.RebuildTimeSections();
        if (OnNewSongImported != null) {
            OnNewSongImported(uploadedSong);
        }
    }

    public void ShowUploadedSong() {
        // Shows the upload in editor and practice mode over all of its sections.
        SetSongData(EditorSong, null);
        SetSongEditorMode(true);
        EnterMainGameplay(true, true);
    }

    public void ClearSongUploadData() {
        EditorSong = null;
        EditorSongBase64 = null;
        EditorSongFilename = null;
        SongReadyToBeSaved = false;
        SetSongEditorMode(false);
    }
}
