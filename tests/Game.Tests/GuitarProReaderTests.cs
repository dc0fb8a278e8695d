/*
 * Reads Guitar Pro 4 song files and checks the parsed header, tracks, measures, beats and note
 * effects. It also checks that cut or zeroed bytes are refused, that markers split a song into
 * sections, and how beats are timed through GuitarProTimeGrid. SongFile finds the songs folder by
 * climbing up from the test binaries' directory. Riff parses riff.gp4 afresh on each call, so a
 * test that edits the song leaves the others untouched. GuitarProReader.Read throws on bad data,
 * while SongDefinition.ParseGuitarProBytes returns null for it.
 */
using System.IO;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;
using Xunit;

public class GuitarProReaderTests
{
    /// <summary>A song file of the stand-in server.</summary>
    internal static string SongFile(string name)
    {
        // Climbs one parent at a time until a directory holds a "stubs" folder, so the tests run
        // from any build output depth below it; that folder must exist somewhere above.
        var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
        return Path.Combine(dir.FullName, "stubs", "GameServer", "songs", name);
    }

    [Fact]
    public void AGuitarPro4SongIsReadWithItsTracksMeasuresBeatsAndLyrics()
    {
        GuitarProSong song;
        using (var stream = File.OpenRead(SongFile("riff.gp4"))) song = GuitarProReader.Read(stream);

        Assert.Equal("Stand-in Riff", song.Header.Tablature.Title);
        Assert.Equal(100, song.Header.AdditionalInfo.Tempo);
        Assert.Equal(1, song.Header.Lyrics.TrackNumber);
        Assert.Equal("Hel-lo world, play a-long", song.Header.Lyrics.Lines[0]);
        var track = song.Body.Tracks.Single();
        // The tuning is listed highest string first as MIDI notes, E4 down to E2.
        Assert.Equal(new[] { 64, 59, 55, 50, 45, 40 }, track.StringTuning);
        Assert.Equal(25, song.Header.AdditionalInfo.MidiChannels[track.Channel].Instrument);
        Assert.All(song.Body.Measures, m => Assert.Equal((4, 4), (m.NumeratorSignature, m.DenominatorSignature)));
        // With a single track, pair i holds that track's beats in measure i.
        var first = song.Body.MeasureTrackPairs[0].Beats;
        Assert.Equal(new[] { 0, 3, 0, 2 }, first.Select(b => b.Notes.Single().FretNumber));
        Assert.Equal(new[] { 5, 5, 4, 4 }, first.Select(b => b.Notes.Single().StringIndex));
        var chord = song.Body.MeasureTrackPairs[3].Beats.Single();
        // The fourth measure is one whole-note beat holding five notes, which the backing-track
        // test below also times.
        Assert.Equal(Duration.Whole, chord.Duration);
        Assert.Equal(new[] { 0, 1, 0, 2, 3 }, chord.Notes.Select(n => n.FretNumber));
    }

    [Fact]
    public void RestsDottedNotesTupletsEffectsTiesMarkersAndEndingsAreRead()
    {
        var song = SongDefinition.ParseGuitarProBytes(File.ReadAllBytes(SongFile("effects.gp4")));
        var first = song.Body.MeasureTrackPairs[0].Beats;
        var second = song.Body.MeasureTrackPairs[1].Beats;

        Assert.True(first[0].RestBit);
        Assert.True(first[1].DottedNotes);
        Assert.True(first[2].Notes[0].Effects.HammerOnPullOff);
        var bend = first[3].Notes[0].Effects.Bend;
        Assert.Equal(100, bend.Value);
        Assert.Equal(new[] { 0, 30, 60 }, bend.Points.Select(p => p.Position));
        Assert.All(second.Take(3), b => Assert.Equal(3, b.NTuplet));
        Assert.True(second[3].Notes[0].IsTieNote);
        Assert.Equal(3, second[3].Notes[0].FretNumber);   // the tied note keeps the last fret
        Assert.Equal(Slide.ShiftSlide, second[4].Notes[0].Effects.Slide);
        Assert.Equal("Intro", song.Body.Measures[0].PresenceMarker.Name);
        // The repeat plays its first ending, then the second.
        Assert.Equal(new[] { 0, 1, 0, 2 }, GuitarProHelpers.GetRolledOutMeasureIds(song.Body.Measures));
        // 120 BPM until the last measure's tempo change to 60: it starts at 6 s and lasts 4 s.
        var grid = new GuitarProTimeGrid();
        grid.LoadSong(song);
        Assert.Equal(60, song.Body.MeasureTrackPairs[2].Beats[0].MixTableChange.Tempo.NewValue);
        // AudioTimeAtMeasureBeat counts played measures, so 3 is the fourth in the order 0, 1, 0,
        // 2, reached after three 2 s measures at 120 BPM; four beats at the new 60 BPM then add 4
        // s.
        Assert.Equal(new[] { 6f, 10f }, new[] { grid.AudioTimeAtMeasureBeat(3, 0f), grid.AudioTimeAtMeasureBeat(3, 4f) }, new Near());
    }

