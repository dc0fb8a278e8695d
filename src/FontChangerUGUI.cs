/*
 * Replaces the Text's font with the FontManager font of the same name, then removes this
 * component. It stays when either lookup fails.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FontChangerUGUI : MonoBehaviour
{
	private void Start()
	{
		Text component = base.transform.GetComponent<Text>();
		if (component == null)
		{
			return;
		}
		Font font = SingletonBehaviour<FontManager>.Instance.Get(component.font.name);
		if (font == null)
		{
			return;
		}
		component.font = font;
		UnityEngine.Object.Destroy(this);
	}
}
