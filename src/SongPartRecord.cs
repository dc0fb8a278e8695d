/*
 * Holds the outcome of one song part. The seven-argument constructor builds a fresh record from
 * per-timing hit counts and derives the correct-event total and a 0 to 4 star count from them. The
 * four-argument constructor builds an archived record with a given star count, no timing counts
 * and a TotalCorrectlyPlayedEvents of -1. ToDictionary flattens a record for serialization.
 */
using System.Collections.Generic;

public class SongPartRecord
{
    public SongPartRecord(string sId, int songPartIndex, int score, int eventsInPart, System.DateTime timeStamp, bool partFinished, int[] hitsByTiming)
    {
        SetMembers(sId, songPartIndex, score, eventsInPart, timeStamp, partFinished, hitsByTiming);
    }

    /// <summary>
    /// An archived part counts as finished when it has any stars; EventsInPart stays 0 and
    /// TimeStamp keeps its default.
    /// </summary>
    public SongPartRecord(string sId, int songPartIndex, int score, int starCount)
    {
        SongId = sId;
        SongPartIndex = songPartIndex;
        Score = score;
        PartFinishedSuccessfully = starCount > 0;
        StarCount = starCount;
        ArchivedRecord = true;
        TotalCorrectlyPlayedEvents = -1;
    }

    public string SongId { get; private set; }
    public int SongPartIndex { get; private set; }
    public int Score { get; private set; }
    public int EventsInPart { get; private set; }
    /// <summary>
    /// Five counts in the order early, a bit early, perfect, a bit late, late, as ToString labels
    /// them; null for archived records.
    /// </summary>
    public int[] CorrectlyPlayedEventsByTiming { get; private set; }
    public bool PartFinishedSuccessfully { get; private set; }
    public System.DateTime TimeStamp { get; private set; }
    public int TotalCorrectlyPlayedEvents { get; private set; }
    public int StarCount { get; private set; }
    public bool ArchivedRecord { get; private set; }

    void SetMembers(string sId, int songPartIndex, int score, int eventsInPart, System.DateTime timeStamp, bool partFinished, int[] hitsByTiming)
    {
        ArchivedRecord = false;
        SongId = sId;
        SongPartIndex = songPartIndex;
        Score = score;
        EventsInPart = eventsInPart;
        PartFinishedSuccessfully = partFinished;
        TimeStamp = timeStamp;
        CorrectlyPlayedEventsByTiming = hitsByTiming;
        // The total must be set before CalculateStarCount, which reads it.
        TotalCorrectlyPlayedEvents = GetTotalCorrectlyPlayedEvents();
        StarCount = CalculateStarCount();
    }

    int GetTotalCorrectlyPlayedEvents()
    {
        int total = 0;
        for (int i=0 ; i < CorrectlyPlayedEventsByTiming.Length ; i++)
        {
            total += CorrectlyPlayedEventsByTiming[i];
        }

        return total;
    }

    /// <summary>
    /// Worked cases: unfinished, or no correct events in a non-empty part, gives 0; finished with 0
    /// events gives 1; 10 of 10 gives 4; 7 of 10 is 0.7, giving 2; 5 of 10 still gives 1.
    /// </summary>
    int CalculateStarCount()
    {
        if (!PartFinishedSuccessfully || (TotalCorrectlyPlayedEvents == 0 && EventsInPart != 0))
        {
            return 0;
        }

        if (EventsInPart == 0)
        {
            return 1;
        }

        if (EventsInPart == TotalCorrectlyPlayedEvents)
        {
            return 4;
        }

        float frac = (float)TotalCorrectlyPlayedEvents / (float)EventsInPart;
        if (frac < 0.67f)
        {
            return 1;
        }
        else if (frac < 0.8f)
        {
            return 2;
        }

        return 3;
    }

    public System.Collections.IDictionary ToDictionary()
    {
        var result = new Dictionary<string, object>();
        result["songId"] = SongId;
        result["songPartId"] = SongPartIndex;
        result["score"] = Score;
        result["nbEvents"] = EventsInPart;
        // Whole seconds since the Unix epoch, truncated to int; the subtraction treats TimeStamp
        // as UTC, which DateTime.UtcNow values satisfy.
        result["time"] = (int)(TimeStamp - new System.DateTime(1970,1,1,0,0,0,System.DateTimeKind.Utc)).TotalSeconds;
        result["finished"] = PartFinishedSuccessfully;
        result["timing"] = CorrectlyPlayedEventsByTiming;
        return result;
    }

    public override string ToString()
    {
        // Archived records have no timing array, so five zeros are shown instead.
        int[] timing = CorrectlyPlayedEventsByTiming ?? new int[5];
        return string.Format("SongId = {0}, SongPartIndex = {1}, Score = {2}, EventsInPart = {3}, "
            +"StarCount = {4}, TotalCorrectlyPlayedEvents = {5}, early = {6}, a bit early = {7}, perfect = {8}, "
            +"a bit late = {9}, late = {10}"
            , SongId, SongPartIndex, Score, EventsInPart, StarCount, TotalCorrectlyPlayedEvents, 
            timing[0], timing[1], 
            timing[2], timing[3], 
            timing[4]
            );
    }
}
