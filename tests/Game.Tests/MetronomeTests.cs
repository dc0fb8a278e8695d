/*
 * Opens the metronome from the Tools menu and checks its beat timing, its first-beat accent, the
 * tempo buttons, dial and tap input, and the saved time signature. The playing test swaps in
 * generated clicks of two loudnesses and has the engine write its audio mix to a temporary WAV
 * file. Clicks then finds each click's start and peak in that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetronomeTests
{
    static MainMetronome OpenMetronome()
    {
        Engine.Run("call Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)/Tools Pressed");
        Engine.Run("call ToolsMain PressedMetronome");
        EngineLoop.RunSeconds(0.5f);
        return Engine.Find<MainMetronome>();
    }

    static AudioClip Click(float amplitude)
    {
        // 6615 samples at 44100 Hz make a 0.15 s mono clip.
        var clip = AudioClip.Create("click", 6615, 1, 44100, false);
        var samples = new float[6615];
        // A 1 kHz sine; only the amplitude tells the accented click (0.8) from the others (0.4).
        for (int i = 0; i < samples.Length; i++) samples[i] = amplitude * Mathf.Sin(2 * Mathf.PI * 1000 * i / 44100f);
        clip.SetData(samples, 0);
        return clip;
    }

    /// <summary>Start times and peaks of the clicks in the rendered mix.</summary>
    static List<(double time, float peak)> Clicks(string wav)
    {
        var samples = WavFile.Read(wav, out int rate);
        var clicks = new List<(double, float)>();
        for (int i = 0; i < samples.Length; i++)
        {
            // Samples quieter than 0.05 count as silence between clicks.
            if (Math.Abs(samples[i]) < 0.05f) continue;
            float peak = 0f;
            // The peak is taken over the next 2205 samples, 50 ms at 44.1 kHz, or up to the end of
            // the file.
            int end = Math.Min(samples.Length, i + 2205);
            for (int j = i; j < end; j++) peak = Math.Max(peak, Math.Abs(samples[j]));
            clicks.Add(((double)i / rate, peak));
            // Jumping 0.3 s past the onset keeps one click's tail from being counted again, so
            // clicks closer together than that would merge.
            i += rate * 3 / 10;
        }
        return clicks;
    }

    [Fact]
    public void PlayingClicksOnTheBeatWithTheFirstBeatAccented()
    {
        Engine.StartGame();
        var metronome = OpenMetronome();
        metronome.audioSourceMetronome.clickAudio = Click(0.4f);
        metronome.audioSourceMetronome.firstBeatClick = Click(0.8f);
        string wav = Path.Combine(Path.GetTempPath(), "metronome_mix.wav");
        // Recording starts before PlaySound so the first click is captured; CloseMix ends the file
        // before it is read.
        AudioRenderer.WriteMixTo(wav);

        Engine.Run("call MainMetronome PlaySound");
        EngineLoop.RunSeconds(4.2f);
        Engine.Run("call MainMetronome StopSound");
        EngineLoop.RunSeconds(1f);
        AudioRenderer.CloseMix();

        var clicks = Clicks(wav);
        // At the starting 120 BPM a beat is 0.5 s, so 4.2 s of playing yields 8 or 9 clicks
        // depending on where the stop falls.
        Assert.InRange(clicks.Count, 8, 9);
        for (int i = 1; i < clicks.Count; i++) Assert.Equal(0.5, clicks[i].time - clicks[i - 1].time, 2);
        var accented = clicks.FindAll(c => c.peak > 0.6f);
        Assert.Equal(0.8f, accented[0].peak, 1);
        // Accents two seconds apart are four half-second beats, one bar of 4/4.
        Assert.Equal(2.0, accented[1].time - accented[0].time, 2);
        // Every click peak lies clearly above or below 0.6, so the two groups together cover all
        // clicks.
        Assert.Equal(clicks.Count - accented.Count, clicks.FindAll(c => c.peak < 0.6f).Count);
    }

    [Fact]
    public void TheTempoFollowsTheButtonsWithinItsRangeAndIsSaved()
    {
        Engine.StartGame();
        var metronome = OpenMetronome();

        Engine.Run("call MainMetronome IncreaseBPM");
        Assert.Equal("121", metronome.displayBpm.text);
        Assert.Equal(121, PlayerPrefs.GetInt("BPM"));
        // From 240, IncreaseBPM leaves the tempo at 240 on the display and in the audio source.
        metronome.SetBPM(240, 0);
        Engine.Run("call MainMetronome IncreaseBPM");
        Assert.Equal("240", metronome.displayBpm.text);
        Assert.Equal(240f, metronome.audioSourceMetronome.tempoBPM);
    }

    [Fact]
    public void TouchingTheDialSetsTheTempoByTheAngleAroundItsCentre()
    {
        Engine.StartGame();
        var metronome = OpenMetronome();
        const string centre = "Canvas/Fullscreen/MetronomeMain(Clone)/Dial/Center";

        // Counterclockwise from the right: 240 BPM just past the bottom gap, 30 just before it.
        foreach (var (degrees, bpm) in new[] { (30.5, 174), (150.5, 95), (-80.5, 240), (-100.5, 30), (-120.5, 36) })
        {
            double radians = degrees * System.Math.PI / 180;
            // The tap lands 200 units from the dial centre at the given angle; invariant
            // formatting keeps a dot as the decimal separator.
            Engine.Run(FormattableString.Invariant($"tap {centre} {200 * Math.Cos(radians)} {200 * Math.Sin(radians)}"));
            Assert.Equal(bpm.ToString(), metronome.displayBpm.text);
        }
        Engine.Run("swipe " + centre + " 200 0 0 200");   // dragged round to the top
        Assert.Equal("134", metronome.displayBpm.text);
    }

    [Fact]
    public void TappingSetsTheTempoFromTheTapIntervals()
    {
        Engine.StartGame();
        var metronome = OpenMetronome();

        for (int i = 0; i < 4; i++)
        {
            Engine.Run("call MainMetronome TapPressed");
            // Four taps about 0.6 s apart give 60 / 0.6 = 100 BPM.
            EngineLoop.RunSeconds(0.6f - Time.frameStep);
        }

        Assert.Equal("100", metronome.displayBpm.text);
        Assert.Equal(100f, metronome.audioSourceMetronome.tempoBPM);

        Engine.Restart();   // the tapped tempo is kept
        Assert.Equal("100", OpenMetronome().displayBpm.text);
    }

    [Fact]
    public void AChosenTimeSignatureIsSavedAndComesBackNextTime()
    {
        Engine.StartGame();
        var metronome = OpenMetronome();
        Engine.Run("call MainMetronome ChangeKey 10");
        Assert.Equal("12/8", metronome.metronomeKey.text);

        Engine.Restart();
        metronome = OpenMetronome();

        Assert.Equal("12/8", metronome.metronomeKey.text);
        Assert.Equal(12, metronome.audioSourceMetronome.timeSignatureNumerator);
        Assert.Equal(8, metronome.audioSourceMetronome.timeSignatureDenominator);
        Engine.Run("call MainMetronome PlaySound");
        EngineLoop.RunSeconds(8f);   // a light a beat, over more than a bar
        Assert.Equal(12, metronome.smallLights.Count(light => light.gameObject.activeSelf));
    }
}
