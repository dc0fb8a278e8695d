/*
 * Drives the time-signature menu through two static events. On Start it raises the selection event
 * with MainMetronome's current key, so subscribed listeners, MainMetronome.ChangeKey among them,
 * sync to it. Pressed waits AppConstants.PressDelay before raising selection and then close.
 */
using UnityEngine;
using System.Collections;

public class MetronomeSettings : MonoBehaviour {

    public Animation iOSAnimation;
	public Animation androidAnimation;

	void Awake(){
		AndroidEmptySettings.OnEveryThingReady += StartAnimation;
	}
	void OnDestroy(){
		AndroidEmptySettings.OnEveryThingReady -= StartAnimation;
	}
	void Start()
	{
		if(OnMetronomeSettingsPressed != null)
		{
			OnMetronomeSettingsPressed(SingletonBehaviour<MainMetronome>.Instance.currentKey);
		}
	}
	void OnDisable()
	{
		GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.None;
	}
	/// <summary>
	/// Plays only while the metronome is the current main screen, and OnDisable clears the
	/// secondary-menu mark it sets.
	/// </summary>
	void StartAnimation()
	{
		if(GUIStarterAndLoader.currentMenu != AppConstants.MainScreens.Metronome){
			return;
		}
				
		GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.Metronome_Settings;
		androidAnimation.Play("AnimateSettings_Android");
	}
	public static event MetronomeSettings_Callback OnCloseSettings;

	public static event MetronomeSettings_Callback<int> OnMetronomeSettingsPressed;
	public void Pressed (int index)
	{
		StartCoroutine(PressedCoroutine(index));
	}
	IEnumerator PressedCoroutine(int index)
	{
		yield return new WaitForSeconds(AppConstants.PressDelay);

		if(OnMetronomeSettingsPressed != null){
			OnMetronomeSettingsPressed(index);
		}

		if(OnCloseSettings != null){
			OnCloseSettings();
		}
    }

	public delegate void MetronomeSettings_Callback();
    public delegate void MetronomeSettings_Callback<T>(T parameter);
}
