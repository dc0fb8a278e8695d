using UnityEngine;

/// <summary>
/// The rate-the-app popup: rateWindow is true while it shows; rating opens the app's store page
/// and is remembered (PlayerPrefs Rated), the back key closes it.
/// </summary>
public class RateWindow : MonoBehaviour
{
	public static bool rateWindow;

	const string StorePage = "details?id=com.drasaren.guitartuna";

	void OnEnable()
	{
		rateWindow = true;
		GUIStarterAndLoader.OnAndroidDeviceBack_Rate += Close;
	}

	void OnDisable()
	{
		rateWindow = false;
		GUIStarterAndLoader.OnAndroidDeviceBack_Rate -= Close;
	}

	public void Rate()
	{
		PlayerPrefs.SetInt("Rated", 1);
		PlayerPrefs.Save();
		GuitarTunaSettings.Instance.isRate = 1;
		Application.OpenURL((AppInstallChecker.IsMarketAvailable() ? "market://" : "https://play.google.com/store/apps/") + StorePage);
		Close();
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
