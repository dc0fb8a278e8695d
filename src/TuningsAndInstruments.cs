using System.Collections.Generic;
using System.Linq;
using Drasaren.WelEvaluator;
using UnityEngine;

/// <summary>
/// The tuner's current tuning and instrument. Applying a tuning hands the strings' frequencies,
/// names and octaves to the tuner, keeps the tuning name and instrument in GuitarTunaSettings and
/// the three most recent tunings in PlayerPrefs (T0..T2 with their notes in M0..M2), and lights
/// the headstock's string buttons.
/// </summary>
public class TuningsAndInstruments : SingletonBehaviour<TuningsAndInstruments>
{
	public enum Instrument
	{
		Guitar,
		Guitar7,
		Guitar8,
		Guitar9,
		Guitar10,
		Guitar12,
		GuitarElectric,
		Ukulele,
		Cavaquinho,
		Bass4,
		Bass5,
		Bass6
	}

	public const string DefaultGuitarTuning = TuningWindowScript.GUITAR_STANDARD;

	public const string CustomGuitarTuning = TuningWindowScript.GUITAR_CUSTOM;

	const int RecentCount = 3;

	/// <summary>
	/// Strings of the current tuning.
	/// </summary>
	public static int howManyStrings = 6;

	/// <summary>
	/// The tuning's row name, such as "a0__stan0".
	/// </summary>
	public string choosedTuning { get; private set; }

	/// <summary>
	/// The tuning's MIDI notes, lowest string first.
	/// </summary>
	public int[] midi { get; set; }

	int activeString = -1;

	/// <summary>
	/// Whether the tuner has the current tuning; the tuner is made after the first frame.
	/// </summary>
	bool tunerHasTuning;

	void Awake()
	{
		RegisterSingleton();
		choosedTuning = DefaultGuitarTuning;
		midi = new int[] { 40, 45, 50, 55, 59, 64 };
		TunerSettings.OnChangeCalibration += ApplyTuning;
		TunerSettings.OnChangeConvention += ApplyTuning;
	}

	void OnDestroy()
	{
		TunerSettings.OnChangeCalibration -= ApplyTuning;
		TunerSettings.OnChangeConvention -= ApplyTuning;
		if (Instance == this)
		{
			UnregisterSingleton();
		}
	}

	/// <summary>
	/// Starts with the tuning the settings saved: its name in T0 and its notes in M0.
	/// </summary>
	void Start()
	{
		choosedTuning = GuitarTunaSettings.Instance.tuningName;
		int[] saved = ParseNotes(PlayerPrefs.GetString("M0", string.Empty));
		if (saved.Length > 0)
		{
			midi = saved;
		}
		ApplyTuning();
	}

	/// <summary>
	/// Chooses the tuning of a row of the tuning list; ApplyTuning applies it with its notes.
	/// </summary>
	void Update()
	{
		if (!tunerHasTuning && MicrophoneHandler.Instance != null && !MicrophoneHandler.Instance.isTunerObjectNull())
		{
			ApplyTuning();
		}
	}

	public void CheckWindowApplyTuning(string rowName)
	{
		choosedTuning = rowName;
	}

	public void ApplyTuning()
	{
		int[] notes = midi.Where(note => note > 0).ToArray();
		midi = notes;
		howManyStrings = notes.Length;
		GuitarTunaSettings settings = GuitarTunaSettings.Instance;
		Instrument instrument = InstrumentOf(choosedTuning);
		settings.tuningName = choosedTuning;
		settings.tunerInstrument = instrument;

		MicrophoneHandler microphone = MicrophoneHandler.Instance;
		if (microphone != null && !microphone.isTunerObjectNull())
		{
			float[] frequencies = new float[notes.Length];
			string[] names = new string[notes.Length];
			int[] octaves = new int[notes.Length];
			for (int i = 0; i < notes.Length; i++)
			{
				frequencies[i] = settings.calibrateHz * Mathf.Pow(2f, (notes[i] - 69) / 12f);
				names[i] = Tuner2.GetLocalizedNoteName(notes[i], settings.conventionLanguage, true);
				octaves[i] = Tuner2.GetOctave(notes[i]);
			}
			microphone.SetTuningNotes(frequencies, names, octaves);
			microphone.SetTuningMinAndMaxNote(notes.Min(), notes.Max());
			tunerHasTuning = true;
		}

		RememberRecent(choosedTuning, notes);
		MetricsManager metrics = MetricsManager.Instance;
		if (metrics != null)
		{
			metrics.NewTuningFlurry(instrument, notes);
			metrics.NewTuningFacebook(instrument);
		}
		ShowStrings();
	}

