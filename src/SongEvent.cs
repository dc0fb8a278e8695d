using System;
using System.Collections.Generic;

public class Track
{
	/// <summary>
	/// Length of the track in ticks. ExtractSection sets it and the "duration" key stores it, but
	/// Rebuild does not compute it.
	/// </summary>
	public int TotalDuration;
	/// <summary>
	/// Integer offset stored under "startOffset". The tick-to-seconds code here reads only
	/// StartOffsetSeconds.
	/// </summary>
	public int StartOffset;
	/// <summary>
	/// Seconds assigned to tick zero. Rebuild starts its running clock here, so every stamped time
	/// is shifted by this value.
	/// </summary>
	public float StartOffsetSeconds;
	public int MidiInstrument;
	public byte TrackType;
	/// <summary>
	/// Start in seconds of the first chord or arpeggio after Rebuild, or -1 when the track has
	/// none.
	/// </summary>
	public float FirstChordSeconds;
	/// <summary>
	/// Latest end (start seconds plus fduration) over all chords and arpeggios, or -1 when there
	/// are none.
	/// </summary>
	public float LastChordEndSeconds;
	public int ChordCount;
	/// <summary>
	/// Set by SaveToFile and LoadFromFile when the file cannot be written or opened. Nothing here
	/// clears it.
	/// </summary>
	public string ErrorMessage;
	/// <summary>
	/// Keyed by GetSortKey, so iteration runs in tick order and, within a tick, by type number. A
	/// second event of the same type at the same tick needs the old one removed first, because
	/// SortedList.Add throws on a duplicate key.
	/// </summary>
	private SortedList<int, TrackEvent> events = new SortedList<int, TrackEvent>();
	/// <summary>
	/// Events queued for removal by the next Rebuild or DeleteSection. Rebuild also queues here the
	/// plain end markers it meets.
	/// </summary>
	private LinkedList<TrackEvent> pendingRemovals = new LinkedList<TrackEvent>();
	/// <summary>
	/// Tempo in beats per minute before any tempo change. Rebuild places a TempoChangeEvent with
	/// this value at tick zero when none exists there.
	/// </summary>
	public int Bpm = 120;
	/// <summary>
	/// Ticks per beat. With Bpm 120 and 192 ticks per beat, one second spans 192 * 2 = 384 ticks.
	/// </summary>
	public float BeatLength = 192f;
	/// <summary>
	/// One MIDI note per string, index 0 first. It is saved and loaded as a comma list of exactly
	/// six values.
	/// </summary>
	public sbyte[] OpenStringMidiNotes = new sbyte[]
	{
		64,
		59,
		55,
		50,
		45,
		40
	};
	public byte MidiVolume = 127;
	public byte Pan = 64;
	/// <summary>
	/// Set to false by AddPendingEvent. EnsureUpToDate and SecondsToSnappedTime then run Rebuild
	/// before they use stamped seconds.
	/// </summary>
	private bool isUpToDate = true;
	/// <summary>
	/// Bar base in ticks: a bar spans NoteUnitScale * nominator / denominator ticks, which is 768
	/// in 4/4 by default. It also sets the gap before the end marker and a started strum pattern's
	/// provisional length.
	/// </summary>
	public int NoteUnitScale = 768;
	public string Name = "Default name";

	public Track() { }

	/// <summary>
	/// Starts the track with a single event. Bpm and the other fields keep their defaults, and no
	/// Rebuild runs.
	/// </summary>
	public Track(TrackEvent trackEvent)
	{
		events.Add(GetSortKey(trackEvent), trackEvent);
	}

	public static int FormatVersionMajor = 3;

	public static int FormatVersionMinor = 1;

	/// <summary>
	/// Returns the sorted list's live value view in order, so it reflects later edits.
	/// </summary>
	public IList<TrackEvent> GetEvents()
	{
		return events.Values;
	}

	public bool IsDrumsTrack
	{
		get
		{
			return TrackType == 1;
		}
	}

	/// <summary>
	/// Packs tick and type number into one key: time * 10 + typeID. A tempo change (type 0) and a
	/// chord (type 8) at tick 192 get keys 1920 and 1928, so the tempo sorts first. Two chords at
	/// tick 192 would both need key 1928, so they cannot coexist. Ticks near int.MaxValue / 10
	/// overflow the key.
	/// </summary>
	public static int GetSortKey(TrackEvent trackEvent)
	{
		return trackEvent.time * 10 + trackEvent.typeID();
	}

	public void EnsureUpToDate()
	{
		if (!isUpToDate)
		{
			Rebuild();
		}
	}

	public int GetEventCount()
	{
		return events.Count;
	}

	/// <summary>
	/// Replaces any stored event that has the same key instead of throwing. It neither calls
	/// Rebuild nor marks the track out of date, so stamped seconds stay stale until a later
	/// Rebuild.
	/// </summary>
	public void AddEvent(TrackEvent trackEvent, bool guessPosition = false)
	{
		// When guessing, the event must be a ChordEvent whose extraValue holds a time in seconds.
		// The time is snapped to the nearest single tick using the current tempo map, and the
		// length becomes BeatLength / 8, which is 24 ticks at 192.
		if (guessPosition)
		{
			UnityEngine.Debug.Log("Guestimating exact chord position");
			ChordEvent chordEvent = trackEvent as ChordEvent;
			chordEvent.time = SecondsToSnappedTime(chordEvent.extraValue, 1).time;
			chordEvent.duration = (int)(BeatLength / 8f);
		}
		if (events.ContainsKey(GetSortKey(trackEvent)))
		{
			events.Remove(GetSortKey(trackEvent));
		}
		events.Add(GetSortKey(trackEvent), trackEvent);
	}

	/// <summary>
	/// Looks up by key only, so it returns whichever stored event shares the argument's tick and
	/// type number, or null.
	/// </summary>
	public TrackEvent FindEvent(TrackEvent trackEvent)
	{
		if (events.ContainsKey(GetSortKey(trackEvent)))
		{
			return events[GetSortKey(trackEvent)];
		}
		return null;
	}

	/// <summary>
	/// Only queues the event. It stays in the list until Rebuild or DeleteSection removes it by
	/// key.
	/// </summary>
	public void AddPendingEvent(TrackEvent trackEvent)
	{
		pendingRemovals.AddLast(trackEvent);
		isUpToDate = false;
	}

