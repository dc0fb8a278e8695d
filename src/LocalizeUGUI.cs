/*
 * Replaces a Text's content with Localization.G of a key, which defaults to the Text's own
 * starting text, on Start and on every later enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeUGUI : MonoBehaviour {

	public string key;
	bool mStarted;

	public string value {
		set {
			// An empty lookup leaves the text unchanged.
			if (!string.IsNullOrEmpty(value))
			{
				Text _txt = GetComponent<Text>();
				if(_txt != null){
					_txt.text  = value;
				}
			}
		}
	}

	void OnEnable() { if (mStarted) OnLocalize(); }

	void Start ()
	{
		mStarted = true;
		OnLocalize();
	}

	void OnLocalize ()
	{
		if (string.IsNullOrEmpty(key))
		{
			Text _txt = GetComponent<Text>();
			if(_txt != null){
				key = _txt.text;
			}
		}

		if (!string.IsNullOrEmpty(key))
		{
            value = Localization.G(key);
        }
	}
}
