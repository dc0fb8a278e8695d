/*
 * Builds songs in memory from time signatures alone and checks how repeat signs and alternate
 * endings are rolled out into playing order and timed. Song gives each measure as many note-less
 * beats as its numerator, eighths under a denominator of 8 and quarters otherwise, at 120 BPM with
 * one empty track.
 */
using System.Collections.Generic;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;
using Xunit;

public class GuitarProTimeGridTests
{
    static GuitarProSong Song(params GuitarProMeasure[] measures)
    {
        var pairs = measures.Select(m => new MeasureTrack
        {
            Beats = Enumerable.Range(0, m.NumeratorSignature).Select(_ => new GuitarProBeat { Duration = m.DenominatorSignature == 8 ? Duration.Eighth : Duration.Quarter, Notes = new GuitarProNote2[0] }).ToList()
        }).ToArray();
        return new GuitarProSong
        {
            Header = new GuitarProSong.SongHeader { AdditionalInfo = new GuitarProSong.SongAdditionalInfo { Tempo = 120 } },
            Body = new GuitarProSong.SongBody { Tracks = new[] { new GuitarProTrack() }, Measures = measures, MeasureTrackPairs = pairs }
        };
    }

    static GuitarProMeasure Measure(byte numerator = 4, byte denominator = 4) { return new GuitarProMeasure { NumeratorSignature = numerator, DenominatorSignature = denominator }; }

    [Fact]
    public void RepeatsAndAlternateEndingsArePlayedInOrderAndTimed()
    {
        var open = Measure(); open.RepeatOpen = true;
        var firstEnding = Measure(); firstEnding.AlternateEndings = 1; firstEnding.RepeatClose = 1;
        var secondEnding = Measure(6, 8); secondEnding.AlternateEndings = 2;
        var grid = new GuitarProTimeGrid();

        grid.LoadSong(Song(Measure(), open, firstEnding, secondEnding));

        // Measure 2 is played only on the first pass: after the jump back to 1 it is skipped for
        // the second ending, 3.
        Assert.Equal(new[] { 0, 1, 2, 1, 3 }, grid.RolledOutMeasureIds);
        // 120 BPM: a 4/4 measure lasts 2 s; 6/8 is three quarter beats.
        Assert.Equal(new[] { 0f, 2f, 4f, 6f, 8f }, grid.MeasureStartTimes.Take(5).ToArray());
        // Played position 4 is the 6/8 measure starting at 8 s; three half-second beats later is
        // 9.5 s.
        Assert.Equal(9.5f, grid.AudioTimeAtMeasureBeat(4, 3f), 3);
    }

    [Fact]
    public void ARepeatWithoutAnOpenSignGoesBackToTheStart()
    {
        // RepeatClose 2 goes back twice, so with no open sign measures 0 and 1 play three times
        // before 2.
        var close = Measure(); close.RepeatClose = 2;

        Assert.Equal(new[] { 0, 1, 0, 1, 0, 1, 2 }, GuitarProHelpers.GetRolledOutMeasureIds(new[] { Measure(), close, Measure() }));
    }
}
