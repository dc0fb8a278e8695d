/*
 * Drives one row of a tuning list. It fills in the row's title, note labels and icons from a name
 * key or a note array, and it answers taps by raising static events. The setup methods set the
 * private state field and the midi array. Pressed reads that state after a delay to choose which
 * events to raise or which popup to open. Note labels use nine slots: slot 0 shows every note on
 * one line when there are more than eight notes, and slots 1–8 each show one note otherwise.
 * Delete removes the saved preferences for a custom row and resets it to an empty placeholder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Drasaren.WelEvaluator;

public class TuningListItem : MonoBehaviour
{
	/// <summary>
	/// None holds until a setup method runs. Pressed acts only on Shop, Hide, Show, Tuning and
	/// CustomEmpty, so a press in None, CustomTuning or CustomCreate does nothing.
	/// </summary>
	public enum State {None = -1, Tuning, Show, Hide, Shop, CustomTuning, CustomCreate, CustomEmpty}
	
	public delegate void TuningListItem_Callback ();
	public delegate void TuningListItem_Callback<T> (T parameter);
	
	/// <summary>
	/// These events are static and shared by every row. Handlers that take a string receive the
	/// row's GameObject name as its identifier, so renaming the object changes what subscribers
	/// see.
	/// </summary>
	public static event TuningListItem_Callback OnCloseSettigns;
	public static event TuningListItem_Callback<AppConstants.MainScreens> OnShopOpen;
	public static event TuningListItem_Callback<string> OnChangeTuning;
	public static event TuningListItem_Callback<string> OnHideItems;
	public static event TuningListItem_Callback<string> OnShowItems;
	
	private Transform mTransform;
	/// <summary>
	/// Holds the note numbers for this row. Note-name and octave lookups go through Tuner2, and the
	/// octave subscript code indexes this array by position.
	/// </summary>
	public int[] midi {get; set;}
	private State state = State.None;
	/// <summary>
	/// Z rotations for the arrow icon. Pressing a group row swaps between them, and
	/// SetHeaderDefault and ChangeStatus reset the arrow to arrowDown.
	/// </summary>
	private Vector3 arrowUp = new Vector3 (0, 0, -90);
	private Vector3 arrowDown = new Vector3 (0, 0, 90);
	public bool isOpen {get; set;}
	
	public Text headerTitle;
	public Text title;
	
	/// <summary>
	/// Both arrays need at least nine entries. Index 0 is the combined label for more than eight
	/// notes, and indices 1–8 are single-note slots.
	/// </summary>
	public GameObject[] notesObj;
	public Text[] notesLetter;
	
	public GameObject okImage;
	public GameObject shopImage;
	public GameObject arrowImage;
	
	void Awake ()
	{
		// The cached transform's name is what the events below report.
		mTransform = transform;
	}
	
	public void Pressed ()
	{
		// The action runs in a coroutine after AppConstants.PressDelay. state is read only after
		// the wait, so a setup call made during the delay decides which branch runs.
		StartCoroutine (PressedCoroutine ());
	}
	
	private IEnumerator PressedCoroutine ()
	{
		yield return new WaitForSeconds (AppConstants.PressDelay);
		switch (state) {
		case State.Shop:
			if (OnShopOpen != null) {
				OnShopOpen (AppConstants.MainScreens.Shop);
			}
			if (OnCloseSettigns != null) {
				OnCloseSettigns ();
			}
			break;
		// Presses alternate: in Show a press raises OnShowItems and moves to Hide, and the next
		// press raises OnHideItems and returns to Show, flipping the arrow each time.
		case State.Hide:
			arrowImage.transform.eulerAngles = arrowDown;
			state = State.Show;
			if (OnHideItems != null) {
				OnHideItems (mTransform.name);
			}
			break;
		case State.Show:
			arrowImage.transform.eulerAngles = arrowUp;
			state = State.Hide;
			if (OnShowItems != null) {
				OnShowItems (mTransform.name);
			}
			break;
		case State.Tuning:
			if (OnChangeTuning != null) {
				OnChangeTuning (mTransform.name);
			}
			if (OnCloseSettigns != null) {
				OnCloseSettigns ();
			}
			break;
		case State.CustomEmpty:
			// An empty custom slot opens the popup instead of raising an event.
			PopupsWindow.ShowWindow (true, string.Empty, string.Empty);
			break;
		}
	}
	
	public void SetHeader (string name, bool isOpen)
	{
		// The listed keys are preset rows that get the Tuning state and fixed notes. Any other
		// name becomes an expandable group (Show) when isOpen is true, or a shop entry (Shop) when
		// it is false.
		switch (name) {
		case "a0__stan0":
		case "d2a_ukul_":
		case "e2a_cava_":
		case "f2a_bass4_":
		case "g2a_bass5_":
		case "h2a_guit7_":
		case "i2a_guit12_":
		case "j2a_vili_":
		case "j2b_vila_":
		case "j2c_cell_":
		case "j2d_fidd_":
		case "p2a_mand_":
		case "o2a_bala_":
		case "m2a_banj4_":
		case "n2a_banj5_":
			state = State.Tuning;
			SetStandardHeader (name);
			break;
		default:
			if (isOpen) {
				state = State.Show;
			} else {
				state = State.Shop;
			}
			SetHeaderDefault (name, isOpen);
			break;
		}
	}
	
	/// <summary>
	/// The keys here mirror those in SetHeader. An unlisted name leaves midi as it was, so the
	/// array must already be set before the code below reads it.
	/// </summary>
	public void SetStandardHeader (string name)
	{
		switch (name) {
		case "a0__stan0":
			midi = new int[]{40, 45, 50, 55, 59, 64};
			break;
		case "d2a_ukul_":
			midi = new int[]{67, 60, 64, 69};
			break;
		case "e2a_cava_":
			midi = new int[]{62, 67, 71, 74};
			break;
		case "f2a_bass4_":
			midi = new int[]{28, 33, 38, 43};
			break;
		case "g2a_bass5_":
			midi = new int[]{23, 28, 33, 38, 43};
			break;
		case "h2a_guit7_":
			midi = new int[]{35, 40, 45, 50, 55, 59, 64};
			break;
		case "i2a_guit12_":
			midi = new int[]{52, 40, 57, 45, 62, 50, 67, 55, 59, 59, 64, 64};
			break;
		case "j2a_vili_":
			midi = new int[]{55, 62, 69, 76};
			break;
		case "j2b_vila_":
			midi = new int[]{48, 55, 62, 69};
			break;
		case "j2c_cell_":
			midi = new int[]{36, 43, 50, 57};
			break;
		case "j2d_fidd_":
			midi = new int[]{55, 62, 69, 76};
			break;
		case "p2a_mand_":
			midi = new int[]{55, 55, 62, 62, 69, 69, 76, 76};
			break;
		case "o2a_bala_":
			midi = new int[]{64, 64, 69};
			break;
		case "m2a_banj4_":
			midi = new int[]{48, 55, 62, 69};
			break;
		case "n2a_banj5_":
			midi = new int[]{67, 50, 55, 59, 62};
			break;
		}
		
		// With up to eight notes, each note goes into slot i+1 and the unused slots are hidden.
		// For example, four notes fill slots 1–4 and the loop hides slots 5–8.
		if (midi.Length <= 8) {
			for (int i = 0; i < midi.Length; ++i) {
				notesLetter [i + 1].text = Tuner2.GetLocalizedNoteName (midi [i], SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp);
			}
			for (int i = (midi.Length + 1); i < 9; ++i) {
				notesObj [i].gameObject.SetActive (false);
			}
		} else {
			notesObj [0].gameObject.SetActive (true);
			notesLetter [0].text = string.Empty;
			for (int i = 0; i < midi.Length; ++i) {
				notesLetter [0].text += Tuner2.GetLocalizedNoteName (midi [i], SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp);
				ReturnOctaveNumber (i, true);
				notesLetter [0].text += " ";
			}
			for (int i = 1; i < 9; ++i) {
				notesObj [i].gameObject.SetActive (false);
			}
		}
		
		headerTitle.gameObject.SetActive (false);
		// The localization key is the name minus its first four characters. The name must
		// therefore be at least four characters long, or Substring throws.
		title.text = Localization.G (name.Substring (4, name.Length - 4));
	}
	
	private void SetCustomHeader (bool isOpen)
	{
		// Hides all nine note slots and shows either the ok or the shop icon, depending on isOpen.
		headerTitle.text = Localization.G ("cust0");
		for (int i = 0; i <= 8; ++i) {
			notesObj [i].SetActive (false);
		}
		if (!isOpen) {
			okImage.SetActive (false);
			shopImage.SetActive (true);
		} else {
			okImage.SetActive (true);
			shopImage.SetActive (false);
		}
		title.gameObject.SetActive (false);
	}
	
	private void SetHeaderDefault (string name, bool isOpen)
	{
		title.gameObject.SetActive (false);
		headerTitle.text = Localization.G (name.Substring (4));
		// Renames the GameObject to the key, so later events report this name.
		mTransform.name = name;
		for (int i = 0; i <= 8; ++i) {
			notesObj [i].SetActive (false);
		}
		if (!isOpen) {
			arrowImage.SetActive (false);
			okImage.SetActive (false);
			shopImage.SetActive (true);
		} else {
			arrowImage.SetActive (true);
			arrowImage.transform.eulerAngles = arrowDown;
			okImage.SetActive (false);
			shopImage.SetActive (false);
		}
	}
	
	private void ReturnOctaveNumber (int pos, bool header)
	{
		// With header set, the subscript goes onto the combined label in slot 0. Otherwise it goes
		// onto the single slot pos+1 that the caller just filled.
		int p = header ? 0 : pos + 1;
		int octave = Tuner2.GetOctave (midi [pos]);
		// Appends a subscript digit for the octave; for example, octave 4 appends '₄'. An octave
		// outside 0–9 appends nothing.
		switch (octave) {
		case 0:
			notesLetter [p].text += '₀';
			break;
		case 1:
			notesLetter [p].text += '₁';
			break;
		case 2:
			notesLetter [p].text += '₂';
			break;
		case 3:
			notesLetter [p].text += '₃';
			break;
		case 4:
			notesLetter [p].text += '₄';
			break;
		case 5:
			notesLetter [p].text += '₅';
			break;
		case 6:
			notesLetter [p].text += '₆';
			break;
		case 7:
			notesLetter [p].text += '₇';
			break;
		case 8:
			notesLetter [p].text += '₈';
			break;
		case 9:
			notesLetter [p].text += '₉';
			break;
		}
	}
	
	public void SetSubLevel (string name, bool isOpen, int[] midi, int count)
	{
		state = State.Tuning;
		// A copy is stored so later changes to the caller's array don't alter this row. count must
		// not exceed the array length, because the loops index midi up to count-1.
		this.midi = midi.Clone () as int[];
		
		string notes = Localization.G (name);
		notes = notes.Replace ("[b]", "b");
		title.text = notes;
		title.gameObject.SetActive (true);
		if (count <= 8) {
			notesObj [0].gameObject.SetActive (false);
			for (int i = 0; i < count; ++i) {
				notesLetter [i + 1].text = Tuner2.GetLocalizedNoteName (midi [i], SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp);
				notesObj [i + 1].gameObject.SetActive (true);
				ReturnOctaveNumber (i, false);
			}
		} else {
			notesObj [0].gameObject.SetActive (true);
			notesLetter [0].text = string.Empty;
			for (int i = 0; i < count; ++i) {
				notesLetter [0].text += Tuner2.GetLocalizedNoteName (midi [i], SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp);
				ReturnOctaveNumber (i, true);
				notesLetter [0].text += " ";
			}
		}
		
		// Hides the slots past count for counts 3–7. A count of 8 hides nothing, and a count below
		// 3 leaves the higher slots as they were. A count above 8 hides every single-note slot,
		// because slot 0 carries all the notes.
		if (count == 3) {
			notesObj [4].SetActive (false);
			notesObj [5].SetActive (false);
			notesObj [6].SetActive (false);
			notesObj [7].SetActive (false);
			notesObj [8].SetActive (false);
		} else if (count == 4) {
			notesObj [5].SetActive (false);
			notesObj [6].SetActive (false);
			notesObj [7].SetActive (false);
			notesObj [8].SetActive (false);
		} else if (count == 5) {
			notesObj [6].SetActive (false);
			notesObj [7].SetActive (false);
			notesObj [8].SetActive (false);
		} else if (count == 6) {
			notesObj [7].SetActive (false);
			notesObj [8].SetActive (false);
		} else if (count == 7) {
			notesObj [8].SetActive (false);
		} else if (count > 8) {
			notesObj [1].SetActive (false);
			notesObj [2].SetActive (false);
			notesObj [3].SetActive (false);
			notesObj [4].SetActive (false);
			notesObj [5].SetActive (false);
			notesObj [6].SetActive (false);
			notesObj [7].SetActive (false);
			notesObj [8].SetActive (false);
		}
		
		headerTitle.gameObject.SetActive (false);
		// isOpen alone decides whether the ok mark shows.
		if (!isOpen) {
			okImage.gameObject.SetActive (false);
		} else {
			okImage.gameObject.SetActive (true);
		}
	}
	
	public void ChangeStatus (bool isOpen)
	{
		if (isOpen) {
			okImage.SetActive (false);
			shopImage.SetActive (false);
			if (state == State.Tuning)
				arrowImage.SetActive (false);
			else {
				arrowImage.SetActive (true);
				arrowImage.transform.eulerAngles = arrowDown;
			}
		}
	}
	
	public void SetSubCustom (string title, bool isOpen, int[] notes, int count)
	{
		// A title of "empty" hides the row and skips all setup.
		if (title.Equals ("empty")) {
			if (!isOpen) {
				okImage.gameObject.SetActive (false);
			}
			mTransform.gameObject.SetActive (false);
			return;
		}
		
		// Unlike SetSubLevel, this keeps the caller's array by reference.
		midi = notes;
		state = State.Tuning;
		this.title.text = title.Substring (4, title.Length - 4);
		// The branch depends on count, but the loops run over midi.Length.
		if (count <= 8) {
			for (int i = 0; i < midi.Length; ++i) {
				notesLetter [i + 1].text = Tuner2.GetLocalizedNoteName (midi [i], SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp);
				ReturnOctaveNumber (i, false);
			}
		} else {
			notesObj [0].gameObject.SetActive (true);
			notesLetter [0].text = string.Empty;
			for (int i = 0; i < midi.Length; ++i) {
				notesLetter [0].text += Tuner2.GetLocalizedNoteName (midi [i], SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp);
				ReturnOctaveNumber (i, true);
				notesLetter [0].text += " ";
			}
		}
		
		if (count == 3) {
			notesObj [4].SetActive (false);
			notesObj [5].SetActive (false);
			notesObj [6].SetActive (false);
			notesObj [7].SetActive (false);
			notesObj [8].SetActive (false);
		} else if (count == 4) {
			notesObj [5].SetActive (false);
			notesObj [6].SetActive (false);
			notesObj [7].SetActive (false);
			notesObj [8].SetActive (false);
		} else if (count == 5) {
			notesObj [6].SetActive (false);
			notesObj [7].SetActive (false);
			notesObj [8].SetActive (false);
		} else if (count == 6) {
			notesObj [7].SetActive (false);
			notesObj [8].SetActive (false);
		} else if (count == 7) {
			notesObj [8].SetActive (false);
		} else if (count > 8) {
			notesObj [1].SetActive (false);
			notesObj [2].SetActive (false);
			notesObj [3].SetActive (false);
			notesObj [4].SetActive (false);
			notesObj [5].SetActive (false);
			notesObj [6].SetActive (false);
			notesObj [7].SetActive (false);
			notesObj [8].SetActive (false);
		}
		
		if (!isOpen) {
			okImage.gameObject.SetActive (false);
		}
		
		// Every path leaves this row inactive.
		mTransform.gameObject.SetActive (false);
	}
	
	/// <summary>
	/// Turns the row into an empty custom placeholder. Setting the state to CustomEmpty makes a
	/// later press open the popup.
	/// </summary>
	public void SetSubNewCustom ()
	{
		okImage.gameObject.SetActive (false);
		headerTitle.gameObject.SetActive (true);
		headerTitle.text = Localization.G ("customEmpty");
		for (int i = 0; i <= 8; ++i) {
			notesObj [i].SetActive (false);
		}
		title.gameObject.SetActive (false);
		state = State.CustomEmpty;
	}
	
	public void Delete ()
	{
		// Keeps the first four characters of the name and appends "empty". The name must therefore
		// have at least four characters.
		transform.name = transform.name.Substring (0, 4) + "empty";
		// The third character of the name picks which saved pair to delete: 'b' deletes CT_0, 'c'
		// deletes CT_1 and 'd' deletes CT_2. Any other character deletes nothing, but the save and
		// the reset still run.
		if (transform.name [2] == 'b') {
			PlayerPrefs.DeleteKey ("CT_0_Name");
			PlayerPrefs.DeleteKey ("CT_0_Midi");
		} else if (transform.name [2] == 'c') {
			PlayerPrefs.DeleteKey ("CT_1_Name");
			PlayerPrefs.DeleteKey ("CT_1_Midi");
		} else if (transform.name [2] == 'd') {
			PlayerPrefs.DeleteKey ("CT_2_Name");
			PlayerPrefs.DeleteKey ("CT_2_Midi");
		}
		// Writes the deletions to PlayerPrefs storage before the row is reset.
		PlayerPrefs.Save ();
		
		SetSubNewCustom ();
	}
}
