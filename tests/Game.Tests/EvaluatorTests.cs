using Drasaren.WelEvaluator;
using Xunit;

public class EvaluatorTests
{
    static readonly sbyte[] Standard = { 64, 59, 55, 50, 45, 40 };

    static ExerciseEvent Event(params sbyte[] frets)
    {
        var e = new ExerciseEvent(6);
        for (int s = 0; s < 6; s++)
        {
            e.frets[s] = frets[s];
            e.actions[s] = frets[s] == -1 ? ActionType.none : ActionType.pick;
        }
        return e;
    }

    [Fact]
    public void AChordShapeGetsItsKeyRootAndRankAndAnUnknownShapeANearRank()
    {
        var c = Event(0, 1, 0, 2, 3, -1);   // x32010, highest string first
        c.UpdateChordRank(Standard, Standard);
        Assert.Equal(("x32010", 5, 0), (c.chordKey, c.activeStringCount, (int)c.pitchClass));
        Assert.True(c.chordRank > 0);
        var am = Event(0, 1, 2, 2, 0, -1);   // x02210: the root is A
        am.UpdateChordRank(Standard, Standard);
        Assert.Equal(9, am.pitchClass);
        var single = Event(-1, -1, -1, -1, 3, -1);
        single.UpdateChordRank(Standard, Standard);
        Assert.Equal((0, 0), ((int)single.pitchClass, single.chordRank));   // C3 on the A string

        var moved = Event(0, 1, 0, 2, 3, 3);   // C with a G in the bass, not in the table
        moved.UpdateChordRank(Standard, Standard);
        Assert.True(moved.chordRank < 0);
    }

    [Fact]
    public void NotesAreNamedInEachConventionWithTheirOctave()
    {
        Assert.Equal("A", Tuner2.GetLocalizedNoteName(45));
        Assert.Equal("H", Tuner2.GetLocalizedNoteName(71, Tuner2.Convention.German));
        Assert.Equal("Si♭", Tuner2.GetLocalizedNoteName(70, Tuner2.Convention.NeoLatin, false));
        Assert.Equal((2, 4), (Tuner2.GetOctave(45), Tuner2.GetOctave(60)));
    }
}
