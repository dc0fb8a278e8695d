using UnityEngine;

/// <summary>
/// Where the app came from and what the device offers, asked of Android. Off Android, or where the
/// answer is missing, the app counts as not installed from a store.
/// </summary>
public static class AppInstallChecker
{
	const string StorePackage = "com.android.vending";

	/// <summary>
	/// Whether the Unity microphone pipeline is tried before the native one: on Android it is not.
	/// </summary>
	public static bool A()
	{
		return Application.platform != RuntimePlatform.Android;
	}

	/// <summary>
	/// The install-source check: true only when the store installed this app.
	/// </summary>
	public static bool B()
	{
		return InstallerPackage() == StorePackage;
	}

	/// <summary>
	/// Whether the store app is on the device, so market:// links can open.
	/// </summary>
	public static bool IsMarketAvailable()
	{
		using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			if (activity == null)
			{
				return false;
			}
			AndroidJavaObject manager = activity.Call<AndroidJavaObject>("getPackageManager");
			return manager != null && manager.Call<AndroidJavaObject>("getLaunchIntentForPackage", StorePackage) != null;
		}
	}

	static string InstallerPackage()
	{
		using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			if (activity == null)
			{
				return null;
			}
			AndroidJavaObject manager = activity.Call<AndroidJavaObject>("getPackageManager");
			string packageName = activity.Call<string>("getPackageName");
			return manager == null ? null : manager.Call<string>("getInstallerPackageName", packageName);
		}
	}
}