	/// <summary>
	/// Works in a fixed order: apply queued removals, ensure a tempo at tick zero, replace the
	/// trailing end marker, then walk every event once to stamp seconds and drop redundant events.
	/// </summary>
	public void Rebuild()
	{
		isUpToDate = true;
		ChordCount = 0;
		foreach (TrackEvent current in pendingRemovals)
		{
			events.Remove(GetSortKey(current));
		}
		pendingRemovals.Clear();
		FirstChordSeconds = -1f;
		LastChordEndSeconds = -1f;

		// The new tempo event is added only when no tempo change sits at tick zero, so a stored
		// one there takes precedence over Bpm.
		TempoChangeEvent tempoChangeEvent = new TempoChangeEvent(0, Bpm);
		if (!events.ContainsKey(GetSortKey(tempoChangeEvent)))
		{
			events.Add(GetSortKey(tempoChangeEvent), tempoChangeEvent);
		}

		// Drops plain TrackEvent end markers from the tail. The tempo at tick zero guarantees this
		// loop stops on a non-plain event.
		TrackEvent trackEvent = events.Values[events.Values.Count - 1];
		while (trackEvent.GetType() == typeof(TrackEvent))
		{
			events.Remove(GetSortKey(trackEvent));
			trackEvent = events.Values[events.Values.Count - 1];
		}

		// Appends a fresh end marker 42 * NoteUnitScale ticks after the last remaining event,
		// which is 32256 ticks with 768, so later walks and beat grids run past the music.
		trackEvent = new TrackEvent(trackEvent.time + NoteUnitScale * 42);
		events.Add(GetSortKey(trackEvent), trackEvent);

		float tempo = Bpm;
		float beatLength = BeatLength;
		float beatsPerSecond = tempo / 60f;
		// Starting rate in seconds per tick: 1 / (192 * 120 / 60) = 1/384 second with the
		// defaults.
		float secondsPerTick = 1f / (beatLength * beatsPerSecond);
		float currentSeconds = StartOffsetSeconds;
		int previousTime = 0;

		TempoChangeEvent previousTempoChange = null;
		BeatChangeEvent previousBeatChange = null;
		StrumPatternEvent previousStrumPattern = null;

		// i advances only when the event is kept. Every removal path uses continue, so the next
		// event slides into index i.
		int i = 0;
		while (i < events.Values.Count)
		{
			trackEvent = events.Values[i];
			// The gap since the previous event is timed at the rate in force before this event, so
			// a tempo change affects only the ticks after it. For example, ticks 0 to 384 at 384
			// ticks per second add one second.
			currentSeconds += (trackEvent.time - previousTime) * secondsPerTick;
			trackEvent.extraValue = currentSeconds;
			previousTime = trackEvent.time;

			// For a tick that is not a multiple of 24, a same-type event exactly one tick earlier
			// causes this event to be removed with a warning.
			if (trackEvent.time % 6 != 0 || trackEvent.time % 8 != 0)
			{
				if (events.ContainsKey(GetSortKey(trackEvent) - 10))//meaning we have trackEvent.time - 1
				{
					events.Remove(events.Keys[i]);
					UnityEngine.Debug.LogWarning("Suspicious time stamp detected @" + trackEvent.time + ", deleting");
					continue;
				}
			}

			// Arpeggios are ChordEvents, so both feed ChordCount and the first and last chord
			// seconds. Only the exact types listed match a branch.
			if (trackEvent.GetType() == typeof(ChordEvent) || trackEvent.GetType() == typeof(ArpeggioEvent))
			{
				ChordEvent chordEvent = (ChordEvent)trackEvent;
				chordEvent.fduration = chordEvent.duration * secondsPerTick;
				ChordCount++;
				if (FirstChordSeconds < 0f)
					FirstChordSeconds = currentSeconds;
				LastChordEndSeconds = UnityEngine.Mathf.Max(LastChordEndSeconds, currentSeconds + chordEvent.fduration);
			}
			else if (trackEvent.GetType() == typeof(TempoChangeEvent))
			{
				TempoChangeEvent currentTempoChange = (TempoChangeEvent)trackEvent;
				// A tempo change that repeats the previous tempo is removed. The first tempo
				// change met is kept.
				if (previousTempoChange != null && currentTempoChange.tempo == previousTempoChange.tempo)
				{
					events.Remove(events.Keys[i]);
					continue;
				}
				tempo = currentTempoChange.tempo;
				beatsPerSecond = tempo / 60f;
				secondsPerTick = 1f / (beatLength * beatsPerSecond);
				// The previous tempo's length runs up to this one, in both seconds and ticks. The
				// newest tempo gets placeholder lengths of 10000 seconds and NoteUnitScale * 1000
				// ticks until a later change replaces them.
				if (previousTempoChange != null)
				{
					previousTempoChange.fduration = currentTempoChange.extraValue - previousTempoChange.extraValue;
					previousTempoChange.duration = currentTempoChange.time - previousTempoChange.time;
				}
				previousTempoChange = currentTempoChange;
				currentTempoChange.fduration = 10000f;
				currentTempoChange.duration = NoteUnitScale * 1000;
			}
			else if (trackEvent.GetType() == typeof(BeatChangeEvent))
			{
				BeatChangeEvent currentBeatChange = (BeatChangeEvent)trackEvent;
				// Consecutive identical meters collapse into the first one. Beat changes get no
				// length here.
				if (previousBeatChange != null && currentBeatChange.beatNomin == previousBeatChange.beatNomin && currentBeatChange.beatDenomin == previousBeatChange.beatDenomin)
				{
					events.Remove(events.Keys[i]);
					continue;
				}
				previousBeatChange = currentBeatChange;
			}
			else if (trackEvent.GetType() == typeof(StrumPatternEvent))
			{
				StrumPatternEvent currentStrumPattern = (StrumPatternEvent)trackEvent;
				// A started pattern lasts until the next pattern event of either kind, converted
				// at the rate stored when it started. A stop event gets zero length.
				if (previousStrumPattern != null && previousStrumPattern.start)
				{
					previousStrumPattern.duration = currentStrumPattern.time - previousStrumPattern.time;
					previousStrumPattern.fduration = previousStrumPattern.duration * previousStrumPattern.secondsPerNote;
				}
				if (currentStrumPattern.start)
				{
					// Provisional length of NoteUnitScale ticks, overwritten if another pattern
					// event follows.
					currentStrumPattern.duration = NoteUnitScale;
					currentStrumPattern.fduration = currentStrumPattern.duration * secondsPerTick;
					currentStrumPattern.secondsPerNote = secondsPerTick;
				}
				else
				{
					currentStrumPattern.duration = 0;
					currentStrumPattern.fduration = 0f;
					currentStrumPattern.secondsPerNote = 0f;
				}
				previousStrumPattern = currentStrumPattern;
			}
			else if (trackEvent.GetType() == typeof(TextEvent))
			{
				TextEvent textEvent = (TextEvent)trackEvent;
				// The text's length is converted at the rate in force at the event's own tick.
				textEvent.fduration = textEvent.duration * secondsPerTick;
			}
			else if (trackEvent.GetType() == typeof(TrackEvent))
			{
				// Plain events, including the end marker just added, are queued so that the next
				// Rebuild removes them before adding a new marker.
				pendingRemovals.AddLast(trackEvent);
			}
			i++;
		}
	}

