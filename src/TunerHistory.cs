/*
 * Drives a Unity tuner screen each frame: it reads the current note and tuning output from the
 * microphone handler, decides whether a string is in tune or a wrong string is being played, and
 * updates a needle, a cent readout, labels and a scrolling history graph. The graph is a 256×128
 * texture used as a ring buffer: each new tuner output writes one row, a row further back is
 * repainted from prebuilt background lines, and the RawImage UV rect moves so the graph scrolls.
 * String buttons and the auto button switch between manual and auto mode through static events
 * subscribed in Awake. Tuning progress is published through this class's own static events. Start
 * must build the line arrays before clearing the texture, and Update returns early each frame
 * until the microphone handler and its tuner exist.
 */
using UnityEngine;
using UnityEngine.UI;

public class TunerHistory : SingletonBehaviour<TunerHistory>
{
	private const float FreqDiffSmoothing = 0.5f;

	private const int HistoryTexWidth = 256;
	private const int HistoryTexHeight = 128;

	/// <summary>
	/// Offset in pixels used when drawing the graph.
	/// </summary>
	private const int PixelsOffset = 1;

	private TuningsAndInstruments tuningsAndInstruments;
	private MicrophoneHandler micHandler;

	public Slider barLeft;
	public Slider barRight;

	public Text labelLeft;
	public Text labelRight;

	public Text letterDisplay;


	public Transform needleTransform;
	public Text needleCents;
	public Image needleCentsBG;

	public Text displayTitle;

	public GameObject beginerGO;

	public Animation letterOnDisplayAnimation;

	public Text autoText;
	public GameObject autoIconEmpty;
	public GameObject autoIconFull;

	public Material graphMaterial;

	public RectTransform historySize;

	public GameObject wrongStringMessage;
	private bool blingSoundPlayed = false;

	public RawImage graphUITexture;


	public AudioSource audioSource;

	private Texture2D tunerHistoryTex;

	/// <summary>
	/// Indexed by string number, and holds up to 12 strings; an entry is set once that string first
	/// reaches the in-tune threshold.
	/// </summary>
	[HideInInspector]
	public bool[] stringsTuned;
	[HideInInspector]
	public bool allStringsTuned;


	/// <summary>
	/// Row of the history texture that the next tuner output is drawn into; it wraps from 127 back
	/// to 0.
	/// </summary>
	private int historyDrawLineId;
	/// <summary>
	/// Counts rows since the last grid row, so that every 16th repainted row uses the grid line
	/// instead of the plain background line.
	/// </summary>
	private int gridLineCounter;
	private Color[] historyTexBgLine;
	private Color[] historyTexGridLine;

	private int framesHearingNotes;
	private int framesHearingWrongNote = 0;
	private int framesNotHearingAnything;
	public int activeNote
	{
		get;
		set;
	}
	public int prevActiveNote
	{
		get;
		set;
	}
	public int notePressed
	{
		get;
		set;
	}
	public float noteSoundPlayed
	{
		get;
		set;
	}

	private Color gridColor = new Color32(255, 255, 255, 30);
	private Color middleColor = new Color32(182, 39, 0, 200);
	private Color backgroundColor = new Color32(137, 137, 137, 10);

	/// <summary>
	/// Tuner output id last drawn, so that a row is only written when the microphone handler has
	/// produced a new output.
	/// </summary>
	private int drawnHistoryPoint = -1;

	private Vector2 historyTexOffset = Vector2.zero;

	private float midiNotesToEachSide = 1.6f;
	private float pixelsHorizontaly = 580f;

	/// <summary>
	/// Set on the first Update, when the history RectTransform has a real width to scale the needle
	/// range from.
	/// </summary>
	bool onlyFirstUpdate = false;
	float dividerForCents = 1f;

	int previousSetWrongStringId = -1;
	int previousWrongStringId = -1;
	private bool onceOneStringTuned = false;
	private bool onceAllStringTuned = false;
	int wrongStringFrameCounter = 0;

	float stablePitchMin = -1;
	float stablePitchMax = -1;

	public delegate void TunerHistory_Callback();
	public delegate void TunerHistory_Callback<T>(T parameter);
	public delegate void TunerHistory_Callback<T, W>(T parameter1, W parameter2);

