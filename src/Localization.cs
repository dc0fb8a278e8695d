using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The texts of the current language, read from a "key = value" text asset by E; a key that has no
/// text is shown as it is.
/// </summary>
public static class Localization
{
	static Dictionary<string, string> texts = new Dictionary<string, string>();

	public static string language = "English";

	public static void E(TextAsset asset)
	{
		if (asset == null)
		{
			Debug.LogError("Localization: no language file");
			return;
		}
		texts = new ByteLineReader(asset).ReadSettings();
	}

	public static string Get(string key)
	{
		string text;
		if (key != null && texts.TryGetValue(key, out text))
		{
			return text;
		}
		return key;
	}

	public static string G(string key)
	{
		return Get(key);
	}
}
