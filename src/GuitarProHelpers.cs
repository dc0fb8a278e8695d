using System.Collections.Generic;
using System.Text;
using PhoneGuitarTab.Tablature.GuitarPro;

/// <summary>
/// Timing and lookup helpers over a Guitar Pro song. Lengths are counted in quarter-note beats.
/// </summary>
public static class GuitarProHelpers
{
	/// <summary>
	/// The measures' indices in the order they are played: repeats are played as many times as
	/// their close sign says, and alternate endings only on their passes.
	/// </summary>
	public static int[] GetRolledOutMeasureIds(GuitarProMeasure[] measures)
	{
		List<int> ids = new List<int>();
		int repeatStart = 0;
		int pass = 1;
		int i = 0;
		while (i < measures.Length)
		{
			GuitarProMeasure measure = measures[i];
			if (measure.RepeatOpen && repeatStart != i)
			{
				repeatStart = i;
				pass = 1;
			}
			bool played = measure.AlternateEndings == 0 || (measure.AlternateEndings & (1 << (pass - 1))) != 0;
			if (played)
			{
				ids.Add(i);
				if (measure.RepeatClose > 0)
				{
					if (pass <= measure.RepeatClose)
					{
						pass++;
						i = repeatStart;
						continue;
					}
					pass = 1;
					repeatStart = i + 1;
				}
			}
			i++;
		}
		return ids.ToArray();
	}

	/// <summary>
	/// A measure's length: 3/4 is 3 beats, 6/8 is 3.
	/// </summary>
	public static float GetNumericTimeSignature(int numerator, int denominator)
	{
		return numerator * 4f / denominator;
	}

	/// <summary>
	/// A beat's length: a quarter is 1, a dot adds half, a tuplet of n plays in the time of the
	/// largest power of two below n.
	/// </summary>
	public static float GetBeatDuration(GuitarProBeat beat)
	{
		float duration = 1f;
		for (int d = (int)beat.Duration; d > 0; d--)
		{
			duration /= 2f;
		}
		for (int d = (int)beat.Duration; d < 0; d++)
		{
			duration *= 2f;
		}
		if (beat.DottedNotes)
		{
			duration *= 1.5f;
		}
		if (beat.NTuplet > 1)
		{
			int normal = 1;
			while (normal * 2 < beat.NTuplet)
			{
				normal *= 2;
			}
			duration *= (float)normal / beat.NTuplet;
		}
		return duration;
	}

	/// <summary>
	/// The tempo the beat sets, or -1 when it sets none.
	/// </summary>
	public static int GetTempoChangeForBeat(GuitarProBeat beat)
	{
		if (beat.MixTableChange == null || beat.MixTableChange.Tempo == null)
		{
			return -1;
		}
		return beat.MixTableChange.Tempo.NewValue;
	}

	/// <summary>
	/// Open-string MIDI notes, highest string first, -1 where the track has fewer than six strings.
	/// </summary>
	public static sbyte[] R(GuitarProTrack track)
	{
		int count = System.Math.Max(6, track.StringTuning.Length);
		sbyte[] notes = new sbyte[count];
		for (int i = 0; i < count; i++)
		{
			notes[i] = (sbyte)(i < track.StringTuning.Length ? track.StringTuning[i] : -1);
		}
		return notes;
	}

	/// <summary>
	/// The chord's name; empty when the beat shows no chord.
	/// </summary>
	public static string Q(GuitarProBeat.Chord chord)
	{
		return chord == null || chord.Name == null ? string.Empty : chord.Name;
	}

	/// <summary>
	/// Seconds a beat lasts at the tempo.
	/// </summary>
	public static float D(int tempo)
	{
		return 60f / tempo;
	}

	/// <summary>
	/// Fills tempos with the tempo changes inside the measure, from every track, in the order of
	/// their position in the measure.
	/// </summary>
	public static void J(int measureId, GuitarProSong.SongBody body, List<float> tempos)
	{
		tempos.Clear();
		List<KeyValuePair<float, int>> changes = new List<KeyValuePair<float, int>>();
		int trackCount = body.Tracks.Length;
		for (int t = 0; t < trackCount; t++)
		{
			float position = 0f;
			foreach (GuitarProBeat beat in body.MeasureTrackPairs[measureId * trackCount + t].Beats)
			{
				int tempo = GetTempoChangeForBeat(beat);
				if (tempo > 0)
				{
					changes.Add(new KeyValuePair<float, int>(position, tempo));
				}
				position += GetBeatDuration(beat);
			}
		}
		changes.Sort((a, b) => a.Key.CompareTo(b.Key));
		foreach (KeyValuePair<float, int> change in changes)
		{
			tempos.Add(change.Value);
		}
	}

	/// <summary>
	/// Checks an imported song: false, with a warning, when it has no tracks or measures to play.
	/// </summary>
	public static bool J(GuitarProSong song)
	{
		if (song == null || song.Body == null || song.Body.Tracks == null || song.Body.Tracks.Length == 0 || song.Body.Measures == null || song.Body.Measures.Length == 0)
		{
			UnityEngine.Debug.LogWarning("The imported Guitar Pro file has no tracks or measures to play.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Every beat of the track, measure by measure in play order.
	/// </summary>
	public static List<GuitarProBeat> T(GuitarProSong song, int trackId)
	{
		List<GuitarProBeat> beats = new List<GuitarProBeat>();
		int trackCount = song.Body.Tracks.Length;
		foreach (int measureId in GetRolledOutMeasureIds(song.Body.Measures))
		{
			beats.AddRange(song.Body.MeasureTrackPairs[measureId * trackCount + trackId].Beats);
		}
		return beats;
	}

	/// <summary>
	/// The beats as text: one line a beat, its duration and its notes as string:fret.
	/// </summary>
	public static string T(List<GuitarProBeat> beats)
	{
		StringBuilder text = new StringBuilder();
		foreach (GuitarProBeat beat in beats)
		{
			text.Append(beat.Duration);
			if (beat.RestBit)
			{
				text.Append(" rest");
			}
			foreach (GuitarProNote2 note in beat.Notes)
			{
				text.Append(' ').Append(note.StringIndex).Append(':').Append(note.FretNumber);
			}
			text.AppendLine();
		}
		return text.ToString();
	}
}
