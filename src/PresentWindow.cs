/*
 * Holds one round's chords and shows one at a time, wrapping at both ends; each chord shown is
 * named in chordName and raised through OnPresentChord.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Before a mini-game round: the round's chords, one at a time on the present screen's board.
/// </summary>
public class PresentWindow : MonoBehaviour
{
	public delegate void PresentWindow_Callback<T>(T parameter);

	public static event PresentWindow_Callback<AppConstants.Chords> OnPresentChord;

	public Text chordName;

	List<AppConstants.Chords> chords = new List<AppConstants.Chords>();

	public int CurrentIndex { get; private set; }

	public void Show(List<AppConstants.Chords> roundChords)
	{
		chords = roundChords;
		ShowChord(0);
	}

	public void Next()
	{
		// Past the last chord goes back to the first.
		ShowChord(CurrentIndex + 1 < chords.Count ? CurrentIndex + 1 : 0);
	}

	public void Previous()
	{
		// With an empty list this gives -1, which ShowChord ignores.
		ShowChord(CurrentIndex > 0 ? CurrentIndex - 1 : chords.Count - 1);
	}

	void ShowChord(int index)
	{
		// An out-of-range index, as any index of an empty list, leaves CurrentIndex and the screen
		// unchanged.
		if (index < 0 || index >= chords.Count)
		{
			return;
		}
		CurrentIndex = index;
		if (chordName != null)
		{
			chordName.text = chords[index].name;
		}
		if (OnPresentChord != null)
		{
			OnPresentChord(chords[index]);
		}
	}
}
