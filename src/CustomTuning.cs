/*
 * Edits a six-string custom tuning held in midi, where index 0 is the lowest peg. Peg buttons call
 * ReciveNewPeg, which filters the note list to that peg's range. Clicks on list items call
 * ReciveNewMidi, which stores the note and relabels the button. The note list is built once in
 * Start from the lowest note in midiMin up to the highest in midiMax. Save, raised through
 * PopupsWindow.OnSave, passes midi to the first free saved slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomTuning : MonoBehaviour
{
	public int[] midi { get; set; }

	private void Awake()
	{
		// The event is static, so OnDestroy must remove this handler, or the event would keep
		// calling a destroyed object.
		PopupsWindow.OnSave += new PopupsWindow.PopupsWindow_Callback<string>(this.Save);
		this.tuningsAndInstruments = SingletonBehaviour<TuningsAndInstruments>.Instance;
		this.midi = new int[]
		{
			40,
			45,
			50,
			55,
			59,
			64,
			0,
			0,
			0,
			0,
			0,
			0
		};
		// Runs after midi is filled because it reads midi to label the buttons.
		this.SetInstrument();
	}

	private void Start()
	{
		this.SetScroll();
	}

	private void OnDestroy()
	{
		PopupsWindow.OnSave -= new PopupsWindow.PopupsWindow_Callback<string>(this.Save);
	}

	public void ReciveNewMidi(int note)
	{
		if (this.buttonActive < 0 || this.buttonActive > 5)
		{
			UnityEngine.Debug.LogWarning("Recive New " + this.buttonActive);
			return;
		}
		this.midi[this.buttonActive] = note;
		// Buttons are stored in reverse peg order, so peg 0 is shown by buttons[5].
		this.buttons[5 - this.buttonActive].Set(note);
	}

	public void ReciveNewPeg(int peg)
	{
		this.buttonActive = peg;
		this.ResetScroll(peg);
	}

	private void SetInstrument()
	{
		// Buttons are child objects named "0" to "5"; button i shows peg 5 - i.
		Transform transform = this.instrumentRoot.transform.Find("AcousticGuitar/Buttons");
		for (int i = 0; i < 6; i++)
		{
			Transform transform2 = transform.Find(i.ToString());
			this.buttons[i] = transform2.gameObject.GetComponent<CustomTuningButton>();
			this.buttons[i].custom = this;
			this.buttons[i].Set(this.midi[5 - i]);
		}
		this.buttonActive = 0;
	}

	private void ChangeHand(bool isDefaultHand)
	{
		Transform transform;
		if (SingletonBehaviour<GuitarTunaSettings>.Instance.acousticHeadstock)
		{
			transform = this.instrumentRoot.Find("AcousticGuitar(Clone)");
		}
		else
		{
			transform = this.instrumentRoot.Find("ElectricGuitar(Clone)");
		}
		if (transform == null)
		{
			if (!SingletonBehaviour<GuitarTunaSettings>.Instance.acousticHeadstock)
			{
				transform = this.instrumentRoot.Find("AcousticGuitar(Clone)");
			}
			else
			{
				transform = this.instrumentRoot.Find("ElectricGuitar(Clone)");
			}
			// When the preferred clone is missing, the other clone is looked up and deactivated,
			// and the buttons are rebound before the rotations below are applied to it.
			transform.gameObject.SetActive(false);
			this.SetInstrument();
		}
		for (int i = 0; i < 6; i++)
		{
			Transform transform2;
			if (!isDefaultHand)
			{
				transform2 = transform.Find("Buttons/" + i);
				// A 180 degree turn about Y mirrors the part for the non-default hand.
				transform2.localEulerAngles = new Vector3(0f, 180f, 0f);
			}
			else
			{
				transform2 = transform.Find("Buttons/" + i);
				transform2.localEulerAngles = Vector3.zero;
			}
		}
		if (!SingletonBehaviour<GuitarTunaSettings>.Instance.acousticHeadstock)
		{
			if (!isDefaultHand)
			{
				Transform transform2 = transform.Find("Pegs");
				// Only the electric headstock shifts its pegs and head sideways, to -30 or 30 on
				// x.
				transform2.localPosition = new Vector3(-30f, 0f, 0f);
				transform2 = transform.Find("Head");
				transform2.localPosition = new Vector3(-30f, 60f, 0f);
			}
			else
			{
				Transform transform2 = transform.Find("Pegs");
				transform2.localPosition = new Vector3(30f, 0f, 0f);
				transform2 = transform.Find("Head");
				transform2.localPosition = new Vector3(30f, 60f, 0f);
			}
		}
		if (!isDefaultHand)
		{
			Transform transform2 = transform.Find("Pegs");
			transform2.localEulerAngles = new Vector3(0f, 180f, 0f);
			transform2 = transform.Find("Arrows");
			transform2.localEulerAngles = new Vector3(0f, 180f, 0f);
			transform2 = transform.Find("Buttons");
			transform2.localEulerAngles = new Vector3(0f, 180f, 0f);
		}
		else
		{
			Transform transform2 = transform.Find("Pegs");
			transform2.localEulerAngles = Vector3.zero;
			transform2 = transform.Find("Arrows");
			transform2.localEulerAngles = Vector3.zero;
			transform2 = transform.Find("Buttons");
			transform2.localEulerAngles = Vector3.zero;
		}
	}

	private void SetScroll()
	{
		// The loop is inclusive from 33 to 76, which makes 44 items, and list[i] holds note 33 +
		// i.
		for (int i = 0; i <= this.midiMax[5] - this.midiMin[0]; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.prefab);
			gameObject.transform.SetParent(this.grid.transform);
			gameObject.transform.localScale = Vector3.one;
			this.list.Add(gameObject);
			CustomTuningListItem component = gameObject.GetComponent<CustomTuningListItem>();
			if (i < TuningWindowScript.alphabet.Length)
			{
				// Names take the prefix "a", then "b", then "c", each followed by an alphabet
				// entry, with the index restarting for each prefix.
				gameObject.name = "a" + TuningWindowScript.alphabet[i];
			}
			else if (i < TuningWindowScript.alphabet.Length * 2 - 2)
			{
				gameObject.name = "b" + TuningWindowScript.alphabet[i - TuningWindowScript.alphabet.Length];
			}
			else
			{
				gameObject.name = "c" + TuningWindowScript.alphabet[i - TuningWindowScript.alphabet.Length * 2];
			}
			if (component != null)
			{
				component.custom = this;
				component.Generate(this.midiMin[0] + i);
			}
			// Note 40 is the default for peg 0, and peg 0 is selected first, so its item starts
			// highlighted and centred.
			if (this.midiMin[0] + i == 40)
			{
				this.centerOnTrans = gameObject.transform;
				component.HighLightButton();
			}
			// Items above peg 0's maximum of 52 start hidden, matching the first peg's range.
			if (this.midiMin[0] + i > this.midiMax[0])
			{
				gameObject.SetActive(false);
			}
		}
		base.StartCoroutine(this.CenterOnChild());
	}

	public void CenterOnChildTrans(Transform target)
	{
		this.centerOnTrans = target;
		base.StartCoroutine(this.CenterOnChild());
	}

	private IEnumerator CenterOnChild()
	{
		// Waits 0.1 s before each of the two centring calls, and does nothing when no centring
		// component is assigned.
		yield return new WaitForSeconds(0.1f);
		if (this.centerOnChild != null)
		{
			this.centerOnChild.CenterOnElement(this.centerOnTrans);
		}
		yield return new WaitForSeconds(0.1f);
		if (this.centerOnChild != null)
		{
			this.centerOnChild.CenterOnElement(this.centerOnTrans);
		}
		yield break;
	}

	private void ResetScroll(int peg)
	{
		if (peg < 0 || peg > 5)
		{
			UnityEngine.Debug.LogWarning("ResetScroll peg " + peg);
			return;
		}
		// For peg 2 (38 to 62), items 5 to 29 stay active; with midi[2] = 50, item 17 is
		// highlighted.
		for (int i = 0; i <= this.midiMax[5] - this.midiMin[0]; i++)
		{
			if (this.midiMin[0] + i > this.midiMax[peg])
			{
				if (this.list[i].activeSelf)
				{
					this.list[i].SetActive(false);
				}
			}
			else if (this.midiMin[0] + i < this.midiMin[peg])
			{
				if (this.list[i].activeSelf)
				{
					this.list[i].SetActive(false);
				}
			}
			else if (!this.list[i].activeSelf)
			{
				this.list[i].SetActive(true);
			}
			if (this.midiMin[0] + i == this.midi[peg])
			{
				this.centerOnTrans = this.list[i].transform;
				this.list[i].GetComponent<CustomTuningListItem>().HighLightButton();
			}
		}
		base.StartCoroutine(this.CenterOnChild());
	}

	public void Save(string tuningName)
	{
		int slot = -1;
		// Slots 0 to 2 are free when their stored name is missing or "empty". If all three are
		// taken, slot stays -1, so alphabet[0] and slot -1 are passed on.
		for (int i = 0; i < 3; i++)
		{
			string savedName = PlayerPrefs.GetString("CT_" + i + "_Name", "empty");
			if (savedName.Equals("empty"))
			{
				slot = i;
				break;
			}
		}
		this.tuningsAndInstruments.ApplyCustomTuning("d0" + TuningWindowScript.alphabet[slot + 1] + "_" + tuningName, slot, this.midi);
	}

	public CustomTuningListItem prevNote;

	public GameObject prefab;

	public UGUICenterOnChild centerOnChild;

	public Transform centerOnTrans;

	public GameObject grid;

	public Transform instrumentRoot;

	public Transform scrollLine;

	private TuningsAndInstruments tuningsAndInstruments;

	private int buttonActive;

	private CustomTuningButton[] buttons = new CustomTuningButton[6];

	/// <summary>
	/// Lowest allowed note per peg, indexed like midi.
	/// </summary>
	private readonly int[] midiMin = new int[]
	{
		33,
		35,
		38,
		43,
		47,
		52
	};

	/// <summary>
	/// Highest allowed note per peg; midiMax[5] bounds the whole note list.
	/// </summary>
	private readonly int[] midiMax = new int[]
	{
		52,
		57,
		62,
		67,
		71,
		76
	};

	private List<GameObject> list = new List<GameObject>();
}
