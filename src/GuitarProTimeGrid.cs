/*
 * Maps positions in a Guitar Pro song, given as a rolled-out measure index plus a beat, to audio
 * seconds and back. LoadSong walks each rolled-out measure and gathers the tempo changes of all
 * tracks in it. It appends sync points at time-signature and tempo changes, so SyncPoints ends up
 * ordered by both audio time and measure position. ComputeBeatsPerSecond then derives each point's
 * rate from its successor, and ComputeMeasureStartTimes caches the start of each measure. Lookups
 * binary-search SyncPoints through one shared probe object, so LoadSong must run first and calls
 * must not overlap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuitarProTimeGrid 
{
	/// <summary>
	/// Sorted by audio time and by measure position at once; every lookup binary-searches it, so
	/// points may only be appended in that order.
	/// </summary>
	public List<GuitarProTimeSyncPoint> SyncPoints = new List<GuitarProTimeSyncPoint>();

	/// <summary>
	/// One comparer per search key; each search is valid only because FillSyncPoints adds points in
	/// increasing time and position.
	/// </summary>
	GuitarProTimeSyncPointAudioTimeComparer 	audioTimeComparer = new GuitarProTimeSyncPointAudioTimeComparer();
	GuitarProTimeSyncPointRolloutMeasureIdComparer roMeasureComparer = new GuitarProTimeSyncPointRolloutMeasureIdComparer();
	GuitarProTimeSyncPointGPTimeComparer gpMeasureTimeComparer = new GuitarProTimeSyncPointGPTimeComparer();

	/// <summary>
	/// Reusable probe: each search overwrites only the fields its comparer reads.
	/// </summary>
	GuitarProTimeSyncPoint searchComparer = new GuitarProTimeSyncPoint(0,0,0,0,0);

	/// <summary>
	/// Indexed by rolled-out position; each value is an index into Body.Measures.
	/// </summary>
	public int[] RolledOutMeasureIds { get; private set; }
	/// <summary>
	/// Audio seconds of beat 0 of each rolled-out measure, rebuilt whenever sync times change.
	/// </summary>
	public float[] MeasureStartTimes { get; private set; }

	/// <summary>
	/// Returns the last point at or before audioTime. Example: points at 0, 2 and 5 s with
	/// audioTime 3 make BinarySearch return ~2, so ~index - 1 = 1. Times before the first point
	/// clamp to 0.
	/// </summary>
	public int FindSyncIndexAtTime(float audioTime)
	{
		searchComparer.audioTimeSeconds = audioTime;
		int index = SyncPoints.BinarySearch(searchComparer,audioTimeComparer);
		if(index < 0)
		{
			index = ~index -1;
		}
		if(index < 0)
		{
			index = 0;
		}
		return index;
	}

	/// <summary>
	/// Gives a point in the measure, or the last point of an earlier measure, and -1 when the
	/// measure precedes the first point; callers clamp that. With several points in one measure,
	/// BinarySearch may return any of them.
	/// </summary>
	public int FindSyncIndexByMeasure(int measureIndex)
	{
		searchComparer.rolledOutMeasureIndex = measureIndex;
		int index = SyncPoints.BinarySearch(searchComparer, roMeasureComparer);
		if (index < 0) 
		{
			index = ~index -1;
		}
		return index;
	}

	/// <summary>
	/// Searches by measure + beat / beatsPerMeasure, so it finds the last point at or before a beat
	/// inside a measure; -1 means before the first point.
	/// </summary>
	int GetSyncPointIndexForRolledOutMeasureIndexAndBeat(int measureIndex, float beat, float beatsPerMeasure)
	{
		searchComparer.rolledOutMeasureIndex = measureIndex;
		searchComparer.beat = beat;
		searchComparer.beatsPerMeasure = beatsPerMeasure;
		int index = SyncPoints.BinarySearch(searchComparer, gpMeasureTimeComparer);
		if (index < 0) 
		{
			index = ~index -1;
		}
		return index;
	}

	public GuitarProTimeSyncPoint GetSyncPointAtTime(float 	audioTime)
	{
		int index = FindSyncIndexAtTime(audioTime);
		// SyncPoints must be non-empty, since an empty list still yields index 0 here.
		GuitarProTimeSyncPoint item = SyncPoints[index];

		return item;
	}

	/// <summary>
	/// Equal shifts keep time differences, and so beatsPerSecond, unchanged; only the cached
	/// measure starts are rebuilt, which needs RolledOutMeasureIds from LoadSong.
	/// </summary>
	public  void OffsetAudioTimes(float offsetSeconds)
	{
		int numPoints = SyncPoints.Count;
		for(int i=0;i<numPoints;i++)
		{
			SyncPoints[i].audioTimeSeconds += offsetSeconds;
		}
		ComputeMeasureStartTimes();
	}

	public static void ComputeBeatsPerSecond(List<GuitarProTimeSyncPoint> syncPoints)
	{
		// The last point keeps its constructed rate. Example: measure 0 beat 0 at 0 s and measure
		// 2 beat 1 at 4.5 s, 4 per measure: 2*4 + 1 = 9 beats over 4.5 s gives 2 beats per second.
		int count = syncPoints.Count-1;
		for(int i=0;i<count;i++)
		{
			GuitarProTimeSyncPoint tsp1 = syncPoints[i];
			GuitarProTimeSyncPoint tsp2 = syncPoints[i+1];

			//seconds
			float diffSeconds = tsp2.audioTimeSeconds - tsp1.audioTimeSeconds;
			int measureDiff = tsp2.rolledOutMeasureIndex - tsp1.rolledOutMeasureIndex;

			float totalBeats = measureDiff * tsp1.beatsPerMeasure + (tsp2.beat - tsp1.beat);

			tsp1.beatsPerSecond = totalBeats / diffSeconds;
		}
	}

	public static float BeatAtAudioTime(float timeSeconds, GuitarProTimeSyncPoint syncPoint)
	{
		// The result counts beats from the start of the point's measure. Example: beat 1 at 10 s,
		// 2 beats per second, time 11.5 s gives 1 + 1.5*2 = 4.
		return syncPoint.beat + (timeSeconds-syncPoint.audioTimeSeconds) * syncPoint.beatsPerSecond ;
	}

	public static int MeasureIndexAtBeat(float beat, GuitarProTimeSyncPoint syncPoint)
	{
		// beat counts from the point's measure start: beat 9.5 at 4 per measure from measure 3
		// gives 3 + 2 = 5.
		int measureId = syncPoint.rolledOutMeasureIndex + (int)(beat / syncPoint.beatsPerMeasure);
		return measureId;
	}

	public static float BeatWithinMeasure(float 	beat, GuitarProTimeSyncPoint syncPoint)
	{
		float fBeatValue = beat / syncPoint.beatsPerMeasure;
		// Floor keeps the fraction in [0,1). For example, beat 5 from the point's measure start at
		// 4 per measure gives beat 1.
		float fractionalPart = fBeatValue - Mathf.Floor(fBeatValue);
		float retBeatValue = fractionalPart * syncPoint.beatsPerMeasure;
		return retBeatValue;
	}

	public int RolledOutMeasureIdAt(int rolledOutIndex)
	{
		return RolledOutMeasureIds[rolledOutIndex];
	}

	public float AudioTimeAtMeasureBeat(int rolledOutMeasureIndex, float beat)
	{
		int startIndex = FindSyncIndexByMeasure(rolledOutMeasureIndex);
		if(startIndex < 0)
		{
			startIndex = 0;
		}
		// Extra beats carry into later measures using this measure's length for all of them, so
		// beat 4 of a 4-beat measure becomes beat 0 of the next; beatsPerMeasure must be positive
		// for the loop to end.
		float curTimeSig = SyncPoints[startIndex].beatsPerMeasure;
		while(beat >= curTimeSig)
		{
			rolledOutMeasureIndex++;
			beat -= curTimeSig;
		}
		int index = GetSyncPointIndexForRolledOutMeasureIndexAndBeat(rolledOutMeasureIndex,beat,curTimeSig);
		if(index < 0)
		{
			index = 0;
		}
		GuitarProTimeSyncPoint syncPoint = SyncPoints[index];
		// Whole measures from the point, minus its own beat, plus the target beat. Example: point
		// at measure 2 beat 1, 10 s, 4 per measure, 2 beats per second; measure 3 beat 2 gives 4 -
		// 1 + 2 = 5 beats, so 12.5 s.
		int diffMeasures = rolledOutMeasureIndex - syncPoint.rolledOutMeasureIndex;
		float totalBeats = diffMeasures * syncPoint.beatsPerMeasure;
		float diffBeats = totalBeats - syncPoint.beat;
		float totalDiffBeats = diffBeats + beat;
		float timeOffset =  totalDiffBeats / syncPoint.beatsPerSecond;
		float audiotime = syncPoint.audioTimeSeconds + timeOffset;
		return audiotime;
	}

	/// <summary>
	/// Appends to SyncPoints without clearing it, so ClearSyncData must run before loading another
	/// song.
	/// </summary>
	void FillSyncPoints(PhoneGuitarTab.Tablature.GuitarPro.GuitarProSong pGuitarProFile )
	{
		RolledOutMeasureIds = GuitarProHelpers.GetRolledOutMeasureIds(pGuitarProFile.Body.Measures);
		int totalMeasures = RolledOutMeasureIds.Length;
		// curTempo holds seconds per beat: a header tempo of 120 gives 0.5.
		float curTempo = 60.0f / pGuitarProFile.Header.AdditionalInfo.Tempo ;

		// curBeatOffset accumulates audio seconds from the song start; lastAddedTime starts below
		// zero so the first point is accepted.
		float curBeatOffset = 0;
		List<float> curSectionTimes = new List<float>();
		List<int> curSectionTempos = new List<int>();
		float curTimeSig = 0;
		float lastAddedTime = -1;

		for(int rolledOutMeasureIndex=0;rolledOutMeasureIndex < totalMeasures;rolledOutMeasureIndex++)
		{
			int curIndex = RolledOutMeasureIds[rolledOutMeasureIndex];
			PhoneGuitarTab.Tablature.GuitarPro.GuitarProMeasure measure = pGuitarProFile.Body.Measures[curIndex];

			float newTimeSig = GuitarProHelpers.GetNumericTimeSignature(measure.NumeratorSignature,measure.DenominatorSignature);

			// Tempo changes are read by Body.Measures index, not rolled-out position.
			GetSortedChangePointListForMeasureRange(pGuitarProFile,curIndex,curSectionTimes,curSectionTempos);

			if(newTimeSig != curTimeSig)
			{
				curTimeSig = newTimeSig;
				// A change at local beat 0 adds its own point at the measure start with the new
				// tempo, so this one is skipped.
				if(curSectionTimes.Count == 0 || curSectionTimes[0] > 0 )
				{
					// add a tempo change at the beginning of the measure
					GuitarProTimeSyncPoint tsp = new GuitarProTimeSyncPoint(rolledOutMeasureIndex,curIndex,0,curBeatOffset,newTimeSig,(1.0f/curTempo));
					SyncPoints.Add(tsp);
					lastAddedTime = curBeatOffset;
				}

			}

			float curLocalBeatOffset = 0;

			for(int tempoChangeIndex = 0; tempoChangeIndex < curSectionTimes.Count;tempoChangeIndex++)
			{
				float timeDiff = curSectionTimes[tempoChangeIndex] - curLocalBeatOffset;

				// Beats since the previous change are timed at the old tempo before switching: at
				// 0.5 s per beat, a change at beat 2 adds 1 s.
				float timeToBeatsChange = timeDiff * curTempo;
				curLocalBeatOffset += timeDiff;
				curBeatOffset += timeToBeatsChange;
				curTempo = 60.0f / curSectionTempos[tempoChangeIndex];
				// Only strictly later points are added, so tracks marking the same beat give one
				// point and times stay strictly increasing, keeping ComputeBeatsPerSecond's
				// division finite.
				if(curBeatOffset > lastAddedTime)
				{
					GuitarProTimeSyncPoint tsp = new GuitarProTimeSyncPoint(rolledOutMeasureIndex,curIndex,curLocalBeatOffset,curBeatOffset,	newTimeSig,(1.0f/curTempo));
					SyncPoints.Add(tsp);
					lastAddedTime = curBeatOffset;
				}
			}
			// The rest of the measure at the current tempo carries audio time to the next measure
			// start.
			float timeDiff2 = newTimeSig - curLocalBeatOffset;
			float timeToBeatsChange2 = timeDiff2 * curTempo;
			curBeatOffset += timeToBeatsChange2;
		}
		ComputeBeatsPerSecond(SyncPoints);

		ComputeMeasureStartTimes();
	}

	void ComputeMeasureStartTimes()
	{
		int totalMeasures = RolledOutMeasureIds.Length;
		MeasureStartTimes = new float[totalMeasures];
		for(int rolledOutMeasureIndex=0;rolledOutMeasureIndex <(totalMeasures);rolledOutMeasureIndex++)
		{
			MeasureStartTimes[rolledOutMeasureIndex] = AudioTimeAtMeasureBeat(rolledOutMeasureIndex,0);
		}
	}

	public void LoadSong(PhoneGuitarTab.Tablature.GuitarPro.GuitarProSong pGuitarProFile )
	{
		FillSyncPoints(pGuitarProFile);
	}

	/// <summary>
	/// Fills parallel lists of local beat offsets and tempos from every track, sorted by offset.
	/// MeasureTrackPairs holds measure m, track t at m * trackCount + t.
	/// </summary>
	static void GetSortedChangePointListForMeasureRange(PhoneGuitarTab.Tablature.GuitarPro.GuitarProSong pGuitarProFile,int measureIndex, List<float> changePoints, List<int> tempoValue)
	{
		changePoints.Clear ();
		tempoValue.Clear ();
		int trackCount = pGuitarProFile.Body.Tracks.Length;
		int trackMeasureArrayIndex = measureIndex * trackCount;
	
		float curBeatOffset = 0;
		for(int i=0;i<trackCount;i++)
		{
			PhoneGuitarTab.Tablature.GuitarPro.MeasureTrack trackMeasure = pGuitarProFile.Body.MeasureTrackPairs[trackMeasureArrayIndex + i];
			int beatCount = trackMeasure.Beats.Count;
			curBeatOffset = 0;
			for(int j=0;j<beatCount;j++)
			{
				PhoneGuitarTab.Tablature.GuitarPro.GuitarProBeat curBeat = trackMeasure.Beats[j];
				
				int newTempo = GuitarProHelpers.GetTempoChangeForBeat(curBeat);
				if(newTempo > 0)
				{
					int foundIndex = changePoints.BinarySearch(curBeatOffset);
					if(foundIndex < 0)
					{
						foundIndex = ~foundIndex;
					}
					
					// Inserting at the same index in both lists keeps them aligned; equal offsets
					// from different tracks are both kept.
					changePoints.Insert(foundIndex,curBeatOffset);
					tempoValue.Insert(foundIndex,newTempo);
				}
				curBeatOffset += GuitarProHelpers.GetBeatDuration(curBeat);
			}
		}
	}

	/// <summary>
	/// LoadSong must run again before any lookup or OffsetAudioTimes.
	/// </summary>
	public void ClearSyncData()
	{
		SyncPoints.Clear();
		MeasureStartTimes = null;
		RolledOutMeasureIds = null;
	}

	public static void VerifySyncPoints(List<GuitarProTimeSyncPoint> SyncPoints)
	{
		int totalSyncs = SyncPoints.Count;
		for(int i=0;i<totalSyncs;i++)
		{

		}
	}
			
	/// <summary>
	/// beat counts from the start of the point's measure; beatsPerSecond covers the span to the
	/// next point.
	/// </summary>
	public class GuitarProTimeSyncPoint
	{
		public int rolledOutMeasureIndex;
		public int gpMeasureIndex;
		public float beat;
		public float audioTimeSeconds;
		public float beatsPerSecond;
		public float beatsPerMeasure;

		public GuitarProTimeSyncPoint(int roMeasureId, int gpMeasureId,float beat,float audioTimeSeconds,float beatsPerMeasure,float beatsPerSecond = 1.0f)
		{
			this.rolledOutMeasureIndex = roMeasureId;
			this.gpMeasureIndex = gpMeasureId;
			this.beat = beat;
			this.audioTimeSeconds = audioTimeSeconds;
			this.beatsPerMeasure = beatsPerMeasure;
			this.beatsPerSecond = beatsPerSecond;
		}

		public float GetTempoBeatsPerMinute()
		{
			return 60.0f * beatsPerSecond;
		}

		public override string ToString ()
		{
			return "ROM: " + rolledOutMeasureIndex + 
				   ", GPM: " + gpMeasureIndex +
				   ", beat = " + beat +
				   ", audio time = " + audioTimeSeconds+" (s)"+
				   ", beats / measure = " + beatsPerMeasure +
				   ", beats / second " + beatsPerSecond  +
				   ", tempo BPM " + GetTempoBeatsPerMinute() ;
		}

		public  float GetNormalizedMeasurePosition()
		{
			// Measure plus fraction of a measure: measure 5, beat 2 of 4 gives 5.5.
			return rolledOutMeasureIndex + beat / beatsPerMeasure;
		}
	}

	public class GuitarProTimeSyncPointAudioTimeComparer : IComparer<GuitarProTimeSyncPoint>
	{
		#region IComparer<GuitarProTimeSyncPoint> implementation

		public int Compare (GuitarProTimeSyncPoint x, GuitarProTimeSyncPoint y)
		{
			return x.audioTimeSeconds.CompareTo(y.audioTimeSeconds);
		}

		#endregion
	}

	public class GuitarProTimeSyncPointRolloutMeasureIdComparer : IComparer<GuitarProTimeSyncPoint>
	{
		#region IComparer<GuitarProTimeSyncPoint> implementation

		public int Compare (GuitarProTimeSyncPoint x, GuitarProTimeSyncPoint y)
		{
			return x.rolledOutMeasureIndex.CompareTo(y.rolledOutMeasureIndex);
		}

		#endregion
	}

	public class GuitarProTimeSyncPointGPTimeComparer : IComparer<GuitarProTimeSyncPoint>
	{
		#region IComparer<GuitarProTimeSyncPoint> implementation

		public int Compare (GuitarProTimeSyncPoint x, GuitarProTimeSyncPoint y)
		{
			return x.GetNormalizedMeasurePosition().CompareTo(y.GetNormalizedMeasurePosition());
		}

		#endregion
	}
}
