/*
 * Shows the title of the song at GUIStarterAndLoader.indexOfSong and, while that song's audio
 * downloads, a live percentage.
 */
using UnityEngine;
using UnityEngine.UI;

public class YSLoadingScreen : MonoBehaviour {

	public Text text;
	public Text title;
	private string defaultString;

	void Awake ()
	{
		defaultString = Localization.G ("Downloading");
		text.text = defaultString;
		title.text = SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs [GUIStarterAndLoader.indexOfSong].Title;
	}

	void OnEnable()
	{
		// Set again on each enable, so reopening the screen picks up whichever song indexOfSong
		// points to at that moment.
		title.text = SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs [GUIStarterAndLoader.indexOfSong].Title;
	}

	void Update () 
	{
		if (SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[GUIStarterAndLoader.indexOfSong].DownloadingAudioClip) {
			if (SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[GUIStarterAndLoader.indexOfSong].AudioClipDownloadProgress < 1f) {
				// ToString("0.") rounds to a whole number, so progress 0.456 shows the localized
				// word followed by 46%.
				this.text.text = Localization.G ("Downloading") + " " + (SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[GUIStarterAndLoader.indexOfSong].AudioClipDownloadProgress*100).ToString ("0.") + "%";
			} else {
				// At full progress it falls back to the text cached in Awake. When no download is
				// running, the text is left as it is.
				this.text.text = this.defaultString;
			}
		}
	}
}
