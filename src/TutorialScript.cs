/*
 * Decides whether a one-time tutorial popup should appear, and shows at most one at a time. Show
 * first checks WarningPopUp.warningActive and the shared tutorialState. It then tests, per
 * tutorial type, a first-run flag in GuitarTunaSettings together with the current instrument or
 * the session count. On a match it records a key with SaveInt, sets the in-memory flag and opens a
 * WarningPopUp or PromodePopup window. The chosen type stays in tutorialState, which blocks later
 * calls until it is set back to None; FirstTime and TuningAndInstrument instead instantiate a
 * prefab through ShowTutorial and leave it at None.
 */
using UnityEngine;

public class TutorialScript : SingletonBehaviour<TutorialScript> {

	/// <summary>
	/// Shared with WarningPopUp, whose ClosePopup resets it to None; any other value makes Show
	/// return at once.
	/// </summary>
	public static Tutorial tutorialState;

	void Awake () 
	{
		this.RegisterSingleton ();
	}

	void OnDestroy()
	{
		this.UnregisterSingleton ();
	}

	public void Show(Tutorial T)
	{
		//ONE POPUP AT A TIME!
		if (WarningPopUp.warningActive || tutorialState != Tutorial.None)
			return;

		switch (T) {

		//------------------------AUTO MODE-----------------------------------
		case Tutorial.AutoMode: 
			// The in-memory flag is set right after SaveInt, so a second press in the same session
			// takes the else branch and leaves tutorialState at None.
			if (!GuitarTunaSettings.Instance.firstTimeAutoButttonPressed) {
				GuitarTunaSettings.SaveInt ("autoFirstTime", 1);
				WarningPopUp.ShowWarningWindow (true, "", "autoTutorial");
				GuitarTunaSettings.Instance.firstTimeAutoButttonPressed = true;
			} else {
				T = Tutorial.None;
			}
			break;
		//--------------------------------------------------------------------

		//-----------------------ALTERNATIVE TUNING---------------------------
		case Tutorial.AlternativeTuning: 
			// Matches only Guitar or GuitarElectric on a tuning other than DefaultGuitarTuning.
			// When it fails, the flag stays unset, so the popup can still appear on a later call.
			if (!GuitarTunaSettings.Instance.firstTimeAlternativeTuning && (GuitarTunaSettings.Instance.tunerInstrument == TuningsAndInstruments.Instrument.Guitar || 
				GuitarTunaSettings.Instance.tunerInstrument == TuningsAndInstruments.Instrument.GuitarElectric) &&
				GuitarTunaSettings.Instance.tuningName != TuningsAndInstruments.DefaultGuitarTuning) {
					
					GuitarTunaSettings.SaveInt ("alternativeFirstTime", 1);
					WarningPopUp.ShowWarningWindow (true, "TutorialAlternativeTitle", "TutorialAlternative");
                    GuitarTunaSettings.Instance.firstTimeAlternativeTuning = true;
			} else {
				T = Tutorial.None;
			}

			break;
		//--------------------------------------------------------------------

		//------------------------------UKULELE-------------------------------
		case Tutorial.Ukulele: 
			if (!GuitarTunaSettings.Instance.firstTimeUkulele && GuitarTunaSettings.Instance.tunerInstrument == TuningsAndInstruments.Instrument.Ukulele) {
				GuitarTunaSettings.SaveInt ("ukuleleFirstTime", 1);
				WarningPopUp.ShowWarningWindow (true, "TutorialUkuleleTitle", "TutorialUkulele");
				GuitarTunaSettings.Instance.firstTimeUkulele = true;
			} else {
				T = Tutorial.None;
			}
			break;
		//--------------------------------------------------------------------

		//-------------------------------CAVAQUINHO---------------------------
		case Tutorial.Cavaquinho: 
			if (!GuitarTunaSettings.Instance.firstTimeCava && GuitarTunaSettings.Instance.tunerInstrument == TuningsAndInstruments.Instrument.Cavaquinho) {
				GuitarTunaSettings.SaveInt ("cavaFirstTime", 1);
				WarningPopUp.ShowWarningWindow (true, "TutorialCavaTitle", "TutorialCava");
				GuitarTunaSettings.Instance.firstTimeCava = true;
			} else {
				T = Tutorial.None;
			}
			break;
		//-------------------------------------------------------------------- 

		//---------------------------------BASS-------------------------------
		case Tutorial.Bass: 
			// Bass4 and Bass5 share one flag, so showing the popup for one suppresses it for the
			// other.
			if (!GuitarTunaSettings.Instance.firstTimeBass && (GuitarTunaSettings.Instance.tunerInstrument == TuningsAndInstruments.Instrument.Bass4 ||
				GuitarTunaSettings.Instance.tunerInstrument == TuningsAndInstruments.Instrument.Bass5)) {
				GuitarTunaSettings.SaveInt ("bassFirstTime", 1);
				WarningPopUp.ShowWarningWindow (true, "TutorialBassTitle", "TutorialBass");
				GuitarTunaSettings.Instance.firstTimeBass = true;
			} else {
				T = Tutorial.None;
			}
			break;
		//--------------------------------------------------------------------

		//-----------------------------12 STRING GUITAR-----------------------
		case Tutorial.Guitar12: 
			if (!GuitarTunaSettings.Instance.firstTime12Guitar && GuitarTunaSettings.Instance.tunerInstrument == TuningsAndInstruments.Instrument.Guitar12) {
				GuitarTunaSettings.SaveInt ("guitar12FirstTime", 1);
				WarningPopUp.ShowWarningWindow (true, "Tutorial12GuitarTitle", "Tutorial12Guitar");
				GuitarTunaSettings.Instance.firstTime12Guitar = true;
			} else {
				T = Tutorial.None;
			}

			break;
		//--------------------------------------------------------------------

		//---------------------------FIRST TIME USER--------------------------
		case Tutorial.FirstTime: 
			// Only on the first session. The prefab is shown but T becomes None either way, so
			// this tutorial never blocks the warning-based ones.
			if (GuitarTunaSettings.Instance.sessionCount == 1) {
				this.ShowTutorial (Tutorial.FirstTime, this.transform.Find ("TopPart"));
				T = Tutorial.None;
			} else {
				T = Tutorial.None;
			}
			break;
		//--------------------------------------------------------------------

		//--------------------------GO PRO------------------------------------
		case Tutorial.ProMode: 
			// Needs sessionCount above 1, so it cannot fall in the same session as FirstTime,
			// which needs exactly 1.
			if (!GuitarTunaSettings.Instance.tutorialPro && GuitarTunaSettings.Instance.sessionCount > 1) {
				GuitarTunaSettings.SaveInt ("TutorialPro", 1);
				PromodePopup.ShowWindow (true);
				GuitarTunaSettings.Instance.tutorialPro = true;
			} else {
				T = Tutorial.None;
			}
			break;
		//--------------------------------------------------------------------

		//------------------------SECOND LUANCH-------------------------------
		case Tutorial.TuningAndInstrument: 
			if (GuitarTunaSettings.Instance.sessionCount == 2) {
				this.ShowTutorial (Tutorial.TuningAndInstrument, this.transform.Find ("AndroidPart/Tuning"));
				T = Tutorial.None;
			} else {
				T = Tutorial.None;
			}
			break;
		//--------------------------------------------------------------------
		}

        GuitarTunaSettings.Save();
		// Holds a non-None value only for the types that opened a window above, which keeps the
		// one-popup rule in force until that window is closed.
		TutorialScript.tutorialState = T;
	}