	/// <summary>
	/// Static events, so subscribers attach without holding a reference to the instance.
	/// </summary>
	public static event TunerHistory_Callback OnOnceOneStringTuned;
	public static event TunerHistory_Callback OnAllStringsTuned;
	public static event TunerHistory_Callback OnTunerIsNotBusyToShowPopup;
	public static event TunerHistory_Callback<int> OnOneStringTuned;
	public static event TunerHistory_Callback<int, bool> OnTunedString;

	private void Awake()
	{
		RegisterSingleton();
		activeNote = -1;
		stringsTuned = new bool[12];
		// These subscriptions are removed again in OnDestroy.
		StringButton.OnPressed += PressedNote;
		StringButton.OnPressed += AutoOrManualMode;
		UGUI_ButtonScript.OnPressed_AutoButton += AutoButtonPressed;
	}

	private void OnDestroy()
	{
		UnregisterSingleton();
		StringButton.OnPressed -= PressedNote;
		StringButton.OnPressed -= AutoOrManualMode;
		UGUI_ButtonScript.OnPressed_AutoButton -= AutoButtonPressed;
	}

	private void Start()
	{

		tuningsAndInstruments = SingletonBehaviour<TuningsAndInstruments>.Instance;
		micHandler = SingletonBehaviour<MicrophoneHandler>.GetInstance();
		// CreateClearLine must run before ResetHistoryTex, because the reset copies the line
		// arrays it fills.
		CreateClearLine();
		tunerHistoryTex = new Texture2D(HistoryTexWidth, HistoryTexHeight, TextureFormat.ARGB32, false, true);
		graphMaterial.SetTexture("_MainTex", tunerHistoryTex);
		ResetHistoryTex();
		// Apply uploads the cleared pixels to the GPU; SetPixels alone only changes the CPU copy.
		tunerHistoryTex.Apply();
		// The screen starts in auto mode, with no string pressed.
		AutoOrManualMode(-1);
		TutorialScript tutorialScript = SingletonBehaviour<TutorialScript>.Instance;
		tutorialScript.Show(TutorialScript.Tutorial.FirstTime);
		tutorialScript.Show(TutorialScript.Tutorial.TuningAndInstrument);
	}

	private void Update()
	{
		if (!onlyFirstUpdate)
		{
			onlyFirstUpdate = true;
			// Rescales the note range to the real half width. Example: a width of 400 gives 200 *
			// 1.6 / 580 ≈ 0.55 notes, and 200 pixels to each side. The note range is later
			// overwritten whenever a point is drawn.
			midiNotesToEachSide = (historySize.rect.width * 0.5f) * midiNotesToEachSide / pixelsHorizontaly;
			pixelsHorizontaly = (historySize.rect.width * 0.5f);
			// Micro not initialized, reset it!
			if (micHandler == null)
			{
				micHandler = SingletonBehaviour<MicrophoneHandler>.GetInstance();
			}
			// Micro still not initialized!
			if (micHandler == null)
			{
				WarningPopUp.ShowWarningWindow(true, "Error", "Can not start recording", 0);
			}
		}
		if (micHandler == null || micHandler.isTunerObjectNull())
		{
			return;
		}
		// This overwrites any note set by PressedNote, so a pressed note only holds until the next
		// frame.
		activeNote = micHandler.CurrentNote();
		UpdateWrongStringDetection();
		WrongStringDetectionMessage();
		LetsDrawHistory();
	}

	private void ActivateOffsetText(bool A)
	{
		// Resets the letter's scale and colour, which the in-tune animation and highlight may have
		// changed. A true argument shows the left label and hides the right one.
		letterOnDisplayAnimation.transform.localScale = Vector3.one;
		letterDisplay.color = Color.white;
		if (!A)
		{
			labelRight.gameObject.SetActive(true);
			labelLeft.gameObject.SetActive(false);
		}
		else
		{
			labelLeft.gameObject.SetActive(true);
			labelRight.gameObject.SetActive(false);
		}
	}

	private void DisableOffsetText()
	{
		labelRight.gameObject.SetActive(false);
		labelLeft.gameObject.SetActive(false);
	}

