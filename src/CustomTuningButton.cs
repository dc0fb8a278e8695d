/*
 * Each button stands for one string and takes its id from its object name, counted in reverse:
 * with six strings, "0" becomes id 5. Activate tells CustomTuning which peg is selected and raises
 * the static OnPressed. Every other button then switches to its inactive look, and the button with
 * id 0 activates itself in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomTuningButton : MonoBehaviour
{
	public static event CustomTuningButton.CustomTuningButton_Callback<int> OnPressed;

	private void Awake()
	{
		this.id = int.Parse(base.transform.name);
		this.id = TuningsAndInstruments.howManyStrings - 1 - this.id;
		CustomTuningButton.OnPressed += new CustomTuningButton.CustomTuningButton_Callback<int>(this.Disable);
		this.arrowGO.SetActive(false);
	}

	private void Start()
	{
		if (this.id == 0)
		{
			this.Activate();
		}
	}

	private void OnDestroy()
	{
		// Removes this handler from the static event so a destroyed button is no longer called.
		CustomTuningButton.OnPressed -= new CustomTuningButton.CustomTuningButton_Callback<int>(this.Disable);
	}

	public void Set(int note)
	{
		this.letter.text = Drasaren.WelEvaluator.Tuner2.GetLocalizedNoteName(note, SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp);
	}

	public void Activate()
	{
		this.custom.ReciveNewPeg(this.id);
		this.activeBackground.SetActive(true);
		this.inactiveBackground.SetActive(false);
		this.activePeg.SetActive(true);
		this.inactivePeg.SetActive(false);
		this.letter.color = new Color32(70, 70, 70, byte.MaxValue);
		this.letter.font = SingletonBehaviour<FontManager>.Instance.GetBold();
		if (CustomTuningButton.OnPressed != null)
		{
			CustomTuningButton.OnPressed(this.id);
		}
	}

	public void Disable(int pressedId)
	{
		// The pressed button receives its own event too; this check keeps its active look.
		if (pressedId == this.id)
		{
			return;
		}
		this.activeBackground.SetActive(false);
		this.inactiveBackground.SetActive(true);
		this.activePeg.SetActive(false);
		this.inactivePeg.SetActive(true);
		this.letter.color = Color.white;
		this.letter.font = SingletonBehaviour<FontManager>.Instance.GetRegular();
	}

	private int id;

	public CustomTuning custom;

	public Text letter;

	public GameObject activeBackground;

	public GameObject inactiveBackground;

	public GameObject activePeg;

	public GameObject inactivePeg;

	public GameObject arrowGO;

	public delegate void CustomTuningButton_Callback<T>(T parameter);
}