	/// <summary>
	/// The reference is the last tempo or beat change that starts strictly before the given
	/// seconds, and ticks are counted from it at the tempo in force. Example with defaults, one
	/// second and the reference at tick 0: 384 ticks; with snap 96, 384 + 48 = 432, and subtracting
	/// 432 % 96 = 48 gives 384 again, with ftime 1.0. snap must be nonzero.
	/// </summary>
	public TimeVal SecondsToSnappedTime(float seconds, int snap)
	{
		if (!isUpToDate)
		{
			Rebuild();
		}
		float tempo = Bpm;
		TrackEvent referenceEvent = new TrackEvent(0);
		BeatChangeEvent beatChangeEvent = new BeatChangeEvent();
		foreach (TrackEvent current in events.Values)
		{
			if (current.extraValue >= seconds)
			{
				break;
			}
			if (current.GetType() == typeof(TempoChangeEvent))
			{
				referenceEvent = current;
				tempo = ((TempoChangeEvent)referenceEvent).tempo;
			}
			else if (current.GetType() == typeof(BeatChangeEvent))
			{
				referenceEvent = current;
				beatChangeEvent = (BeatChangeEvent)referenceEvent;
			}
		}
		float beatLength = BeatLength;
		float beatsPerSecond = tempo / 60f;
		float ticksPerSecond = beatLength * beatsPerSecond;
		// A negative snap splits one beat of the current meter: snap -2 in 4/4 gives -768 / 4 / -2
		// = 96 ticks.
		if (snap < 0)
		{
			snap = -NoteUnitScale / beatChangeEvent.beatDenomin / snap;
		}
		TimeVal result = new TimeVal();
		result.time = (int)(ticksPerSecond * (seconds - referenceEvent.extraValue));
		result.time += snap / 2;
		result.time -= result.time % snap;
		// ftime is computed before the reference's tick is added, because both offsets are
		// measured from the reference.
		result.ftime = result.time / ticksPerSecond + referenceEvent.extraValue;
		result.time += referenceEvent.time;
		return result;
	}

	/// <summary>
	/// Copies each event of other shifted by offset ticks, overwrites colliding keys, then
	/// rebuilds; other is left unchanged. The copies include other's end marker, which Rebuild
	/// strips from the tail or queues for removal.
	/// </summary>
	public void MergeTrack(Track other, int offset)
	{
		foreach (KeyValuePair<int, TrackEvent> current in other.events)
		{
			TrackEvent copy = current.Value.Copy();
			copy.time += offset;
			if (events.ContainsKey(GetSortKey(copy)))
			{
				events.Remove(GetSortKey(copy));
			}
			events.Add(GetSortKey(copy), copy);
		}
		Rebuild();
	}

	/// <summary>
	/// Works like MergeTrack, but each copied event of exact type ChordEvent takes its frets,
	/// actions and both names from chord. Arpeggios keep their source values, as do every chord's
	/// fingers, dynamics and duration. Collisions are logged.
	/// </summary>
	public void MergeChordTrack(Track other, int offset, ChordEvent chord)
	{
		foreach (KeyValuePair<int, TrackEvent> current in other.events)
		{
			TrackEvent copy = current.Value.Copy();
			copy.time += offset;
			if (copy.GetType() == typeof(ChordEvent))
			{
				ChordEvent chordEvent = copy as ChordEvent;
				for (int i = 0; i < 6; i++)
				{
					chordEvent.frets[i] = chord.frets[i];
					chordEvent.actions[i] = chord.actions[i];
				}
				chordEvent.shortName = chord.shortName;
				chordEvent.longName = chord.longName;
			}
			if (events.ContainsKey(GetSortKey(copy)))
			{
				UnityEngine.Debug.Log("Duplicate event with key " + GetSortKey(copy));
				events.Remove(GetSortKey(copy));
			}
			events.Add(GetSortKey(copy), copy);
		}
		Rebuild();
	}

	/// <summary>
	/// Returns a new track with copies of the events in [start, end), moved so that start becomes
	/// tick zero. An empty or reversed range becomes one tick. The last tempo change before start
	/// becomes the section's Bpm, so the rebuilt tempo at tick zero matches the tempo in force;
	/// beat changes before start are not carried over.
	/// </summary>
	public Track ExtractSection(int start, int end)
	{
		Track section = new Track();
		if (end <= start)
		{
			end = start + 1;
		}
		foreach (TrackEvent trackEvent in events.Values)
		{
			if (trackEvent.time >= end)
			{
				break;
			}
			if (trackEvent.time >= start)
			{
				TrackEvent copy = trackEvent.Copy();
				copy.time -= start;
				section.AddEvent(copy, false);
			}
			else if (trackEvent.GetType() == typeof(TempoChangeEvent))
			{
				section.Bpm = ((TempoChangeEvent)trackEvent).tempo;
			}
		}
		// TotalDuration is set after Rebuild, which does not touch it.
		section.Rebuild();
		section.TotalDuration = end - start;
		return section;
	}

	/// <summary>
	/// Removes the events in [start, end) and moves later events back by end - start. When start
	/// equals end, events at exactly that tick are removed and nothing shifts. Removals already
	/// queued are applied too. The last parameter is not read.
	/// </summary>
	public void DeleteSection(int start, int end, bool unused = true)
	{
		if (end == start + 1)
		{
			UnityEngine.Debug.LogError("Requested delete of section with unusual size (1 tick)");
		}
		LinkedList<TrackEvent> eventsToShift = new LinkedList<TrackEvent>();
		// Events are collected first and edited afterwards, because a SortedList cannot change
		// while it is being enumerated.
		foreach (TrackEvent trackEvent in events.Values)
		{
			if (trackEvent.time < start)
			{
				continue;
			}
			if (trackEvent.time < end || (trackEvent.time == end && start == end))
			{
				pendingRemovals.AddLast(trackEvent);
				continue;
			}
			eventsToShift.AddLast(trackEvent);
		}
		foreach (TrackEvent current in pendingRemovals)
		{
			events.Remove(GetSortKey(current));
		}
		pendingRemovals.Clear();
		// Ascending order keeps each destination key free: the gap has been emptied, and events
		// already shifted land at smaller ticks.
		foreach (TrackEvent shifted in eventsToShift)
		{
			events.Remove(GetSortKey(shifted));
			shifted.time -= end - start;
			events.Add(GetSortKey(shifted), shifted);
		}
		Rebuild();
	}

