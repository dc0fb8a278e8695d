/*
 * Tests that ChordTools finds C major shapes on a guitar fretboard, with the open shape first, and
 * names played notes as a chord whatever their octave or order.
 */
using System.Linq;
using Xunit;

public class ChordToolsTests
{
    [Fact]
    public void CMajorVoicingsOnAGuitarStartWithTheOpenShape()
    {
        var voicings = ChordTools.FindFretboardVoicings(ChordTools.BuildFretboardChords(), ChordTools.ChordType.Major, ChordTools.ParseRootPitchClass("C"));

        Assert.NotEmpty(voicings);
        Assert.All(voicings, v => Assert.Equal(0, v.RootPitchClass));
        // Frets run from the highest string down to the lowest. The -1 mutes the low E, which
        // gives x32010.
        Assert.Equal(new[] { 0, 1, 0, 2, 3, -1 }, voicings[0].Frets);
        // The G shape is not transposable, so it never appears as a C.
        Assert.DoesNotContain(voicings, v => v.Frets.SequenceEqual(new[] { 8, 5, 5, 5, 7, 8 }));
    }

    [Fact]
    public void PlayedNotesAreNamedWhateverTheirOctaveAndOrder()
    {
        var prototypes = ChordTools.BuildChordPrototypes();

        // E4, G3, C3 and C4 reduce to the pitch classes C, E and G, so the chord is C major with
        // root 0.
        var chord = ChordTools.IdentifyChord(new[] { 64, 55, 48, 60 }, prototypes);

        Assert.Equal(ChordTools.ChordType.Major, chord.Type);
        Assert.Equal(0, chord.RootPitchClass);
        // The notes A, C and E make A minor.
        Assert.Equal(ChordTools.ChordType.Minor, ChordTools.IdentifyChord(new[] { 57, 60, 64 }, prototypes).Type);
    }
}
