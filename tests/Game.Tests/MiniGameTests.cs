/*
 * Plays the chord mini-games through menu commands and also feeds synthesized strums straight into
 * a round's signal processor. Game types 1 and 2 ask for the chord's name from its diagram or its
 * sound; in 3 the player taps its frets and strums its strings. Types 4 to 6 listen through the
 * microphone, 6 as a sequence. PlayLevel and PlayCustomPack open a game and wait out its
 * countdown, and CorrectButton reads the private answer index by reflection. Notes, LevelChords,
 * Unlike and Hear turn chord shapes into MIDI notes and sample blocks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class MiniGameTests
{
    const string Screen = "Canvas/Fullscreen/InMiniGameScreen(Clone)";

    /// <summary>
    /// The Diagrams component holds the right and wrong counts, the round's chords and the signal
    /// processor, and is looked up again on every access.
    /// </summary>
    static Diagrams Round { get { return GameObject.Find(Screen + "/GameScreen").GetComponent<Diagrams>(); } }

    /// <summary>
    /// The label is parsed with the invariant culture so a dot decimal reads the same under any
    /// system culture.
    /// </summary>
    static float Clock { get { return float.Parse(GameObject.Find(Screen + "/GameScreen/Time/timeLabel").GetComponent<Text>().text, System.Globalization.CultureInfo.InvariantCulture); } }

    /// <summary>Opens a level of a game type from the games menu and starts it.</summary>
    static void PlayLevel(int gameType, int level)
    {
        Engine.Run("call Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)/Games Pressed");
        Engine.Run("call GamesMenu PressedGame " + gameType);
        Engine.Run("call LevelsMenu PressedLevel " + level);
        Engine.Run("call Games Play");
        EngineLoop.RunSeconds(gameType >= 4 ? 5f : 1.5f);   // the microphone games count down
    }

    /// <summary>Makes a custom pack of the same chord four times and starts it as a game type.</summary>
    static void PlayCustomPack(int gameType, int pack, int chord)
    {
        Engine.Run("call Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)/Games Pressed");
        Engine.Run("call GamesMenu PressedCustom");
        for (int i = 0; i < 4; i++) Engine.Run("call CustomPackMenu ChordPressed true " + chord + " " + pack);
        Engine.Run("call CustomPackMenu ShowGamesButton");
        Engine.Run("call GamesCustomWindow PressedGame " + gameType);
        Engine.Run("call Games Play");
        EngineLoop.RunSeconds(4.5f);
    }

    static int CorrectButton()
    {
        var buttons = GameObject.Find(Screen + "/GameScreen/Buttons").GetComponent<Buttons>();
        // The field is a zero-based button index: Button{i} shows the right answer's name and the
        // Pressed methods are one-based, hence the +1 at each call.
        return (int)typeof(Buttons).GetField("correct", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(buttons);
    }

    [Fact]
    public void NamingTheShownChordCountsRightAndWrongAnswersAgainstTheClock()
    {
        // The chord named from its diagram (1) and from its sound (2).
        foreach (var gameType in new[] { 1, 2 })
        {
            Engine.StartGame();
            // Buttons.OnEnable reads texts of buttons it has just hidden; Unity logs that and goes on.
            EngineSettings.ThrowExceptions = false;
            PlayLevel(gameType, 0);
            float start = Clock;
            if (gameType == 1)   // the shown chord's diagram is drawn
                Assert.Contains("o", GameObject.Find(Screen + "/GameScreen/Diagram1st/Board").GetComponent<ChordBoard>().topLabels.Select(label => label.text));
            else   // the first chord is played
                Assert.Contains(GuitarSynthesizer.Instance.GetComponentsInChildren<AudioSource>(), source => source.isPlaying);

            int right = CorrectButton();
            string rightName = GameObject.Find(Screen + "/GameScreen/Buttons/Button" + right + "/Image/Text").GetComponent<Text>().text;
            Engine.Run("call Buttons Pressed" + (right + 1));
            EngineLoop.RunSeconds(1.2f);
            // (c + 1) % 4 + 1 is always a button other than the right one, c + 1; for c = 3 it
            // gives 1.
            Engine.Run("call Buttons Pressed" + ((CorrectButton() + 1) % 4 + 1));

            // Level 0 of these games asks from G, D, Em and C.
            Assert.Contains(rightName, new[] { "G", "D", "Em", "C" });
            Assert.Equal((1, 1), (Round.CorrectCount, Round.WrongCount));
            // +2 s for the right answer, -2 s for the wrong one, as the time went by.
            Assert.InRange(Clock, start - 1.3f - 0.1f, start - 1.3f + 0.1f);
        }
    }

    /// <summary>
    /// Fret cells below this path are addressed as string/fret, both one-based.
    /// </summary>
    const string Frets = Screen + "/GameScreen/Diagram3rd/Root/Notes/";

    [Fact]
    public void TappingTheShownChordsFretsThenStrummingItsStringsIsRight()
    {
        Engine.StartGame();
        EngineSettings.ThrowExceptions = false;
        PlayLevel(3, 0);   // the first chord is D: xx0232
        var frets = Engine.Find<Diagram3rd>().fretNumber.Take(4).Select(label => label.text);
        Assert.Equal(new[] { "1", "2", "3", "4" }, frets);   // an open chord's frets

        // A strum of the open strings is wrong.
        Engine.Run("swipe " + Frets + "1/1 0 0 300 0");
        EngineLoop.RunSeconds(2.5f);
        Assert.Equal((0, 1), (Round.CorrectCount, Round.WrongCount));

        // A chord's strings array holds one value per string from the highest: -1 for muted, 0 for
        // open and a fret above that, as Notes reads it.
        var chord = (AppConstants.Chords)typeof(Diagram3rd).GetField("rightChord", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Engine.Find<Diagram3rd>());
        // Only fretted strings get a tap; open and muted strings take no dot.
        for (int s = 0; s < 6; s++)
            if (chord.strings[s] > 0) Engine.Run("tap " + Frets + (s + 1) + "/" + chord.strings[s]);   // a tap puts a dot on the fret
        // For the D shape, with its four highest strings sounding, first is 0 and last 3.
        int first = System.Array.FindIndex(chord.strings, f => f >= 0), last = System.Array.FindLastIndex(chord.strings, f => f >= 0);
        // The swipe starts at the first played string and runs 100 units per string to the last
        // one, 300 here.
        Engine.Run("swipe " + Frets + (first + 1) + "/1 0 0 " + 100 * (last - first) + " 0");   // across the played strings
        EngineLoop.RunSeconds(1f);
        Assert.Equal((1, 1), (Round.CorrectCount, Round.WrongCount));
    }

    [Fact]
    public void AtTheEndOfTheRoundStarsAndTheHighScoreAreKeptAndShownOnTheLevel()
    {
        Engine.StartGame();
        EngineSettings.ThrowExceptions = false;
        PlayLevel(1, 0);

        // Every asked chord is answered right; the end screen below shows 5 of them, and the 40 s
        // wait lets the round's clock run out.
        for (int i = 0; i < HighScore.HowManyChords(1, 1); i++)
        {
            Engine.Run("call Buttons Pressed" + (CorrectButton() + 1));
            EngineLoop.RunSeconds(1.2f);
        }
        EngineLoop.RunSeconds(40f);

        Assert.True(GameObject.Find(Screen + "/EndScreen").activeSelf);
        Assert.Equal("5", GameObject.Find(Screen + "/EndScreen/Correct").GetComponent<Text>().text);
        Assert.True(GameObject.Find(Screen + "/EndScreen/Star1").activeSelf);
        Assert.False(GameObject.Find(Screen + "/EndScreen/Star2").activeSelf);
        Assert.StartsWith("5,0,", PlayerPrefs.GetString("HS_1"));

        Engine.Run("call Games Close");
        var levels = Engine.Find<LevelsMenu>();
        // The levels menu shows the same single star for level 0 as the end screen.
        Assert.True(levels.stars[0].activeSelf);
        Assert.False(levels.stars[1].activeSelf);
    }

    [Fact]
    public void TheLevelsFirstChordIsDrawnOnThePresentScreen()
    {
        Engine.StartGame();
        Engine.Run("call Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)/Games Pressed");
        Engine.Run("call GamesMenu PressedGame 1");
        Engine.Run("call LevelsMenu PressedLevel 0");

        var board = GameObject.Find(Screen + "/PresentScreen/Board").GetComponent<ChordBoard>();
        // G, 320003 from the highest string, reads 3, 0, 0, 0, 2, 3, so strings 2 to 4 show "o"
        // and the fretted ones a space.
        Assert.Equal(new[] { " ", "o", "o", "o", " ", " " }, board.topLabels.Take(6).Select(label => label.text));   // G, 320003
    }

    [Fact]
    public void PlayingTheAskedChordIntoTheMicrophoneIsRight()
    {
        // G major strummed: G2 B2 D3 G3 B3 G4; the pack is four times the G of pack 0, asked by the
        // chord game (4) and the sequence game (6).
        foreach (var gameType in new[] { 4, 6 })
        {
            Engine.StartGame(Engine.Strum(43, 47, 50, 55, 59, 67));
            PlayCustomPack(gameType, 0, 0);

            EngineLoop.RunSeconds(6f);

            Assert.True(Round.CorrectCount >= 2, "game " + gameType);
            Assert.Equal(0, Round.WrongCount);
        }
    }

    [Fact]
    public void PlayingAnotherChordIntoTheMicrophoneIsWrong()
    {
        // D major strummed while C is asked.
        Engine.StartGame(Engine.Strum(50, 57, 62, 66));
        // Chord 3 of pack 0 is C, the last of G, D, Em, C, and game type 5 asks for it four times.
        PlayCustomPack(5, 0, 3);

        EngineLoop.RunSeconds(6f);

        Assert.Equal(0, Round.CorrectCount);
        Assert.True(Round.WrongCount >= 1);
    }

    /// <summary>The MIDI notes a chord of the packs sounds in standard tuning.</summary>
    static int[] Notes(AppConstants.Chords chord)
    {
        // Open strings in standard tuning, highest first, as MIDI notes; a chord at a fret
        // position above 0 adds fret - 1 to each played string, so a 1 at position 3 sounds three
        // semitones above open.
        int[] open = { 64, 59, 55, 50, 45, 40 };
        return Enumerable.Range(0, 6).Where(s => chord.strings[s] >= 0)
            .Select(s => open[s] + chord.strings[s] + (chord.fret == 0 ? 0 : chord.fret - 1)).ToArray();
    }

    static List<AppConstants.Chords> LevelChords()
    {
        // GetLevelChords reads the static Games.levelNumber, so each of the 12 packs is selected
        // in turn and level 0 is restored for later tests.
        var chords = Enumerable.Range(0, 12).SelectMany(pack => { Games.levelNumber = pack; return ChordLibrary.GetLevelChords(); }).ToList();
        Games.levelNumber = 0;
        return chords;
    }

    /// <summary>A chord of the levels sharing no pitch class with the given one.</summary>
    static AppConstants.Chords Unlike(AppConstants.Chords chord)
    {
        // Notes are compared as pitch classes, n % 12, so octaves do not matter; First throws if
        // no level chord qualifies.
        return LevelChords().First(other => !Notes(other).Select(n => n % 12).Intersect(Notes(chord).Select(n => n % 12)).Any());
    }

    /// <summary>A strum of the chord after a moment's silence into the round's signal processor,
    /// or the rest of one struck that many seconds before.</summary>
    static void Hear(Diagrams round, AppConstants.Chords chord, float struckBefore = 0f)
    {
        var strum = Engine.StrumSamples(2f, Notes(chord));   // one strum
        // A fresh strum follows 8192 zero samples of silence; with struckBefore, that many seconds
        // at 44100 Hz are cut from its start so only the ringing tail is heard, 44100 samples for
        // 1 s.
        var samples = struckBefore > 0f ? strum.Skip((int)(struckBefore * 44100)).ToArray() : new float[8192].Concat(strum).ToArray();
        // Blocks of 1024 samples go in only while the processor listens, so feeding stops once it
        // stops listening.
        for (int i = 0; i < samples.Length && round.guitarSignalProcessor.listen; i += 1024)
            round.guitarSignalProcessor.AnalyzeMicInputAudio(samples.Skip(i).Take(1024).ToArray(), 1024, 1, 0);
    }

    /// <summary>What the processor tells the diagram that asked.</summary>
    class HeardAnswer : MonoBehaviour, Diagrams.IGuitarSignal
    {
        public string answer;
        public void Correct() { answer = "right"; }
        public void Wrong() { answer = "wrong"; }
    }

    [Fact]
    public void EveryChordOfTheLevelsStrummedIsHeardAsItselfAndAnUnlikeChordAsWrong()
    {
        Engine.Reset();
        Games.gameType = 4;
        var round = new GameObject("GameScreen").AddComponent<Diagrams>();
        // Six objects, Diagram1 to Diagram6, one per game type; with game type 4 the answer is
        // read from index 3.
        round.diagramObjects = Enumerable.Range(1, 6).Select(type => new GameObject("Diagram" + type, typeof(HeardAnswer))).ToArray();
        var heard = round.diagramObjects[3].GetComponent<HeardAnswer>();
        foreach (var chord in LevelChords())
        {
            foreach (var (played, expected) in new[] { (chord, "right"), (Unlike(chord), "wrong") })
            {
                // Each pass restarts the round with only the asked chord, listens for chord 0 and
                // clears the last answer, so a strum that gets no verdict fails the check.
                round.StartRound(new List<AppConstants.Chords> { chord });
                round.guitarSignalProcessor.ListenChord();
                round.guitarSignalProcessor.correctChordNumber = 0;
                heard.answer = null;
                Hear(round, played);
                Assert.True(expected == heard.answer, played.name + " played, " + chord.name + " asked: " + heard.answer);
            }
        }
    }

    [Fact]
    public void TheSequenceGameAsksForTheFirstChordShownMovesOnWhenItIsPlayedAndDealsAgainNextRound()
    {
        Engine.StartGame();
        PlayLevel(6, 0);
        var sequence = Engine.Find<Diagram6th>();
        System.Func<int, string> shown = slot => sequence.chordName[slot].text;
        // The asked chord is the round chord at the processor's correct index.
        System.Func<AppConstants.Chords> asked = () => Round.RoundChords[Round.guitarSignalProcessor.correctChordNumber];
        Assert.Equal(shown(0), asked().name);

        Hear(Round, asked());
        // The processor must be listening again before the next strum is fed.
        Engine.RunUntil(() => Round.guitarSignalProcessor.listen);
        // Only the tail of a chord struck 1 s earlier is fed, and the counts below show it earns
        // neither a right nor a wrong answer.
        Hear(Round, Unlike(asked()), 1f);   // a chord still ringing is not a strum
        Assert.Equal((1, 0), (Round.CorrectCount, Round.WrongCount));
        Assert.Equal(shown(1), asked().name);   // the sequence moved on
        Assert.Contains("ZeroToMinusOne", sequence.chordName[0].transform.parent.GetComponent<Animation>().played);

        var awaited = asked();
        Hear(Round, Unlike(awaited));
        EngineLoop.RunSeconds(1.5f);
        Assert.Equal((1, 1), (Round.CorrectCount, Round.WrongCount));
        // A wrong chord is counted, but the sequence stays on the chord it awaited.
        Assert.Equal(awaited, asked());

        EngineLoop.RunSeconds(70f);   // the round runs out; another starts
        Engine.Run("call Games Replay");
        Engine.Run("call Games Play");
        // Replay then Play runs the countdown from 3 again; after it the sequence restarts at slot
        // 0 with both counts at 0.
        Assert.Equal("3", Engine.Find<CounterScreen>().secondsText.text);   // the countdown starts at 3 again
        EngineLoop.RunSeconds(5f);
        Assert.Equal(shown(0), asked().name);
        Assert.Equal((0, 0), (Round.CorrectCount, Round.WrongCount));
    }

    [Fact]
    public void ACustomPackIsPickedSavedToAFreeSlotPlayedAndLoadsBackIntoItNextTime()
    {
        Engine.StartGame();
        EngineSettings.ThrowExceptions = false;   // as in the quiz test
        Engine.Run("call Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)/Games Pressed");
        Engine.Run("call GamesMenu PressedCustom");
        const string packs = "Canvas/Fullscreen/GamesCustomMain(Clone)/Packs/";
        Engine.Run("call " + packs + "Pack3/G7 Pressed");   // the seventh chords are not bought
        // A chord of a pack that has not been bought opens the warning popup with the localized
        // LockedTitle text instead of being picked.
        Assert.Equal(Localization.G("LockedTitle"), GameObject.Find("Canvas/Popup/Warning(Clone)/Text").GetComponent<Text>().text);
        Engine.Run("call Canvas/Popup/Warning(Clone) ClosePopup");
        foreach (var chord in new[] { "Pack0/G", "Pack0/D", "Pack0/Em", "Pack0/C", "Pack0/Em", "Pack1/A" })
            Engine.Run("call " + packs + chord + " Pressed");   // Em picked, then put back
        Assert.True(GameObject.Find(packs + "Pack0/G/Picked").activeSelf);
        Assert.False(GameObject.Find(packs + "Pack0/Em/Picked").activeSelf);
        Engine.Run("call CustomPackMenu ShowGamesButton");
        var saved = PlayerPrefs.GetString("CMG_0_UserName");
        // Em pressed twice drops out, so slot 0 stores the picked names in press order, each
        // followed by a space.
        Assert.Equal("G D C A ", saved);

        Engine.Run("call GamesCustomWindow PressedGame 1");
        Engine.Run("call Games Play");
        EngineLoop.RunSeconds(1.5f);
        Assert.Equal(new[] { "G", "D", "C", "A" }, Round.RoundChords.Select(chord => chord.name));
        Engine.Run("call Games Close");
        Engine.Run("call Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)/Tuner Pressed");
        Assert.False(GameObject.Find("Canvas/Fullscreen/GamesCustomMain(Clone)").activeSelf);   // it closes with the rest

        Engine.Restart();
        Engine.Run("call Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)/Games Pressed");
        EngineLoop.RunSeconds(1f);
        Engine.Run("call GamesMenu PressedCustom");
        EngineLoop.RunSeconds(1f);
        Engine.Run("call AndroidTopBarManager SettingsPressed");
        EngineLoop.RunSeconds(2f);
        Engine.Run("call SetsCustomWindow PressedSet 0");

        Assert.Equal(100, Games.packNumber);
        Assert.Equal(saved, PlayerPrefs.GetString("CMG_0_UserName"));
        // Only slot 0 was written; the neighbouring slots -1 and 1 stay empty.
        Assert.Equal("", PlayerPrefs.GetString("CMG_-1_UserName", ""));
        Assert.Equal("", PlayerPrefs.GetString("CMG_1_UserName", ""));
    }

    [Fact]
    public void TheBackKeyPausesAndResumesTheGameThenClosesItsEndScreen()
    {
        Engine.StartGame();
        EngineSettings.ThrowExceptions = false;   // as in the quiz test
        PlayLevel(1, 0);
        float clock = Clock;

        Engine.Run("key Escape");
        EngineLoop.RunSeconds(2f);
        Assert.True(Games.activePause);
        // Precision 1 compares to one decimal place: the clock did not move over the 2 s of pause.
        Assert.Equal(clock, Clock, 1);   // the clock stands still
        Engine.Run("key Escape");
        EngineLoop.RunSeconds(1f);
        Assert.False(Games.activePause);
        Assert.True(Games.inGame);

        EngineLoop.RunSeconds(70f);   // the round runs out
        Assert.True(Games.activeEndScreen);
        Engine.Run("key Escape");
        EngineLoop.RunSeconds(1f);
        Assert.False(Games.inGame);
        Assert.NotEqual(AppConstants.SecondaryScreens.Games_InGame, GUIStarterAndLoader.currentSecondaryMenu);
    }

    [Fact]
    public void ALockedLevelOpensTheShop()
    {
        Engine.StartGame();

        Engine.Run("call Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)/Games Pressed");
        Engine.Run("call GamesMenu PressedGame 1");
        Engine.Run("call LevelsMenu PressedLevel 4");

        // A locked level switches to the shop, and no game screen is found.
        Assert.Equal(AppConstants.MainScreens.Shop, GUIStarterAndLoader.currentMenu);
        Assert.Null(GameObject.Find(Screen));
    }
}
