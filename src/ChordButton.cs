/*
 * One button in the library's two chord rows: the top row picks a root note by id, and the bottom
 * row picks a chord quality. A click highlights the button, dims the previously highlighted one in
 * the same row through references kept on MainLibrary, and asks MainLibrary to show and center the
 * chord. mainLibrary must be set before any click.
 */
using Drasaren.WelEvaluator;
using UnityEngine;
using UnityEngine.UI;

public class ChordButton : MonoBehaviour
{
	public MainLibrary mainLibrary{ get; set; }
	public int id = 0;
	public Text text;
	public bool topList = true;
	public ChordTools.ChordType chordQuality = ChordTools.ChordType.None;

	void Awake ()
	{
		text.color = Color.grey;
	}

	//Generate a chord button with a chord ID
	public void Generate (int A)
	{

		// The label is the localized note name for this id, using the library's sharp setting.
		text.text = Tuner2.GetLocalizedNoteName (A, GuitarTunaSettings.Instance.conventionLanguage, MainLibrary.sharp);
	}

	//Generate a chord button with a chord quality
	public void Generate (ChordTools.ChordType A)
	{
		chordQuality = A;

		// Chord types not listed leave the label text unchanged.
		text.fontSize = 70;
		switch (chordQuality) {
		case ChordTools.ChordType.Major:
			text.text = "major";
			break;
		case ChordTools.ChordType.Minor:
			text.text = "minor";
			break;
		case ChordTools.ChordType.Fifth:
			text.text = "5";
			break;
		case ChordTools.ChordType.Seventh:
			text.text = "7";
			break;
		case ChordTools.ChordType.MajorSeventh:
			text.text = "maj7";
			break;
		case ChordTools.ChordType.MinorSeventh:
			text.text = "m7";
			break;
		case ChordTools.ChordType.Sus4:
			text.text = "sus4";
			break;
		case ChordTools.ChordType.Add9:
			text.text = "add9";
			break;
		case ChordTools.ChordType.Sus2:
			text.text = "sus2";
			break;
		case ChordTools.ChordType.SeventhSus4:
			text.text = "7sus4";
			break;
		case ChordTools.ChordType.MajorFirstInversion:
			text.text = "/";
			break;
		case ChordTools.ChordType.SeventhSharp9:
			text.text = "7#9";
			break;
		case ChordTools.ChordType.Seventh9:
			text.text = "9";
			break;
		}
	}

	//When I am clicked
	public void Clicked ()
	{
		HighLightButton ();

		// The top row passes its id with no quality; the bottom row passes -1 as the id together
		// with its quality.
		if (topList) {
			mainLibrary.ShowChord (id, ChordTools.ChordType.None);
			mainLibrary.CenterOn (true, id);
		} else {
			mainLibrary.ShowChord (-1, chordQuality);
			mainLibrary.CenterOn (false, id);
		}
	}

	//Highlight me
	public void HighLightButton ()
	{
		// Must run before this button is stored as the previous one, since it reads that reference
		// to dim the old highlight. Clicking the same button dims it and then highlights it again.
		DisableHighLight ();

		text.color = Color.white;

		if (topList) {
			text.font = mainLibrary.boldFont;
		}

		if (topList) {
			mainLibrary.prevChordLine1 = this;
		} else {
			mainLibrary.prevChordLine2 = this;
		}
	}

	//Disable highlight
	void DisableHighLight ()
	{
		Text prevText = null;

		if (topList) {
			if (mainLibrary.prevChordLine1 != null) {
				// The label is found through a child named LetterDNCF, so the previous button
				// needs that child with a Text.
				prevText = mainLibrary.prevChordLine1.transform.Find ("LetterDNCF").GetComponent<Text> ();
			}
		} else {
			if (mainLibrary.prevChordLine2 != null) {
				prevText = mainLibrary.prevChordLine2.transform.Find ("LetterDNCF").GetComponent<Text> ();
			}
		}

		if (prevText != null) {
			prevText.color = Color.grey;
			prevText.font = mainLibrary.normalFont;
		}

	}
}