	private void AutoButtonPressed()
	{
		if (micHandler == null)
		{
			return;
		}
		if (micHandler.isTunerObjectNull())
		{
			return;
		}
		// Flips the stored mode and applies it: auto clears the pressed string, while manual
		// selects string 0.
		SingletonBehaviour<GuitarTunaSettings>.Instance.autoMode = !SingletonBehaviour<GuitarTunaSettings>.Instance.autoMode;
		if (SingletonBehaviour<GuitarTunaSettings>.Instance.autoMode)
		{
			AutoOrManualMode(-1);
		}
		else
		{
			AutoOrManualMode(0);
		}
	}

	private void AutoOrManualMode(int A)
	{
		if (micHandler == null)
		{
			return;
		}
		// -1 means auto mode. Any other value is the string chosen for manual mode.
		if (A == -1)
		{
			micHandler.SetMode(-1);
			notePressed = -1;
			EnableAutoButton();
		}
		else
		{
			tuningsAndInstruments.SameNoteAutoOrManualMode(A);
			DisableAutoButton();
		}
	}

	private void DisableAutoButton()
	{
		SingletonBehaviour<GuitarTunaSettings>.Instance.autoMode = false;
		autoIconEmpty.SetActive(true);
		autoIconFull.SetActive(false);
		autoText.color = new Color32(128, 128, 128, 255);
		// Switching to manual mode can trigger the auto-mode tutorial.
		SingletonBehaviour<TutorialScript>.Instance.Show(TutorialScript.Tutorial.AutoMode);
	}

	private void EnableAutoButton()
	{
		SingletonBehaviour<GuitarTunaSettings>.Instance.autoMode = true;
		autoIconEmpty.SetActive(false);
		autoIconFull.SetActive(true);
		autoText.color = new Color32(128, 201, 0, 255);
	}

	private void ShowLetterOnDisplay(int A)
	{
		// Indices outside 0 to howManyStrings - 1, including -1, hide the letter.
		if (A >= 0 && A < TuningsAndInstruments.howManyStrings)
		{
			letterDisplay.gameObject.SetActive(true);
			string text = micHandler.GetTuningNoteName(tuningsAndInstruments.midi[A], true);
			letterDisplay.text = text;
			// Under a non-default tuning, an octave from 0 to 9 is appended as a subscript digit;
			// other octaves add nothing. Under the default tuning, only string 5 in the English
			// convention gets its two superscript letters.
			if (tuningsAndInstruments.choosedTuning != TuningsAndInstruments.DefaultGuitarTuning)
			{
				int tuningNoteOctave = micHandler.GetTuningNoteOctave(A);
				switch (tuningNoteOctave)
				{
					case 0:
						letterDisplay.text += '₀';
						break;
					case 1:
						letterDisplay.text += '₁';
						break;
					case 2:
						letterDisplay.text += '₂';
						break;
					case 3:
						letterDisplay.text += '₃';
						break;
					case 4:
						letterDisplay.text += '₄';
						break;
					case 5:
						letterDisplay.text += '₅';
						break;
					case 6:
						letterDisplay.text += '₆';
						break;
					case 7:
						letterDisplay.text += '₇';
						break;
					case 8:
						letterDisplay.text += '₈';
						break;
					case 9:
						letterDisplay.text += '₉';
						break;
				}
			}
			else if (A == 5 && SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage == Drasaren.WelEvaluator.Tuner2.Convention.English)
			{
				letterDisplay.text += 'ᴴ';
				letterDisplay.text += 'ᴵ';
			}
		}
		else
		{
			letterDisplay.gameObject.SetActive(false);
		}
	}

	private void PressedNote(int A)
	{
		activeNote = A;
		notePressed = A;
		// For one second after a press, LetsDrawHistory resets the tuner's note presence each
		// frame.
		noteSoundPlayed = Time.time + 1f;
	}

