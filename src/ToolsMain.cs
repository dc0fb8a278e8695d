using UnityEngine;

/// <summary>
/// The tools list: it opens the metronome or the chord library.
/// </summary>
public class ToolsMain : MonoBehaviour
{
	public delegate void ToolsMain_Callback<T>(T parameter);

	public static event ToolsMain_Callback<AppConstants.MainScreens> OnPressed;

	public void PressedMetronome()
	{
		Open(AppConstants.MainScreens.Metronome);
	}

	public void PressedLibrary()
	{
		Open(AppConstants.MainScreens.Library);
	}

	void Open(AppConstants.MainScreens screen)
	{
		if (OnPressed != null)
		{
			OnPressed(screen);
		}
	}
}