	/// <summary>
	/// Moves every event at or after position forward by length ticks. A negative length is
	/// ignored, and zero only rebuilds.
	/// </summary>
	public void InsertSpace(int position, int length)
	{
		if (length < 0)
		{
			return;
		}
		if (length == 1)
		{
			UnityEngine.Debug.LogError("Requested insert of section with unusual size (1 tick)");
		}
		LinkedList<TrackEvent> eventsToShift = new LinkedList<TrackEvent>();
		foreach (TrackEvent trackEvent in events.Values)
		{
			if (trackEvent.time < position)
			{
				continue;
			}
			eventsToShift.AddLast(trackEvent);
		}
		// Walks from the last event backwards so that no event lands on the key of one not yet
		// moved. Ascending order would collide whenever length equals the gap between two
		// same-type events.
		LinkedListNode<TrackEvent> linkedListNode = eventsToShift.Last;
		while (linkedListNode != null && linkedListNode.Value != null)
		{
			TrackEvent value = linkedListNode.Value;
			events.Remove(GetSortKey(value));
			value.time += length;
			events.Add(GetSortKey(value), value);
			linkedListNode = linkedListNode.Previous;
		}
		Rebuild();
	}

	/// <summary>
	/// Builds an INI document: a "song" section with settings, a "format" section with the version,
	/// one P section per distinct event data and one E section per event. Each event is compared
	/// with DoesHaveSameData against every prototype so far; for example, three identical chords at
	/// ticks 0, 192 and 384 share one P section and get three E sections. Rebuild is not called, so
	/// the events are written as stored.
	/// </summary>
	public IniFile ToDocument()
	{
		IniFile iniFile = new IniFile();
		iniFile.SetValue("song", "bpm", InvariantConvert.FormatInt(Bpm));
		iniFile.SetValue("song", "noteUnitScale", InvariantConvert.FormatInt(NoteUnitScale));
		iniFile.SetValue("song", "beatLength", InvariantConvert.FormatFloat(BeatLength));
		// eventCount must match the number of E sections, because the loader reads exactly E0 to
		// E(eventCount - 1).
		iniFile.SetValue("song", "eventCount", InvariantConvert.FormatInt(events.Count));
		iniFile.SetValue("song", "startOffset", InvariantConvert.FormatInt(StartOffset));
		iniFile.SetValue("song", "startOffsetSeconds", InvariantConvert.FormatFloat(StartOffsetSeconds));
		iniFile.SetValue("song", "name", Name);
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		stringBuilder.Append(OpenStringMidiNotes[0].ToString());
		for (byte stringIndex = 1; stringIndex < 6; stringIndex += 1)
		{
			stringBuilder.Append(",");
			stringBuilder.Append(OpenStringMidiNotes[(int)stringIndex].ToString());
		}
		iniFile.SetValue("song", "openStringMidiNotes", stringBuilder.ToString());
		iniFile.SetValue("song", "midiInstrument", MidiInstrument.ToString());
		iniFile.SetValue("song", "midiVolume", MidiVolume.ToString());
		iniFile.SetValue("song", "pan", Pan.ToString());
		iniFile.SetValue("song", "trackType", TrackType.ToString());
		iniFile.SetValue("song", "duration", InvariantConvert.FormatInt(TotalDuration));
		iniFile.SetValue("format", "versionMajor", InvariantConvert.FormatInt(FormatVersionMajor));
		iniFile.SetValue("format", "versionMinor", InvariantConvert.FormatInt(FormatVersionMinor));
		List<TrackEvent> prototypes = new List<TrackEvent>();
		int eventIndex = 0;
		foreach (KeyValuePair<int, TrackEvent> current in events)
		{
			TrackEvent value = current.Value;
			int prototypeIndex = -1;
			for (int i = 0; i < prototypes.Count; i++)
			{
				if (value.DoesHaveSameData(prototypes[i]))
				{
					prototypeIndex = i;
					break;
				}
			}
			if (prototypeIndex == -1)
			{
				prototypeIndex = prototypes.Count;
				// The prototype's time is zeroed, so the tick is stored only in the E section.
				TrackEvent prototype = value.Copy();
				prototype.time = 0;
				prototypes.Add(prototype);
				IniFile.Section section = iniFile.CreateSection("P" + InvariantConvert.FormatInt(prototypeIndex));
				prototype.serialize(section);
			}
			string prototypeName = "P" + InvariantConvert.FormatInt(prototypeIndex);
			string eventPrefix = "E";
			IniFile.Section eventSection = iniFile.CreateSection(eventPrefix + InvariantConvert.FormatInt(eventIndex));
			eventSection.setValue("t", InvariantConvert.FormatInt(value.time));
			eventSection.setValue("r", prototypeName);
			eventIndex++;
		}
		return iniFile;
	}

	/// <summary>
	/// A write failure is reported through ErrorMessage only.
	/// </summary>
	public void SaveToFile(string path)
	{
		IniFile iniFile = ToDocument();
		if (!iniFile.SaveToFile(path))
		{
			ErrorMessage = "Could not write data: " + path;
		}
	}

	/// <summary>
	/// Clears the events before opening the file, so a failed open leaves an empty track.
	/// </summary>
	public bool LoadFromFile(string path)
	{
		events.Clear();
		pendingRemovals.Clear();
		IniFile iniFile = new IniFile();
		if (!iniFile.LoadFromFile(path))
		{
			ErrorMessage = "Could not open: " + path;
			return false;
		}
		return LoadFromDocument(iniFile);
	}

