using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Answer button panel for the quiz. The arrays buttons, gradients, correctParticles and
/// wrongParticles are indexed in parallel, so they must have the same length and order.
/// </summary>
public class Buttons : MonoBehaviour {

	public Image[] buttons;
	public Image[] gradients;
	public GameObject[] correctParticles;
	public GameObject[] wrongParticles;

	#region Sounds mehtods
	public delegate void MiniGameButtons_Callback ();
	public static event MiniGameButtons_Callback OnShowButtonText;
	public static event MiniGameButtons_Callback OnCorrectAnswer;
	public static event MiniGameButtons_Callback OnWrongAnswer;
	#endregion

	/// <summary>
	/// Index of the button the player picked this round, or -1 when no answer is taken yet. Stays
	/// set until Diagrams raises OnButtonResetPressed, so further clicks are ignored.
	/// </summary>
	int pressed = -1;
	/// <summary>
	/// Index of the winning button as set by Diagrams. At -1 no press can match, so every answer
	/// counts as wrong.
	/// </summary>
	int correct = -1;

	#region Animation Names
	const string FlipAnimationName = "FlipButtons";
	const string BounceOutAnimationName = "BounceOut";
	#endregion

	#region Gameobject Callbacks
	/// <summary>
	/// Reset runs before the subscriptions, so buttons take their default look even if no Diagrams
	/// event has fired yet.
	/// </summary>
	private void Awake() {
		Reset ();

		Diagrams.OnButtonReset += Reset;
		Diagrams.OnButtonResetPressed += ResetPressed;
		Diagrams.OnButtonNewRound += NewRound;
		Diagrams.OnButtonSetText += SetText;
		Diagrams.OnButtonSetCorrect += SetCorrect;
		Diagrams.OnButtonsColorBack += ColorButtonsBack;
		Diagrams.OnButtonDisable += Disable;
		Diagrams.OnButtonEnable += Enable;
	}

	/// <summary>
	/// Events are static, so handlers must be removed here, or a destroyed panel would still be
	/// called.
	/// </summary>
	private void OnDestroy() {
		Diagrams.OnButtonReset -= Reset;
		Diagrams.OnButtonResetPressed -= ResetPressed;
		Diagrams.OnButtonNewRound -= NewRound;
		Diagrams.OnButtonSetText -= SetText;
		Diagrams.OnButtonSetCorrect -= SetCorrect;
		Diagrams.OnButtonsColorBack -= ColorButtonsBack;
		Diagrams.OnButtonDisable -= Disable;
		Diagrams.OnButtonEnable -= Enable;
	}

	void OnEnable() {
		// set all alraedy prepared button to invisible
		foreach(Image imageButton in buttons) {
			imageButton.transform.parent.gameObject.SetActive(false);
		}

		// block the buttons (there is no text)
		if(Games.gameType == 1 || Games.gameType == 2) {
			SetText(0, string.Empty);
			SetText(1, string.Empty);
			SetText(2, string.Empty);
			SetText(3, string.Empty);
		}
	}

