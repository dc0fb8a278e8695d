/*
 * Drives the tuner settings panel. It shows the stored hand, mute, notification, accuracy,
 * headstock, naming convention and calibration values, writes each change to the
 * GuitarTunaSettings singleton and PlayerPrefs, and raises static events so other screens react.
 * Moving between the first, second and third screens plays rootAnimation clips. After a short
 * delay it records the current secondary screen in GUIStarterAndLoader, which the back-button
 * handler reads to choose where to return.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Drasaren.WelEvaluator;

public class TunerSettings : MonoBehaviour
{
	/// <summary>
	/// The events using this callback are static, so subscribers stay registered until they
	/// unsubscribe.
	/// </summary>
	public delegate void TunerSettings_Callback();

	public static event TunerSettings.TunerSettings_Callback OnChangeConvention;

	public static event TunerSettings.TunerSettings_Callback OnChangeCalibration;

	public static event TunerSettings.TunerSettings_Callback OnChangeHead;

	public static event TunerSettings.TunerSettings_Callback OnChangeHandFromSettings;

	public static event TunerSettings.TunerSettings_Callback OnCloseSettigns;

	public Animation rootAnimation;

	public Animation androidFirstScreenAnimation;

	public Animation androidSecondScreenAnimation;

	public Slider sliderHand_iOS;

	public Slider sliderMute_iOS;

	public Slider sliderNotification_iOS;

	public Slider sliderAccuracy_iOS;

	public Slider sliderHand_Android;

	public Slider sliderMute_Android;

	public Slider sliderNotification_Android;

	public Slider sliderAccuracy_Android;

	public GameObject tuningCanvas;

	public GameObject headCanvas;

	public GameObject conventionCanvas;

	public GameObject customCanvas;

	public GameObject instrumentCanvas;

	public GameObject iconAcoustic;

	public GameObject iconElectric;

	public Text calibrateText;

	public GameObject calibrateResetButton;

	/// <summary>
	/// Indexed by the Tuner2.Convention value cast to int; the entry for the current setting is
	/// made active.
	/// </summary>
	public GameObject[] conventions;

	public Text nameTuning;

	private void Awake()
	{
		// Each subscription uses a new delegate instance; the removal in OnDestroy still works
		// because delegates for the same method and target compare equal.
		AndroidEmptySettings.OnEveryThingReady += new AndroidEmptySettings.ToolsMenu_Callback(StartAnimation);
		AndroidTopBarManager.OnPressed_TopBackButton += new AndroidTopBarManager.ToolsMenu_Callback(AndroidBackButtonPressed);
		ShortTuningList.OnToInstrument += new ShortTuningList.ShortTuningList_Callback(ToInstrumentPressed);
		ShortTuningList.OnToCustomInstrument += new ShortTuningList.ShortTuningList_Callback(ToCustomPressed);
		PromodePopup.OnOk += new PromodePopup.PromodePopup_Callback(ChangeAccuracyFromPopup);
		TuningListItem.OnChangeTuning += new TuningListItem.TuningListItem_Callback<string>(ChangeTuningName);
	}

	private void Start()
	{
		Init();
		// All secondary canvases start hidden; StartAnimation and the navigation methods activate
		// the one needed.
		tuningCanvas.SetActive(false);
		headCanvas.SetActive(false);
		conventionCanvas.SetActive(false);
		customCanvas.SetActive(false);
	}

	private void OnDisable()
	{
		GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.None;
		// Leaving the panel clears the secondary-screen marker and makes the root invisible;
		// StartAnimation sets alpha back to 1.
		rootAnimation.GetComponent<CanvasGroup>().alpha = 0f;
	}

	private void OnDestroy()
	{
		AndroidEmptySettings.OnEveryThingReady -= new AndroidEmptySettings.ToolsMenu_Callback(StartAnimation);
		AndroidTopBarManager.OnPressed_TopBackButton -= new AndroidTopBarManager.ToolsMenu_Callback(AndroidBackButtonPressed);
		ShortTuningList.OnToInstrument -= new ShortTuningList.ShortTuningList_Callback(ToInstrumentPressed);
		ShortTuningList.OnToCustomInstrument -= new ShortTuningList.ShortTuningList_Callback(ToCustomPressed);
		PromodePopup.OnOk -= new PromodePopup.PromodePopup_Callback(ChangeAccuracyFromPopup);
		TuningListItem.OnChangeTuning -= new TuningListItem.TuningListItem_Callback<string>(ChangeTuningName);
	}

	private void Init()
	{
		// The hand slider uses 1 for left hand and 0 for right, the inverse of the bool; the other
		// three sliders use 1 for on.
		sliderHand_Android.value = (float)((!SingletonBehaviour<GuitarTunaSettings>.Instance.rightHand) ? 1 : 0);
		sliderMute_Android.value = (float)((!SingletonBehaviour<GuitarTunaSettings>.Instance.muteSound) ? 0 : 1);
		sliderNotification_Android.value = (float)((!SingletonBehaviour<GuitarTunaSettings>.Instance.notification) ? 0 : 1);
		sliderAccuracy_Android.value = (float)((!SingletonBehaviour<GuitarTunaSettings>.Instance.proAccuracy) ? 0 : 1);
		if (SingletonBehaviour<GuitarTunaSettings>.Instance.acousticHeadstock)
		{
			iconAcoustic.SetActive(true);
		}
		else
		{
			iconElectric.SetActive(true);
		}
		conventions[(int)SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage].SetActive(true);
		SetCalibrateText();
	}

	private void StartAnimation()
	{
		if (GUIStarterAndLoader.currentMenu != AppConstants.MainScreens.Tuner)
		{
			return;
		}
		rootAnimation.GetComponent<CanvasGroup>().alpha = 1f;
		GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.Tuner_Settings;
		// openSecondScreenInTuner opens straight onto the tunings list and is cleared after one
		// use, so the next opening starts on the first screen.
		if (GUIStarterAndLoader.openSecondScreenInTuner)
		{
			tuningCanvas.SetActive(true);
			headCanvas.SetActive(false);
			conventionCanvas.SetActive(false);
			customCanvas.SetActive(false);
			rootAnimation.Play("Open2Screen");
			androidSecondScreenAnimation.Play("AnimateSettings_Android");
		}
		else
		{
			rootAnimation.Play("Open1Screen");
			androidFirstScreenAnimation.Play("AnimateSettings_Android");
		}
		ChangeTuningName(SingletonBehaviour<GuitarTunaSettings>.GetInstance().tuningName);
		GUIStarterAndLoader.openSecondScreenInTuner = false;
	}

	private void ChangeTuningName(string tuningName)
	{
		// The first four characters of the tuning key are dropped before the lookup, so a
		// 10-character name keeps its last 6; names shorter than four characters make Substring
		// throw.
		nameTuning.text = Localization.Get("tuningName") + " " + Localization.Get(tuningName.Substring(4, tuningName.Length - 4));
	}

	private void AndroidBackButtonPressed()
	{
		if (GUIStarterAndLoader.currentMenu != AppConstants.MainScreens.Tuner)
		{
			return;
		}
		// Back from a second screen returns to the first, back from a third screen returns to
		// tunings, and back from the first screen only resets the marker to None.
		switch (GUIStarterAndLoader.currentSecondaryMenu)
		{
		case AppConstants.SecondaryScreens.Tuner_Tunings:
		case AppConstants.SecondaryScreens.Tuner_Headstock:
		case AppConstants.SecondaryScreens.Tuner_Convention:
			ToSettingsPressed();
			break;
		case AppConstants.SecondaryScreens.Tuner_CustomTunings:
		case AppConstants.SecondaryScreens.Tuner_Instruments:
			FromCustomPressed();
			break;
		case AppConstants.SecondaryScreens.Tuner_Settings:
			GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.None;
			break;
		default:
			return;
		}
	}

	public void PressedHand()
	{
		// The Pressed handlers only flip the slider between 0 and 1; saving happens in the Changed
		// handlers.
		sliderHand_Android.value = (float)((sliderHand_Android.value != 1f) ? 1 : 0);
	}

	public void ChangedHand()
	{
		SaveHand((int)sliderHand_Android.value);
		if (TunerSettings.OnChangeHandFromSettings != null)
		{
			TunerSettings.OnChangeHandFromSettings();
		}
	}

	private void SaveHand(int value)
	{
		// Slider value 1 means left hand, so it is stored as RightHand 0.
		SingletonBehaviour<GuitarTunaSettings>.Instance.rightHand = (value != 1);
		PlayerPrefs.SetInt("RightHand", (value != 1) ? 1 : 0);
	}

	public void PressedMute()
	{
		sliderMute_Android.value = (float)((sliderMute_Android.value != 1f) ? 1 : 0);
	}

	public void ChangedMute()
	{
		SaveMute((int)sliderMute_Android.value);
	}

	private void SaveMute(int value)
	{
		SingletonBehaviour<GuitarTunaSettings>.Instance.muteSound = (value == 1);
		PlayerPrefs.SetInt("MuteTuner", value);
	}

	public void PressedNotification()
	{
		sliderNotification_Android.value = (float)((sliderNotification_Android.value != 1f) ? 1 : 0);
	}

	public void ChangedNotification()
	{
		SaveNotification((int)sliderNotification_Android.value);
	}

	private void SaveNotification(int value)
	{
		SingletonBehaviour<GuitarTunaSettings>.Instance.notification = (value == 1);
		PlayerPrefs.SetInt("Notification", value);
	}

	public void PressedAccuracy()
	{
		sliderAccuracy_Android.value = (float)((sliderAccuracy_Android.value != 1f) ? 1 : 0);
	}

	public void ChangedAccuracy()
	{
		SaveAccuracy((int)sliderAccuracy_Android.value);
		// Turning accuracy on also sets TutorialPro, flushes PlayerPrefs and shows the pro
		// accuracy warning; turning it off only saves 0.
		if (sliderAccuracy_Android.value == 1f)
		{
			SingletonBehaviour<GuitarTunaSettings>.Instance.tutorialPro = true;
			SingletonBehaviour<GuitarTunaSettings>.Instance.proAccuracy = true;
			PlayerPrefs.SetInt("TutorialPro", 1);
			PlayerPrefs.SetInt("ProAccuracy", 1);
			PlayerPrefs.Save();
			WarningPopUp.ShowWarningWindow(true, "proAccuracy", "proPopup", 0);
		}
	}

	private void SaveAccuracy(int value)
	{
		SingletonBehaviour<GuitarTunaSettings>.Instance.proAccuracy = (value == 1);
		PlayerPrefs.SetInt("ProAccuracy", value);
	}

	private void ChangeAccuracyFromPopup()
	{
		// The slider is set before ChangedAccuracy runs, so that method's check sees 1, saves, and
		// shows the warning.
		sliderAccuracy_Android.value = 1f;
		ChangedAccuracy();
	}

	public void AcousticPressed()
	{
		iconAcoustic.SetActive(true);
		iconElectric.SetActive(false);
		ChangeGuitar(true);
	}

	public void ElectricPressed()
	{
		iconAcoustic.SetActive(false);
		iconElectric.SetActive(true);
		ChangeGuitar(false);
	}

	private void ChangeGuitar(bool acoustic)
	{
		PlayerPrefs.SetInt("AcousticGuitar", (!acoustic) ? 0 : 1);
		SingletonBehaviour<GuitarTunaSettings>.Instance.acousticHeadstock = acoustic;
		if (TunerSettings.OnChangeHead != null)
		{
			TunerSettings.OnChangeHead();
		}
		// Choosing a headstock saves it, notifies OnChangeHead and then raises OnCloseSettigns
		// after the press delay; ConventionPressed follows the same order with its own event.
		StartCoroutine(CloseSettings());
	}

	public void CalibrateIncrease()
	{
		// Calibration moves in 1 Hz steps and stays within 415 to 466 Hz; SetCalibrateText saves
		// and broadcasts every change.
		SingletonBehaviour<GuitarTunaSettings>.Instance.calibrateHz++;
		if (SingletonBehaviour<GuitarTunaSettings>.Instance.calibrateHz > 466)
		{
			SingletonBehaviour<GuitarTunaSettings>.Instance.calibrateHz = 466;
		}
		SetCalibrateText();
	}

	public void CalibrateDecrease()
	{
		SingletonBehaviour<GuitarTunaSettings>.Instance.calibrateHz--;
		if (SingletonBehaviour<GuitarTunaSettings>.Instance.calibrateHz < 415)
		{
			SingletonBehaviour<GuitarTunaSettings>.Instance.calibrateHz = 415;
		}
		SetCalibrateText();
	}

	private void SetCalibrateText()
	{
		calibrateText.text = SingletonBehaviour<GuitarTunaSettings>.Instance.calibrateHz + " " + Localization.Get("Hz");
		// The reset button is shown only when calibration differs from the 440 Hz value that
		// CalibrateReset restores.
		if (SingletonBehaviour<GuitarTunaSettings>.Instance.calibrateHz != 440)
		{
			calibrateResetButton.SetActive(true);
		}
		else
		{
			calibrateResetButton.SetActive(false);
		}
		GuitarTunaSettings.SaveInt("CalibrateHz", SingletonBehaviour<GuitarTunaSettings>.Instance.calibrateHz);
		if (TunerSettings.OnChangeCalibration != null)
		{
			TunerSettings.OnChangeCalibration();
		}
	}

	public void CalibrateReset()
	{
		SingletonBehaviour<GuitarTunaSettings>.Instance.calibrateHz = 440;
		SetCalibrateText();
	}

	public void ConventionPressed(int index)
	{
		// The old marker is hidden before the setting changes, because its index is read from that
		// setting.
		conventions[(int)SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage].SetActive(false);
		conventions[index].SetActive(true);
		PlayerPrefs.SetInt("NamingConvention", index);
		SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage = (Tuner2.Convention)index;
		if (TunerSettings.OnChangeConvention != null)
		{
			TunerSettings.OnChangeConvention();
		}
		StartCoroutine(CloseSettings());
	}

	public void PrivarenSettingsPressed()
	{
		// Logs the press to analytics and passes InstallTracker the store link when a market app
		// is available, otherwise the web link.
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("YS_Settings_Pressed");
		InstallTracker tracker = new InstallTracker();
		if (AppInstallChecker.IsMarketAvailable())
		{
			tracker.TrackInstall(this, "market://details?id=com.privaren.privaren", ABText.MADE_BY.ToString());
		}
		else
		{
			tracker.TrackInstall(this, "http://www.privaren.example", ABText.MADE_BY.ToString());
		}
	}

	/// <summary>
	/// The screen marker changes 0.1 s after a transition starts, so until then the back handler
	/// still sees the previous screen.
	/// </summary>
	private IEnumerator ChangeSettings(AppConstants.SecondaryScreens newMenu)
    {
	    yield return new WaitForSeconds(0.1f);
	    GUIStarterAndLoader.currentSecondaryMenu = newMenu;
    }

	public void ToTuningsPressed()
	{
		StartCoroutine(ToTunings());
	}

	/// <summary>
	/// Each forward move waits the press delay, activates only the target canvas at its level,
	/// plays the animation, and lets ChangeSettings update the marker.
	/// </summary>
	private IEnumerator ToTunings()
	{
		yield return new WaitForSeconds(AppConstants.PressDelay);
		tuningCanvas.SetActive(true);
		headCanvas.SetActive(false);
		conventionCanvas.SetActive(false);
		AnimateFrom1To2Screen();
		StartCoroutine(ChangeSettings(AppConstants.SecondaryScreens.Tuner_Tunings));
	}

	public void ToHeadstockPressed()
	{
		StartCoroutine(ToHeadstock());
	}

	private IEnumerator ToHeadstock()
	{
		yield return new WaitForSeconds(AppConstants.PressDelay);
		headCanvas.SetActive(true);
		tuningCanvas.SetActive(false);
		conventionCanvas.SetActive(false);
		AnimateFrom1To2Screen();
		StartCoroutine(ChangeSettings(AppConstants.SecondaryScreens.Tuner_Headstock));
	}

	private IEnumerator CloseSettings()
	{
		yield return new WaitForSeconds(AppConstants.PressDelay);
		if (TunerSettings.OnCloseSettigns != null)
		{
			TunerSettings.OnCloseSettigns();
		}
	}

	public void ToConventionPressed()
	{
		StartCoroutine(ToConvention());
	}

	private IEnumerator ToConvention()
	{
		yield return new WaitForSeconds(AppConstants.PressDelay);
		conventionCanvas.SetActive(true);
		tuningCanvas.SetActive(false);
		headCanvas.SetActive(false);
		AnimateFrom1To2Screen();
		StartCoroutine(ChangeSettings(AppConstants.SecondaryScreens.Tuner_Convention));
	}

	public void ToSettingsPressed()
	{
		// Backward moves run without the press delay, unlike the forward ones.
		AnimateFrom2To1Screen();
		StartCoroutine(ChangeSettings(AppConstants.SecondaryScreens.Tuner_Settings));
	}

	public void FromCustomPressed()
	{
		AnimateFrom3To2Screen();
		StartCoroutine(ChangeSettings(AppConstants.SecondaryScreens.Tuner_Tunings));
	}

	public void ToCustomPressed()
	{
		// Custom tunings and instruments share the third level, so opening one hides the other.
		customCanvas.SetActive(true);
		instrumentCanvas.SetActive(false);
		AnimateFrom2To3Screen();
		StartCoroutine(ChangeSettings(AppConstants.SecondaryScreens.Tuner_CustomTunings));
	}

	public void ToInstrumentPressed()
	{
		instrumentCanvas.SetActive(true);
		customCanvas.SetActive(false);
		AnimateFrom2To3Screen();
		StartCoroutine(ChangeSettings(AppConstants.SecondaryScreens.Tuner_Instruments));
	}

	private void AnimateFrom1To2Screen()
	{
		rootAnimation.Play("SettingsFrom1To2");
	}

	private void AnimateFrom2To1Screen()
	{
		rootAnimation.Play("SettingsFrom2To1");
	}

	private void AnimateFrom2To3Screen()
	{
		rootAnimation.Play("SettingsFrom2To3");
	}

	private void AnimateFrom3To2Screen()
	{
		rootAnimation.Play("SettingsFrom3To2");
	}
}