	private void ResetHistoryTex()
	{
		for (int i = 0; i < HistoryTexHeight; i++)
		{
			// Rows 0, 16, …, 112 get the grid line, so 8 of the 128 rows.
			bool drawGridLine = (i % 16 == 0);
			DrawGridLineBackground(i, drawGridLine);
		}
	}
	private void CreateClearLine()
	{
		historyTexBgLine = new Color[HistoryTexWidth];
		historyTexGridLine = new Color[HistoryTexWidth];
		// Each row is filled with the background or grid colour, then edited. Column 0 and column
		// 255 are black.
		for (int i = 0; i != historyTexBgLine.Length; i++)
		{
			historyTexBgLine[i] = backgroundColor;
			historyTexGridLine[i] = gridColor;
		}
		int num = historyTexBgLine.Length / 2;
		int num2 = num;
		int num3 = num2 - 1;
		historyTexBgLine[0] = Color.black;
		historyTexBgLine[historyTexBgLine.Length - 1] = Color.black;
		historyTexGridLine[0] = Color.black;
		historyTexGridLine[historyTexBgLine.Length - 1] = Color.black;
		float[] array = new float[]
		{
		0.1f,
		0.2f,
		0.3f,
		0.4f,
		0.5f,
		0.6f,
		0.7f,
		0.8f,
		0.9f
		};
		for (int j = 0; j < array.Length; j++)
		{
			// With num3 = 127, the 0.1 step gives offset 13, coloring columns 141 and 115. The 0.9
			// step gives 114, coloring columns 242 and 14.
			int num4 = Mathf.RoundToInt((float)num3 * array[j]);
			historyTexBgLine[num + num4] = gridColor;
			historyTexBgLine[num - num4] = gridColor;
			historyTexGridLine[num + num4] = gridColor;
			historyTexGridLine[num - num4] = gridColor;
		}
		// Columns 128 and 127 both get the middle colour, so the centre mark is two pixels wide.
		historyTexBgLine[num] = middleColor;
		historyTexGridLine[num] = middleColor;
		// hardcoded one line middle relative to width variable
		historyTexBgLine[num - 1] = middleColor;
		historyTexGridLine[num - 1] = middleColor;
	}

	private void DrawGridLineBackground(int A, bool B = false)
	{
		if (B)
		{
			tunerHistoryTex.SetPixels(0, A, HistoryTexWidth, 1, historyTexGridLine);
		}
		else
		{
			tunerHistoryTex.SetPixels(0, A, HistoryTexWidth, 1, historyTexBgLine);
		}
	}

	bool IsWrongStringDetected()
	{
		// A wrong string counts only while one has been latched and the user has pressed a string.
		return previousSetWrongStringId >= 0 && notePressed >= 0;
	}

	int IsCurrentWrongStringHigherThanCurrentNote()
	{
		// Returns +1 when the latched wrong string's reference frequency is above the pressed
		// string's, and -1 when it is not. It returns 0 when nothing is latched, clearing the
		// latch, or when either index is not below the number of tuning notes.
		if (!IsWrongStringDetected())
		{
			previousSetWrongStringId = -1;
			return 0;
		}

		if (previousSetWrongStringId < 0 && previousSetWrongStringId > TuningsAndInstruments.howManyStrings && notePressed < 0 && notePressed > TuningsAndInstruments.howManyStrings)
		{
			framesHearingWrongNote = 0;
			return 0;
		}

		if (micHandler.GetNumberOfTuningNotes() > previousSetWrongStringId &&
			micHandler.GetNumberOfTuningNotes() > notePressed)
		{
			return micHandler.GetTuningNoteReferenceFrequency(previousSetWrongStringId) > micHandler.GetTuningNoteReferenceFrequency(notePressed) ? 1 : -1;
		}
		else
		{
			framesHearingWrongNote = 0;
			return 0;
		}
	}

	void UpdateWrongStringDetection()
	{
		int possibleId = micHandler.GetPossibleWrongStringId();

		// Counts consecutive frames that report the same possible wrong string. A change of id
		// restarts the count at 0.
		if (possibleId != previousWrongStringId)
		{
			framesHearingWrongNote = 0;
		}
		else
		{
			framesHearingWrongNote++;
		}

		previousWrongStringId = possibleId;

		// An id is latched on the 17th consecutive frame that reports it, when the counter first
		// exceeds 15. Hearing a note, or hearing nothing at all, clears the latch; the mixed cases
		// leave it unchanged.
		if (possibleId >= 0 && framesHearingWrongNote > 15)
		{
			previousSetWrongStringId = possibleId;
		}
		else if (micHandler.CanTunerHearANote() && micHandler.NotePresent())
		{
			previousSetWrongStringId = -1;
			framesHearingNotes++;
			framesNotHearingAnything = 0;
		}
		else if (!micHandler.CanTunerHearANote() && !micHandler.NotePresent())
		{
			previousSetWrongStringId = -1;
			framesNotHearingAnything++;
			framesHearingNotes = 0;
		}
	}

