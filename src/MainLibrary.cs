/*
 * Builds and runs a chord library screen. Two scrolling button rows pick a chord root and a chord
 * type, and a row of ten board objects shows the fingerings found for that pair. Awake wires
 * static settings events and picks guitar or ukulele. Start builds the root row, then Generate
 * builds the type row from the instrument's prototype list, creates the boards and shows root 0 as
 * Major. ShowChord is the shared redraw path: it stores the selection in id and quality, asks
 * ChordTools for voicings, normalizes fret numbers, detects barres and updates the boards and page
 * dots; settings changes and instrument switches lead back to ShowChord or to a full rebuild.
 */
using Drasaren.WelEvaluator;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MainLibrary : SingletonBehaviour<MainLibrary>
{
	public Transform gridFirst,gridSecond;
	public GameObject chordListButton;
	public Transform gridChord;
	public GameObject chordGuitarBoard;
	public GameObject chordUkuleleBoard;

	/// <summary>
	/// Last selected buttons of the root row and the type row; they are not touched in this class.
	/// </summary>
	[HideInInspector]
	public ChordButton prevChordLine1, prevChordLine2;
	public UGUICenterOnChild centerOnChild, centerOnChildFirst, centerOnChildSecond;

	/// <summary>
	/// Index of the page dot currently drawn white; CheckPages moves it as the board scroller
	/// settles.
	/// </summary>
	private int currentPage = 0;
	public GameObject pages;
	/// <summary>
	/// One dot per board; ShowChord indexes it with every board index, so it needs at least as many
	/// entries as chordBoardScript (ten).
	/// </summary>
	public UnityEngine.UI.Image[] page;

	/// <summary>
	/// Handedness seen at the last redraw; OnEnable compares it with the settings to decide whether
	/// to redraw the boards.
	/// </summary>
	bool prevHand = true;

	public delegate void MainLibrary_Callback ();
	public static event MainLibrary_Callback OnChangeHand;

	/// <summary>
	/// Shared by all instances and toggled by SharpOrFlat.
	/// </summary>
	public static bool sharp = true;

	public Font boldFont;
	public Font normalFont;

	public GameObject handImage;
	public Transform menuRoot;
	[HideInInspector]
	public bool menuActive = false;

	/// <summary>
	/// Naming convention captured in Awake; OnEnable rebuilds the root labels when the setting
	/// differs from it.
	/// </summary>
	Tuner2.Convention prevConvention;

	public TuningsAndInstruments.Instrument currentInstrument;

	/// <summary>
	/// Subscribes to the static settings events, which OnDestroy removes again. It also maps the
	/// tuner instrument to the library instrument: Ukulele stays Ukulele and every other value
	/// becomes Guitar. The scene must contain an object named "Synthesizer" with a
	/// GuitarSynthesizer, or the GetComponent chain fails.
	/// </summary>
	private void Awake()
	{
		RegisterSingleton ();
		AndroidTopBarManager.OnPressed_TopLibrarySign += SharpOrFlat;
		LibrarySettings.OnChangeFingering += ChangeFingering;
		LibrarySettings.OnChangeRotation += ChangeRotation;
		LibrarySettings.OnChangeInstrument += ChangeInstrument;
		prevConvention = SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage;
		prevHand = SingletonBehaviour<GuitarTunaSettings>.Instance.rightHand;
		// Fixed board count; GenerateBoard fills every slot and ShowChord hides the ones it does
		// not use.
		chordBoardScript = new ChordBoard[10];
		switch (SingletonBehaviour<GuitarTunaSettings>.Instance.tunerInstrument) {
		case TuningsAndInstruments.Instrument.Ukulele:
			SingletonBehaviour<GuitarTunaSettings>.Instance.libraryInstrument = TuningsAndInstruments.Instrument.Ukulele;
			break;
		default:
			SingletonBehaviour<GuitarTunaSettings>.Instance.libraryInstrument = TuningsAndInstruments.Instrument.Guitar;
			break;
		}
		synth = GameObject.Find ("Synthesizer").GetComponent<GuitarSynthesizer> ();
		currentInstrument = SingletonBehaviour<GuitarTunaSettings>.Instance.libraryInstrument;
		synth.ChangeInstrument (SingletonBehaviour<GuitarTunaSettings>.Instance.libraryInstrument);
	}

	/// <summary>
	/// The order matters. The root row must exist before Generate highlights it, and Generate sets
	/// id to 0 and quality to Major, so the ShowChord inside ChangeFingering redraws a real
	/// selection.
	/// </summary>
	private void Start()
	{
		GenerateFirstLine ();
		Generate ();
		ChangeFingering(SingletonBehaviour<GuitarTunaSettings>.Instance.showColorInfo ? 1 : 0);
		ChangeRotation (SingletonBehaviour<GuitarTunaSettings>.Instance.privarenRotation ? 1 : 0);
	}

	/// <summary>
	/// Runs on every re-enable and picks up settings that changed while the screen was hidden. Each
	/// call starts a new CheckPages loop.
	/// </summary>
	private void OnEnable()
	{
		if (prevConvention != SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage) {
			ReGenerateFirstLine ();
		}
		if (prevHand != SingletonBehaviour<GuitarTunaSettings>.Instance.rightHand) {
			prevHand = SingletonBehaviour<GuitarTunaSettings>.Instance.rightHand;
			ShowChord (id, quality);
		}
		StartCoroutine (CheckPages ());
	}

	/// <summary>
	/// The events are static, so without unsubscribing they would keep calling into this destroyed
	/// instance.
	/// </summary>
	private void OnDestroy()
	{
		AndroidTopBarManager.OnPressed_TopLibrarySign -= SharpOrFlat;
		LibrarySettings.OnChangeFingering -= ChangeFingering;
		LibrarySettings.OnChangeRotation -= ChangeRotation;
		LibrarySettings.OnChangeInstrument -= ChangeInstrument;
		UnregisterSingleton ();
	}

	/// <summary>
	/// Polls every 0.25 seconds by restarting itself at the end. The board nearest the center,
	/// closestItem, maps to page index closestItem minus one. When that index is in range and
	/// differs from currentPage, the old dot turns gray and the new one white.
	/// </summary>
	private IEnumerator CheckPages()
	{
		yield return new WaitForSeconds (0.25f);

		int p = centerOnChild.closestItem - 1;
		if (currentPage != p && p >= 0 && p < page.Count()) {
			if(page[currentPage] != null)
				page [currentPage].color = new Color32(80,80,80,255);
			if (page [p] != null) {
				page [p].color = Color.white;
			}

			currentPage = p;
		}

		StartCoroutine (CheckPages ());
	}

	private ChordBoard[] chordBoardScript;

	/// <summary>
	/// Only the type row and the boards depend on the instrument, so the root row is kept. Unity
	/// destroys objects at the end of the frame, and GenerateBoard then overwrites every
	/// chordBoardScript slot with the new boards.
	/// </summary>
	private void DeleteOldInstrumentStuff()
	{
		foreach (Transform child in gridSecond.transform) 
		{
			Destroy(child.gameObject);
		}

		foreach (Transform child in gridChord.transform) 
		{
			Destroy(child.gameObject);
		}
	}

	private List<ChordTools.FretboardChord> fretboardChord;

	/// <summary>
	/// Any instrument other than Guitar or Ukulele falls back to the guitar prototypes. Each
	/// rebuild resets the selection to root 0, Major, recenters the root row on its first element
	/// and reapplies the rotation setting to the fresh boards.
	/// </summary>
	private void Generate()
	{
		if (currentInstrument == TuningsAndInstruments.Instrument.Guitar) {
			fretboardChord = CreateDefaultGuitarChordPrototypes ();
		} else if (currentInstrument == TuningsAndInstruments.Instrument.Ukulele) {
			fretboardChord = CreateDefaultUkuleleChordPrototypes ();
		} else {
			fretboardChord = CreateDefaultGuitarChordPrototypes ();
		}

		Transform firstChild = gridFirst.FindChild ("a");
		ChordButton firstButton = firstChild.GetComponent<ChordButton> ();
		firstButton.HighLightButton ();
		CenterOn (true, 0);

		GenerateSecondLine();
		GenerateBoard ();
		ShowChord (0, ChordTools.ChordType.Major);

		for (int i = 0; i < chordBoardScript.Length; i++)
		{
			chordBoardScript [i].Rotate (SingletonBehaviour<GuitarTunaSettings>.Instance.privarenRotation);
		}

		currentPage = 0;
	}

	private GuitarSynthesizer synth;

	/// <summary>
	/// Creates twelve root buttons named from TuningWindowScript.alphabet, with ids 0 to 11, and
	/// passes 24 plus the id to each button's Generate. ReGenerateFirstLine later finds them again
	/// by these names.
	/// </summary>
	void GenerateFirstLine()
	{
		GameObject button;
		ChordButton chordButton;

		for (int i = 0; i < 12; i++)
		{
			button = Instantiate (chordListButton) as GameObject;
			button.transform.SetParent (gridFirst);
			button.transform.localScale = Vector3.one;
			button.transform.localPosition = Vector3.zero;
			button.transform.name = TuningWindowScript.alphabet[i];
			chordButton = button.GetComponent<ChordButton> ();
			chordButton.topList = true;
			chordButton.mainLibrary = this;
			chordButton.id = i;
			chordButton.Generate (24 + i);

			if(i == 0)
			{
				chordButton.HighLightButton ();
			}
		}
		CenterOn (true, 0);
	}

	/// <summary>
	/// Makes one type button per distinct ChordType in the prototype list, in order of first
	/// appearance, because LINQ Distinct keeps the first occurrence. The guitar list yields twelve
	/// buttons and the ukulele list six. The first button sets the initial quality and gets the
	/// highlight.
	/// </summary>
	void GenerateSecondLine()
	{
		GameObject button;
		ChordButton chordButton;

		ChordTools.ChordType[] chordQuality = new ChordTools.ChordType[fretboardChord.Count];
		for(int i = 0; i < fretboardChord.Count; i++)
		{
			chordQuality [i] = fretboardChord [i].Type;
		}
		ChordTools.ChordType [] finalQuality = chordQuality.Distinct ().ToArray ();

		for (int i = 0; i < finalQuality.Length; i++)
		{
			button = Instantiate (chordListButton) as GameObject;
			button.transform.SetParent (gridSecond);
			button.transform.localScale = Vector3.one;
			button.transform.localPosition = Vector3.zero;
			button.transform.name = TuningWindowScript.alphabet[i];
			chordButton = button.GetComponent<ChordButton> ();
			chordButton.mainLibrary = this;
			chordButton.topList = false;
			chordButton.id = i;

			if (i == 0)
			{
				quality = chordButton.chordQuality;
				chordButton.HighLightButton ();
			}
			chordButton.Generate (finalQuality [i]);
		}
		CenterOn (false, 0);
	}

	/// <summary>
	/// Number of voicings drawn by the last ShowChord call.
	/// </summary>
	int amount = 0;

	/// <summary>
	/// A of -1 and B of None mean "keep the current value", so settings handlers can redraw with
	/// ShowChord(id, quality). The method assumes FindFretboardVoicings returns no more voicings
	/// than there are boards (ten).
	/// </summary>
	public void ShowChord(int A, ChordTools.ChordType B)
	{
		//ID is the root of the chord, example: A
		//Quality is the type of Chord, example: Major, Sus2, Sus4, Add9
		if(A != -1)
			this.id = A;
		if(B != ChordTools.ChordType.None)
			this.quality = B;
		List<ChordTools.FretboardChord> stuff = ChordTools.FindFretboardVoicings (this.fretboardChord, this.quality, this.id, 11);

		int[] tmpFrets = new int[6];
		amount = 0;
		int tmpMinimumFret;

		bool hasBarre;
		int barreFret;
		int counter;
		foreach (var chord in stuff)
		{
			hasBarre = false;
			counter = 0;
			barreFret = 0;
			tmpMinimumFret = chord.MinimumFret;

			// When the voicing starts above fret 0, every fretted string is shifted so the lowest
			// fret reads 1, while open (0) and muted (-1) strings keep their values. For example,
			// with MinimumFret 5, a fret of 7 becomes 7 - 5 + 1 = 3.
			for (int i = 0; i < chord.Frets.Length; i++)
			{
				if (chord.Frets [i] != 0 && chord.Frets [i] != -1 && tmpMinimumFret != 0) {
					tmpFrets [i] = chord.Frets [i] - tmpMinimumFret + 1;
				} else {
					tmpFrets [i] = chord.Frets [i];
				}
			}

			// Barre check for most chord types: walk from string 0 and count strings at relative
			// fret 1, stopping at the first open string or at a muted string other than string 0;
			// barreFret ends on the last counted index. For example, {1,3,3,2,1,1} counts strings
			// 0, 4 and 5, so the barre is reported at 5.
			if (tmpFrets [0] != 0 && tmpFrets [1] != -1) {
				for (int i = 0; i < tmpFrets.Length; i++) {
					if (tmpFrets [i] == 0)
						break;
					if (quality != ChordTools.ChordType.Seventh9) {
						if (tmpFrets [i] == -1 && i != 0)
							break;
						if (tmpFrets [i] == 1) {
							barreFret = i;
							counter++;
						}
					} else {
						if (tmpFrets [0] != -1 && tmpFrets [i] == tmpFrets [0]) {
							barreFret = i;
							counter++;
						} else {
							break;
						}
					}
				}
				// A single string at the lowest fret does not count as a barre.
				if (counter >= 2)
					hasBarre = true;
			} else {
				hasBarre = false;
			}

			// When there is no barre, 0 is passed as the barre position.
			chordBoardScript [amount].Present (new AppConstants.Chords (this.id, this.quality, string.Empty, tmpFrets [0], tmpFrets [1], tmpFrets [2], tmpFrets [3], tmpFrets [4], tmpFrets [5], tmpMinimumFret, hasBarre ? barreFret : 0));

			amount++;
		}

		for (int i = 0; i < chordBoardScript.Length; i++) {
			if (i >= amount) {
				chordBoardScript [i].gameObject.SetActive (false);
			} else {
				if (!chordBoardScript [i].gameObject.activeSelf)
					chordBoardScript [i].gameObject.SetActive (true);
			}

			// A single voicing gets no page dots. Otherwise the active dots are spaced 56 units
			// apart and centered on 0: with amount 3 they sit at -56, 0 and 56.
			if (amount < 2) {
				pages.SetActive (false);
			} else {
				pages.SetActive (true);
				if (i < amount) {
					page [i].gameObject.SetActive (true);
					page [i].transform.localPosition = new Vector3((i * 56) - (amount*0.5f * 56) + 28, 0, 0);

				} else {
					page [i].gameObject.SetActive (false);
				}
			}

			// The first dot is white and the rest gray, to match CenterOnFirstElement below;
			// CheckPages updates the colors afterwards.
			if (i != 0) {
				page [i].color = new Color32(80,80,80,255);
			} else {
				page [i].color = Color.white;
			}
		}
		centerOnChild.CenterOnFirstElement ();
	}

	/// <summary>
	/// The starting values -1 and None are the same sentinels ShowChord treats as "keep current";
	/// Generate replaces them with 0 and Major.
	/// </summary>
	int id = -1;
	ChordTools.ChordType quality = ChordTools.ChordType.None;
	/// <summary>
	/// A set to true targets the root row's scroller and false the type row's; B is the element
	/// index to center on.
	/// </summary>
	public void CenterOn(bool A, int B)
	{
		if(A == true)
		{
			centerOnChildFirst.CenterOnElement (B);
		}
		else
		{
			centerOnChildSecond.CenterOnElement (B);
		}
	}

	/// <summary>
	/// Flips the shared flag, then refreshes only the root labels, because the type row and the
	/// boards are left as they are.
	/// </summary>
	public void SharpOrFlat()
	{
		sharp = !sharp;
		ReGenerateFirstLine ();
	}

	/// <summary>
	/// Plays the board nearest the center of the board scroller, which must carry a ChordBoard
	/// component.
	/// </summary>
	public void PlayChord()
	{
		centerOnChild.closestTransform.gameObject.GetComponent<ChordBoard> ().PlayCurrentChord ();
	}

	/// <summary>
	/// A is ignored; visibility and orientation come from the settings. A left hand mirrors the
	/// hand image 180 degrees around Y before the boards are redrawn for the current selection.
	/// </summary>
	public void ChangeFingering(float A)
	{
		handImage.SetActive (SingletonBehaviour<GuitarTunaSettings>.Instance.showColorInfo);

		if (SingletonBehaviour<GuitarTunaSettings>.Instance.rightHand) {
			handImage.transform.localEulerAngles = Vector3.zero;
		} else {
			handImage.transform.localEulerAngles = new Vector3 (0, 180, 0);
		}
		ShowChord (id, quality);
	}

	/// <summary>
	/// A is ignored; every board, hidden or shown, gets the current rotation setting.
	/// </summary>
	public void ChangeRotation(float A)
	{
		bool rotate = SingletonBehaviour<GuitarTunaSettings>.Instance.privarenRotation;
		for (int i = 0; i < chordBoardScript.Length; i++) {
			chordBoardScript [i].Rotate (rotate);
		}
	}

	/// <summary>
	/// Returning early when the instrument is unchanged avoids destroying and rebuilding the type
	/// row and the boards. A switch also resets the selection through Generate.
	/// </summary>
	public void ChangeInstrument(TuningsAndInstruments.Instrument A)
	{
		if (currentInstrument == A)
			return;

		currentInstrument = A;
		synth.ChangeInstrument (currentInstrument);
		DeleteOldInstrumentStuff ();
		Generate ();
	}

	/// <summary>
	/// Does nothing before the root row exists. Otherwise it reruns Generate on the twelve existing
	/// buttons, found by the names given in GenerateFirstLine, with the same arguments, so no
	/// objects are created.
	/// </summary>
	void ReGenerateFirstLine()
	{
		if (gridFirst.childCount > 0) {
			GameObject button;
			ChordButton chordButton;

			for (int i = 0; i < 12; i++) {
				button = gridFirst.FindChild (TuningWindowScript.alphabet [i]).gameObject;
				chordButton = button.GetComponent<ChordButton> ();
				chordButton.Generate (24 + i);
			}
		}
	}

	/// <summary>
	/// Each board is named after its index and stored in the slot of the same index, which is the
	/// order ShowChord fills.
	/// </summary>
	void GenerateBoard()
	{
		GameObject newBoard;

		for (int i = 0; i < chordBoardScript.Length; i++) {
			if(currentInstrument == TuningsAndInstruments.Instrument.Ukulele)
				newBoard = Instantiate(chordUkuleleBoard) as GameObject;
			else
				newBoard = Instantiate(chordGuitarBoard) as GameObject;

			newBoard.transform.SetParent(gridChord);
			newBoard.transform.localScale = Vector3.one;
			newBoard.transform.localPosition = Vector3.zero;
			newBoard.transform.name = i.ToString();
			chordBoardScript [i] = newBoard.GetComponent<ChordBoard>();
		}
	}

	/// <summary>
	/// Each entry gives a chord type, an int, one fret per string (four for ukulele) and a flag.
	/// The order of first appearance of each type sets the order of the type row.
	/// </summary>
	public  List<ChordTools.FretboardChord> CreateDefaultUkuleleChordPrototypes()
	{
		List<ChordTools.FretboardChord> fretboardChord = new List<ChordTools.FretboardChord>();

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 0, new[] { 3, 0, 0, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 0, new[] { 3, 0, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 2, new[] { 0, 2, 2, 2 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 2, new[] { 0, 2, 2, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 5, new[] { 0, 1, 0, 2 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 5, new[] { 3, 1, 0, 2 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 5, new[] { 0, 1, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 7, new[] { 2, 3, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 9, new[] { 0, 0, 1, 2 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 9, new[] { 0, 0, 1, -1 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 9, new[] { 0, 0, 0, 2 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 9, new[] { 0, 0, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 0, new[] { 3, 3, 3, 0 }, false));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 2, new[] { 0, 1, 2, 2 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 2, new[] { 0, 1, 2, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 4, new[] { 2, 3, 4, 0 }, false));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 5, new[] { 3, 1, 0, 1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 6, new[] { 0, 2, 1, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 6, new[] { 0, 2, 1, 2 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 7, new[] { 1, 3, 2, 0 }, true));


		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Fifth, 0, new[] { -1, 3, 0, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Fifth, 0, new[] { 3, 3, 0, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Fifth, 7, new[] {-1, 3, 2, 0 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh, 0, new[] { 1, 0, 0, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh, 0, new[] { 1, 0, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh, 2, new[] { 0, 2, 0, 2 }, false));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh, 4, new[] { 2, 0, 2, 1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh, 7, new[] { 2, 1, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh, 9, new[] { 0, 0, 1, 0 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MajorSeventh, 0, new[] { 2, 0, 0, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MajorSeventh, 0, new[] { 2, 0, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MajorSeventh, 7, new[] { 2, 2, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MajorSeventh, 10, new[] { 0, 1, 2, 3 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MinorSeventh, 7, new[] { 1, 1, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MinorSeventh, 9, new[] { 0, 0, 0, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MinorSeventh, 1, new[] { 2, 0, 1, 1 }, true));
		return fretboardChord;
	}

	/// <summary>
	/// Same layout as the ukulele list, but with six frets per entry. It covers twelve chord types,
	/// which gives the twelve type-row buttons.
	/// </summary>
	public  List<ChordTools.FretboardChord> CreateDefaultGuitarChordPrototypes()
	{
		List<ChordTools.FretboardChord> fretboardChord = new List<ChordTools.FretboardChord>();

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 0, new[] { 0, 1, 0, 2, 3, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 9, new[] { 0, 2, 2, 2, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 4, new[] { 0, 0, 1, 2, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 4, new[] { -1, 0, 1, 2, 2, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 4, new[] { 0, 0, 1, 2, -1, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 4, new[] { -1, -1, 1, 2, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 2, new[] { 2, 3, 2, 0, -1, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Major, 7, new[] { 3, 0, 0, 0, 2, 3 }, false));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 9, new[] { 0, 1, 2, 2, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 4, new[] { 0, 0, 0, 2, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Minor, 2, new[] { 1, 3, 2, 0, -1, -1 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Fifth, 9, new[] { -1, -1, 2, 2, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Fifth, 9, new[] { -1, -1, -1, 2, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Fifth, 4, new[] { -1, -1, -1, 2, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Fifth, 4, new[] { -1, -1, -1, -1, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Fifth, 2, new[] { -1, 3, 2, 0, -1, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Fifth, 2, new[] { -1, -1, 2, 0, -1, -1 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh, 11, new[] { -1, 0, 2, 1, 2, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh, 11, new[] { 2, 0, 2, 1, 2, -1 }, false));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh, 9, new[] { 0, 2, 0, 2, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh, 4, new[] { 0, 0, 1, 0, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh, 2, new[] { 2, 1, 2, 0, -1, -1 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MajorSeventh, 0, new[] { 0, 0, 0, 2, 3, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MajorSeventh, 9, new[] { 0, 2, 1, 2, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MajorSeventh, 4, new[] { -1, 0, 1, 1, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MajorSeventh, 4, new[] { -1, 0, 1, 1, -1, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MajorSeventh, 2, new[] { 2, 2, 2, 0, -1, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MajorSeventh, 5, new[] { 0, 1, 2, 3, -1, -1 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MinorSeventh, 9, new[] { 0, 1, 0, 2, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MinorSeventh, 4, new[] { 0, 0, 0, 0, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.MinorSeventh, 2, new[] { 1, 1, 2, 0, -1, -1 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Sus4, 9, new[] { 0, 3, 2, 2, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Sus4, 4, new[] { 0, 0, 2, 2, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Sus4, 2, new[] { 3, 3, 2, 0, -1, -1 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Add9, 0, new[] { 0, 3, 0, 2, 3, -1 }, false));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Add9, 4, new[] { 2, 0, 1, 2, -1, -1 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Sus2, 9, new[] { 0, 0, 2, 2, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Sus2, 2, new[] { 0, 3, 2, 0, -1, -1 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.SeventhSus4, 9, new[] { 0, 3, 0, 2, 0, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.SeventhSus4, 4, new[] { 0, 0, 2, 0, 2, 0 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.SeventhSus4, 2, new[] { 3, 1, 2, 0, -1, -1 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.SeventhSharp9, 10, new[] { -1, 2, 1, 0, 1, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.SeventhSharp9, 3, new[] { 2, 2, 0, 1, -1, -1 }, true));

		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh9, 10, new[] { -1, 1, 1, 0, 1, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh9, 10, new[] { 1, 1, 1, 0, 1, -1 }, true));
		fretboardChord.Add(new ChordTools.FretboardChord(ChordTools.ChordType.Seventh9, 3, new[] { 1, 2, 0, 1, -1, -1 }, true));
		return fretboardChord;
	}
}
