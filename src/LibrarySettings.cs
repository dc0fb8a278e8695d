using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LibrarySettings : MonoBehaviour {

	public delegate void LibrarySettings_Callback ();
	public delegate void LibrarySettings_Callback<T> (T parameter);
	public static event LibrarySettings_Callback OnCloseSettings;
	public static event LibrarySettings_Callback<float> OnChangeFingering;
	public static event LibrarySettings_Callback<float> OnChangeRotation;
	public static event LibrarySettings_Callback<TuningsAndInstruments.Instrument> OnChangeInstrument;

	public Animation iOSAnimation;
	public Animation androidAnimation;

	public Slider sliderFingering_iOS;
	public Slider sliderRotate_iOS;
	public Slider sliderFingering_Android;
	public Slider sliderRotate_Android;

	public GameObject iconGuitar;
	public GameObject iconUkulele;

    void Awake()
	{
		AndroidEmptySettings.OnEveryThingReady += StartAnimation;

		if (GuitarTunaSettings.Instance.tunerInstrument == TuningsAndInstruments.Instrument.Guitar) {
			iconGuitar.SetActive (true);
			iconUkulele.SetActive (false);
		}
		else if (GuitarTunaSettings.Instance.tunerInstrument == TuningsAndInstruments.Instrument.Ukulele) {
			iconGuitar.SetActive (false);
			iconUkulele.SetActive (true);
		} else
        {
			iconGuitar.SetActive (true);
			iconUkulele.SetActive (false);
        }
    }

    void Start()
	{
		sliderRotate_Android.value = GuitarTunaSettings.Instance.privarenRotation ? 1 : 0;
		sliderFingering_Android.value = GuitarTunaSettings.Instance.showColorInfo ? 1 : 0;
    }

	void OnDestroy()
	{
		AndroidEmptySettings.OnEveryThingReady -= StartAnimation;
	}

	void OnDisable()
	{
		GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.None;
	}

	void StartAnimation ()
	{
		if(GUIStarterAndLoader.currentMenu != AppConstants.MainScreens.Library)
        {
			return;
        }

		GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.Library_Settings;
		androidAnimation.Play ("AnimateSettings_Android");
	}

	public void ChangedFingering ()
	{
		#if UNITY_IOS
		SaveFingering ((int)sliderFingering_iOS.value);

		if (OnChangeFingering != null) {
			OnChangeFingering.Invoke (sliderFingering_iOS.value);
		}
		#else
		SaveFingering ((int)sliderFingering_Android.value);

		if (OnChangeFingering != null) {
			OnChangeFingering.Invoke (sliderFingering_Android.value);
		}
		#endif
	}

	public void PressedFingering ()
	{
		#if UNITY_IOS
		sliderFingering_iOS.value = sliderFingering_iOS.value == 1 ? 0 : 1;
		#else
		sliderFingering_Android.value = sliderFingering_Android.value == 1 ? 0 : 1;
		#endif
	}

	void SaveFingering (int A)
	{
		GuitarTunaSettings.Instance.showColorInfo = (A == 1);
		PlayerPrefs.SetInt ("FingeringCL", A);

	}

	public void ChangedRotation ()
	{
		#if UNITY_IOS
		SaveRotation ((int)sliderRotate_iOS.value);

		if (OnChangeRotation != null) {
			OnChangeRotation.Invoke (sliderRotate_iOS.value);
		}
		#else
		SaveRotation ((int)sliderRotate_Android.value);

		if (OnChangeRotation != null) {
			OnChangeRotation.Invoke (sliderRotate_Android.value);
		}
		#endif
	}

	public void PressedRotation ()
	{
		#if UNITY_IOS
		sliderRotate_iOS.value = sliderRotate_iOS.value == 1 ? 0 : 1;

		#else
		sliderRotate_Android.value = sliderRotate_Android.value == 1 ? 0 : 1;
		#endif
	}

	void SaveRotation (int A)
	{
		GuitarTunaSettings.Instance.privarenRotation = A == 1;
		PlayerPrefs.SetInt ("RotateDiagCL", A);
	}

	public void PressedGuitar ()
	{
		StartCoroutine (PressedGuitarCoroutine ());
	}

	IEnumerator PressedGuitarCoroutine ()
	{
		yield return new WaitForSeconds (AppConstants.PressDelay);

		iconGuitar.SetActive (true);
		iconUkulele.SetActive (false);

		if (OnChangeInstrument != null)
			OnChangeInstrument.Invoke (TuningsAndInstruments.Instrument.Guitar);

		if (OnCloseSettings != null)
			OnCloseSettings.Invoke ();
	}

	public void PressedUkulele ()
	{
		StartCoroutine (PressedUkuleleCoroutine ());
	}

	IEnumerator PressedUkuleleCoroutine ()
	{
		yield return new WaitForSeconds (AppConstants.PressDelay);

		iconUkulele.SetActive (true);
		iconGuitar.SetActive (false);

		if (OnChangeInstrument != null)
			OnChangeInstrument.Invoke (TuningsAndInstruments.Instrument.Ukulele);

		if (OnCloseSettings != null)
			OnCloseSettings.Invoke ();
	}
}