	/// <summary>
	/// Hides the button with the given index.
	/// </summary>
	void Disable(int A) {
		// Game types 3 to 6 keep the buttons hidden, so show and hide requests are ignored for
		// them.
		if(Games.gameType == 3 || Games.gameType == 4 || Games.gameType == 5 || Games.gameType == 6) return;
		buttons[A].transform.parent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the button with the given index.
	/// </summary>
	void Enable(int A) {
		if(Games.gameType == 3 || Games.gameType == 4 || Games.gameType == 5 || Games.gameType == 6) return;
		buttons[A].transform.parent.gameObject.SetActive(true);
	}
	#endregion

	#region Button Texts and new Round
	/// <summary>
	/// Converts all button previews to default.
	/// </summary>
	void Reset () {
		// In game types 3 to 6 the buttons are hidden and not reset.
		if(Games.gameType == 3 || Games.gameType == 4 || Games.gameType == 5 || Games.gameType == 6) {
			foreach(Image imageButton in buttons) {
				imageButton.transform.parent.gameObject.SetActive(false);
			}
			return;
		}

		foreach(Image imageButton in buttons) {
			imageButton.transform.parent.gameObject.SetActive(true);
		}

		// Loops over buttons.Length, so the other three arrays must have at least as many entries.
		for(int i = 0; i < buttons.Length; i++) {
			buttons[i].transform.localScale = Vector3.one;
			gradients[i].color = new Color(1f, 1f, 1f, 0f);

			wrongParticles[i].gameObject.SetActive(false);
			correctParticles[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Preparation for the another round.
	/// </summary>
	void NewRound() {
		// flip
		GetComponent<Animation>()[FlipAnimationName].speed = 1f;
		GetComponent<Animation>().Play(FlipAnimationName, PlayMode.StopAll);
	}

	/// <summary>
	/// Sets which button leads to victory.
	/// </summary>
	void SetCorrect(int A) {
		correct = A;
	}

	/// <summary>
	/// Changes text shown on button
	/// </summary>
	void SetText (int A, string B) {
		// Setting a text also clears this button's highlight and particles from the previous
		// round.
		buttons[A].GetComponentInChildren<Text>().text = B;

		buttons[A].transform.localScale = Vector3.one;
		gradients[A].color = new Color(1f, 1f, 1f, 0f);

		wrongParticles[A].gameObject.SetActive(false);
		correctParticles[A].gameObject.SetActive(false);
	}
	#endregion

	#region Button Pressed 1, 2, 3 and 4
	/// <summary>
	/// OnClick event for button no. 1. If nothing was pressed before, start checking pressed button.
	/// </summary>
	void Pressed1 () {
		// Only the first press in a round counts; later presses return until ResetPressed.
		if(pressed != -1) return;

		pressed = 0;
		CheckPressed();
	}

	/// <summary>
	/// OnClick event for button no. 2. If nothing was pressed before, start checking pressed button.
	/// </summary>
	void Pressed2 () {
		if(pressed != -1) return;

		pressed = 1;
		CheckPressed();
	}

	/// <summary>
	/// OnClick event for button no. 3. If nothing was pressed before, start checking pressed button.
	/// </summary>
	void Pressed3 () {
		if(pressed != -1) return;
		
		pressed = 2;
		CheckPressed();
	}

	/// <summary>
	/// OnClick event for button no. 4. If nothing was pressed before, start checking pressed button.
	/// </summary>
	void Pressed4 () {
		if(pressed != -1) return;

		pressed = 3;
		CheckPressed();
	}
	#endregion
	
	void ResetPressed() {
		pressed = -1;
	}

	/// <summary>
	/// Checks, if pressed button is correct.
	/// </summary>
	void CheckPressed () {
		// With correct still at -1, no index from 0 to 3 matches and the press counts as wrong.
		if(pressed == correct) {
			Correct();
		} else {
			Wrong();
		}
	}

	/// <summary>
	/// Correct button has been pressed, so highlight and send the informaton back to Diagracs (start new round).
	/// </summary>
	void Correct () {
		// Green highlight for the right answer; DisableCorrectHighlight clears it 1.5 seconds
		// later.
		buttons[pressed].transform.GetComponent<Image>().color = new Color32(138, 255, 0, 255);
		gradients[pressed].color = new Color32(138, 255, 0, 255);
		
		correctParticles[pressed].gameObject.SetActive(true);
		// The index is passed by value, so the coroutine clears the right button even if pressed
		// changes before it runs.
		StartCoroutine(DisableCorrectHighlight(pressed));

		if(OnCorrectAnswer != null) OnCorrectAnswer();
	}

	/// <summary>
	/// Disables the highlight of correct button after some time.
	/// </summary>
	IEnumerator DisableCorrectHighlight (int index) {
		yield return new WaitForSeconds(1.5f);
		buttons[index].transform.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
		gradients[index].color = new Color(1f, 1f, 1f, 0f);
		
		correctParticles[index].gameObject.SetActive(false);
	}

	/// <summary>
	/// Wrong button has been pressed, so highlight it.
	/// </summary>
	void Wrong () {
		// Orange highlight for a wrong answer. It stays until ColorButtonsBack or a new SetText.
		buttons[pressed].transform.GetComponent<Image>().color = new Color32(255, 90, 0, 255);
		buttons[pressed].GetComponent<Animation>().Play(BounceOutAnimationName, PlayMode.StopAll);
		gradients[pressed].color = new Color32(255, 90, 0, 255);

		wrongParticles[pressed].gameObject.SetActive(true);
		if(OnWrongAnswer != null) OnWrongAnswer();
	}

	/// <summary>
	/// Disables the gradiend of wrong button after some time.
	/// </summary>
	IEnumerator DisableGradient (int index) {
		yield return new WaitForSeconds(0.2f);
		gradients[index].color = new Color(1f, 1f, 1f, 0f);
	}

	/// <summary>
	/// Converts all buttons to default.
	/// </summary>
	void ColorButtonsBack() {
		// Only the button colours are reset; the gradients and particles keep their state.
		foreach(Image button in buttons) {
			button.color = new Color(1f, 1f, 1f, 1f);
		}
	}

	/// <summary>
	/// Callback witch invokes OnShowButtonText event.
	/// </summary>
	void ChangeText () {
		if(OnShowButtonText != null) OnShowButtonText();
	}
}
