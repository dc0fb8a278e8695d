/*
 * Exercises the tuner end to end: each test starts the engine with a synthesized tone or melody as
 * microphone input, runs engine time, drives the UI with Engine.Run commands and checks
 * TunerHistory readings, saved PlayerPrefs and screen state. TunerTests covers string detection,
 * cents shown at two accuracies, the all-strings-tuned event with the prompts that depend on the
 * session count, saved settings, and the conversion of stored tunings and chords on first start.
 * TuningListTests picks, builds and locks tunings through the settings lists, and
 * ManualStringTests covers tapping a string against auto mode. All classes share the Engine
 * collection, so xUnit runs them one at a time against the one engine.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class TunerTests
{
    [Fact]
    public void ThePlayedStringIsFoundAndShownInTune()
    {
        // MIDI 45 is A2, the second entry of the guitar's 40, 45, 50, 55, 59, 64, hence active
        // note 1 and the letter A.
        Engine.StartGame(Engine.Tone(45));

        EngineLoop.RunSeconds(4f);

        var history = Engine.Find<TunerHistory>();
        Assert.Equal("A", history.letterDisplay.text);
        Assert.Equal(1, history.activeNote);
        // Both bars near full mean the reading sits on the target pitch.
        Assert.True(history.barLeft.value > 0.9f && history.barRight.value > 0.9f);
        Assert.True(GameObject.Find("Canvas/Fullscreen/TunerMain(Clone)/Headstock/String1/activeImage").activeSelf);
    }

    [Fact]
    public void AStringTunedSharpIsShownAboveTheNote()
    {
        // The readings below show a sharp A of about 5 cents: at beginner accuracy that is 0.5 in
        // tenths, rounded away from zero to +1, and at pro accuracy it reads 4 to 6.
        Engine.StartGame(Engine.Tone(45, 5f, 12f));

        EngineLoop.RunSeconds(4f);

        var history = Engine.Find<TunerHistory>();
        Assert.Equal("A", history.letterDisplay.text);
        Assert.Equal("+1", history.needleCents.text);   // beginner accuracy shows tenths, rounded away from 0
        // The accuracy control lives on the settings screen, so that screen is opened and given a
        // second before the accuracy is changed.
        Engine.Run("call AndroidTopBarManager SettingsPressed");
        EngineLoop.RunSeconds(1f);
        Engine.Run("call TunerSettings PressedAccuracy");
        Engine.Run("call TunerSettings ChangedAccuracy");   // pro accuracy: whole cents
        Engine.Run("key Escape");   // its notice
        Engine.Run("key Escape");   // the settings
        EngineLoop.RunSeconds(2f);
        // Pro accuracy shows whole cents, so the text parses as an integer; the range lets the
        // estimate vary around 5.
        Assert.InRange(int.Parse(history.needleCents.text), 4, 6);
    }

    /// <summary>The six strings of the guitar played in turn, four seconds each, then silence.</summary>
    static int TuneAllStrings(params (string key, int value)[] prefs)
    {
        // MIDI notes of standard guitar tuning, low E to high E; note i starts at 1 + 4i seconds,
        // so at 1, 5, 9, 13, 17 and 21 s of a 26 s recording.
        int[] strings = { 40, 45, 50, 55, 59, 64 };
        Engine.Reset();
        // Preferences are written after Reset and before Start so the session reads them at
        // start-up; the caller's pairs are set after this one.
        PlayerPrefs.SetInt("showCarosel", 1);
        foreach (var pref in prefs) PlayerPrefs.SetInt(pref.key, pref.value);
        Microphone.WavFile = Engine.Melody("six_strings", 26f, strings.Select((midi, i) => (midi, 1f + 4f * i, 1f)).ToArray());
        Player.Session.Start();
        int tuned = 0;
        // The handler counts each OnAllStringsTuned event over 30 s of engine time; it is removed
        // in finally so a failed run leaves no handler on the static event for later tests.
        TunerHistory.TunerHistory_Callback count = () => tuned++;
        TunerHistory.OnAllStringsTuned += count;
        try { EngineLoop.RunSeconds(30f); }
        finally { TunerHistory.OnAllStringsTuned -= count; }
        return tuned;
    }

    [Fact]
    public void TuningAllSixStringsIsNoticedAndBringsThePromptsThatAreDue()
    {
        // The first session: one all-tuned event and no tuned prompt.
        Assert.Equal(1, TuneAllStrings());
        Assert.Null(GameObject.Find("Canvas/Fullscreen/YSTuned(Clone)"));

        // A second session: the pro-mode offer, which turns pro accuracy on.
        Assert.Equal(1, TuneAllStrings(("sessionCount", 1)));
        Assert.True(PromodePopup.popupActive);
        Engine.Run("call Canvas/Popup/PromodeTutorial(Clone) OkPressed");
        // Pressing OK stores both pro accuracy and the tutorial-seen flag as 1, and a warning
        // popup follows.
        Assert.Equal((1, 1), (PlayerPrefs.GetInt("ProAccuracy"), PlayerPrefs.GetInt("TutorialPro")));
        Assert.True(WarningPopUp.warningActive);

        // A third session, with pro accuracy on: the "tuned" prompt is due.
        Assert.Equal(1, TuneAllStrings(("sessionCount", 2), ("ProAccuracy", 1)));
        Assert.True(GameObject.Find("Canvas/Fullscreen/YSTuned(Clone)").activeSelf);
        // The prompt records the current session: sessionCount 2 is set before start, and the
        // stored value is 3.
        Assert.Equal(3, PlayerPrefs.GetInt("TunedPreviousTime"));

        // A sixth session, the "tuned" prompt shown in the fifth: the rate gate, whose rating opens
        // the store page and is remembered.
        Assert.Equal(1, TuneAllStrings(("sessionCount", 5), ("ProAccuracy", 1), ("TunedPreviousTime", 5)));
        Assert.True(RateWindow.rateWindow);
        // Clearing the recorded URLs first lets the check require that Rate opened exactly one
        // page, the store page.
        Application.openedUrls.Clear();
        Engine.Run("call Canvas/Fullscreen/RateGate(Clone) Rate");
        Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.drasaren.guitartuna" }, Application.openedUrls);
        // The rating is stored as 1 and the rate window closes.
        Assert.Equal(1, PlayerPrefs.GetInt("Rated"));
        Assert.False(RateWindow.rateWindow);
    }

    [Fact]
    public void TheTunerSettingsAreSavedAndUsedNextTime()
    {
        Engine.StartGame();
        Engine.Run("call AndroidTopBarManager SettingsPressed");
        EngineLoop.RunSeconds(2f);
        // Two calibration increases are expected to end at the 442 Hz reference checked after the
        // restart.
        Engine.Run("call TunerSettings CalibrateIncrease");
        Engine.Run("call TunerSettings CalibrateIncrease");
        // Each toggle takes a press and then a change call, as its slider would; after the restart
        // the right-hand, mute and notification flags read false, true and false.
        foreach (var toggle in new[] { "Hand", "Mute", "Notification" })
        {
            Engine.Run("call TunerSettings Pressed" + toggle);
            Engine.Run("call TunerSettings Changed" + toggle);   // the slider's change
        }
        // The electric headstock leaves the acoustic-headstock flag false after the restart.
        Engine.Run("call TunerSettings ElectricPressed");
        Engine.Run("call TunerSettings ConventionPressed 8");   // Korean, in Latin letters: To, Re, Mi
        EngineLoop.RunSeconds(2f);

        // Restart, unlike the Reset used elsewhere, keeps the saved preferences here, so every
        // check below reads settings restored from storage.
        Engine.Restart(Engine.Tone(45));
        EngineLoop.RunSeconds(4f);

        // An A at 440 Hz is below the A of a 442 Hz reference.
        var history = Engine.Find<TunerHistory>();
        Assert.Equal(442, GuitarTunaSettings.Instance.calibrateHz);
        var settings = GuitarTunaSettings.Instance;
        Assert.Equal((false, true, false, false), (settings.rightHand, settings.muteSound, settings.notification, settings.acousticHeadstock));
        // Convention 8 names the A as Ra, and the heard A sits below the 442 Hz reference, so the
        // cents text starts with a minus.
        Assert.Equal("Ra", history.letterDisplay.text);
        Assert.StartsWith("-", history.needleCents.text);
    }

    [Fact]
    public void AFreshInstallGetsDefaultTuningsAndAnOlderChordSetIsConverted()
    {
        // After Reset, a chord is stored in the per-string key layout: one name key and six fret
        // keys.
        Engine.Reset();
        PlayerPrefs.SetString("CMG_0_0_Name", "Am");
        int[] frets = { 0, 1, 2, 2, 0, 0 };
        for (int n = 0; n < 6; n++) PlayerPrefs.SetInt("CMG_0_0_N_" + (n + 1), frets[n]);
        // On start those keys are merged into one comma list of the name, the six frets and an
        // extra 0, and the name key is deleted, so reading it returns the given default -100.
        Player.Session.Start();

        // A fresh install gets the default guitar tuning in slot 0, its six MIDI notes padded with
        // zeros to twelve entries.
        Assert.Equal(TuningsAndInstruments.DefaultGuitarTuning, PlayerPrefs.GetString("T0"));
        Assert.Equal("40,45,50,55,59,64,0,0,0,0,0,0", PlayerPrefs.GetString("M0"));
        Assert.Equal("Am,0,1,2,2,0,0,0", PlayerPrefs.GetString("CMG_0_0_Chord"));
        Assert.Equal("-100", PlayerPrefs.GetString("CMG_0_0_Name", "-100"));
        // The first start opens on the intro screen.
        Assert.Equal(AppConstants.MainScreens.Intro, GUIStarterAndLoader.currentMenu);
    }
}

[Collection("Engine")]
public class TuningListTests
{
    const string Settings = "Canvas/Fullscreen/TunerSettings(Clone)";

    [Fact]
    public void ChoosingATuningFromTheListRetunesTheTunerAndIsRemembered()
    {
        // MIDI 69 is A4; the ukulele chosen below lists 67, 60, 64, 69, so the tone matches its
        // last string.
        Engine.StartGame(Engine.Tone(69));
        Engine.Run("call Canvas/Fullscreen/TunerMain(Clone)/TuningName Pressed");   // opens on the tunings page
        EngineLoop.RunSeconds(1f);
        Assert.True(Engine.Find<TunerSettings>().tuningCanvas.activeSelf);
        // Tab 2 is the list whose ukulele row is pressed next.
        Engine.Run("call ShortTuningList PressedTab 2");

        Engine.Run("call " + Settings + "/Lists/Root/TuningGrid/d2a_ukul_ Pressed");
        EngineLoop.RunSeconds(4f);

        // Choosing closes the settings, the new tuning takes slot 0, the default guitar tuning
        // moves to slot 1, and the tuner drops to four strings.
        Assert.False(GameObject.Find(Settings).activeSelf);
        Assert.Equal("d2a_ukul_", GuitarTunaSettings.Instance.tuningName);
        Assert.Equal(TuningsAndInstruments.Instrument.Ukulele, GuitarTunaSettings.Instance.tunerInstrument);
        Assert.Equal("d2a_ukul_", PlayerPrefs.GetString("T0"));
        Assert.Equal("67,60,64,69,0,0,0,0,0,0,0,0", PlayerPrefs.GetString("M0"));
        Assert.Equal(TuningsAndInstruments.DefaultGuitarTuning, PlayerPrefs.GetString("T1"));
        Assert.Equal(4, TuningsAndInstruments.howManyStrings);
        // The A4 heard is the ukulele's fourth string.
        Assert.Equal(3, Engine.Find<TunerHistory>().activeNote);
    }

    [Fact]
    public void AnotherStringThanTheTappedOneIsWarnedAbout()
    {
        Engine.StartGame(Engine.Tone(69, 0f, 12f));   // A4 on a ukulele whose E4 string is tapped
        Engine.Run("call AndroidTopBarManager SettingsPressed");
        EngineLoop.RunSeconds(1f);
        Engine.Run("call ShortTuningList PressedTab 2");
        Engine.Run("call " + Settings + "/Lists/Root/TuningGrid/d2a_ukul_ Pressed");
        EngineLoop.RunSeconds(2f);
        // String2 of the ukulele list 67, 60, 64, 69 is 64, E4, so the A4 that sounds belongs to
        // another string and the warning shows.
        Engine.Run("call Canvas/Fullscreen/TunerMain(Clone)/Headstock/String2 Pressed");
        EngineLoop.RunSeconds(5f);

        Assert.True(Engine.Find<TunerHistory>().wrongStringMessage.activeSelf);
    }

    [Fact]
    public void ACustomTuningIsMadeStringByStringSavedByNameAndListed()
    {
        Engine.StartGame();
        Engine.Run("call AndroidTopBarManager SettingsPressed");
        EngineLoop.RunSeconds(1f);
        Engine.Run("call ShortTuningList PressedCustomInstrument");
        EngineLoop.RunSeconds(1f);
        const string custom = Settings + "/customCanvas";
        // Setting button 5 to D2 is what makes the saved MIDI list start with 38 instead of 40.
        Engine.Run("call " + custom + "/Instrument/AcousticGuitar/Buttons/5 Activate");   // the lowest string
        Engine.Run("call " + custom + "/Grid/af Clicked");   // D2
        Assert.Equal("D", GameObject.Find(custom + "/Instrument/AcousticGuitar/Buttons/5/letter").GetComponent<Text>().text);

        // The custom list's new-tuning row opens the save popup; a name is typed in.
        Engine.Run("call ShortTuningList PressedTab 1");
        Engine.Run("call " + Settings + "/Lists/Root/CustomSavedGrid/CustomNewRow(Clone) Pressed");
        EngineLoop.RunSeconds(1f);
        GameObject.Find("Canvas/Popup/SavePopup(Clone)/InputField/Text").GetComponent<Text>().text = "Drop D";
        Engine.Run("call Canvas/Popup/SavePopup(Clone) OkInputPressed");

        // The typed name is stored with the d0b_ prefix, and the MIDI list keeps standard tuning
        // except that its first entry is 38.
        Assert.Equal("d0b_Drop D", PlayerPrefs.GetString("CT_0_Name"));
        Assert.Equal("38,45,50,55,59,64,0,0,0,0,0,0", PlayerPrefs.GetString("CT_0_Midi"));
        Assert.Equal(38, TuningsAndInstruments.Instance.midi[0]);

        // The custom list has its row, kept hidden under the header while the custom tunings are
        // not bought: the header opens the shop.
        Engine.Run("call ShortTuningList PressedTab 0");
        // Leaving the custom tab and returning shows it again; one engine step runs before the row
        // is looked up.
        Engine.Run("call ShortTuningList PressedTab 1");
        EngineLoop.Step();
        var row = GameObject.Find(Settings + "/Lists/Root/CustomSavedGrid").transform.Find("d0b_Drop D").GetComponent<TuningListItem>();
        // The row's title drops the prefix, and its second note letter reads D with a subscript 2.
        Assert.Equal(("Drop D", "D₂"), (row.title.text, row.notesLetter[1].text));
        Assert.False(row.gameObject.activeSelf);
        Engine.Run("call " + Settings + "/Lists/Root/TuningGrid/d0__cust0 Pressed");
        EngineLoop.RunSeconds(1f);
        Assert.Equal(AppConstants.MainScreens.Shop, GUIStarterAndLoader.currentMenu);
    }

    [Fact]
    public void TheTuningListsAndSettingsShowTuningAndInstrumentNames()
    {
        Engine.StartGame();
        Engine.Run("call AndroidTopBarManager SettingsPressed");
        EngineLoop.RunSeconds(1f);
        Assert.Equal("Tuning: Standard", Engine.Find<TunerSettings>().nameTuning.text);

        // Each of tabs 0 to 6 is opened; no row title or header may show the row name after its
        // first four characters, for d2a_ukul_ that is ukul_.
        for (int tab = 0; tab <= 6; tab++)
        {
            Engine.Run("call ShortTuningList PressedTab " + tab);
            foreach (var row in Object.FindObjectsOfType<TuningListItem>())
                Assert.DoesNotContain(row.name.Substring(4), new[] { row.title.text, row.headerTitle.text });
        }
    }

    [Fact]
    public void ALockedTuningPackOpensTheShop()
    {
        Engine.StartGame();
        Engine.Run("call AndroidTopBarManager SettingsPressed");
        EngineLoop.RunSeconds(1f);
        Engine.Run("call ShortTuningList PressedTab 0");

        // Pressing this row is expected to open the shop and leave the default tuning in place.
        Engine.Run("call " + Settings + "/Lists/Root/TuningGrid/a1__powe0 Pressed");
        EngineLoop.RunSeconds(1f);

        Assert.Equal(AppConstants.MainScreens.Shop, GUIStarterAndLoader.currentMenu);
        Assert.Equal(TuningsAndInstruments.DefaultGuitarTuning, GuitarTunaSettings.Instance.tuningName);
    }
}

[Collection("Engine")]
public class ManualStringTests
{
    [Fact]
    public void TappingAStringListensToThatStringOnlyUntilAutoIsPressed()
    {
        Engine.StartGame(Engine.Tone(45));

        // Tapping String0 turns auto mode off and makes string 0 the evaluator's target, which
        // returns to -1 once auto is pressed.
        Engine.Run("call Canvas/Fullscreen/TunerMain(Clone)/Headstock/String0 Pressed");
        EngineLoop.RunSeconds(3f);

        Assert.False(GuitarTunaSettings.Instance.autoMode);
        Assert.Equal(0, LanleTor.ExerciseAudioHost.GetExerciseSong().GetEvaluatorHost().GetTargetString());
        // The first tap explains the auto mode, once.
        Assert.Equal(Localization.G("autoTutorial"), GameObject.Find("Canvas/Popup/Warning(Clone)/Text").GetComponent<Text>().text);
        // The stored 1 is what keeps the auto-mode tutorial to a single showing.
        Assert.Equal(1, PlayerPrefs.GetInt("autoFirstTime"));

        Engine.Run("call Canvas/Fullscreen/TunerMain(Clone)/AutoButton Pressed");   // back to auto
        Assert.True(GuitarTunaSettings.Instance.autoMode);
        Assert.Equal(-1, LanleTor.ExerciseAudioHost.GetExerciseSong().GetEvaluatorHost().GetTargetString());
    }
}
