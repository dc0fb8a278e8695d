using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AudioBufferTests
{
    [Fact]
    public void TheResamplerInterpolatesSeamlesslyWhenItsDestinationFillsMidSlice()
    {
        var ring = new RingBuffer(7);
        var resampler = new LinearResampler(ring);
        var input = new float[40];
        for (int i = 0; i < input.Length; i++) input[i] = i;
        var output = new List<float>();

        int consumed = 0;
        while (consumed < 30)
        {
            consumed += resampler.Process(new ArraySlice(input, consumed, input.Length - consumed), 0.3f);
            var read = ring.GetReadRegion(ring.ReadCapacity);
            for (int i = 0; i < read.Count; i++) output.Add(read.Data[read.Offset + i]);
            ring.CommitRead(read.Count);
        }

        // A ramp read at 0.3 samples a step is the ramp 0, 0.3, 0.6, ...
        for (int k = 0; k < output.Count; k++) Assert.Equal(0.3f * k, output[k], 3);
    }

    /// <summary>A 440 Hz sine at 48 kHz through the song's pitch shifter, block by block; gives the
    /// output's frequency (from its zero crossings) and its length over the input's.</summary>
    static (double frequency, double lengthRatio) Shift(double stretch, double resample)
    {
        const int rate = 48000, block = 1024, blocks = 200;
        var input = new StereoBuffer(32768);
        var output = new StereoBuffer(32768);
        var shifter = new Drasaren.DSPUtilities.PitchShifter(rate, 4, input, output);
        var samples = new List<float>();
        var chunk = new float[block];
        for (int b = 0; b < blocks; b++)
        {
            for (int i = 0; i < block; i++) chunk[i] = (float)System.Math.Sin(2 * System.Math.PI * 440 * (b * block + i) / rate);
            input.WriteMono(new ArrayReadBuffer(chunk, 0, block));
            shifter.ProcessAudio(stretch, resample);
            var read = new float[output.ReadCapacity];
            output.ReadMono(new ArrayWriteBuffer(read, 0, read.Length));
            samples.AddRange(read);
        }
        int crossings = 0, from = samples.Count / 4, to = samples.Count * 3 / 4;
        for (int i = from + 1; i < to; i++) if (samples[i - 1] < 0 && samples[i] >= 0) crossings++;
        return (crossings * (double)rate / (to - from), samples.Count / (double)(block * blocks));
    }

    [Fact]
    public void TheSongSlowsWithoutChangingPitchAndTransposesWithoutChangingLength()
    {
        var slow = Shift(2, 1);
        Assert.InRange(slow.frequency, 430, 450);
        Assert.InRange(slow.lengthRatio, 1.9, 2.1);

        var fifthUp = Shift(1, 1.5);
        Assert.InRange(fifthUp.frequency, 650, 670);
        Assert.InRange(fifthUp.lengthRatio, 0.95, 1.05);
    }
}

[Collection("Engine")]
public class SynthTests
{
    [Fact]
    public void AKeyPlaysAStringToneAtItsNoteThatTheGameOutputCaptureRecords()
    {
        foreach (var synthType in new[] { typeof(KarplusStrong), typeof(PluckedStringSynthesizer) })
        {
            Engine.StartGame();
            var synth = new GameObject("Synth");
            synth.AddComponent(synthType);
            synth.AddComponent<KeyboardController>();
            synth.AddComponent<AudioSource>().Play();
            EngineLoop.Step();

            Engine.Run("key Period");   // one octave up: N is A2
            Engine.Run("key N");
            EngineLoop.RunSeconds(0.15f);

            var recorder = Engine.Find<GameAudioRecorder>();
            var samples = new float[4096];
            recorder.ReadSamples(samples, samples.Length);
            // The strongest repetition period of the recorded output.
            int best = 0; double bestScore = 0;
            for (int lag = 100; lag < 1000; lag++)
            {
                double score = 0;
                for (int i = 0; i + lag < samples.Length; i++) score += samples[i] * samples[i + lag];
                if (score > bestScore) { bestScore = score; best = lag; }
            }
            Assert.InRange(recorder.outputSampleRate / (double)best, KeyboardController.Midi2Hz(45) * 0.97, KeyboardController.Midi2Hz(45) * 1.03);
        }
    }
}