	/// <summary>
	/// Reads settings, then events, into the current list without clearing it first. A bad value
	/// for any required key (bpm, noteUnitScale, beatLength, startOffset, duration or eventCount)
	/// returns false and leaves the fields read so far changed. Optional keys are parsed only when
	/// present.
	/// </summary>
	public bool LoadFromDocument(IniFile document)
	{
		int versionMajor = 0;
		int versionMinor = 0;
		InvariantConvert.TryParseInt(document.GetValue("format", "versionMajor"), out versionMajor);
		InvariantConvert.TryParseInt(document.GetValue("format", "versionMinor"), out versionMinor);
		Name = document.GetValue("song", "name");
		bool flag = InvariantConvert.TryParseInt(document.GetValue("song", "bpm"), out Bpm);
		if (!flag)
		{
			UnityEngine.Debug.LogWarning("Could not parse bpm for " + Name);
			return false;
		}
		flag = InvariantConvert.TryParseInt(document.GetValue("song", "noteUnitScale"), out NoteUnitScale);
		if (!flag)
		{
			UnityEngine.Debug.LogWarning("Could not parse noteUnitScale for " + Name);
			return false;
		}
		flag = InvariantConvert.TryParseFloat(document.GetValue("song", "beatLength"), out BeatLength);
		if (!flag)
		{
			UnityEngine.Debug.LogWarning("Could not parse beatLength for " + Name);
			return false;
		}
		flag = InvariantConvert.TryParseInt(document.GetValue("song", "startOffset"), out StartOffset);
		if (!flag)
		{
			UnityEngine.Debug.LogWarning("Could not parse startOffset for " + Name);
			return false;
		}
		flag = InvariantConvert.TryParseInt(document.GetValue("song", "duration"), out TotalDuration);
		if (!flag)
		{
			UnityEngine.Debug.LogWarning("Could not parse duration for " + Name);
			return false;
		}
		IniFile.Section section;
		if (document["song"]["midiInstrument"] != null)
		{
			flag = InvariantConvert.TryParseInt(document["song"]["midiInstrument"], out MidiInstrument);
			if (!flag)
			{
				UnityEngine.Debug.LogWarning("Could not parse midiInstrument for " + Name);
				return false;
			}
		}
		if (document["song"]["midiVolume"] != null)
		{
			flag = InvariantConvert.TryParseByte(document["song"]["midiVolume"], out MidiVolume);
			if (!flag)
			{
				UnityEngine.Debug.LogWarning("Could not parse midiVolume for " + Name);
				return false;
			}
		}
		if (document["song"]["pan"] != null)
		{
			flag = InvariantConvert.TryParseByte(document["song"]["pan"], out Pan);
			if (!flag)
			{
				UnityEngine.Debug.LogWarning("Could not parse pan for " + Name);
				return false;
			}
		}
		if (document["song"]["trackType"] != null)
		{
			flag = InvariantConvert.TryParseByte(document["song"]["trackType"], out TrackType);
			if (!flag)
			{
				UnityEngine.Debug.LogWarning("Could not parse trackType for " + Name);
				return false;
			}
		}
		if (document["song"]["openStringMidiNotes"] != null)
		{
			string tuningText = document["song"]["openStringMidiNotes"];
			string[] tuningNotes = tuningText.Split(new char[]
			{
				','
			});
			// A tuning with other than six entries is logged and the current tuning is kept, but
			// an entry that fails to parse aborts the load.
			if (tuningNotes == null || tuningNotes.Length != 6)
			{
				UnityEngine.Debug.LogWarning("Could not read tuning notes from " + tuningText + " for track " + Name);
			}
			else
			{
				for (byte stringIndex = 0; stringIndex != 6; stringIndex += 1)
				{
					flag = InvariantConvert.TryParseSByte(tuningNotes[(int)stringIndex], out OpenStringMidiNotes[(int)stringIndex]);
					if (!flag)
					{
						UnityEngine.Debug.LogWarning("Could not parse tuning note sid = " + stringIndex + " for " + Name);
						return false;
					}
				}
			}
		}
		// A missing or unparsable startOffsetSeconds leaves zero rather than failing the load.
		StartOffsetSeconds = 0f;
		string startOffsetText = document.GetValue("song", "startOffsetSeconds");
		if (!string.IsNullOrEmpty(startOffsetText))
		{
			float startOffsetSeconds = 0f;
			if (InvariantConvert.TryParseFloat(startOffsetText, out startOffsetSeconds))
			{
				StartOffsetSeconds = startOffsetSeconds;
			}
		}
		int eventCount;
		flag = InvariantConvert.TryParseInt(document.GetValue("song", "eventCount"), out eventCount);
		if (!flag)
		{
			UnityEngine.Debug.LogWarning("Could not parse eventCount for " + Name);
			return false;
		}
		// Each section tries these in order, and the first whose FromSection returns non-null
		// makes the event, so the order decides which type wins.
		TrackEvent[] prototypes = new TrackEvent[]
		{
			new ChordEvent(),
			new TrackEvent(),
			new TempoChangeEvent(),
			new BeatChangeEvent(),
			new StrumPatternEvent(),
			new ArpeggioEvent(),
			new MetaEvent(),
			new TextEvent()
		};
		// Version 3 files keep the tick in E sections and the data in shared P sections; older
		// files keep both in "Event-" sections. A section that no prototype accepts is skipped,
		// and a duplicate key makes SortedList.Add throw.
		if (versionMajor >= 3)
		{
			for (int i = 0; i < eventCount; i++)
			{
				section = document.GetSection("E" + InvariantConvert.FormatInt(i));
				string prototypeName = section["r"];
				int eventTime;
				flag = InvariantConvert.TryParseInt(section.getValue("t"), out eventTime);
				if (!flag)
				{
					UnityEngine.Debug.LogWarning("Could not parse eventTime event id " + i + " for " + Name);
					return false;
				}
				section = document.GetSection(prototypeName);
				foreach (TrackEvent prototype in prototypes)
				{
					TrackEvent parsed = prototype.FromSection(section);
					if (parsed != null)
					{
						parsed.time = eventTime;
						events.Add(GetSortKey(parsed), parsed);
						break;
					}
				}
			}
		}
		else
		{
			for (int j = 0; j < eventCount; j++)
			{
				section = document.GetSection("Event-" + InvariantConvert.FormatInt(j));
				foreach (TrackEvent prototype in prototypes)
				{
					TrackEvent parsed = prototype.FromSection(section);
					if (parsed != null)
					{
						events.Add(GetSortKey(parsed), parsed);
						break;
					}
				}
			}
		}
		// Rebuild stamps seconds and adds the tick-zero tempo and the end marker.
		Rebuild();
		return true;
	}

	/// <summary>
	/// Lists beat times in seconds and, for each bar, the index in beatTimes of its first beat. It
	/// starts in 4/4 at Bpm and reads the stamped extraValue, so it expects a rebuilt track.
	/// </summary>
	public void GetBeatPositions(out float[] beatTimes, out int[] barStartIndices)
	{
		List<float> beatList = new List<float>();
		List<int> barList = new List<int>();
		BeatChangeEvent beatChangeEvent = new BeatChangeEvent(0, 4, 4);
		int barTime = 0;
		int segmentStartTime = 0;
		float beatLengthRatio = BeatLength / NoteUnitScale;
		float beatsPerSecond = Bpm / 60f;
		float scaledBeatsPerSecond = beatLengthRatio * beatsPerSecond;
		// In 4/4 with NoteUnitScale 768, a bar is 768 ticks and beats are 192 ticks apart.
		int barLength = NoteUnitScale * beatChangeEvent.beatNomin / beatChangeEvent.beatDenomin;
		// Same rate as Rebuild: BeatLength / NoteUnitScale * bpm / 60 * NoteUnitScale reduces to
		// BeatLength * bpm / 60 ticks per second.
		float secondsPerTick = 1f / (scaledBeatsPerSecond * NoteUnitScale);
		float segmentStartSeconds = 0f;
		foreach (TrackEvent current in GetEvents())
		{
			// Emits only bars that end at or before the event's tick, so all bars up to a change
			// are emitted before the change applies. The end marker lets bars run past the last
			// real event.
			while (barTime <= current.time - barLength)
			{
				int beatTime = barTime;
				barList.Add(beatList.Count);
				for (int i = 0; i < beatChangeEvent.beatNomin; i++)
				{
					float item = segmentStartSeconds + (beatTime - segmentStartTime) * secondsPerTick;
					// Compound meters (eighth-note denominator, nominator divisible by 3) keep
					// every third eighth. A 6/8 bar is 576 ticks with eighths 96 apart, so it
					// keeps beats at 0 and 288.
					if (beatChangeEvent.beatDenomin == 8 && beatChangeEvent.beatNomin % 3 == 0)
					{
						if (i % 3 == 0)
						{
							beatList.Add(item);
						}
					}
					else
					{
						beatList.Add(item);
					}
					beatTime += barLength / beatChangeEvent.beatNomin;
				}
				barTime += barLength;
			}
			if (current.GetType() == typeof(TempoChangeEvent))
			{
				TempoChangeEvent tempoChangeEvent = (TempoChangeEvent)current;
				beatsPerSecond = tempoChangeEvent.tempo / 60f;
				scaledBeatsPerSecond = beatLengthRatio * beatsPerSecond;
				secondsPerTick = 1f / (scaledBeatsPerSecond * NoteUnitScale);
				segmentStartSeconds = current.extraValue;
				segmentStartTime = current.time;
				// A tempo change restarts the bar grid at its own tick; a beat change does not.
				barTime = current.time;
			}
			else if (current.GetType() == typeof(BeatChangeEvent))
			{
				BeatChangeEvent newBeatChange = (BeatChangeEvent)current;
				beatChangeEvent = newBeatChange;
				barLength = NoteUnitScale * beatChangeEvent.beatNomin / beatChangeEvent.beatDenomin;
				segmentStartSeconds = current.extraValue;
				segmentStartTime = current.time;
			}
		}
		beatTimes = beatList.ToArray();
		barStartIndices = barList.ToArray();
	}

