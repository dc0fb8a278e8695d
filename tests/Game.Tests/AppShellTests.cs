/*
 * Acceptance tests that drive the whole app shell through the Player's Session and its command
 * syntax, then read the result from the live hierarchy, static flags and PlayerPrefs. Each test
 * resets the engine or starts the game, sets prefs or permission flags before the first frame, and
 * lets scene time pass with EngineLoop so coroutines and delayed screens get to run.
 * Engine.Restart stands in for a later session over the saved prefs, so several tests check what
 * one start leaves for the next. All of it runs on shared static engine state.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class AppShellTests
{
    /// <summary>
    /// Bottom-menu tab buttons are reached by path; "call Bottom/Games Pressed" runs Pressed on the
    /// first script of that object which has it.
    /// </summary>
    const string Bottom = "Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)";
    const string Tuner = "Canvas/Fullscreen/TunerMain(Clone)";

    /// <summary>
    /// False both when nothing is at the path and when the object or any parent is inactive.
    /// </summary>
    static bool Shown(string path)
    {
        var go = GameObject.Find(path);
        return go != null && go.activeInHierarchy;
    }

    /// <summary>
    /// Throws when no warning popup is in the hierarchy, so call it only after the warning has been
    /// asserted active.
    /// </summary>
    static string WarningText()
    {
        return GameObject.Find("Canvas/Popup/Warning(Clone)/Text").GetComponent<Text>().text;
    }

    [Fact]
    public void TheFirstSessionShowsTheIntroAndLaterSessionsOpenTheTuner()
    {
        Engine.Reset();
        // Without the microphone permission, so the first session's start does not skip to a
        // granted path.
        NoodlePermissionGranter.Granted = false;
        Player.Session.Start();
        EngineLoop.RunSeconds(1f);
        Assert.Equal(AppConstants.MainScreens.Intro, GUIStarterAndLoader.currentMenu);
        Assert.True(Shown("Canvas/Background/IntroScreen(Clone)"));
        // The lessons app's page: after the install post (no server here), the web link, as the
        // store app is not the installer.
        Application.openedUrls.Clear();
        Engine.Run("call IntroMain OpenYS");
        Engine.RunUntil(() => Application.openedUrls.Count > 0);
        Assert.Equal(new[] { "http://www.tutorapp.example" }, Application.openedUrls);

        Engine.Run("call IntroMain ContinueButtonPressed");
        EngineLoop.RunSeconds(2f);
        Assert.False(Shown("Canvas/Background/IntroScreen(Clone)"));
        Assert.True(Shown(Tuner));
        Assert.Equal(AppConstants.MainScreens.Tuner, GUIStarterAndLoader.currentMenu);
        // The shop window is not there right after the tuner opens; it only turns up once a
        // further 2.5 seconds of scene time have passed.
        Assert.Null(Engine.Find<ShopWindow>());
        EngineLoop.RunSeconds(2.5f);
        Assert.NotNull(Engine.Find<ShopWindow>());
        Assert.True(Shown("Canvas/TopPart/FirstTutorial(Clone)"));   // the first-use tutorial

        // A second start over the prefs the first one left: no intro, and the instrument tutorial
        // replaces the first-use one.
        Engine.Restart();
        Assert.False(Shown("Canvas/Background/IntroScreen(Clone)"));
        Assert.True(Shown(Tuner));
        Assert.True(Shown("Canvas/AndroidPart/Tuning/InstrumentTutorial(Clone)"));   // the second session's
        Assert.Null(GameObject.Find("Canvas/TopPart/FirstTutorial(Clone)"));
    }

    [Fact]
    public void TheIntrosPagesTurnWithASwipeAndPlayTheirSlidesOnce()
    {
        Engine.Reset();
        Player.Session.Start();
        EngineLoop.RunSeconds(1f);
        const string pages = "Canvas/Background/IntroScreen(Clone)/snappingScrollView";
        var carousel = GameObject.Find(pages).GetComponent<SnappingScrollView>();
        var slides = Engine.Find<IntroMain>().slideAnimation;

        // The drag runs from 300 right of the carousel to 300 left of it over ten frames and a
        // release, a leftward swipe that moves one page on.
        Engine.Run("swipe " + pages + " 300 0 -300 0");
        Assert.Equal(1, carousel.CurrentPage);
        Assert.Equal(new[] { "Slide1", "Slide2" }, slides.played);
        Engine.Run("swipe " + pages + " -300 0 300 0");   // back
        Assert.Equal(0, carousel.CurrentPage);
        // From page 0 the first swipe reaches page 1 again without playing Slide2 a second time,
        // the next two reach pages 2 and 3, and the fourth stays on page 3.
        for (int i = 0; i < 4; i++) Engine.Run("swipe " + pages + " 300 0 -300 0");
        Assert.Equal(3, carousel.CurrentPage);   // the last of four
        Assert.Equal(new[] { "Slide1", "Slide2", "Slide3", "Slide4" }, slides.played);
    }

    [Fact]
    public void TheBadgesMoveOnFromOneStartToTheNext()
    {
        Engine.StartGame();
        Assert.False(Shown(Bottom + "/Tools/RedDot"));   // the first session shows none

        Engine.Restart();   // quitting saved where the rotation is: the tools' turn
        Assert.True(Shown(Bottom + "/Tools/RedDot"));
    }

    [Fact]
    public void ARefusedMicrophoneWarnsUntilTheWarningsRequestIsGranted()
    {
        Engine.Reset();
        PlayerPrefs.SetInt("showCarosel", 1);
        // Both false is the refused case, as --permission refused sets them: not held, and not
        // granted when asked.
        NoodlePermissionGranter.Granted = false;
        NoodlePermissionGranter.AnswerGrant = false;
        Player.Session.Start();
        EngineLoop.RunSeconds(1f);
        Assert.True(WarningPopUp.warningActive);
        var text = WarningText();
        Assert.False(Shown(Tuner));

        Engine.Run("call Canvas/Popup/Warning(Clone) ClosePopup");
        EngineLoop.RunSeconds(2.5f);
        // While the grant is still refused, closing the popup brings the same warning back instead
        // of the tuner.
        Assert.True(WarningPopUp.warningActive);
        Assert.Equal(text, WarningText());
        Assert.False(Shown(Tuner));

        // Now the request on close is granted, so the same close lets the tuner through.
        NoodlePermissionGranter.AnswerGrant = true;
        Engine.Run("call Canvas/Popup/Warning(Clone) ClosePopup");
        EngineLoop.RunSeconds(2.5f);
        Assert.False(WarningPopUp.warningActive);
        Assert.True(Shown(Tuner));
    }

    [Fact]
    public void EachTabMakesItsScreenOnceAndShowsOnlyIt()
    {
        Engine.StartGame();
        var tuner = GameObject.Find(Tuner);

        Engine.Run("call " + Bottom + "/Games Pressed");
        EngineLoop.RunSeconds(1f);
        Assert.Equal(AppConstants.MainScreens.Games, GUIStarterAndLoader.currentMenu);
        // Switching tabs deactivates the tuner rather than destroying it, which the Same check
        // below depends on.
        Assert.False(tuner.activeSelf);
        Engine.Run("call " + Bottom + "/Tools Pressed");
        EngineLoop.RunSeconds(1f);
        Engine.Run("call ToolsMain PressedMetronome");
        EngineLoop.RunSeconds(1f);
        Assert.True(Shown("Canvas/Fullscreen/MetronomeMain(Clone)"));
        Assert.False(Shown("Canvas/Fullscreen/GamesMain(Clone)"));

        Engine.Run("call " + Bottom + "/Tuner Pressed");
        EngineLoop.RunSeconds(1f);
        Assert.Same(tuner, GameObject.Find(Tuner));
        Assert.True(tuner.activeSelf);
        Assert.False(Shown("Canvas/Fullscreen/MetronomeMain(Clone)"));
        // Counting inactive children too proves the tuner's screen was made only once across the
        // tab changes.
        Assert.Single(GameObject.Find("Canvas/Fullscreen").transform.GetComponentsInChildren<TunerHistory>(true));
    }

    [Fact]
    public void TheToolsBadgeCountsUnseenToolsInItsSessionAndTheOthersWait()
    {
        Engine.Reset();
        PlayerPrefs.SetInt("showCarosel", 1);
        // A preset of a later session whose badge turn is the tools', so the tools badge shows in
        // this start.
        PlayerPrefs.SetInt("sessionCount", 1);
        PlayerPrefs.SetString("nextDotToShow", "Tools");
        Player.Session.Start();
        EngineLoop.RunSeconds(1f);
        Assert.Equal("2", GameObject.Find(Bottom + "/Tools/RedDot/Count").GetComponent<Text>().text);
        Assert.True(Shown(Bottom + "/Tools/RedDot"));
        Assert.False(Shown(Bottom + "/Games/RedDot"));

        Engine.Run("call " + Bottom + "/Tools Pressed");
        EngineLoop.RunSeconds(1f);
        Engine.Run("call ToolsMain PressedMetronome");
        EngineLoop.RunSeconds(1f);

        // Opening the metronome marks it seen, taking the unseen count from 2 to 1 and recording
        // it in the Voice pref.
        Assert.Equal("1", GameObject.Find(Bottom + "/Tools/RedDot/Count").GetComponent<Text>().text);
        Assert.Equal("1,1,0,0,0,0", PlayerPrefs.GetString("Voice"));
    }

    [Fact]
    public void StartsWithAndWithoutAConnectionAreBothCounted()
    {
        // StartGame's start is made online; the first Restart is offline and the second online
        // again.
        Engine.StartGame();
        Application.internetReachability = NetworkReachability.NotReachable;
        Engine.Restart();
        EngineLoop.RunSeconds(2f);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Engine.Restart();
        EngineLoop.RunSeconds(2f);

        // "sent,yes,no": this start and the first online, the one before it offline.
        Assert.Equal("0,2,1", PlayerPrefs.GetString("Internet"));
    }

    [Fact]
    public void AnOlderVersionsTimeSignatureHighScoresAndCustomTuningsAreCarriedOver()
    {
        Engine.Reset();
        PlayerPrefs.SetInt("showCarosel", 1);
        PlayerPrefs.SetInt("Metronome1", 6);   // the older version kept these as numbers
        PlayerPrefs.SetInt("Metronome2", 8);
        PlayerPrefs.SetInt("High_Score_0_0_game_1", 7);
        PlayerPrefs.SetString("CustomT_0_Name", "d0b_Drop D");
        PlayerPrefs.SetInt("CustomT_0_Midi0", 38);
        Player.Session.Start();
        EngineLoop.RunSeconds(1f);

        Assert.Equal(new[] { 6, 8 }, GuitarTunaSettings.Instance.metronomeRhythm);
        Assert.StartsWith("7,0,", PlayerPrefs.GetString("HS_1"));
        // Only Midi0 was stored; the carried-over tuning holds twelve entries with 38 first.
        Assert.Equal("38,45,50,55,59,64,0,0,0,0,0,0", PlayerPrefs.GetString("CT_0_Midi"));
    }

    [Fact]
    public void TheBackKeyClosesThePopupThenTheSettingsWhichOpenAgainThenQuits()
    {
        Engine.StartGame();
        Engine.Run("call AndroidTopBarManager SettingsPressed");
        EngineLoop.RunSeconds(2f);
        Assert.True(Shown("Canvas/Fullscreen/TunerSettings(Clone)"));
        // A save popup opened over the settings, closed by its own cancel before the back-key
        // steps begin.
        PopupsWindow.ShowWindow(true);
        Engine.Run("call Canvas/Popup/SavePopup(Clone) CancelPressed");
        Assert.False(Shown("Canvas/Popup/SavePopup(Clone)"));

        Engine.Run("key Escape");
        EngineLoop.RunSeconds(2f);
        Assert.False(Shown("Canvas/Fullscreen/TunerSettings(Clone)"));
        Assert.True(Shown(Tuner));
        Assert.True(Engine.Find<AndroidTopBarManager>().settingsGO.activeSelf);   // the top bar's button is back
        Assert.False(Application.quitRequested);
        Engine.Run("call AndroidTopBarManager SettingsPressed");   // and they open again
        EngineLoop.RunSeconds(2f);
        Assert.True(Shown("Canvas/Fullscreen/TunerSettings(Clone)"));
        Engine.Run("key Escape");
        EngineLoop.RunSeconds(2f);

        // With only the tuner left, the back key asks the app to quit.
        Engine.Run("key Escape");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void TheServedCopyReplacesTheLessonsAppsAndTheTunedPopupsTextsAndAClickIsPostedWithItsVariant()
    {
        using var server = new GameServer.LoopbackServer();
        // The map is cleared before and in finally so no other test's requests reach this server,
        // which the using declaration disposes at the end.
        WWW.HostMap.Clear();
        Player.Session.MapHosts(server.HostMap);
        try
        {
            Engine.Reset();
            PlayerPrefs.SetInt("showCarosel", 1);
            PlayerPrefs.SetInt("ABT1", 1);   // the copy-test group, which sees the classic screen
            Player.Session.Start();
            EngineLoop.RunSeconds(1f);
            // Waits until the served copy has reached the A/B text table, since later labels are
            // read from it.
            Engine.RunUntil(() => ABTests.listABText[ABText.PRIVAREN_TAB] == "tab-b");
            Engine.Run("call " + Bottom + "/Privaren Pressed");
            EngineLoop.RunSeconds(1f);
            Assert.Equal("Start a lesson", Engine.Find<MainPrivaren>().firstButtonLabel.text);
            var tuned = (GameObject)Object.Instantiate(Resources.Load("PrefabsUGUI/Popup/YSTuned"));
            // One frame so the new popup's scripts set their text before it is read.
            EngineLoop.Step();
            Assert.Equal("All strings in tune!", tuned.GetComponent<YSTuned>().text.text);

            Application.openedUrls.Clear();
            Engine.Run("call MainPrivaren ButtonTwoPressed");
            Engine.RunUntil(() => Application.openedUrls.Count > 0);
            // Posts is locked as the server adds to it on its own side; the click must carry the
            // variant id that was served.
            lock (server.Posts) Assert.Contains(server.Posts, p => p.Key == "/click" && p.Value.Contains("\"id\":\"tab-b\""));
            Assert.Equal("http://www.lessonsapp.example", Application.openedUrls[0]);
        }
        finally { WWW.HostMap.Clear(); }
    }
}
