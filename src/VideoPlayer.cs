using UnityEngine;

/// <summary>
/// Plays a tutorial video: the mobile video in the system player on a phone, the desktop page
/// elsewhere.
/// </summary>
public class VideoPlayer : SingletonBehaviour<VideoPlayer>
{
	void Awake()
	{
		RegisterSingleton();
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			UnregisterSingleton();
		}
	}

	public void Play(string mobileUrl, string desktopUrl)
	{
		Application.OpenURL(Application.isMobilePlatform ? mobileUrl : desktopUrl);
	}
}
