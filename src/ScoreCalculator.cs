/*
 * Turns hit and miss results into a score, a lives meter and timing statistics. EvaluateNote is
 * the entry point: it scores a hit with the star multiplier taken from lives before the event,
 * then moves lives up or down and raises an event when the multiplier changes. Initialize chooses
 * the lives step from the type of the loaded song and resets counters and score. The constructor
 * calls Initialize, so construction reads the MainGameplayController singleton's loaded song.
 */
using System;
using System.Collections.Generic;

public class ScoreCalculator {
    // Calculator is agnostic for what mode we are using, so it is completely relative on the library selection

    public const int MaxLives = 10;

    /// <summary>
    /// NONE is -1, so the other five values map to indices 0 to 4 in GetTimingCounts.
    /// </summary>
    public enum TimingPerNote { NONE = -1, EARLY, A_BIT_EARLY, PERFECT, A_BIT_LATE, LATE }

    /// <summary>
    /// Per-timing counts, filled only for hits.
    /// </summary>
    Dictionary<TimingPerNote, int> _timings = new Dictionary<TimingPerNote, int>();

    // Event states

    public int LivesChangeOnEvaluation { get; private set; }
    public int Lives { get; private set; }

    public delegate void ScoreCalculatorCallback<T>(T parameter);

    /// <summary>
    /// Both totals receive the same points, but ResetScore clears only _score and ResetCounters
    /// clears only _rating.
    /// </summary>
    XorredInt _score;
    public event ScoreCalculatorCallback<int> OnScoreChanged;

    XorredInt _rating;
    public event ScoreCalculatorCallback<float> OnRatingChanged;

    public event ScoreCalculatorCallback<int> OnScoreMultiplierChanged;

    // Bunch "get data out" stats

    public int NotesHit { get; private set; }
    public int ChordsHit { get; private set; }
    public int EventCount { get; private set; }

    // Init and reset the score calculation

    public ScoreCalculator() {
        this.LivesChangeOnEvaluation = 1;
        Initialize();
    }

    // Called when pattern advances a "status display" step (either evaluate a note chord or a note)
    public void EvaluateNote(bool hit, TimingPerNote timing, bool isNote, bool bonus) {
        // The points use the multiplier from before this event's change to lives; for example, 8
        // lives give ceil(5*8/10) = 4 stars.
        int previousMultiplier = this.ConvertLivesToStars(Lives);

        // On hit, give score and count the stats

        if (hit) {
            // Stats

            if (isNote) {
                NotesHit++;
            } else {
                ChordsHit++;
            }

            // Score

            int score = 100;

            if (bonus) {
                score += (100 + 200);
            }

            switch (timing) {
                case TimingPerNote.A_BIT_EARLY:
                case TimingPerNote.A_BIT_LATE:
                    score += (50);
                    break;

                case TimingPerNote.PERFECT:
                    score += (50 + 50);
                    break;
            }

            // Only hits reach this point, so misses never show up in the timing counts.
            AddTiming(timing);

            // Example: a perfect bonus hit at 4 stars scores (100 + 300 + 100) * 4 = 2000, while
            // EARLY, LATE and NONE add nothing beyond the base 100.
            score *= previousMultiplier;

            _score.Value += score;
            _rating.Value += score;

            if (OnScoreChanged != null) {
                OnScoreChanged(_score.Value);
            }
        }

        // Track lives and if the power multiplier changes then

        if (hit) {
            Lives += LivesChangeOnEvaluation;
        } else {
            Lives -= LivesChangeOnEvaluation;
        }

        // Clamping keeps lives within 0 to 10, so stars stay within 0 to 5; at 0 lives a hit
        // scores 0 before lives rise.
        Lives = UnityEngine.Mathf.Clamp(Lives, 0, MaxLives);

        var multiplier = this.ConvertLivesToStars(Lives);

        if (multiplier != previousMultiplier) {
            if (OnScoreMultiplierChanged != null) {
                OnScoreMultiplierChanged(multiplier);
            }
        }

        // Post-check stuff

        EventCount++;
    }
    void AddTiming(TimingPerNote timing, int count = 1) {
        if (_timings.ContainsKey(timing)) {
            _timings[timing] = _timings[timing] + count;
        } else {
            _timings.Add(timing, count);
        }
    }
    public int[] GetTimingCounts() {
        // Five slots indexed by enum value, with EARLY at 0 and LATE at 4; a timing that was never
        // recorded stays 0, and NONE entries are skipped.
        var timers = new int[5];

        foreach (var kvp in _timings) {
            if (kvp.Key != TimingPerNote.NONE) {
                timers[(int)kvp.Key] = kvp.Value;
            }
        }

        return timers;
    }
    public int ConvertLivesToStars(int lives) {
        // Rounds up, so 1 life gives ceil(0.5) = 1 star and 3 lives give ceil(1.5) = 2 stars.
        return UnityEngine.Mathf.CeilToInt(5.0f * lives / MaxLives);
    }
    public int GetScore() {
        return _score.Value;
    }
    public int GetAccumulatedScore() {
        return _rating.Value;
    }
    public void Initialize() {
        // Check if we are playing a skill test !
        if (SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData != null &&
            SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData.Type == SongDefinition.SongType.GuitarTunaSkilltestSong) {
            // In skill-test songs each event moves lives by 2, so the meter fills and drains twice
            // as fast.
            LivesChangeOnEvaluation = (2);
        } else {
            LivesChangeOnEvaluation = (1);
        }

        this.ResetCounters();
        this.ResetScore();
    }
    public void ResetCounters() {
        _rating.Value = 0;
        NotesHit = (0);
        ChordsHit = (0);
        EventCount = (0);
        _timings.Clear();
    }
    public void ResetScore() {
        // Starts at 8 of 10 lives, which is 4 stars, and announces that multiplier and a zero
        // score to listeners.
        Lives = 8;

        int power = this.ConvertLivesToStars(Lives);

        if (OnScoreMultiplierChanged != null) {
            OnScoreMultiplierChanged(power);
        }

        _score.Value = 0;

        if (OnScoreChanged != null) {
            OnScoreChanged(_score.Value);
        }
    }
}