	/// <summary>
	/// Saves a custom tuning in its slot (CT_n_Name, CT_n_Midi as twelve notes) and applies it;
	/// with no free slot (-1) it is applied without being saved.
	/// </summary>
	public void ApplyCustomTuning(string name, int slot, int[] midi12)
	{
		if (slot >= 0)
		{
			List<int> stored = new List<int>(midi12);
			while (stored.Count < 12)
			{
				stored.Add(0);
			}
			PlayerPrefs.SetString("CT_" + slot + "_Name", name);
			PlayerPrefs.SetString("CT_" + slot + "_Midi", string.Join(",", stored.Select(note => InvariantConvert.FormatInt(note)).ToArray()));
			PlayerPrefs.Save();
		}
		choosedTuning = name;
		midi = midi12;
		ApplyTuning();
	}

	/// <summary>
	/// Manual mode: the tuner listens to the pressed string only, and its string and those tuned
	/// to the same note light up.
	/// </summary>
	public void SameNoteAutoOrManualMode(int stringIndex)
	{
		MicrophoneHandler.Instance.SetMode(stringIndex);
		ActivateSameStrings(stringIndex);
	}

	/// <summary>
	/// Lights the string and every string tuned to the same note (the courses of a 12-string or
	/// a mandolin).
	/// </summary>
	public void ActivateSameStrings(int stringIndex)
	{
		activeString = stringIndex;
		for (int i = 0; i < Buttons().Count; i++)
		{
			Buttons()[i].SetActive(IsSameString(i, stringIndex));
		}
	}

	public void DisableAllString()
	{
		activeString = -1;
		foreach (StringButton button in Buttons())
		{
			button.SetActive(false);
		}
	}

	/// <summary>
	/// Marks the lit strings as tuned.
	/// </summary>
	public void SameStringCompletedAndAnimate()
	{
		for (int i = 0; i < Buttons().Count; i++)
		{
			if (IsSameString(i, activeString))
			{
				Buttons()[i].SetTuned(true);
			}
		}
	}

	bool IsSameString(int index, int stringIndex)
	{
		return stringIndex >= 0 && stringIndex < midi.Length && index < midi.Length && midi[index] == midi[stringIndex];
	}

	/// <summary>
	/// The headstock's string buttons (hidden ones too), in their order on the headstock, lowest
	/// string first; none while the tuner screen is closed.
	/// </summary>
	List<StringButton> Buttons()
	{
		StringButton any = FindObjectOfType<StringButton>();
		if (any == null)
		{
			return new List<StringButton>();
		}
		return new List<StringButton>(any.transform.parent.GetComponentsInChildren<StringButton>(true));
	}

	/// <summary>
	/// Shows a button for each string of the tuning, none lit or tuned.
	/// </summary>
	void ShowStrings()
	{
		List<StringButton> buttons = Buttons();
		for (int i = 0; i < buttons.Count; i++)
		{
			buttons[i].gameObject.SetActive(i < howManyStrings);
			buttons[i].id = i;
			buttons[i].SetActive(false);
			buttons[i].SetTuned(false);
		}
		activeString = -1;
	}

	/// <summary>
	/// Puts the tuning first in the recent list, keeping the others in order and at most three.
	/// </summary>
	static void RememberRecent(string name, int[] notes)
	{
		List<string> names = new List<string>();
		List<string> notesText = new List<string>();
		for (int i = 0; i < RecentCount; i++)
		{
			string recent = PlayerPrefs.GetString("T" + i, string.Empty);
			if (recent.Length > 0 && recent != name)
			{
				names.Add(recent);
				notesText.Add(PlayerPrefs.GetString("M" + i, string.Empty));
			}
		}
		List<int> padded = new List<int>(notes);
		while (padded.Count < 12)
		{
			padded.Add(0);
		}
		names.Insert(0, name);
		notesText.Insert(0, string.Join(",", padded.Select(note => InvariantConvert.FormatInt(note)).ToArray()));
		for (int i = 0; i < RecentCount && i < names.Count; i++)
		{
			PlayerPrefs.SetString("T" + i, names[i]);
			PlayerPrefs.SetString("M" + i, notesText[i]);
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// The notes of a saved list ("40,45,..."), without its empty (0) slots.
	/// </summary>
	public static int[] ParseNotes(string text)
	{
		List<int> notes = new List<int>();
		foreach (string part in text.Split(','))
		{
			int note;
			if (InvariantConvert.TryParseInt(part.Trim(), out note) && note > 0)
			{
				notes.Add(note);
			}
		}
		return notes.ToArray();
	}

	/// <summary>
	/// The instrument a tuning row belongs to, by the instrument code in its name; rows of other
	/// instruments (violins, banjos, mandolin, balalaika) and guitar rows count as guitar.
	/// </summary>
	static Instrument InstrumentOf(string rowName)
	{
		if (rowName.Contains("ukul"))
		{
			return Instrument.Ukulele;
		}
		if (rowName.Contains("cava"))
		{
			return Instrument.Cavaquinho;
		}
		if (rowName.Contains("bass4"))
		{
			return Instrument.Bass4;
		}
		if (rowName.Contains("bass5"))
		{
			return Instrument.Bass5;
		}
		if (rowName.Contains("guit12"))
		{
			return Instrument.Guitar12;
		}
		if (rowName.Contains("guit7"))
		{
			return Instrument.Guitar7;
		}
		return Instrument.Guitar;
	}
}
