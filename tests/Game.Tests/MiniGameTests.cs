using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class MiniGameTests
{
    const string Screen = "Canvas/Fullscreen/InMiniGameScreen(Clone)";

    static Diagrams Round { get { return GameObject.Find(Screen + "/GameScreen").GetComponent<Diagrams>(); } }

    static float Clock { get { return float.Parse(GameObject.Find(Screen + "/GameScreen/Time/timeLabel").GetComponent<Text>().text, System.Globalization.CultureInfo.InvariantCulture); } }

    /// <summary>Opens a level of a game type from the games menu and starts it.</summary>
    static void PlayLevel(int gameType, int level)
    {
        Engine.Run("call Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)/Games Pressed");
        Engine.Run("call GamesMenu PressedGame " + gameType);
        Engine.Run("call LevelsMenu PressedLevel " + level);
        Engine.Run("call Games Play");
        EngineLoop.RunSeconds(1.5f);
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

            int right = CorrectButton();
            string rightName = GameObject.Find(Screen + "/GameScreen/Buttons/Button" + right + "/Image/Text").GetComponent<Text>().text;
            Engine.Run("call Buttons Pressed" + (right + 1));
            EngineLoop.RunSeconds(1.2f);
            Engine.Run("call Buttons Pressed" + ((CorrectButton() + 1) % 4 + 1));

            Assert.Contains(rightName, new[] { "G", "D", "Em", "C" });
            Assert.Equal((1, 1), (Round.CorrectCount, Round.WrongCount));
            // +2 s for the right answer, -2 s for the wrong one, as the time went by.
            Assert.InRange(Clock, start - 1.3f - 0.1f, start - 1.3f + 0.1f);
        }
    }

    /// <summary>A touch on a fret of the tap-and-strum diagram, for one frame.</summary>
    static void Touch(int stringNumber, int fret)
    {
        Input.Click(GameObject.Find(Screen + "/GameScreen/Diagram3rd/Root/Notes/" + stringNumber + "/" + fret).transform.position);
        EngineLoop.Step();
    }

    [Fact]
    public void TappingTheShownChordsFretsThenStrummingItsStringsIsRight()
    {
        Engine.StartGame();
        EngineSettings.ThrowExceptions = false;
        PlayLevel(3, 0);   // the first chord is D: xx0232
        var frets = Engine.Find<Diagram3rd>().fretNumber.Take(4).Select(label => label.text);
        Assert.Equal(new[] { "1", "2", "3", "4" }, frets);   // an open chord's frets

        // A strum of the open strings is wrong.
        foreach (var stringNumber in new[] { 1, 2, 3, 4 }) Touch(stringNumber, 1);
        EngineLoop.RunSeconds(2.5f);
        Assert.Equal((0, 1), (Round.CorrectCount, Round.WrongCount));

        var chord = (AppConstants.Chords)typeof(Diagram3rd).GetField("rightChord", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Engine.Find<Diagram3rd>());
        for (int s = 0; s < 6; s++)
        {
            if (chord.strings[s] <= 0) continue;
            Touch(s + 1, chord.strings[s]);   // a tap puts a dot on the fret
            EngineLoop.Step();
        }
        int first = System.Array.FindIndex(chord.strings, f => f >= 0), last = System.Array.FindLastIndex(chord.strings, f => f >= 0);
        for (int s = first; s <= last; s++) Touch(s + 1, 1);   // one swipe across the played strings
        EngineLoop.RunSeconds(1f);
        Assert.Equal((1, 1), (Round.CorrectCount, Round.WrongCount));
    }

    [Fact]
    public void AtTheEndOfTheRoundStarsAndTheHighScoreAreKeptAndShownOnTheLevel()
    {
        Engine.StartGame();
        EngineSettings.ThrowExceptions = false;
        PlayLevel(1, 0);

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
        Assert.True(levels.stars[0].activeSelf);
        Assert.False(levels.stars[1].activeSelf);
    }

    [Fact]
    public void PlayingTheAskedChordIntoTheMicrophoneIsRight()
    {
        // C major strummed: C3 E3 G3 C4 E4; the pack is four times the C of pack 0, asked by the
        // chord game (4) and the sequence game (6).
        foreach (var gameType in new[] { 4, 6 })
        {
            Engine.StartGame(Engine.Strum(48, 52, 55, 60, 64));
            PlayCustomPack(gameType, 0, 3);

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
        PlayCustomPack(5, 0, 3);

        EngineLoop.RunSeconds(6f);

        Assert.Equal(0, Round.CorrectCount);
        Assert.True(Round.WrongCount >= 1);
    }

    [Fact]
    public void ACustomPackIsSavedToAFreeSlotAndLoadsBackIntoItNextTime()
    {
        Engine.StartGame();
        Engine.Run("call Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)/Games Pressed");
        Engine.Run("call GamesMenu PressedCustom");
        foreach (var chord in new[] { 0, 1, 2, 3 }) Engine.Run("call CustomPackMenu ChordPressed true " + chord + " 0");
        Engine.Run("call CustomPackMenu ShowGamesButton");
        var saved = PlayerPrefs.GetString("CMG_0_UserName");
        Assert.Equal(4, saved.Split(' ', System.StringSplitOptions.RemoveEmptyEntries).Length);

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

        Assert.Equal(AppConstants.MainScreens.Shop, GUIStarterAndLoader.currentMenu);
        Assert.Null(GameObject.Find(Screen));
    }
}
