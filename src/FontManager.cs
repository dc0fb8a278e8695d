using UnityEngine;

/// <summary>
/// The fonts of the current language; where none is set, texts keep the font they have.
/// </summary>
public class FontManager : SingletonBehaviour<FontManager>
{
	public Font regular;

	public Font bold;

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

	/// <summary>
	/// The replacement for a font by its name: the bold one for a bold font, else the regular one.
	/// </summary>
	public Font Get(string fontName)
	{
		return fontName != null && fontName.Contains("Bold") ? bold : regular;
	}

	public Font GetBold()
	{
		return bold;
	}

	public Font GetRegular()
	{
		return regular;
	}
}