	/// <summary>
	/// Result of SecondsToSnappedTime: a tick position and its time in seconds.
	/// </summary>
	public struct TimeVal
	{
		public int time;
		public float ftime;
	}
}

/// <summary>
/// One timed chord on six strings, indexed 0 to 5 in every per-string array.
/// </summary>
public class ChordEvent : TrackEvent
{
	/// <summary>
	/// -1 marks no dynamic; the other values count up from 0.
	/// </summary>
	public enum Dynamic : sbyte
	{
		Invalid = -1,
		PPP,
		PP,
		P,
		MP,
		MF,
		F,
		FF,
		FFF
	}

	/// <summary>
	/// Length in seconds, filled by Rebuild from duration at the tempo in force at the chord's
	/// tick.
	/// </summary>
	public float fduration;
	public int parentChordAreaEventId;
	/// <summary>
	/// -1 means the string is not played, and ToString prints X for it.
	/// </summary>
	public sbyte[] frets = new sbyte[]
	{
		-1,
		-1,
		-1,
		-1,
		-1,
		-1
	};
	public sbyte[] fingers = new sbyte[]
	{
		-1,
		-1,
		-1,
		-1,
		-1,
		-1
	};
	public Drasaren.WelEvaluator.ActionType[] actions = new Drasaren.WelEvaluator.ActionType[6];
	public ChordEvent.Dynamic[] dynamics = new ChordEvent.Dynamic[]
	{
		ChordEvent.Dynamic.Invalid,
		ChordEvent.Dynamic.Invalid,
		ChordEvent.Dynamic.Invalid,
		ChordEvent.Dynamic.Invalid,
		ChordEvent.Dynamic.Invalid,
		ChordEvent.Dynamic.Invalid
	};
	/// <summary>
	/// Length in ticks.
	/// </summary>
	public int duration = 192;
	public string shortName = string.Empty;
	public string longName = string.Empty;

	public ChordEvent() { }
	/// <summary>
	/// Copies the per-string arrays element by element, so the copy does not share them with the
	/// original.
	/// </summary>
	public ChordEvent(ChordEvent other) : base(other)
	{
		for (int i = 0; i < 6; i++)
		{
			this.frets[i] = other.frets[i];
			this.actions[i] = other.actions[i];
			this.fingers[i] = other.fingers[i];
			this.dynamics[i] = other.dynamics[i];
		}
		this.duration = other.duration;
		this.fduration = other.fduration;
		this.shortName = other.shortName;
		this.longName = other.longName;
	}

	/// <summary>
	/// Highest type number among these event types, so chords sort after every other event at the
	/// same tick.
	/// </summary>
	public override int typeID()
	{
		return 8;
	}

	public override string ToString()
	{
		string text = "ChordEvent" + this.shortName;
		for (int i = 0; i < 6; i++)
		{
			if (this.frets[i] < 0)
				text += "X";
			else
				text += this.frets[i];
		}
		return text + "@" + InvariantConvert.FormatInt(this.time);
	}

	/// <summary>
	/// Writes the four per-string arrays as comma lists under LH, RH, F and D. When exactly one
	/// string is fretted, RH for strings 1 to 5 is written as 4 for a fretted string and -1
	/// otherwise; string 0 always writes its stored action.
	/// </summary>
	public override void serialize(IniFile.Section section)
	{
		base.serialize(section);
		section.setValue("duration", InvariantConvert.FormatInt(this.duration));
		if (!string.IsNullOrEmpty(this.shortName))
			section.setValue("shortName", this.shortName);
		if (!string.IsNullOrEmpty(this.longName))
			section.setValue("longName", this.longName);
		string leftHand = InvariantConvert.FormatInt((int)this.frets[0]);
		string rightHand = InvariantConvert.FormatInt((int)this.actions[0]);
		string fingerText = InvariantConvert.FormatInt((int)this.fingers[0]);
		string dynamicText = InvariantConvert.FormatInt((int)this.dynamics[0]);
		// Counting stops at 2, because only whether the count is exactly one matters.
		int frettedCount = 0;
		for (int i = 0; i < 6; i++)
		{
			if (this.frets[i] >= 0)
			{
				frettedCount++;
			}
			if (frettedCount > 1)
				break;
		}
		for (int i = 1; i < 6; i++)
		{
			leftHand = leftHand + "," + InvariantConvert.FormatInt((int)this.frets[i]);
			rightHand = rightHand + "," + InvariantConvert.FormatInt((frettedCount != 1) ? ((int)this.actions[i]) : ((this.frets[i] >= 0) ? 4 : -1));
			fingerText = fingerText + "," + InvariantConvert.FormatInt((int)this.fingers[i]);
			dynamicText = dynamicText + "," + InvariantConvert.FormatInt((int)this.dynamics[i]);
		}
		section.setValue("LH", leftHand);
		section.setValue("RH", rightHand);
		section.setValue("F", fingerText);
		section.setValue("D", dynamicText);
	}

