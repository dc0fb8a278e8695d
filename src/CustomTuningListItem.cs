/*
 * Represents one note in the scroll list. Generate stores the note and shows its localized name
 * with a subscript octave digit. Clicked highlights the item, sends the note to the active peg and
 * centres the list on it. The highlight is tracked through custom.prevNote, so custom must be set
 * before highlighting.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomTuningListItem : MonoBehaviour
{
	public CustomTuning custom { get; set; }

	public void Awake()
	{
		this.letter.color = Color.grey;
	}

	public void Generate(int note)
	{
		this.midi = note;
		this.letter.text = Drasaren.WelEvaluator.Tuner2.GetLocalizedNoteName(note, SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp);
		switch (Drasaren.WelEvaluator.Tuner2.GetOctave(note))
		{
		case 0:
			this.letter.text += '₀';
			return;
		case 1:
			this.letter.text += '₁';
			return;
		case 2:
			this.letter.text += '₂';
			return;
		case 3:
			this.letter.text += '₃';
			return;
		case 4:
			this.letter.text += '₄';
			return;
		case 5:
			this.letter.text += '₅';
			return;
		case 6:
			this.letter.text += '₆';
			return;
		case 7:
			this.letter.text += '₇';
			return;
		case 8:
			this.letter.text += '₈';
			return;
		case 9:
			this.letter.text += '₉';
			return;
		// Octaves outside 0 to 9 get no subscript.
		default:
			return;
		}
	}

	public void Clicked()
	{
		this.HighLightButton();
		this.custom.ReciveNewMidi(this.midi);
		this.custom.CenterOnChildTrans(base.transform);
	}

	public void HighLightButton()
	{
		// Resets the previous item to grey at size 90 before this one becomes white at size 120.
		this.DisableHighLight();
		this.letter.color = Color.white;
		this.letter.fontSize = 120;
		this.custom.prevNote = this;
	}

	private void DisableHighLight()
	{
		if (this.custom.prevNote != null)
		{
			// Reaches the previous item's label through its child named "Text" rather than its
			// letter field.
			Text component = this.custom.prevNote.transform.Find("Text").GetComponent<Text>();
			if (component != null)
			{
				component.color = Color.grey;
				component.fontSize = 90;
			}
		}
	}

	public Text letter;

	private int midi;
}
