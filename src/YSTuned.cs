/*
 * Handles the popup shown after tuning. It plays its show animation and may swap its text for an
 * A/B test value. Its button then sends the user either through ABTests.SendClick or to a main
 * screen via the static OnOpenScreen event, and hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class YSTuned : MonoBehaviour {

	public Animation myAnimation;
	public BoxCollider boxCollider;
    public Text text;

	public static event YSTuned_Callback<AppConstants.MainScreens> OnOpenScreen;

	void OnEnable()
	{
		// Disables the collider while the ShowTuned animation plays.
		if (gameObject.activeSelf) {
			if (boxCollider != null)
				boxCollider.enabled = false;

			if (myAnimation != null)
				myAnimation.Play ("ShowTuned");
		}
	}

    void Start()
    {
        // Start runs once, so the A/B text replaces the localized text only on the first enable;
        // an empty A/B value keeps the localized text.
        if (ABTests.listABText[ABText.GUITAR_TUNED_TEXT].Length > 0)
        {
            text.GetComponent<LocalizeUGUI>().enabled = false;
            text.text = ABTests.listABText[ABText.GUITAR_TUNED_TEXT];
        }

        FlurryStuff.Instance.SendToFlurry("TunedPopUpOpen");
    }

	public void ButtonPressed()
	{
		// TunedYS is recorded only when this button is used; KillIt closes the popup without it.
		PlayerPrefs.SetInt ("TunedYS", 1);
		PlayerPrefs.Save ();

		if (boxCollider != null)
			boxCollider.enabled = false;

        FlurryStuff.Instance.SendToFlurry("YS_TunedButton_Pressed");
               

        // The A/B link value decides the target: a URL opens externally, SONGS or GAME picks a
        // screen, and anything else, including empty, goes to Privaren.
        if (ABTests.listABText[ABText.GUITAR_TUNED_LINK].StartsWith("http"))
        {
            ABTests.GetInstance().SendClick(ABText.TUNING, ABTests.listABText[ABText.GUITAR_TUNED_LINK], true);
        }

        else if (ABTests.listABText[ABText.GUITAR_TUNED_LINK] == "SONGS")
        {
            //Open SONGS SCREEN

            if (OnOpenScreen != null)
                OnOpenScreen(AppConstants.MainScreens.Songs);
        }
        else if (ABTests.listABText[ABText.GUITAR_TUNED_LINK] == "GAME")
        {
            //Open GAMES SCREEN

            if (OnOpenScreen != null)
                OnOpenScreen(AppConstants.MainScreens.Games);
        }
        else
        {
            //Open Privaren       
            if (OnOpenScreen != null)
            OnOpenScreen (AppConstants.MainScreens.Privaren);
        }

		// Hidden after the event fires, so listeners run while the popup is still active.
		this.gameObject.SetActive (false);
	}

	public void KillIt()
	{
		if (boxCollider != null)
			boxCollider.enabled = false;

		FlurryStuff.Instance.SendToFlurry("TunedPopUpClosed");	
		this.gameObject.SetActive (false);
	}


    public delegate void YSTuned_Callback<T>(T parameter);
}
