using System;
using Drasaren.WelEvaluator;
using Xunit;

/// <summary>The evaluator dates what it hears by the latency estimate, which is process-wide.</summary>
[Collection("Engine")]
public class EvaluatorTests
{
    static readonly sbyte[] Standard = { 64, 59, 55, 50, 45, 40 };
    const int Rate = 44100;

    public EvaluatorTests() { Engine.Reset(); }

    /// <summary>An evaluator as the exercise makes the session's first one, on open strings.</summary>
    static ExerciseEvaluator Listening()
    {
        var evaluator = new ExerciseEvaluator(Rate, 0.15f, 0f, 1f);
        evaluator.SetCurrentFrets(Standard);
        return evaluator;
    }

    static void AddNote(ExerciseEvaluator evaluator, float time, int stringIndex, int fret, Expression bend = null)
    {
        var frets = new sbyte[] { -1, -1, -1, -1, -1, -1 };
        var actions = new ActionType[6];
        var expressions = bend == null ? null : new Expression[6];
        frets[stringIndex] = (sbyte)fret;
        actions[stringIndex] = ActionType.pick;
        if (bend != null) expressions[stringIndex] = bend;
        evaluator.AddEvent(time, 1f, frets, actions, null, null, null, expressions);
    }

    /// <summary>A plucked tone from a start second, its pitch (MIDI) following a curve of the time
    /// since the pluck; silence before.</summary>
    static float[] Pluck(double seconds, double start, Func<double, double> midiAt)
    {
        var samples = new float[(int)(Rate * seconds)];
        double phase = 0;
        for (int i = (int)(start * Rate); i < samples.Length; i++)
        {
            double t = i / (double)Rate - start, v = 0;
            phase += 2 * Math.PI * 440 * Math.Pow(2, (midiAt(t) - 69) / 12) / Rate;
            for (int h = 1; h <= 5; h++) v += Math.Pow(0.7, h - 1) * Math.Sin(h * phase);
            samples[i] = (float)(0.15 * Math.Exp(-t * 1.5) * v);
        }
        return samples;
    }

    /// <summary>Hands the samples over in mic buffers of one hop, each stamped with the song time
    /// at its end, as the exercise does; a paused song (step mode) stamps them all at 1 s.</summary>
    static void Hear(ExerciseEvaluator evaluator, float[] samples, EvaluationMode mode = EvaluationMode.performingExercise, int[] awaited = null, Action afterEach = null, float[] playback = null)
    {
        var chunk = new float[1024];
        for (int n = 0; n + chunk.Length <= samples.Length; n += chunk.Length)
        {
            float time = mode == EvaluationMode.waitForNote ? 1f : (n + chunk.Length) / (float)Rate;
            if (playback != null)
            {
                Array.Copy(playback, n, chunk, 0, chunk.Length);
                evaluator.PushMicSamples(chunk, chunk.Length, Rate, time);
            }
            Array.Copy(samples, n, chunk, 0, chunk.Length);
            evaluator.ProcessMicInput(chunk, chunk.Length, time, mode, awaited, 1f);
            afterEach?.Invoke();
        }
    }

    // With the default round trip, a note heard at mic time t is dated about 0.22 s earlier.
    const double HeardLate = 0.22;

    [Fact]
    public void InStepModeTheAwaitedNoteIsCorrectOnceItIsPlayedAndNotBefore()
    {
        foreach (var (played, expected) in new[] { (45, true), (50, false), (-1, false) })
        {
            var evaluator = Listening();
            AddNote(evaluator, 0.5f, 4, 0);   // the open A string
            bool correct = false;
            var heard = played < 0 ? new float[Rate * 3] : Pluck(3, 1, t => played);
            // The exercise checks the event after each buffer: a score lasts until the next one.
            Hear(evaluator, heard, EvaluationMode.waitForNote, new[] { 0 }, () => correct |= evaluator.Events[0].bendScore >= ExerciseEvaluator.ScorePass);
            Assert.True(expected == correct, "played " + played);
        }
    }

    [Fact]
    public void ABendIsAcceptedWhenItReachesItsTargetAndOtherwiseRejectedWithTheReason()
    {
        foreach (var (rise, reason) in new[] { (2.0, ExpressionRejectReason.none), (1.0, ExpressionRejectReason.bendGoalNotReached), (0.0, ExpressionRejectReason.bendGoalNotReached) })
        {
            var evaluator = Listening();
            AddNote(evaluator, 1f, 2, 5, new Expression(ExpressionType.bend, 2f));   // C4 bent a whole tone
            // Plucked on time, the bend rising from 0.15 s to 0.4 s after the pluck.
            Hear(evaluator, Pluck(3.5, 1 + HeardLate, t => 60 + rise * Math.Clamp((t - 0.15) / 0.25, 0, 1)));
            var bend = evaluator.Events[0].expressions[2];
            Assert.True(bend.isComplete);
            Assert.Equal(reason, bend.rejectReason);
            Assert.Equal(reason == ExpressionRejectReason.none, evaluator.Events[0].bendScore >= ExerciseEvaluator.ScorePass);
        }
    }

