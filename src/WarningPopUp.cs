/*
 * Drives one shared warning window through static state. ShowWarningWindow records an id, toggles
 * the window and fills its title and text from localization keys. ClosePopup, also wired to the
 * Android back event, hides the window, clears TutorialScript.tutorialState and reports the closed
 * id through OnOk.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarningPopUp : MonoBehaviour {
	
	public static event PopupsWindow_Callback<int> OnOk;

	public static bool warningActive;
	static Transform warningTransform;

	static int warningId;

	void Awake()
	{
		GUIStarterAndLoader.OnAndroidDeviceBack_Warning += new GUIStarterAndLoader.GUIStarterAndLoader_Callback(this.ClosePopup);
	}

	void OnDestroy()
	{
		// A new delegate with the same target and method compares equal, so this removes the one
		// added in Awake.
		GUIStarterAndLoader.OnAndroidDeviceBack_Warning -= new GUIStarterAndLoader.GUIStarterAndLoader_Callback(this.ClosePopup);
	}

	public static void ShowWarningWindow(bool show, string titleKey = "", string textKey = "", int id = 0)
	{
		WarningPopUp.warningId = id;

		WarningPopUp.ShowWarningWindow_Default (show, titleKey, textKey);
	}

	static void ShowWarningWindow_Default(bool show, string titleKey = "", string textKey = "")
	{
		warningActive = show;

		// GameObject.Find only finds active objects, so the first lookup must happen while
		// Warning(Clone) is active; the result is cached for later calls.
		if (warningTransform == null) {
			warningTransform = GameObject.Find ("Canvas/Popup/Warning(Clone)").transform;
			warningTransform.gameObject.SetActive (show);
		} else {
			warningTransform.gameObject.SetActive (show);
		}

		if (show) {
			warningTransform.Find ("Title").GetComponent<Text> ().text = Localization.G(titleKey);
			warningTransform.Find ("Text").GetComponent<Text> ().text = Localization.G(textKey);
		}
	}

	public void ClosePopup()
	{
		TutorialScript.tutorialState = TutorialScript.Tutorial.None;

		// Read before the hide call, which resets warningId to 0 through the default argument.
		int closedId = WarningPopUp.warningId;

		WarningPopUp.ShowWarningWindow (false);

		if (WarningPopUp.OnOk != null)
			WarningPopUp.OnOk (closedId);
	}

	#region All Internal Communication done by Events

	public delegate void PopupsWindow_Callback<T> (T parameter);

	#endregion
	
}
