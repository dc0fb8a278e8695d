/*
 * On Awake, loads the Localization text asset for the system language from Resources and records
 * the chosen name. All Chinese variants share one asset, and unlisted languages fall back to
 * English.
 */
using UnityEngine;

public class LanguageScript : MonoBehaviour {
	
	private void Awake() {
		TranslateApp();
	}
	
	private void TranslateApp() {
		// The enum's name is used both as the switch key and as the asset file name.
		string language = Application.systemLanguage.ToString();
		switch (language) {
			case "English":
			case "Russian":
			case "German":
			case "French":
			case "Spanish":
			case "Japanese":
			case "Korean":
			case "Portuguese":
			case "Italian":
				Localization.E((TextAsset)(Resources.Load("Localization/" + language)));
				Localization.language = language;
				break;
			case "Chinese":
			case "ChineseSimplified":
			case "ChineseTraditional":
				Localization.E((TextAsset)(Resources.Load("Localization/Chinese")));
				Localization.language = "Chinese";
				break;
			default:
				Localization.E((TextAsset)(Resources.Load("Localization/English")));
				Localization.language = "English";
				break;
		}
	}
}