    [Fact]
    public void ANoteCountsOnlyWhenPlayedWithinItsOnsetWindow()
    {
        foreach (var (offset, expected) in new[] { (-0.3, false), (0.0, true), (0.3, false) })
        {
            var evaluator = Listening();
            AddNote(evaluator, 1f, 4, 0);
            Hear(evaluator, Pluck(3, 1 + HeardLate + offset, t => 45));
            Assert.True(evaluator.Events[0].isResolved);
            Assert.True(expected == evaluator.Events[0].bendScore >= ExerciseEvaluator.ScorePass, "offset " + offset);
        }
    }

    [Fact]
    public void AMutedStrumCountsOnlyWhenNoNoteRingsOverIt()
    {
        foreach (var (strum, muted, expected) in new[] { (true, true, true), (true, false, false), (false, true, false) })
        {
            var evaluator = Listening();
            evaluator.AddEvent(1f, 0.6f, new sbyte[] { -1, -1, -1, -1, -1, -1 }, new ActionType[6]);   // an x strum
            var heard = Pluck(2.5, 0.2, t => 45);
            if (muted) Array.Clear(heard, (int)(0.9 * Rate), heard.Length - (int)(0.9 * Rate));
            var noise = new Random(2);
            double start = 1 + HeardLate;
            for (int i = (int)(start * Rate); strum && i < (int)((start + 0.05) * Rate); i++)
                heard[i] += (float)((noise.NextDouble() - 0.5) * 0.8 * Math.Exp(-(i / (double)Rate - start) * 60));
            Hear(evaluator, heard);
            Assert.Equal(ExerciseEventType.percussive, evaluator.Events[0].eventType);
            Assert.True(expected == evaluator.Events[0].bendScore >= ExerciseEvaluator.ScorePass, (strum, muted).ToString());
        }
    }

    [Fact]
    public void AChordStrummedApartAndSoftCountsButAnotherChordOrNoStrumDoesNot()
    {
        foreach (var (shift, strummed, expected) in new[] { (0, true, true), (-1, true, false), (0, false, false) })
        {
            var evaluator = Listening();
            var strings = new[] { ActionType.strumDown, ActionType.strumDown, ActionType.strumDown, ActionType.strumDown, ActionType.strumDown, ActionType.none };
            evaluator.AddEvent(1f, 1f, new sbyte[] { 0, 1, 0, 2, 3, -1 }, strings);   // C major, x32010
            // After a note, as in a song (a strum is weighed by the level heard before it), its
            // strings 15 ms apart from the lowest, at a third of the note's level each.
            var heard = Pluck(3, 0.4, t => 47);
            int[] chord = { 48, 52, 55, 60, 64 };
            for (int j = 0; strummed && j < chord.Length; j++)
            {
                var pluck = Pluck(3, 1 + HeardLate + 0.015 * j, t => chord[j] + shift);
                for (int i = 0; i < heard.Length; i++) heard[i] += 0.3f * pluck[i];
            }
            Hear(evaluator, heard);
            Assert.True(evaluator.Events[0].isResolved);
            Assert.True(expected == evaluator.Events[0].bendScore >= ExerciseEvaluator.ScorePass, (shift, strummed).ToString());
        }
    }

    [Fact]
    public void ADelayedCopyOfThePlaybackInTheMicGivesTheRoundTripLatency()
    {
        // Noise whose loudness changes every 5000 samples, heard by the mic 0.3 s after it is played.
        var noise = new Random(1);
        int delay = (int)(0.3 * Rate), length = Rate * 10;
        var played = new float[length + delay];
        for (int i = 0; i < played.Length; i++)
            played[i] = (float)((noise.NextDouble() - 0.5) * 0.4 * ((i / 5000 * 7919 % 3) == 0 ? 1 : 0.05));
        var playback = new float[length];
        var heard = new float[length];
        Array.Copy(played, delay, playback, 0, length);
        Array.Copy(played, heard, length);
        Assert.Equal(0.15f, LatencyEstimator.RoundTripLatencySeconds, 3);   // the default before

        // The delay counts once it has held for 4 s, and then the playback is known to be heard.
        Hear(Listening(), heard, playback: playback);
        Assert.Equal(0.3f, LatencyEstimator.RoundTripLatencySeconds, 2);
    }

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
