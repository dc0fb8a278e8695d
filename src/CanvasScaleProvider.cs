using UnityEngine;

/// <summary>
/// The menu canvases' scale: A the scale factor for this screen, B whether it is a tablet.
/// </summary>
public static class CanvasScaleProvider
{
	/// <summary>
	/// Scales the 1080 x 1920 reference layout to the screen's shorter side.
	/// </summary>
	public static float A()
	{
		return Mathf.Min(Screen.width, Screen.height) / 1080f;
	}

	/// <summary>
	/// A screen whose shorter side is 6 inches or more.
	/// </summary>
	public static bool B()
	{
		if (Screen.dpi <= 0f)
		{
			return false;
		}
		return Mathf.Min(Screen.width, Screen.height) / Screen.dpi >= 6f;
	}
}
