using UnityEngine;

/// <summary>
/// A chord of a pack on the custom pack screen: a tap picks it or puts it back; a locked pack's
/// chord asks for the unlock instead.
/// </summary>
public class CustomPackChordButton : MonoBehaviour
{
	public int packIndex;
	public int chordIndex;
	public CustomPackMenu menu;

	/// <summary>
	/// Shown while the chord is picked.
	/// </summary>
	public GameObject selectedMark;

	bool selected;

	public void Pressed()
	{
		if (!CustomPackMenu.CheckPacks(packIndex))
		{
			menu.ShowUnlock();
			return;
		}
		selected = !selected;
		selectedMark.SetActive(selected);
		menu.ChordPressed(selected, chordIndex, packIndex);
	}
}