	/// <summary>
	/// Accepts the long keys leftHand, rightHand and fingers before the short keys LH, RH and F; D
	/// is optional and duration is required. Each list is read by position from its first six comma
	/// entries. Time is not read here.
	/// </summary>
	protected override TrackEvent parse(IniFile.Section section)
	{
		ChordEvent chordEvent = new ChordEvent();
		chordEvent.duration = InvariantConvert.ParseInt(section.getValue("duration"));
		if (section["shortName"] != null)
		{
			chordEvent.shortName = section.getValue("shortName");
		}
		if (section["longName"] != null)
		{
			chordEvent.longName = section.getValue("longName");
		}
		string[] leftHand = null;
		string[] rightHand = null;
		string fingerText = null;

		if(section["leftHand"] != null)
		{
			leftHand = section.getValue("leftHand").Split(new char[]
			{
				','
			});
		}
		else if(section["LH"] != null)
		{
			leftHand = section.getValue("LH").Split(new char[]
			{
				','
			});
		}

		if (section["rightHand"] != null)
		{
			rightHand = section.getValue("rightHand").Split(new char[]
			{
				','
			});		
		}
		else if (section["RH"] != null)
		{
			rightHand = section.getValue("RH").Split(new char[]
			{
				','
			});
		}

		if (section["fingers"] != null)
		{
			fingerText = section.getValue("fingers");
		}
		else if (section["F"] != null)
		{
			fingerText = section.getValue("F");
		}

		if (fingerText != null)
		{
			string[] fingerValues = fingerText.Split(new char[]
			{
				','
			});
			for (int i = 0; i < 6; i++)
			{
				chordEvent.fingers[i] = InvariantConvert.ParseSByte(fingerValues[i]);
			}
		}
		if (section["D"] != null)
		{
			string[] dynamicValues = section.getValue("D").Split(new char[]
			{
				','
			});
			for (int i = 0; i < 6; i++)
			{
				chordEvent.dynamics[i] = (ChordEvent.Dynamic) InvariantConvert.ParseSByte(dynamicValues[i]);
			}
		}
		for (int i = 0; i < 6; i++)
		{
			chordEvent.frets[i] = InvariantConvert.ParseSByte(leftHand[i]);
			chordEvent.actions[i] = (Drasaren.WelEvaluator.ActionType) InvariantConvert.ParseInt(rightHand[i]);
		}
		return chordEvent;
	}

	public override TrackEvent Copy()
	{
		return new ChordEvent(this);
	}

	/// <summary>
	/// After the base check, compares duration, both names and all four per-string arrays.
	/// fduration is not compared.
	/// </summary>
	public override bool DoesHaveSameData(TrackEvent other)
	{
		if (!base.DoesHaveSameData(other))
		{
			return false;
		}
		ChordEvent chordEvent = (ChordEvent)other;
		if (chordEvent.duration != this.duration)
		{
			return false;
		}
		if (chordEvent.longName != this.longName)
		{
			return false;
		}
		if (chordEvent.shortName != this.shortName)
		{
			return false;
		}
		for (int i = 0; i < 6; i++)
		{
			if (chordEvent.frets[i] != this.frets[i])
			{
				return false;
			}
			if (chordEvent.fingers[i] != this.fingers[i])
			{
				return false;
			}
			if (chordEvent.actions[i] != this.actions[i])
			{
				return false;
			}
			if (chordEvent.dynamics[i] != this.dynamics[i])
			{
				return false;
			}
		}
		return true;
	}
}
/// <summary>
/// Holds the same data as a chord but has type number 5, so an arpeggio and a chord can coexist at
/// one tick, with the arpeggio sorting first.
/// </summary>
public class ArpeggioEvent : ChordEvent
{
	public ArpeggioEvent() { }
	public ArpeggioEvent(ChordEvent other) : base(other) { }

	public override int typeID()
	{
		return 5;
	}

	public override string ToString()
	{
		string text = "ArpggioEvent" + base.shortName;
		for (int i = 0; i < 6; i++)
		{
			if (base.frets[i] < 0)
			{
				text += "X";
			}
			else
			{
				text += InvariantConvert.FormatInt((int)base.frets[i]);
			}
		}
		return text + "@" + InvariantConvert.FormatInt(base.time);
	}

	/// <summary>
	/// Parses the section as a chord, then copies the result into an arpeggio.
	/// </summary>
	protected override TrackEvent parse(IniFile.Section section)
	{
		return new ArpeggioEvent((ChordEvent)base.parse(section));
	}

	public override TrackEvent Copy()
	{
		return new ArpeggioEvent((ChordEvent)this);
	}

	public override bool DoesHaveSameData(TrackEvent other)
	{
		return base.DoesHaveSameData(other);
	}
}
/// <summary>
/// Marks a strum pattern that starts (start true) or stops. Rebuild fills its lengths.
/// </summary>
public class StrumPatternEvent : TrackEvent
{
	public int duration;
	public float fduration;
	/// <summary>
	/// Seconds per tick captured when Rebuild meets a started pattern, later used to convert the
	/// pattern's final length in ticks.
	/// </summary>
	public float secondsPerNote;
	public bool start = true;
	public StrumPatternEvent() { }
	public StrumPatternEvent(bool isStart)
	{
		this.start = isStart;
	}
	public StrumPatternEvent(StrumPatternEvent other) : base(other)
	{
		this.duration = other.duration;
		this.fduration = other.fduration;
		this.start = other.start;
	}

	public override int typeID()
	{
		return 1;
	}

	/// <summary>
	/// isStart is written with bool.ToString as "True" or "False", which bool.Parse reads back.
	/// </summary>
	public override void serialize(IniFile.Section section)
	{
		base.serialize(section);
		section.setValue("duration", InvariantConvert.FormatInt(this.duration));
		section.setValue("fduration", InvariantConvert.FormatFloat(this.fduration));
		section.setValue("isStart", this.start.ToString());
	}

	protected override TrackEvent parse(IniFile.Section section)
	{
		return new StrumPatternEvent
		{
			duration = InvariantConvert.ParseInt(section.getValue("duration")),
			fduration = InvariantConvert.ParseFloat(section.getValue("fduration")),
			start = bool.Parse(section.getValue("isStart"))
		};
	}

	public override TrackEvent Copy()
	{
		return new StrumPatternEvent(this);
	}

	public override string ToString()
	{
		return "StrumPatternEvent@" + InvariantConvert.FormatInt(this.time);
	}

	/// <summary>
	/// After the base check, only duration is compared.
	/// </summary>
	public override bool DoesHaveSameData(TrackEvent other)
	{
		return base.DoesHaveSameData(other) && this.duration == ((StrumPatternEvent)other).duration;
	}
}
public class TempoChangeEvent : TrackEvent
{
	public int tempo;
	public int duration;
	public float fduration;
	public TempoChangeEvent() { }
	/// <summary>
	/// A tempo of zero or less is replaced by 120 with a warning. The parameterless constructor and
	/// parse apply no such check.
	/// </summary>
	public TempoChangeEvent(int eventTime, int newTempo) : base(eventTime)
	{
		if (newTempo > 0)
		{
			this.tempo = newTempo;
			return;
		}
		UnityEngine.Debug.LogWarning("TempoChangeEvent got input tempo of " + newTempo + " which should be > 0, using 120");
		this.tempo = 120;
	}
	public TempoChangeEvent(TempoChangeEvent other) : base(other)
	{
		this.duration = other.duration;
		this.tempo = other.tempo;
	}