	/// <summary>
	/// Instantiates the Resources prefab for FirstTime or TuningAndInstrument and re-parents it;
	/// any other type returns without creating anything.
	/// </summary>
	void ShowTutorial(Tutorial T, Transform parent)
	{
		GameObject popup = null;

		if (T == Tutorial.FirstTime) {
			popup = Instantiate (Resources.Load<GameObject> ("PrefabsUGUI/Popup/FirstTutorial"), Vector3.zero, Quaternion.identity) as GameObject;
		} else if (T == Tutorial.TuningAndInstrument) {
			popup = Instantiate (Resources.Load<GameObject> ("PrefabsUGUI/Popup/InstrumentTutorial"), Vector3.zero, Quaternion.identity) as GameObject;
		}

		if (popup == null)
			return;

		RectTransform r = popup.transform as RectTransform;
		// SetParent keeps the world transform by default, so scale and anchored position are reset
		// afterwards to place the popup at the parent's anchor at normal size.
		r.SetParent (parent);
		r.localScale = Vector3.one;
		r.anchoredPosition = Vector2.zero;
		// Also clears the z offset, which setting anchoredPosition leaves as it was.
		r.anchoredPosition3D = Vector3.zero;
	}

    /// <summary>
    /// None is the idle value Show checks before opening anything.
    /// </summary>
    public enum Tutorial
    {
        None,
        AutoMode,
        AlternativeTuning, 
        Ukulele,
        Cavaquinho,
        Bass,
		Guitar12, 
		FirstTime,
		ProMode,
		TuningAndInstrument
    }
}