    [Fact]
    public void ACutFileIsRefused()
    {
        var bytes = File.ReadAllBytes(SongFile("riff.gp4"));

        // Half a file may fail in any way, hence ThrowsAny, while 64 zero bytes must raise
        // InvalidDataException specifically.
        Assert.ThrowsAny<System.Exception>(() => GuitarProReader.Read(new MemoryStream(bytes.Take(bytes.Length / 2).ToArray())));
        Assert.Throws<InvalidDataException>(() => GuitarProReader.Read(new MemoryStream(new byte[64])));
    }

    static GuitarProSong Riff()
    {
        return SongDefinition.ParseGuitarProBytes(File.ReadAllBytes(SongFile("riff.gp4")));
    }

    [Fact]
    public void MarkersSplitTheSongIntoPartsAndWithoutThemItIsOnePart()
    {
        var song = Riff();
        var whole = TimeSection.BuildSections(song).Single();
        Assert.Equal(("Full song", 0, 3), (whole.SectionId, whole.FirstMeasureIndex, whole.LastMeasureIndex));

        song.Body.Measures[1].PresenceMarker = new GuitarProMeasure.Marker { Name = "Verse" };
        song.Body.Measures[3].PresenceMarker = new GuitarProMeasure.Marker { Name = "End" };
        var parts = TimeSection.BuildSections(song);

        // Measure 0, before the first marker, falls in no section; each section runs to the
        // measure before the next marker, and the last one to the final measure.
        Assert.Equal(new[] { ("Verse", 1, 2), ("End", 3, 3) }, parts.Select(p => (p.SectionId, p.FirstMeasureIndex, p.LastMeasureIndex)));
    }

    [Fact]
    public void TheBackingTrackTimesEachBeatOfTheTrack()
    {
        var song = Riff();
        var grid = new GuitarProTimeGrid();
        grid.LoadSong(song);

        var notes = GuitarProTrackSynthesizer.GetAudioTimedNotesForTrack(song, grid, 0, 0, 3);

        // 100 BPM: a quarter note lasts 0.6 s; the last measure is one whole-note chord.
        Assert.Equal(13, notes.Count);
        // At 100 BPM a quarter lasts 60/100 = 0.6 s and a 4/4 measure 2.4 s, so note 1 spans 0.6
        // to 1.2 and the chord after three measures spans 7.2 to 9.6.
        Assert.Equal(new[] { 0.6f, 1.2f, 7.2f, 9.6f }, new[] { notes[1].startTime, notes[1].endTime, notes[12].startTime, notes[12].endTime }, new Near());
        // The chord is one timed entry carrying all five notes, not five entries.
        Assert.Equal(5, notes[12].beat.Notes.Length);
    }

    [Fact]
    public void BadBytesGiveNoSong()
    {
        Assert.Null(SongDefinition.ParseGuitarProBytes(new byte[64]));
    }

    class Near : System.Collections.Generic.IEqualityComparer<float>
    {
        /// <summary>
        /// Floats within 1e-4 count as equal; GetHashCode returns a constant so hashing never
        /// separates values that Equals would match.
        /// </summary>
        public bool Equals(float a, float b) { return System.Math.Abs(a - b) < 1e-4f; }
        public int GetHashCode(float value) { return 0; }
    }
}