	public override int typeID()
	{
		return 0;
	}

	/// <summary>
	/// Only tempo is written; Rebuild recomputes duration and fduration.
	/// </summary>
	public override void serialize(IniFile.Section section)
	{
		base.serialize(section);
		section.setValue("tempo", InvariantConvert.FormatInt(this.tempo));
	}

	protected override TrackEvent parse(IniFile.Section section)
	{
		return new TempoChangeEvent
		{
			tempo = InvariantConvert.ParseInt(section.getValue("tempo"))
		};
	}

	public override TrackEvent Copy()
	{
		return new TempoChangeEvent(this);
	}

	public override string ToString()
	{
		return "TempChangeEvent(" + InvariantConvert.FormatInt(this.tempo) + ")@" + InvariantConvert.FormatInt(this.time);
	}

	/// <summary>
	/// duration is compared as well, and Rebuild gives each tempo its own length, so equal tempos
	/// at different places usually get separate prototypes.
	/// </summary>
	public override bool DoesHaveSameData(TrackEvent other)
	{
		if (!base.DoesHaveSameData(other))
		{
			return false;
		}
		TempoChangeEvent tempoChangeEvent = (TempoChangeEvent)other;
		return tempoChangeEvent.duration == this.duration && tempoChangeEvent.tempo == this.tempo;
	}
}
/// <summary>
/// A meter change, 4/4 by default.
/// </summary>
public class BeatChangeEvent : TrackEvent
{
	public int beatNomin = 4;
	public int beatDenomin = 4;
	public float fduration;
	public BeatChangeEvent() { }
	public BeatChangeEvent(int eventTime, int nominator, int denominator) : base(eventTime)
	{
		this.beatNomin = nominator;
		this.beatDenomin = denominator;
	}
	public BeatChangeEvent(BeatChangeEvent other) : base(other)
	{
		this.beatNomin = other.beatNomin;
		this.beatDenomin = other.beatDenomin;
	}

	public override int typeID()
	{
		return 2;
	}

	public override void serialize(IniFile.Section section)
	{
		base.serialize(section);
		section.setValue("nomin", InvariantConvert.FormatInt(this.beatNomin));
		section.setValue("denomin", InvariantConvert.FormatInt(this.beatDenomin));
	}

	protected override TrackEvent parse(IniFile.Section section)
	{
		return new BeatChangeEvent
		{
			beatNomin = InvariantConvert.ParseInt(section.getValue("nomin")),
			beatDenomin = InvariantConvert.ParseInt(section.getValue("denomin"))
		};
	}

	public override TrackEvent Copy()
	{
		return new BeatChangeEvent(this);
	}

	public override string ToString()
	{
		return "BeatChangeEvent(" + InvariantConvert.FormatInt(this.beatNomin) + "/" + InvariantConvert.FormatInt(this.beatDenomin) + ")@" + InvariantConvert.FormatInt(this.time);
	}

	public override bool DoesHaveSameData(TrackEvent other)
	{
		if (!base.DoesHaveSameData(other))
		{
			return false;
		}
		BeatChangeEvent beatChangeEvent = (BeatChangeEvent)other;
		return beatChangeEvent.beatNomin == this.beatNomin && beatChangeEvent.beatDenomin == this.beatDenomin;
	}
}
/// <summary>
/// Carries one integer message, which ToString and serialize write in decimal.
/// </summary>
public class MetaEvent : TrackEvent
{
	public int message;
	public MetaEvent() { }
	public MetaEvent(MetaEvent other) : base(other)
	{
		this.message = other.message;
	}

	public MetaEvent(int message)
	{
		this.message = message;
	}

	public override int typeID()
	{
		return 7;
	}

	public override string ToString()
	{
		return "MetaEvent " + InvariantConvert.FormatInt(this.message) + "@" + InvariantConvert.FormatInt(this.time);
	}

	public override void serialize(IniFile.Section section)
	{
		base.serialize(section);
		section["message"] = this.message.ToString();
	}

	protected override TrackEvent parse(IniFile.Section section)
	{
		return new MetaEvent
		{
			message = InvariantConvert.ParseInt(section["message"])
		};
	}

	public override TrackEvent Copy()
	{
		return new MetaEvent(this);
	}

	public override bool DoesHaveSameData(TrackEvent other)
	{
		return base.DoesHaveSameData(other) && ((MetaEvent)other).message == this.message;
	}
}
/// <summary>
/// Text with a length in ticks; Rebuild fills fduration.
/// </summary>
public class TextEvent : TrackEvent
{
	public string text;
	public int duration;
	public float fduration;
	public TextEventType type = TextEventType.notUsed;
	public TextEvent() { }
	public TextEvent(TextEvent other) : base(other)
	{
		this.text = other.text;
		this.duration = other.duration;
		this.type = other.type;
	}

	public TextEvent(string text)
	{
		this.text = text;
	}
	public TextEvent(string text, int duration)
	{
		this.text = text;
		this.duration = duration;
	}

	public override int typeID()
	{
		return 6;
	}

	public override string ToString()
	{
		return "TextEvent '" + this.text + "'@" + InvariantConvert.FormatInt(this.time);
	}

	/// <summary>
	/// Replaces =, [ and ] with underscores and newlines with spaces so the text cannot break INI
	/// key, section or line syntax. The replacement also changes this event's text in memory.
	/// </summary>
	public override void serialize(IniFile.Section section)
	{
		base.serialize(section);
		this.text = this.text.Replace('=', '_');
		this.text = this.text.Replace('[', '_');
		this.text = this.text.Replace(']', '_');
		this.text = this.text.Replace('\n', ' ');
		section["text"] = this.text;
		section["text_type"] = ((int)this.type).ToString();
	}

	/// <summary>
	/// text_type is optional; when absent, the type stays notUsed.
	/// </summary>
	protected override TrackEvent parse(IniFile.Section section)
	{
		TextEvent textEvent = new TextEvent();
		textEvent.text = section["text"];
		if(section.values.ContainsKey("text_type"))
		{
			textEvent.type = (TextEventType) int.Parse(section["text_type"]);
		}
		return textEvent;
	}

	public override TrackEvent Copy()
	{
		return new TextEvent(this);
	}

	/// <summary>
	/// Compares text and type; duration is not compared.
	/// </summary>
	public override bool DoesHaveSameData(TrackEvent other)
	{
		return base.DoesHaveSameData(other) && ((TextEvent)other).text == this.text && ((TextEvent)other).type == this.type;
	}
}