	void WrongStringDetectionMessage()
	{
		// Both indices must be valid string numbers, otherwise the message is hidden.
		if (previousSetWrongStringId < 0 || previousSetWrongStringId > TuningsAndInstruments.howManyStrings - 1 || notePressed < 0 || notePressed > TuningsAndInstruments.howManyStrings - 1)
		{
			if (wrongStringMessage.activeSelf)
			{
				wrongStringMessage.SetActive(false);
			}
			return;
		}

		// Despite its name, this holds the MIDI note of the wrong string's reference frequency.
		float frequency = micHandler.HzToMidiNote(micHandler.GetTuningNoteReferenceFrequency(previousSetWrongStringId));
		// Below this signal level the counter resets and the message is hidden.
		if (micHandler.WelObject().GetRecentRms() > 0.0004)
		{
			// The minimum and maximum start at -1, so the first pass sees a spread above 2 and
			// resets both to the current note. After that the counter grows while the spread stays
			// within 2 notes.
			if (frequency < stablePitchMin)
			{
				stablePitchMin = frequency;
			}
			if (frequency > stablePitchMax)
			{
				stablePitchMax = frequency;
			}

			if (stablePitchMax - stablePitchMin > 2)
			{
				wrongStringFrameCounter = 0;
				stablePitchMin = frequency;
				stablePitchMax = frequency;
			}
			else
			{
				wrongStringFrameCounter++;
			}

			// Both sides are MIDI notes: strings more than 3.5 semitones apart.
			if (Mathf.Abs(frequency - micHandler.HzToMidiNote(micHandler.GetTuningNoteReferenceFrequency(notePressed))) > 3.5f)
			{
				// The message appears only after more than 90 counted frames.
				if (wrongStringFrameCounter > 90)
				{
					wrongStringMessage.SetActive(true);
				}
			}
			else
			{
				wrongStringFrameCounter = 0;
				if (wrongStringMessage.activeSelf)
				{
					wrongStringMessage.SetActive(false);
				}
			}
		}
		else
		{
			wrongStringFrameCounter = 0;
			if (wrongStringMessage.activeSelf)
			{
				wrongStringMessage.SetActive(false);
			}
		}
	}

