using UnityEngine;

/// <summary>
/// Platform checks: B whether the store is available (the same install-source check as
/// AppInstallChecker.B), C whether runtime permissions must be asked, D whether Android is old.
/// </summary>
public static class I
{
	public static bool B()
	{
		return AppInstallChecker.B();
	}

	/// <summary>
	/// Android 6 (API 23) and later ask for the microphone at run time.
	/// </summary>
	public static bool C()
	{
		return SdkInt() >= 23;
	}

	/// <summary>
	/// Android before 5 (API 21); 0, an unknown version, is not counted as old.
	/// </summary>
	public static bool D()
	{
		int sdk = SdkInt();
		return sdk > 0 && sdk < 21;
	}

	static int SdkInt()
	{
		using (AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION"))
		{
			return version.GetStatic<int>("SDK_INT");
		}
	}
}
