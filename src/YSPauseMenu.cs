/*
 * Pause overlay for gameplay. While shown, it records itself as the current secondary screen; it
 * resumes play on the device back event and can restart the song or quit to the songs screen. Init
 * must pass the main screen before QuitPressed is called.
 */
using UnityEngine;

public class YSPauseMenu : MonoBehaviour
{

	YSMainScreen mainScreen;

	void Awake ()
	{
		GUIStarterAndLoader.OnAndroidDeviceBack_UnPauseMGP += ContinuePressed;
	}

	void OnDestroy ()
	{
		GUIStarterAndLoader.OnAndroidDeviceBack_UnPauseMGP -= ContinuePressed;
	}

	public void Init (YSMainScreen A)
	{
		mainScreen = A;
	}

	public void ShowPauseMenu (bool A)
	{
		if (A) {
			GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.SongsPause;
		} else {
			GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.None;
		}

		gameObject.SetActive (A);
	}

	public void PlayVideo ()
	{
		VideoPlayer.Instance.Play ("https://cdn.example/videos/how-to-read-tab.mp4",
			"https://www.youtube.com/embed/9reC_7RZDlw?rel=0&autoplay=1&playsinline=0");
	}

	public void ContinuePressed ()
	{
		MainGameplayController.Instance.Play ();
		ShowPauseMenu (false);
	}

	public void RestartPressed ()
	{
		MainGameplayController.Instance.Restart ();
		ShowPauseMenu (false);
	}

	public void QuitPressed ()
	{
		// Gameplay is exited and the songs screen opened before the main screen and this menu are
		// hidden.
		MainGameplayController.Instance.ExitMainGameplay ();
		GUIStarterAndLoader.Instance.CloseGamePlay (AppConstants.MainScreens.Songs);

		mainScreen.gameObject.SetActive (false);

		ShowPauseMenu (false);
	}

}