	private void LetsDrawHistory()
	{
		// Nothing is drawn while a secondary menu is open.
		if (GUIStarterAndLoader.currentSecondaryMenu != AppConstants.SecondaryScreens.None)
		{
			return;
		}

		if (noteSoundPlayed != 0)
		{
			if (Time.time < noteSoundPlayed)
			{
				if (!micHandler.isTunerObjectNull())
				{
					micHandler.ResetNotePresenceAndCounters();
				}
			}
			else
			{
				noteSoundPlayed = 0;
			}
		}

		float num = 0f;
		// Draws the output before the current one, wrapping to the last output when the current id
		// is 0.
		int num2 = micHandler.CurrentTuningOutputId() - 1;
		if (num2 < 0)
		{
			num2 = micHandler.TuningOutputsLength() - 1;
		}
		float val = Mathf.Clamp(micHandler.GetInTuneRatio(), 0f, 1f);
		// The in-tune events fire once each time the ratio reaches 0.95. blingSoundPlayed re-arms
		// only after the ratio drops below 0.95.
		if (val >= 0.95f && !blingSoundPlayed)
		{
			if (!onceOneStringTuned)
			{
				onceOneStringTuned = true;
				if (OnOnceOneStringTuned != null)
				{
					OnOnceOneStringTuned();
				}
			}

			if (!stringsTuned[activeNote])
			{
				if (OnOneStringTuned != null)
				{
					OnOneStringTuned(activeNote);
				}
			}

			stringsTuned[activeNote] = true;

			if (OnTunedString != null)
			{
				OnTunedString(activeNote, true);
			}

			blingSoundPlayed = true;
			if (!SingletonBehaviour<GuitarTunaSettings>.Instance.muteSound)
			{
				audioSource.Play();
			}
			letterDisplay.color = new Color32(128, 201, 0, 255);
			letterOnDisplayAnimation.Play();
			tuningsAndInstruments.SameStringCompletedAndAnimate();
			if (!allStringsTuned && !onceAllStringTuned)
			{
				// The loop stops at the first untuned string. It sets the all-tuned flag only on
				// reaching index howManyStrings - 1, and this happens at most once per instance.
				for (int i = 0; i < stringsTuned.Length; i++)
				{
					if (!stringsTuned[i])
					{
						break;
					}
					if (i == TuningsAndInstruments.howManyStrings - 1)
					{
						allStringsTuned = true;
						onceAllStringTuned = true;
						if (OnAllStringsTuned != null)
						{
							OnAllStringsTuned();
						}
						SingletonBehaviour<TutorialScript>.Instance.Show(TutorialScript.Tutorial.ProMode);
					}
				}
			}
		}
		else if (val < 0.95f)
		{
			blingSoundPlayed = false;
		}
		barLeft.value = val;
		barRight.value = val;
		if (drawnHistoryPoint != num2)
		{
			// Rounds to 80. The row 80 rows behind the draw row, wrapping below 0, is repainted as
			// background or grid.
			int num5 = Mathf.RoundToInt(79.616f);
			int num4 = historyDrawLineId - num5;
			if (num4 < 0)
			{
				num4 = HistoryTexHeight + num4;
			}
			bool drawGridLine = gridLineCounter == 0;
			gridLineCounter++;
			DrawGridLineBackground(num4, drawGridLine);
			if (gridLineCounter == 16)
			{
				gridLineCounter = 0;
			}
			drawnHistoryPoint = num2;
			bool wrongStringDetected = IsWrongStringDetected();
			// A point is drawn when the output is above -9990 after the first second, or whenever
			// a wrong string is latched.
			if ((micHandler.TuningOutputs(num2) > -9990f&& Time.time > 1f) || wrongStringDetected)
			{
				// Pro accuracy spans 1.4 notes each side and shows raw cents. Otherwise the span
				// is 2.2 notes and the cents are divided by 10.
				if (SingletonBehaviour<GuitarTunaSettings>.Instance.proAccuracy)
				{
					midiNotesToEachSide = 1.4f;
					dividerForCents = 1;
				}
				else
				{
					midiNotesToEachSide = 2.2f;
					dividerForCents = 0.1f;
				}
				float num6 = Mathf.Clamp(micHandler.TuningOutputs(num2), -1f * midiNotesToEachSide, midiNotesToEachSide);
				if (wrongStringDetected)
				{
					int higherString = IsCurrentWrongStringHigherThanCurrentNote();
					if (higherString == 0)
					{
						wrongStringDetected = false;
					}
					else
					{
						// A wrong string pins the needle and the point to the edge on that
						// string's side.
						num6 = higherString * midiNotesToEachSide;
					}
				}
				// Example: with a span of 2.2 and an offset of 1.1, the needle sits at half of
				// pixelsHorizontaly.
				num = num6 / midiNotesToEachSide * pixelsHorizontaly;
				// The colour shifts from green toward red and is fully red once the offset reaches
				// 0.4 notes. An offset of 0.2 gives the halfway colour.
				float num7 = Mathf.Abs(num6) * 2.5f;
				num7 = Mathf.Clamp(num7, 0f, 1f);
				Color color = Color.Lerp(new Color32(128, 201, 0, 255), new Color32(214, 41, 2, 255), num7);
				// Maps -span to 1, 0 to 128, and +span to 255. The second pixel at num8 - 1
				// therefore stays within the texture.
				int num8 = Mathf.RoundToInt(num6 / midiNotesToEachSide * 127f + 128f);
				num8 = Mathf.Clamp(num8, 0, 255);
				int num9 = (int)micHandler.FrequencyDifference();
				tunerHistoryTex.SetPixel(num8, historyDrawLineId, color);
				tunerHistoryTex.SetPixel(num8 - 1, historyDrawLineId, color);

				if (wrongStringDetected && notePressed >= 0 && previousSetWrongStringId >= 0)
				{
					// Replaces the cents with the note gap times 100. Example: pressed note 40 and
					// wrong string 45 give -(int)(-5) * 100 = 500.
					num9 = -1 * (int)(micHandler.HzToMidiNote(micHandler.GetTuningNoteReferenceFrequency(notePressed)) - micHandler.HzToMidiNote(micHandler.GetTuningNoteReferenceFrequency(previousSetWrongStringId))) * 100;
				}

				if (!SingletonBehaviour<GuitarTunaSettings>.Instance.proAccuracy)
				{
					// In beginner mode, readings within ±7 show the beginner object instead of a
					// number.
					if (num9 <= 7 && num9 >= -7)
					{
						needleCents.gameObject.SetActive(false);
						beginerGO.SetActive(true);
					}
					else
					{
						needleCents.gameObject.SetActive(true);
						beginerGO.SetActive(false);
					}
					if (num9 >= 0)
					{
						// Example: 25 cents gives (int)(2.5 + 1) = 3, shown as "+3". -25 cents
						// gives (int)(-3.5) = -3.
						needleCents.text = "+" + (int)(num9 * dividerForCents + 1f);
					}
					else
					{
						needleCents.text = string.Empty + ((int)(num9 * dividerForCents - 1f));
					}
				}
				else
				{
					if (!needleCents.gameObject.activeSelf)
					{
						needleCents.gameObject.SetActive(true);
					}
					if (num9 >= 0)
					{
						needleCents.text = "+" + num9;
					}
					else
					{
						needleCents.text = string.Empty + num9;
					}
				}
				needleCentsBG.color = color;
				// Below -7 the right label shows, above +7 the left label shows, and in between
				// neither label shows.
				if (num9 < -7)
				{
					ActivateOffsetText(false);
				}
				else if (num9 > 7)
				{
					ActivateOffsetText(true);
				}
				else
				{
					DisableOffsetText();
				}
				ShowLetterOnDisplay(activeNote);
				// In auto mode, strings matching the detected note are highlighted only when that
				// note changes.
				if (SingletonBehaviour<GuitarTunaSettings>.Instance.autoMode && prevActiveNote != activeNote)
				{
					tuningsAndInstruments.ActivateSameStrings(activeNote);
				}
				prevActiveNote = activeNote;
			}
			else
			{
				num *= 0.8f;
				// A black background marks the idle state already shown, so this reset runs once
				// per stretch without a reading.
				if (needleCentsBG.color != Color.black)
				{
					// Once all strings are tuned, each return to idle raises the popup event.
					if (allStringsTuned)
					{
						if (OnTunerIsNotBusyToShowPopup != null)
						{
							OnTunerIsNotBusyToShowPopup();
						}
					}
					letterOnDisplayAnimation.transform.localScale = Vector3.one;
					letterDisplay.color = Color.white;
					needleCents.text = " ";
					needleCentsBG.color = Color.black;
					DisableOffsetText();
					beginerGO.SetActive(false);
					if (SingletonBehaviour<GuitarTunaSettings>.Instance.autoMode)
					{
						ShowLetterOnDisplay(-1);
						if (prevActiveNote != activeNote)
						{
							tuningsAndInstruments.ActivateSameStrings(activeNote);
						}
						tuningsAndInstruments.DisableAllString();
					}
					else
					{
						ShowLetterOnDisplay(activeNote);
					}
					prevActiveNote = activeNote;
				}
			}
			needleTransform.localPosition = new Vector3(num, 139, 0);
			tunerHistoryTex.Apply();
			// The UV offset follows the draw row in steps of 1/128 of the texture, so the newest
			// row stays at a fixed place on screen.
			historyTexOffset.y = 0.378f + (float)historyDrawLineId / 128f;
			graphUITexture.uvRect = new Rect(historyTexOffset.x, historyTexOffset.y, 1f, 1f);
			historyDrawLineId++;
			if (historyDrawLineId == HistoryTexHeight)
			{
				historyDrawLineId = 0;
			}
		}
		else
		{
			// Between new outputs, the graph keeps scrolling smoothly at a rate tied to frame
			// time.
			historyTexOffset.y += Time.deltaTime * 0.092f;
			graphUITexture.uvRect = new Rect(historyTexOffset.x, historyTexOffset.y, 1f, 1f);
		}
	}
}
