using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class SongsTests : IDisposable
{
    const string Songs = "Canvas/Fullscreen/SongsMain(Clone)";
    readonly GameServer.LoopbackServer server = new GameServer.LoopbackServer();

    public SongsTests()
    {
        Engine.Reset();
        WWW.HostMap.Clear();
        Player.Session.MapHosts(server.HostMap);
    }

    public void Dispose()
    {
        WWW.HostMap.Clear();
        server.Dispose();
    }

    /// <summary>The songs screen, opened past the install-source check that hides its tab here.</summary>
    static void OpenSongs()
    {
        Engine.Run("call GUIStarterAndLoader ProcessMenu Songs");
        Engine.RunUntil(() => SongDataManager.Instance != null && !SongDataManager.Instance.RefreshingSongsFromServer && SongDataManager.Instance.SyllabusSongs.Count > 0);
        EngineLoop.RunSeconds(1f);
    }

    [Fact]
    public void TheSongListIsDownloadedAndShownWithLevelsAndSavedStars()
    {
        Engine.StartGame();
        PlayerPrefs.SetInt("song_riff2", 2);
        Engine.Run("call GUIStarterAndLoader ProcessMenu Songs");
        EngineLoop.RunSeconds(0.1f);
        Engine.Run("call GUIStarterAndLoader ProcessMenu Tuner");   // left while the list downloads

        OpenSongs();

        Assert.Equal(new[] { "Stand-in Riff", "Stand-in Riff Slow", "Stand-in Riff Again" },
            Enumerable.Range(0, 3).Select(i => GameObject.Find(Songs + "/songsTitle" + i).GetComponent<Text>().text));
        Assert.Equal("3", GameObject.Find(Songs + "/levelIcon1/levelText").GetComponent<Text>().text);
        Assert.Equal(new[] { true, true, false }, Enumerable.Range(3, 3).Select(i => GameObject.Find(Songs + "/songsStars" + i).activeSelf));
        Assert.False(GameObject.Find(Songs + "/songsStars0").activeSelf);
        Assert.False(GameObject.Find(Songs + "/songsStars8").activeSelf);

        PlayerPrefs.SetInt("song_riff3", 4);   // a perfect run
        Engine.Run("call GUIStarterAndLoader ProcessMenu Tuner");
        Engine.Run("call GUIStarterAndLoader ProcessMenu Songs");
        Assert.True(GameObject.Find(Songs + "/songsStars8").activeSelf);
        var slow = SongDataManager.Instance.SyllabusSongs[1];
        Assert.EndsWith("/testsongs/riff.gp4?version=2", slow.GuitarProURL);
        Assert.Equal(SongDefinition.SongType.GuitarTunaSkilltestSong, SongDataManager.Instance.SyllabusSongs[3].Type);
        Assert.Equal("riff5", SongDataManager.Instance.SkilltestSongs.Single().SongId);   // its type is a skill test's
    }

    [Fact]
    public void TheServersCopyTextReplacesTheLabelAndTheDevicesLatencyIsAskedFor()
    {
        Engine.StartGame();

        OpenSongs();

        Assert.Equal("More songs soon", GameObject.Find(Songs + "/moreSongs").GetComponent<Text>().text);
        Engine.RunUntil(() => { lock (server.Posts) return server.Posts.Any(p => p.Key == "/settings/latency/guitartuna" && p.Value.Contains("\"dsp\"")); });
        string body;
        lock (server.Posts) body = server.Posts.First(p => p.Key == "/settings/latency/guitartuna").Value;
        var sent = (System.Collections.Generic.Dictionary<string, object>)MiniJSON.Json.Deserialize(body);
        Assert.Equal(LatencyEstimator.SerializeDiagnostics(), sent["dsp"]);   // the device's diagnostics
    }

    /// <summary>Opens a song (the first unless told) from the songs screen and waits for its files;
    /// the loading screen stays up here, as the install-source check holds it on a build not from
    /// the store.</summary>
    static void LoadSong(int index = 0)
    {
        OpenSongs();
        Engine.Run("call MainSongs SongPressed " + index);   // the first press shows the how-to video
        EngineLoop.RunSeconds(1f);
        Engine.Run("call MainSongs SongPressed " + index);
        EngineLoop.RunSeconds(1f);
        Engine.RunUntil(() => Engine.Find<YSMainScreen>() != null && !Engine.Find<YSMainGamePlay>().loadingSong);
    }

    [Fact]
    public void ASongLoadsItsTabIntoTheExerciseAndTheHighway()
    {
        Engine.StartGame();
        LoadSong();
        EngineLoop.RunSeconds(0.5f);

        Assert.Same(SongDataManager.Instance.SyllabusSongs[0], MainGameplayController.Instance.LoadedSongData);
        var song = LanleTor.ExerciseAudioHost.GetExerciseSong();
        Assert.Equal(13, song.GetTotalNotes());
        Assert.Equal(6.6f, song.GetTargetTime(11), 3);
        Assert.Equal(5, song.GetNoteCount(12));
        var frets = GameObject.Find("YsMainGamePlay(Clone)/TabBlocks").GetComponentsInChildren<TextMesh>()
            .Where(t => t.name == "fretLabel").Select(t => t.text).Take(4);
        Assert.Equal(new[] { "0", "3", "0", "2" }, frets);
        var lyrics = GameObject.Find("YsMainGamePlay(Clone)/Lyrics/Grid").GetComponentsInChildren<TextMesh>().Select(t => t.text);
        Assert.Equal(new[] { "Hel -", "lo", "world,", "play", "a -", "long" }, lyrics);
        Assert.Equal(3f, Engine.Find<LyricsLoader>().LyricTimes[5], 3);
        Assert.Equal(AppConstants.MainScreens.Gameplay, GUIStarterAndLoader.currentMenu);
        Assert.True(GameObject.Find("Canvas/Background/LoadingSong(Clone)").activeSelf);
    }

    [Fact]
    public void ASlideArcIsTiltedToJoinTheNotesItSpans()
    {
        Engine.StartGame();
        var marker = new GameObject("Expression").AddComponent<SingleNote3DExpression>();
        marker.arcRenderer = new GameObject("Arc").AddComponent<SpriteRenderer>();
        marker.expressiveLabel = new GameObject("Label").AddComponent<TextMesh>();

        marker.ShowExpression(new PhoneGuitarTab.Tablature.GuitarPro.GuitarProNote { Slide = PhoneGuitarTab.Tablature.GuitarPro.Slide.LegatoSlide }, 1);
        marker.SetArcWidth(0.2f);

        // Half a unit up over 0.2 across: the arc rises at atan(0.5 / 0.2).
        Assert.Equal(68.2f, marker.arcRenderer.transform.localEulerAngles.z, 1);
    }

    [Fact]
    public void TheBackKeyPausesAndResumesAndQuitReturnsToTheSongsWhereAnotherSongLoads()
    {
        Engine.StartGame();
        LoadSong();
        var track = LanleTor.ExerciseAudioHost.GetExerciseAudioTrack();
        GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.None;   // as the loading screen would close

        Engine.Run("key Escape");
        Assert.Equal(ExerciseAudioTrack.PlaybackStatus.Paused, track.GetPlaybackStatus());
        Assert.Equal(AppConstants.SecondaryScreens.SongsPause, GUIStarterAndLoader.currentSecondaryMenu);
        Engine.Run("key Escape");
        Assert.Equal(ExerciseAudioTrack.PlaybackStatus.Playing, track.GetPlaybackStatus());

        Engine.Run("call YSMainScreen PausePressed");
        Engine.Run("call YSPauseMenu QuitPressed");
        EngineLoop.RunSeconds(1f);
        Assert.Equal(AppConstants.MainScreens.Songs, GUIStarterAndLoader.currentMenu);
        Assert.True(GameObject.Find("Canvas/Fullscreen/SongsMain(Clone)").activeSelf);
        Assert.Null(MainGameplayController.Instance.LoadedSongData);

        // The backing-track synthesizer is there by now: the next song gets its track players.
        Engine.Run("call MainSongs SongPressed 1");
        Engine.RunUntil(() => MainGameplayController.Instance.LoadedSongData == SongDataManager.Instance.SyllabusSongs[1]);
        Assert.Equal(13, LanleTor.ExerciseAudioHost.GetExerciseSong().GetTotalNotes());
        Assert.Equal(2, BackgroundTrackSynthesizer.Instance.TrackSynthesizers.Count);   // the guitar track and the metronome
    }

    [Fact]
    public void TheSongsAudioIsClearWhileTheMultiplierIsHighAndMuffledOnceItFalls()
    {
        Engine.StartGame();
        LoadSong(2);   // the song with audio
        EngineSettings.RealTime = true;
        var track = LanleTor.ExerciseAudioHost.GetExerciseAudioTrack();
        var filter = track.GetComponent<AudioLowPassFilter>();
        Assert.True(track.GetComponent<AudioSource>().isPlaying);

        // The start's four stars open the filter; four missed notes bring two, which muffle it.
        Engine.RunUntil(() => !filter.enabled && filter.cutoffFrequency > 17990f, 5);
        Engine.RunUntil(() => ScoringHandler.Instance.scoreCalculator.Lives <= 4, 10);
        Engine.RunUntil(() => filter.enabled && filter.cutoffFrequency == 1000f, 3);
    }

    [Fact]
    public void InPracticeTheSongStartsAgainWhenItEnds()
    {
        Engine.StartGame();
        LoadSong();
        EngineSettings.RealTime = true;
        MainGameplayController.Instance.pauseMenuController.EnablePracticeMode();   // the pause menu's entry
        var track = LanleTor.ExerciseAudioHost.GetExerciseAudioTrack();
        track.SeekToSeconds(LanleTor.ExerciseAudioHost.GetExerciseSong().GetRangeEnd() - 1f);

        Engine.RunUntil(() => track.GetPlaybackPositionSeconds() < 0f, 5);   // back in the lead-in
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(ExerciseAudioTrack.PlaybackStatus.Playing, track.GetPlaybackStatus());
        Assert.False(MainGameplayController.Instance.InSongEndScreen);
    }

    [Fact]
    public void ASongWithAudioPlaysFromItsLeadInRestartsAndLoopsInPractice()
    {
        Engine.StartGame();
        EngineSettings.RealTime = true;
        LoadSong(2);
        var track = LanleTor.ExerciseAudioHost.GetExerciseAudioTrack();
        var source = track.GetComponent<AudioSource>();
        Assert.InRange(track.GetPlaybackPositionSeconds(), -4f, -1f);   // the lead-in, on the clip's clock

        Engine.Run("call YSMainScreen PausePressed");
        Engine.Run("call YSPauseMenu RestartPressed");
        Assert.InRange(source.time, -4f, -3.5f);
        Engine.RunUntil(() => source.time > 0.5f, 6);   // into the audio

        MainGameplayController.Instance.pauseMenuController.EnablePracticeMode();
        track.SeekToSeconds(LanleTor.ExerciseAudioHost.GetExerciseSong().GetRangeEnd() - 1f);
        Engine.RunUntil(() => source.time < 0f, 5);   // back in the lead-in
        EngineLoop.RunSeconds(0.5f);
        Assert.True(source.isPlaying);
    }

    [Fact]
    public void WithNothingPlayedTheLivesRunOutAndTheSongEndsOnTheEndScreen()
    {
        Engine.StartGame();
        LoadSong();
        EngineSettings.RealTime = true;

        Engine.RunUntil(() => ScoringHandler.Instance.SongStoppedDueToUserFailing, 20);
        EngineLoop.RunSeconds(1f);

        Assert.Equal(0, ScoringHandler.Instance.scoreCalculator.Lives);
        // The rods of the beat grid take the colour of the lowest multiplier.
        Assert.Equal(Color.red, Engine.Find<BeatGridObjects>().rodColorChanger.currentColor);
        Assert.True(GameObject.Find("Canvas/Background/EndSong(Clone)").activeSelf);
        Assert.Equal(0, ScoringHandler.Instance.GetStarCountOnFinishedSong());
        Assert.Equal(0, PlayerPrefs.GetInt("song_riff1"));
    }

    [Fact]
    public void PlayingTheSongAlongScoresItsNotesAndEndsWithTheStarsSaved()
    {
        // The riff of the stand-in song (100 BPM quarter notes, then a C major chord strummed as a
        // hand does, its strings 15 ms apart and softer than the notes), heard from 4 s after a
        // restart at 8 s: song time 0 comes after the 4 s lead-in.
        int[] riff = { 40, 43, 45, 47, 40, 43, 45, 47, 50, 52, 48, 47 };
        var notes = riff.Select((midi, i) => (midi, 12.1f + 0.6f * i, 1f)).Concat(new[] { 48, 52, 55, 60, 64 }.Select((midi, j) => (midi, 12.1f + 7.2f + 0.015f * j, 0.3f)));
        Engine.StartGame(Engine.Melody("riff", 30f, notes.ToArray()));
        EngineSettings.RealTime = true;
        LoadSong();
        EngineLoop.RunSeconds(8f - Time.time);
        Engine.Run("call MainGameplayController Restart");

        EngineLoop.RunSeconds(9.5f);
        var song = LanleTor.ExerciseAudioHost.GetExerciseSong();
        Assert.All(Enumerable.Range(1, 7), i => Assert.True(song.IsCorrect(i), "note " + i));
        Assert.True(ScoringHandler.Instance.scoreCalculator.Lives >= ScoreCalculator.MaxLives - 1);
        var timingTexts = GameObject.Find("YsMainGamePlay(Clone)/TimingTexts").GetComponentsInChildren<TextMesh>().Select(t => t.text);
        Assert.Contains("Perfect!", timingTexts);
        // The lyrics sung by then are greyed out.
        Assert.All(GameObject.Find("YsMainGamePlay(Clone)/Lyrics/Grid").GetComponentsInChildren<TextMesh>(), word => Assert.Equal(Color.gray, word.color));
        Engine.RunUntil(() => song.IsCorrect(12), 4);   // the last chord

        // At the end the exercise rewinds and stops, after the end screen took the scores.
        Engine.RunUntil(() => MainGameplayController.Instance.InSongEndScreen, 12);
        EngineLoop.RunSeconds(1.5f);
        int stars = PlayerPrefs.GetInt("song_riff1");
        Assert.True(stars >= 2, "stars " + stars);
        const string end = "Canvas/Background/EndSong(Clone)";
        Assert.Equal(stars, Enumerable.Range(0, 3).Count(i => GameObject.Find(end + "/starsSongs" + i).activeSelf));
        Assert.Matches("^[5-9][0-9]%$", GameObject.Find(end + "/percent").GetComponent<AccuracyTextAnimator>().label.text);
    }

    [Fact]
    public void ATrackBecomesExerciseEventsWithItsTiesRepeatsAndBends()
    {
        Engine.StartGame();
        LoadSong();   // the highway the builder sizes its strings on
        var song = SongDefinition.ParseGuitarProBytes(System.IO.File.ReadAllBytes(GuitarProReaderTests.SongFile("effects.gp4")));
        var grid = new GuitarProTimeGrid();
        grid.LoadSong(song);
        var evaluator = new Drasaren.WelEvaluator.ExerciseEvaluator(44100, 1, 0, 0);

        new TabChordBuilder().BuildChordEvents(evaluator, song, grid, 0, 0, 3);

        // 120 BPM: after the rest a dotted quarter, an eighth, the bent note, three triplet
        // eighths (the tied half note joins the last), the slide; then the first measure again.
        var times = Enumerable.Range(0, evaluator.EventCount).Select(i => System.Math.Round(evaluator.Events[i].time, 2));
        Assert.Equal(new[] { 0.5, 1.25, 1.5, 2, 2.17, 2.33, 3.5, 4.5, 5.25, 5.5 }, times);
        var bent = evaluator.Events[2];
        Assert.Equal(Drasaren.WelEvaluator.ExerciseEventType.singleNoteWithBend, bent.eventType);
        Assert.True(bent.expressions[4].IsBend());
        Assert.Equal(2f, bent.expressions[4].extent);
    }
}
