/*
 * Turns the exercise song's evaluation changes into scores. EvaluationChange classifies each
 * resolved event's timing and feeds it to scoreCalculator. When that event is the last of a loaded
 * part, it stores a SongPartRecord and restarts the calculator's counters, so each record covers
 * one part. When lives reach zero outside practice mode, it stores a partial record for the part
 * in play and opens the song end screen. Message-bus subscriptions made in Awake send exercise
 * definition changes and evaluation resets to Reset, which clears the calculator and the records.
 * The remaining public methods derive totals, stars, accuracy and timing fractions from
 * CurrentSongRecords and the loaded song's time sections.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScoringHandler : SingletonBehaviour<ScoringHandler>
{
	/// <summary>
	/// Holds the last event that was actually resolved, so a record can still be built for the part
	/// the player was in when lives run out.
	/// </summary>
	int lastEvaluatedEventId;

    /// <summary>
    /// Accumulates score, lives and timing counts across events; its counters restart after each
    /// saved part record, and Initialize in Reset restarts it fully.
    /// </summary>
    public ScoreCalculator scoreCalculator { get; private set; }
    /// <summary>
    /// Records saved since the last Reset; the summary methods below read this list, not the
    /// calculator.
    /// </summary>
    public List<SongPartRecord> CurrentSongRecords { get; private set; }
    /// <summary>
    /// This class only clears these two lists; GetFetchedTotalHighScore sums CurrentSongHighScore.
    /// </summary>
    public List<SongPartRecord> CurrentSongRecordsHistory { get; private set; }
    public List<int> CurrentSongHighScore { get; private set; }
    /// <summary>
    /// Set when lives hit zero outside practice mode and cleared only by Reset.
    /// </summary>
    public bool SongStoppedDueToUserFailing { get; private set; }

    /// <summary>
    /// Receives every record that CurrentSongRecords receives, but Reset does not clear it.
    /// </summary>
    private List<SongPartRecord> _newScoresToPost = new List<SongPartRecord>();

    public static event Callback OnScoringHandlerReset;
    public delegate void Callback();
    /// <summary>
    /// Raised with each resolved event id after it has been scored and stored in
    /// lastEvaluatedEventId.
    /// </summary>
    public static event CallbackWithParam<int> OnEventEvaluated;
    public delegate void CallbackWithParam<T>(T parameter);

	void Awake()
	{
		scoreCalculator = new ScoreCalculator();

		CurrentSongRecords = new List<SongPartRecord>();
        CurrentSongRecordsHistory = new List<SongPartRecord>();
        CurrentSongHighScore = new List<int>();

		MessageBus.Subscribe(MessageBus.MessageType.ExerciseDefinitionChanged, Reset);

		MessageBus.Subscribe(MessageBus.MessageType.ExerciseEvaluationReset, Reset);
		MessageBus.Subscribe(MessageBus.MessageType.ExerciseEventEvaluationsChanged, EvaluationChange);

        SongStoppedDueToUserFailing = false;

        RegisterSingleton();
	}

    void OnDestroy()
    {
        UnregisterSingleton();
        MessageBus.Unsubscribe(MessageBus.MessageType.ExerciseDefinitionChanged, Reset);
        MessageBus.Unsubscribe(MessageBus.MessageType.ExerciseEvaluationReset, Reset);
        MessageBus.Unsubscribe(MessageBus.MessageType.ExerciseEventEvaluationsChanged, EvaluationChange);
    }

	void EvaluationChange(Object objContainingMessage, string message)
	{
        // With no feedback to the user, nothing is scored, no record is made and the lives check
        // below is skipped.
        if (SingletonBehaviour<MainGameplayController>.Instance.NoFeedbackToUser)
        {
            return;
        }

		var exerciseSong = LanleTor.ExerciseAudioHost.GetExerciseSong();

		var iterationEList = exerciseSong.GetEvaluationChanges();
		int nEvaluations = iterationEList.Count;
		
        bool songPartCompleted = false;

		for (int i = 0; i < nEvaluations; i++)
		{
			int ievi = iterationEList[i];

			// Evaluation changes for events that are not resolved are skipped, so they neither
			// score nor move lastEvaluatedEventId.
			if (exerciseSong.IsResolved(ievi))
			{
				var wasIterationCorrect = exerciseSong.IsCorrect(ievi, true);
				// Events with zero or one note are passed to the calculator as perfect.
				var isPerfect = exerciseSong.GetNoteCount(ievi) <= 1;
                var timingPerNote = GetTimingForEventId(exerciseSong, ievi);
                // Sustain is always reported as false from here.
                bool wasEventSustained = false;

				scoreCalculator.EvaluateNote(wasIterationCorrect, timingPerNote, isPerfect, wasEventSustained);

                // "Skill test" part has a special format, the records are not saved yet.
                if (ShoulBeSavingRecords())
                {
                    // Non-null only when ievi is its loaded part's last event: for a part spanning
                    // events 10 to 19, only event 19 yields a record.
                    SongPartRecord record = CreateCurrentSongPartRecord(ievi);
                    if (record != null)
                    {
                        SaveNewRecord(record);
                        // Marks that a full-part record was saved in this batch, so the lives
                        // check below does not save a second one.
                        songPartCompleted = true;
                        scoreCalculator.ResetCounters();
                    }
                }

				lastEvaluatedEventId = ievi;

                if (OnEventEvaluated != null)
                {
                    OnEventEvaluated(ievi);
                }
			}
		}

        // Checked once per batch, even when no event in it resolved.
        if (!SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode && scoreCalculator.Lives == 0)
        {
            SongStoppedDueToUserFailing = true;
            // requireSongPartEnding is false, so this record is built mid-part with
            // PartFinishedSuccessfully false and therefore zero stars, unless lastEvaluatedEventId
            // is the part's last event.
            SongPartRecord record = CreateCurrentSongPartRecord(lastEvaluatedEventId, false);
            if (record != null && !songPartCompleted)
            {
                SaveNewRecord(record);
            }
            SingletonBehaviour<MainGameplayController>.Instance.OpenSongEndScreen();
        }
	}

    /// <summary>
    /// Builds a record from the current counters without saving it; null when no song is loaded or
    /// lastEvaluatedEventId lies in no loaded part.
    /// </summary>
    public SongPartRecord GetSongPartRecordForLastEvaluatedEvent()
    {
        return CreateCurrentSongPartRecord(lastEvaluatedEventId, false);
    }

    /// <summary>
    /// Returns a time-section index, not a position in LoadedPartIds: with LoadedPartIds {2, 3} and
    /// section 3 spanning events 40 to 59, event 45 gives 3. Returns -1 without song data or when
    /// no loaded part contains the event.
    /// </summary>
    int GetPartIndexForEvent(int eventIndex)
    {
        var partIndicesToScore = SingletonBehaviour<MainGameplayController>.Instance.LoadedPartIds;
        SongDefinition songData = SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData;
        if (songData == null)
        {
            return -1;
        }
        var songTimeSections = songData.TimeSections;
        
        for (int i = 0; i < partIndicesToScore.Length; i++)
        {
            int idx = partIndicesToScore[i];
            TimeSection t = songTimeSections[idx];
            if (t.FirstExerciseEventIndex <= eventIndex && eventIndex <= t.LastExerciseEventIndex)
            {
                return idx;
            }
        }

        return -1;
    }

    /// <summary>
    /// Records are kept only outside practice mode, skill tests and no-feedback play.
    /// </summary>
    bool ShoulBeSavingRecords()
    {
        var mainGameplay = SingletonBehaviour<MainGameplayController>.Instance;
        return !mainGameplay.InPracticeMode && !mainGameplay.InSkillTest && !mainGameplay.NoFeedbackToUser;
    }

    /// <summary>
    /// Score and timing counts are read from scoreCalculator at call time, and whether eventId ends
    /// its part becomes the record's PartFinishedSuccessfully.
    /// </summary>
    SongPartRecord CreateCurrentSongPartRecord(int eventId, bool requireSongPartEnding = true)
    {
        int partIndex = GetPartIndexForEvent(eventId);
        if (partIndex < 0)
        {
            return null;
        }

        var songTimeSections = SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData.TimeSections;
        var thisPart = songTimeSections[partIndex];
        bool isEndOfPart = thisPart.LastExerciseEventIndex == eventId;
        if (requireSongPartEnding && !isEndOfPart)
        {
            return null;
        }

        int nEvents = thisPart.ExerciseEventCount();

        string songId = SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData.SongId;
        SongPartRecord resultRecord = new SongPartRecord(songId, partIndex,scoreCalculator.GetAccumulatedScore(), nEvents, System.DateTime.UtcNow, isEndOfPart, scoreCalculator.GetTimingCounts());
        return resultRecord;
    }

    void SaveNewRecord(SongPartRecord record)
    {
        // Checks the mode again, so the lives-zero path in EvaluationChange, which does not check
        // it, saves nothing during a skill test or no-feedback play.
        if (!ShoulBeSavingRecords())
        {
            return;
        }
        if (record == null)
        {
            Debug.LogError("Trying to add null song part record");
        }
        CurrentSongRecords.Add(record);
        _newScoresToPost.Add(record);
    }

	/// <summary>
	/// Leaves lastEvaluatedEventId, _newScoresToPost and SkillTestHintsShownInSession as they are.
	/// </summary>
	void Reset(Object objContainingMessage, string message)
	{
        SongStoppedDueToUserFailing = false;

		scoreCalculator.Initialize();

		CurrentSongRecords.Clear();
        CurrentSongRecordsHistory.Clear();
        CurrentSongHighScore.Clear();

        if (OnScoringHandlerReset != null)
        {
            OnScoringHandlerReset();
        }
	}

    /// <summary>
    /// Perfect onsets count as PERFECT. Otherwise isWithinABit takes precedence over isFarOff, and
    /// the sign of timingOffset picks the side: positive is late, zero or negative is early. A
    /// missing event, or one neither within a bit nor far off, gives NONE.
    /// </summary>
    ScoreCalculator.TimingPerNote GetTimingForEventId(ExerciseSong exerciseSong, int iterationId)
    {
        bool isPerfect = false;
        bool isWithinABit = false;
        bool isFarOff = false;
        float timingOffset = 0.0f;
        bool eventExists = exerciseSong.EvaluateOnset(iterationId, out isPerfect, out isWithinABit, out isFarOff, out timingOffset);

        if (!eventExists)
        {
            return ScoreCalculator.TimingPerNote.NONE;
        }

        if (isPerfect)
        {
            return ScoreCalculator.TimingPerNote.PERFECT;
        }


        if (isWithinABit)
        {
            return timingOffset > 0.0f ? ScoreCalculator.TimingPerNote.A_BIT_LATE : ScoreCalculator.TimingPerNote.A_BIT_EARLY;
        }
        else if (isFarOff)
        {
            return timingOffset > 0.0f ? ScoreCalculator.TimingPerNote.LATE : ScoreCalculator.TimingPerNote.EARLY;
        }

        return ScoreCalculator.TimingPerNote.NONE;
    }

    /// <summary>
    /// Sum of CurrentSongHighScore; 0 when the list is empty.
    /// </summary>
    public int GetFetchedTotalHighScore()
    {
        int totalScore = 0;

        foreach (var score in CurrentSongHighScore)
        {
            totalScore += score;
        }

        return totalScore;
    }

    /// <summary>
    /// Sum of saved record scores, including a partial record saved when lives ran out.
    /// </summary>
    public int GetLatestTotalScore()
    {
        if (CurrentSongRecords.Count == 0)
        {
            return 0;
        }

        int totalScore = 0;
        for (int i=0 ; i < CurrentSongRecords.Count ; i++)
        {
            totalScore += CurrentSongRecords[i].Score;
        }

        return totalScore;
    }

    /// <summary>
    /// StarCount 4 is given only when every event of a finished part was played correctly.
    /// </summary>
    public int HowManyPerfectPartsInCurrentlyPlayedSong()
    {
        if (CurrentSongRecords.Count == 0)
        {
            return 0;
        }

        int perfectPartCount = 0;
        for (int i=0 ; i < CurrentSongRecords.Count ; i++)
        {
            if (CurrentSongRecords[i].StarCount == 4)
            {
                perfectPartCount++;
            }
        }

        return perfectPartCount;
    }

    /// <summary>
    /// Not changed by this class and not cleared by Reset.
    /// </summary>
    public int SkillTestHintsShownInSession { get; set; }

    /// <summary>
    /// True when at least one saved part has four stars and fewer than three hints were shown: with
    /// 2 hints shown it can return true, with 3 it cannot.
    /// </summary>
    public bool ShouldShowNextSkillTest()
    {
        int partsWithMaxScore = HowManyPerfectPartsInCurrentlyPlayedSong();

        return partsWithMaxScore > 0 && SkillTestHintsShownInSession < 3;
    }

    /// <summary>
    /// Counts successful records, not distinct parts, against the number of loaded parts; with no
    /// loaded parts it returns true.
    /// </summary>
    public bool WasSongFinishedSuccessfully()
    {
        int[] partsToScore = SingletonBehaviour<MainGameplayController>.Instance.LoadedPartIds;
        int numberOfPlayedParts = partsToScore.Length;

        int successfulCount = 0;
        for (int i=0 ; i < CurrentSongRecords.Count ; i++)
        {
            if (CurrentSongRecords[i].PartFinishedSuccessfully)
            {
                successfulCount ++;
            }
        }

        return successfulCount >= numberOfPlayedParts;
    }

    public int HowManyCorrectlyPlayedEventsOnFinishedSong()
    {
        int totalCorrect = 0;
        for (int i=0 ; i < CurrentSongRecords.Count ; i++)
        {
            totalCorrect += CurrentSongRecords[i].TotalCorrectlyPlayedEvents;
        }

        return totalCorrect;
    }

    public int HowManyEventsInTotalInSong()
    {
        // We cannot use the CurrentSongRecords list to count how many evens are in the song
        // because the record will only be created the player gets to the end of the part successfully.
        List<TimeSection> songParts = SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData.TimeSections;
        // Counts every time section of the song, including sections not listed in LoadedPartIds.
        int totalEvents = 0;
        for (int i=0 ; i < songParts.Count ; i++)
        {
            totalEvents += songParts[i].ExerciseEventCount();
        }

        return totalEvents;
    }

    /// <summary>
    /// Returns a fraction, not a percentage: 30 correct of 40 events gives 0.75.
    /// </summary>
    public float GetAccuracyPercentOnFinishedSong()
    {
        int correct = HowManyCorrectlyPlayedEventsOnFinishedSong();
        int total = HowManyEventsInTotalInSong();
        if (total == 0)
        {
            return 0.0f;
        }
        return (float)correct/(float)total;
    }

    /// <summary>
    /// Four stars only when every song event was played; otherwise accuracy bands apply, so 0.75
    /// gives 2 and anything under 0.5 gives 0, a band that part records lack.
    /// </summary>
    public int GetStarCountOnFinishedSong()
    {
        int totalCorrect = HowManyCorrectlyPlayedEventsOnFinishedSong();
        int totalEvents = HowManyEventsInTotalInSong();
        if (totalEvents != 0 && totalCorrect == totalEvents)
        {
            return 4;
        }

        float frac = GetAccuracyPercentOnFinishedSong();
        if (frac < 0.5f)
        {
            return 0;
        }
        else if (frac < 0.67f)
        {
            return 1;
        }
        else if (frac < 0.8f)
        {
            return 2;
        }
        return 3;
    }

    /// <summary>
    /// Sums the five timing buckets over all records and scales them to fractions of their total:
    /// counts {1, 1, 6, 1, 1} give {0.1, 0.1, 0.6, 0.1, 0.1}. With no hits all five stay 0.
    /// </summary>
    public float[] GetTimingAccuraciesOnFinishedSong()
    {
        const int numberOfEventTypes = 5;
        float[] total = new float[numberOfEventTypes];
        for (int i=0 ; i < CurrentSongRecords.Count ; i++)
        {
            for (int j=0; j < numberOfEventTypes; j++)
            {
                total[j] += CurrentSongRecords[i].CorrectlyPlayedEventsByTiming[j];
            }
        }
        
        float totalEvents = 0;
        for (int i=0 ; i < total.Length ; i++)
        {
            totalEvents += total[i];
        }

        if (totalEvents > 0)
        {
            float factor = 1.0f/totalEvents;
            for (int i=0 ; i < total.Length ; i++)
            {
                total[i] *= factor;
            }
        }

        return total;
    }

    /// <summary>
    /// Returns the count of successful records, used as a position in the played-part order rather
    /// than a time-section index: with three loaded parts and two successful records it returns 2,
    /// and with three it returns -1.
    /// </summary>
    public int GetPartIndexWhereThePlayerFailedOnFinishedSong()
    {
        int[] partsToScore = SingletonBehaviour<MainGameplayController>.Instance.LoadedPartIds;
        int numberOfPlayedParts = partsToScore.Length;

        int successfulCount = 0;
        for (int i=0 ; i < CurrentSongRecords.Count ; i++)
        {
            if (CurrentSongRecords[i].PartFinishedSuccessfully)
            {
                successfulCount ++;
            }
        }

        if (successfulCount == numberOfPlayedParts)
        {
            return -1;
        }

        return successfulCount;
    }
}
