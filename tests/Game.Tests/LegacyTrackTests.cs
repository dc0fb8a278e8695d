using Xunit;

public class LegacyTrackTests
{
    static ChordEvent Chord(int time, params sbyte[] frets)
    {
        var chord = new ChordEvent { time = time, duration = 768, frets = frets };
        for (int s = 0; s < 6; s++) if (frets[s] != -1) chord.actions[s] = Drasaren.WelEvaluator.ActionType.pick;
        return chord;
    }

    static Track Load(string text)
    {
        var document = new IniFile();
        document.Parse(text);
        var track = new Track();
        Assert.True(track.LoadFromDocument(document));
        return track;
    }

    [Fact]
    public void ATrackSavedAsIniLoadsBackTheSameAndExportsToLilyPond()
    {
        var track = new Track { Name = "Two chords", TotalDuration = 1536 };
        track.AddEvent(new BeatChangeEvent(0, 4, 4));
        track.AddEvent(Chord(0, 0, 1, 0, 2, 3, -1));     // C major, highest string first
        track.AddEvent(Chord(768, 3, 0, 0, 0, 2, 3));    // G major

        // Loading adds the tempo at the start and the end marker; from then on it is stable.
        var loaded = Load(track.ToDocument().ToText());
        var text = loaded.ToDocument().ToText();
        Assert.Equal(text, Load(text).ToDocument().ToText());
        Assert.Contains("LH=3,0,0,0,2,3", text);
        // Written as guitar music is, an octave above its sound: one whole-note chord a bar.
        var lily = LilyPondExporter.ExportLilyPond(loaded);
        Assert.Contains("\\time 4/4\n\n<e'' c'' g' e' c'>1 \n<g'' b' g' d' b g>1", lily);
    }
}
