/*
 * Tests of the audio buffers and the sound the running game makes. AudioBufferTests drives the
 * buffers directly: the resampler writing into a small ring, a mixdown summing two writers, a
 * shared buffer whose reader rewinds, and the pitch shifter fed a sine block by block.
 * AudioPlaybackTests runs whole frames through the engine to check the song transport, the
 * keyboard synths, the sample player and the mic recorder. Shift measures an output's pitch by
 * counting zero crossings, and Period measures it by autocorrelation.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AudioBufferTests
{
    [Fact]
    public void TheResamplerInterpolatesSeamlesslyWhenItsDestinationFillsMidSlice()
    {
        // At 0.3 input samples a step, 30 input samples yield about 100 outputs, so a ring this
        // small fills mid-slice many times, and each Process call must resume the interpolation
        // where the last one stopped.
        var ring = new RingBuffer(7);
        var resampler = new LinearResampler(ring);
        var input = new float[40];
        for (int i = 0; i < input.Length; i++) input[i] = i;
        var output = new List<float>();

        int consumed = 0;
        while (consumed < 30)
        {
            // The return value is the number of input samples consumed, so the next slice starts
            // just past them.
            consumed += resampler.Process(new ArraySlice(input, consumed, input.Length - consumed), 0.3f);
            // Draining all that is readable on each pass gives the next Process call the whole
            // ring to write into.
            var read = ring.GetReadRegion(ring.ReadCapacity);
            for (int i = 0; i < read.Count; i++) output.Add(read.Data[read.Offset + i]);
            ring.CommitRead(read.Count);
        }

        // A ramp read at 0.3 samples a step is the ramp 0, 0.3, 0.6, ...
        for (int k = 0; k < output.Count; k++) Assert.Equal(0.3f * k, output[k], 3);
    }

    [Fact]
    public void AMixdownSumsItsWritersUpToTheSlowestAndARewoundReaderKeepsItsSamples()
    {
        // The two writers have no common clock; the readable part is only what both have written.
        var mixdown = new AsyncMixdownBuffer(8);
        var bands = new[] { mixdown.GetWriter(), mixdown.GetWriter() };
        bands[0].ProcessArray(new[] { 1f, 2f, 3f });
        bands[1].ProcessArray(new[] { 10f, 20f });
        // Band 0 has written 3 samples and band 1 has written 2, so the slowest writer allows 2.
        Assert.Equal(2, mixdown.ReadCapacity);
        var mixed = mixdown.GetReadRegion(2);
        // Each mixed sample is the sum of the two bands: 1+10 and 2+20.
        Assert.Equal(new[] { 11f, 22f }, new[] { mixed.Data[mixed.Offset], mixed.Data[mixed.Offset + 1] });
        mixdown.CommitRead(2);
        // Band 1 catches up to 3 samples, so exactly one more mixed sample, 3+30, becomes
        // readable.
        bands[1].ProcessArray(new[] { 30f });
        // Index 2 is read from the backing array directly, since the first two slots were
        // committed.
        Assert.Equal(33f, mixdown.GetReadRegion(1).Data[2]);

        // A reader that steps back to read a frame again holds its samples against the writer.
        var shared = new SharedReaderBuffer(8);
        // The writer fills all 8 slots. Once the reader commits 4, those 4 are free to write
        // again.
        var reader = shared.GetReader();
        var write = shared.GetWriteRegion(8);
        shared.CommitWrite(write.Count);
        reader.CommitRead(4);
        Assert.Equal(4, shared.WriteCapacity);
        // Rewinding claims the 4 slots back for the reader, so the writer has no room.
        reader.RewindRead(4);
        Assert.Equal(0, shared.WriteCapacity);
    }

    /// <summary>A 440 Hz sine at 48 kHz through the song's pitch shifter, block by block; gives the
    /// output's frequency (from its zero crossings) and its length over the input's.</summary>
    static (double frequency, double lengthRatio) Shift(double stretch, double resample)
    {
        // 200 blocks of 1024 is 204800 input samples, about 4.3 s at 48 kHz.
        const int rate = 48000, block = 1024, blocks = 200;
        var input = new StereoBuffer(32768);
        var output = new StereoBuffer(32768);
        var shifter = new Drasaren.DSPUtilities.PitchShifter(rate, 4, input, output);
        var samples = new List<float>();
        var chunk = new float[block];
        for (int b = 0; b < blocks; b++)
        {
            // The phase runs from the absolute sample index, so the sine is continuous across
            // blocks.
            for (int i = 0; i < block; i++) chunk[i] = (float)System.Math.Sin(2 * System.Math.PI * 440 * (b * block + i) / rate);
            input.WriteMono(new ArrayReadBuffer(chunk, 0, block));
            shifter.ProcessAudio(stretch, resample);
            // All of the output that is ready is taken each block, so the total count measures how
            // much the shifter stretched the signal.
            var read = new float[output.ReadCapacity];
            output.ReadMono(new ArrayWriteBuffer(read, 0, read.Length));
            samples.AddRange(read);
        }
        // Only the middle half is counted, which keeps the shifter's start-up and tail out of the
        // measurement.
        int crossings = 0, from = samples.Count / 4, to = samples.Count * 3 / 4;
        for (int i = from + 1; i < to; i++) if (samples[i - 1] < 0 && samples[i] >= 0) crossings++;
        // Upward crossings per second is the frequency; for example, 440 crossings over 48000
        // samples gives 440 Hz.
        return (crossings * (double)rate / (to - from), samples.Count / (double)(block * blocks));
    }

    [Fact]
    public void TheSongSlowsWithoutChangingPitchAndTransposesWithoutChangingLength()
    {
        // Stretching by 2 with no resampling should double the length and keep 440 Hz.
        var slow = Shift(2, 1);
        Assert.InRange(slow.frequency, 430, 450);
        Assert.InRange(slow.lengthRatio, 1.9, 2.1);

        // Resampling by 1.5 should raise the tone to 660 Hz, a fifth up, and keep the length.
        var fifthUp = Shift(1, 1.5);
        Assert.InRange(fifthUp.frequency, 650, 670);
        Assert.InRange(fifthUp.lengthRatio, 0.95, 1.05);
    }
}

/// <summary>Sound through the running game: the song transport, the test synths, the mic recorder.</summary>
[Collection("Engine")]
public class AudioPlaybackTests
{
    [Fact]
    public void TheSongTransportReportsThePositionAsItPlaysPausesSeeksAndChangesSpeed()
    {
        Engine.StartGame();
        // In real time the transport runs on the wall clock, so a stopwatch can check it.
        EngineSettings.RealTime = true;
        var track = LanleTor.ExerciseAudioHost.GetExerciseAudioTrack();
        track.SetPlaybackSpeed(1f);   // as the gameplay starts it
        track.SetClip(AudioClip.Create("song", 44100 * 10, 1, 44100, false));
        Assert.Equal(10f, track.GetLength(), 3);

        // The position is what is heard: the pitch filter's delay behind the clip.
        track.Play();
        // The first second lets the position settle past the filter's delay before any differences
        // are measured.
        EngineLoop.RunSeconds(1f);
        float heard = track.GetPlaybackPositionSeconds();
        var wall = System.Diagnostics.Stopwatch.StartNew();   // the transport follows the wall clock
        EngineLoop.RunSeconds(1f);
        // Over the second second, the position must advance by the wall time within 50 ms.
        Assert.InRange(track.GetPlaybackPositionSeconds() - heard, wall.Elapsed.TotalSeconds - 0.05, wall.Elapsed.TotalSeconds + 0.05);
        track.PausePlayback();
        float paused = track.GetPlaybackPositionSeconds();
        EngineLoop.RunSeconds(0.5f);
        Assert.InRange(track.GetPlaybackPositionSeconds(), paused - 0.05f, paused + 0.05f);

        // The test seeks to 5 s and halves the speed. After 1 s of play the heard position should
        // be near 5.5 less the filter delay, which is why the range is 4.5 to 5.5.
        track.SeekToSeconds(5f);
        track.SetPlaybackSpeed(0.5f);
        track.Play();
        EngineLoop.RunSeconds(1f);
        heard = track.GetPlaybackPositionSeconds();
        wall.Restart();
        EngineLoop.RunSeconds(1f);
        Assert.InRange(track.GetPlaybackPositionSeconds() - heard, wall.Elapsed.TotalSeconds / 2 - 0.05, wall.Elapsed.TotalSeconds / 2 + 0.05);   // at half speed
        Assert.InRange(heard, 4.5f, 5.5f);
        track.StopPlayback();
        Assert.Equal(ExerciseAudioTrack.PlaybackStatus.Stopped, track.GetPlaybackStatus());
    }

    [Fact]
    public void AKeyPlayedIntoTheKeyboardSynthsSceneSoundsAtItsNote()
    {
        foreach (var synth in new[] { "KarplusStrong", "PluckedStringSynthesizer" })
        {
            Engine.Reset();
            var mix = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "keyboard_" + synth + ".wav");
            AudioRenderer.WriteMixTo(mix);
            Player.Session.Start(synth);   // the Player's --synth start

            // The octave key shifts the keyboard up, so N plays MIDI 45 at 110 Hz.
            Engine.Run("key Period");   // one octave up: N is A2
            Engine.Run("key N");
            EngineLoop.RunSeconds(0.3f);
            AudioRenderer.CloseMix();

            var samples = WavFile.Read(mix, out int rate);
            // The onset is the first sample louder than 0.01. The period is measured 1000 samples
            // later, after the attack.
            int note = System.Array.FindIndex(samples, s => System.Math.Abs(s) > 0.01f);
            // At 44100 Hz, 110 Hz is a period near 401 samples; 3% either way is accepted.
            Assert.InRange(rate / (double)Period(samples, note + 1000), KeyboardController.Midi2Hz(45) * 0.97, KeyboardController.Midi2Hz(45) * 1.03);
        }
    }

    [Fact]
    public void AMidiNotePlaysTheNearestSampleAtItsPitchOnAFreeVoice()
    {
        Engine.StartGame();
        var samples = new GameObject("Samples").AddComponent<InstrumentSampleCollection>();
        // Two 2 s samples, one at E2 (MIDI 40) and one at E3 (MIDI 52).
        samples.soundSamples = new[] { 40, 52 }.Select(note => new InstrumentSoundSample { audioClips = new[] { AudioClip.Create("E" + note, 88200, 1, 44100, false) }, midiNote = note, volume = 1f }).ToArray();
        var player = new GameObject("Track").AddComponent<AudioSampleMidiPlayer>();
        player.InstrumentSamples = samples;
        // A polyphony of two gives each of the two notes its own source.
        player.SetMaxPolyphony(2);

        // MIDI 45 is 5 semitones over 40 and 7 under 52, so E2 is chosen. MIDI 50 is 2 under 52,
        // so E3 is chosen.
        var low = player.GetAudioSourceById(player.PlayMidiNote(45, 0f, 1f, 1f));
        var high = player.GetAudioSourceById(player.PlayMidiNote(50, 0f, 1f, 1f));
        EngineLoop.Step();

        Assert.NotSame(low, high);
        Assert.True(low.isPlaying && high.isPlaying);
        Assert.Same(samples.soundSamples[0].audioClips[0], low.clip);   // A2, five semitones over E2
        Assert.Equal(Mathf.Pow(2f, 5 / 12f), low.pitch, 4);
        Assert.Same(samples.soundSamples[1].audioClips[0], high.clip);   // D3, two under E3
        Assert.Equal(Mathf.Pow(2f, -2 / 12f), high.pitch, 4);
    }

    /// <summary>The strongest repetition period, in samples, of 4096 samples from a start.</summary>
    static int Period(float[] samples, int start)
    {
        // Autocorrelation over lags 100 to 999: the lag whose product sum is largest wins. If no
        // score is positive, the result stays 0.
        int best = 0; double bestScore = 0;
        for (int lag = 100; lag < 1000; lag++)
        {
            double score = 0;
            // The window is 4096 samples from start, and each lag uses only the pairs that fit
            // inside it.
            for (int i = start; i + lag < start + 4096; i++) score += samples[i] * samples[i + lag];
            if (score > bestScore) { bestScore = score; best = lag; }
        }
        return best;
    }

    [Fact]
    public void TheMicRecorderKeepsFourSecondsOfTheMicThenStopsAndPlaysThemBack()
    {
        Engine.StartGame(Engine.Tone(45));
        var feeder = LanleTor.ExerciseAudioHost.GetMicSignalFeeder();
        var recorder = new GameObject("Recorder").AddComponent<Drasaren.Microphone.MicSignalRecorder>();
        recorder.MicSignalFeederReference = feeder;
        EngineLoop.Step();

        recorder.StartCapture();
        // At 3.9 s the recorder is still capturing, and by 4.2 s it has stopped by itself.
        EngineLoop.RunSeconds(3.9f);
        Assert.True(recorder.IsCapturing());
        EngineLoop.RunSeconds(0.3f);
        Assert.False(recorder.IsCapturing());

        var clip = recorder.GetComponent<AudioSource>().clip;
        // The clip holds exactly four seconds at the feeder's rate.
        Assert.Equal(4 * feeder.GetSamplingRate(), clip.samples);
        var recorded = new float[clip.samples];
        clip.GetData(recorded, 0);
        // A period measured mid-clip should give about 110 Hz, the tone of MIDI 45.
        Assert.InRange(feeder.GetSamplingRate() / (double)Period(recorded, clip.samples / 2), 108, 112);   // the A string
        recorder.PlayRecording();
        EngineLoop.Step();
        Assert.True(recorder.IsPlaying());
    }
}
