/*
 * Drives the chord library screen with Engine command strings (calls on object paths, swipes and
 * taps) and checks the drawn diagrams, the sounded notes and settings that survive a restart.
 * OpenLibrary goes through the Tools menu and waits for the screen. Labels joins one diagram's top
 * labels, one character per string from the highest: "o" for open, "x" for muted and a space when
 * fretted. The Engine collection keeps these tests from running in parallel with the other engine
 * tests.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class LibraryTests
{
    const string Library = "Canvas/Fullscreen/LibraryMain(Clone)";

    static void OpenLibrary()
    {
        Engine.Run("call Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)/Tools Pressed");
        Engine.Run("call ToolsMain PressedLibrary");
        EngineLoop.RunSeconds(0.5f);
    }

    static string Labels(int board, int strings = 6)
    {
        return string.Concat(Enumerable.Range(0, strings).Select(i => GameObject.Find(Library + "/Boards/Grid/" + board + "/topLabels" + i).GetComponent<Text>().text));
    }

    [Fact]
    public void PickingARootAndATypeShowsItsVoicings()
    {
        Engine.StartGame();
        OpenLibrary();

        // Cell c of the first line is the root D, as asserted below, and cell b of the second line
        // is the chord type.
        Engine.Run("call " + Library + "/FirstLine/Grid/c Clicked");
        Engine.Run("call " + Library + "/SecondLine/Grid/b Clicked");

        // D minor (xx0231), highest string first: only the D string is open, the two lowest muted.
        Assert.Equal("   oxx", Labels(0));
        Assert.Equal("D", GameObject.Find(Library + "/FirstLine/Grid/c/LetterDNCF").GetComponent<Text>().text);
        Assert.Equal(Color.white, GameObject.Find(Library + "/SecondLine/Grid/b/LetterDNCF").GetComponent<Text>().color);
    }

    [Fact]
    public void WithAUkuleleTunedTheLibraryShowsUkuleleChordsUntilGuitarIsPicked()
    {
        Engine.StartGame();
        Engine.Run("call AndroidTopBarManager SettingsPressed");
        EngineLoop.RunSeconds(1f);
        Engine.Run("call ShortTuningList PressedTab 2");
        Engine.Run("call Canvas/Fullscreen/TunerSettings(Clone)/Lists/Root/TuningGrid/d2a_ukul_ Pressed");
        EngineLoop.RunSeconds(2f);
        OpenLibrary();
        Assert.Equal(" ooo", Labels(0, 4));   // C on a ukulele: 0003, highest string first

        Engine.Run("call AndroidTopBarManager SettingsPressed");
        EngineLoop.RunSeconds(1f);
        Engine.Run("call LibrarySettings PressedGuitar");
        // X32010 from the highest string: 0 gives "o", 1 a space, 0 "o", 2 and 3 spaces, then the
        // muted string "x".
        Assert.Equal("o o  x", Labels(0));   // x32010
    }

    [Fact]
    public void PlayingTheChordStrumsEachStringAtItsNote()
    {
        Engine.StartGame();
        OpenLibrary();

        Engine.Run("call MainLibrary PlayChord");

        var sources = GameObject.Find("Synthesizer").GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).ToList();
        // A source at pitch 1 counts as MIDI note 52 and each doubling adds 12; a pitch of
        // 2^(-4/12), about 0.794, gives 48.
        var notes = sources.Select(s => (int)Math.Round(52 + 12 * Math.Log(s.pitch, 2))).OrderBy(n => n).ToArray();
        // Open C major, x32010: C3 E3 G3 C4 E4.
        Assert.Equal(new[] { 48, 52, 55, 60, 64 }, notes);
    }

    [Fact]
    public void ASwipeAcrossTheVoicingsCentresTheNextOneWhichThePlayButtonPlays()
    {
        Engine.StartGame();
        OpenLibrary();

        // Swipe coordinates run from start x, y to end x, y, so this drags the boards 600 units to
        // the left.
        Engine.Run("swipe " + Library + "/Boards 300 0 -300 0");
        EngineLoop.RunSeconds(0.5f);
        Engine.Run("call MainLibrary PlayChord");

        var library = Engine.Find<MainLibrary>();
        Assert.Equal("1", library.centerOnChild.closestTransform.name);
        Assert.Equal(Color.white, library.page[1].color);   // its page dot
        var sources = GameObject.Find("Synthesizer").GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).ToList();
        var notes = sources.Select(s => (int)Math.Round(52 + 12 * Math.Log(s.pitch, 2))).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { 48, 55, 60, 64, 67 }, notes);   // C major barred at the third fret, x35553
    }

    [Fact]
    public void FlatsReplaceSharpsFromTheTopBar()
    {
        Engine.StartGame();
        OpenLibrary();

        Engine.Run("call AndroidTopBarManager LibrarySignButtonPressed");

        Assert.False(MainLibrary.sharp);
        Assert.Equal("D♭", GameObject.Find(Library + "/FirstLine/Grid/b/LetterDNCF").GetComponent<Text>().text);
        // MainLibrary.sharp is static, so it is set back for the tests that follow.
        MainLibrary.sharp = true;
    }

    [Fact]
    public void RotatedDiagramsWithoutFingerColoursAreSavedAndShownSoNextTime()
    {
        Engine.StartGame();
        OpenLibrary();
        Engine.Run("call AndroidTopBarManager SettingsPressed");
        EngineLoop.RunSeconds(1f);

        Engine.Run("call LibrarySettings PressedRotation");
        Engine.Run("call LibrarySettings ChangedRotation");
        Engine.Run("call LibrarySettings PressedFingering");   // finger colours off
        Engine.Run("call LibrarySettings ChangedFingering");

        Assert.Equal((1, 0), (PlayerPrefs.GetInt("RotateDiagCL"), PlayerPrefs.GetInt("FingeringCL")));
        Assert.Equal(90f, GameObject.Find(Library + "/Boards/Grid/0").transform.eulerAngles.z, 1);
        Assert.False(Engine.Find<MainLibrary>().handImage.activeSelf);
        // Restart keeps PlayerPrefs, so the saved rotation and fingering flags are read again when
        // the library reopens.
        Engine.Restart();
        OpenLibrary();
        Assert.Equal(90f, GameObject.Find(Library + "/Boards/Grid/0").transform.eulerAngles.z, 1);
        Assert.False(Engine.Find<MainLibrary>().handImage.activeSelf);
    }
}
