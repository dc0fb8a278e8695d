/*
 * Loads a song's data and hands it to MainGameplayController, exposing loadingSong and
 * LoadingSongFailed so other code can poll the outcome.
 */
using UnityEngine;
using System.Collections;

public class YSMainGamePlay : MonoBehaviour {

	SongDefinition currentSong;
	public bool loadingSong;

	public bool LoadingSongFailed { get; private set; }

	void Awake ()
	{
		LoadingSongFailed = false;
    }

    public void Init(SongDefinition song)
    {
        currentSong = song;
		// Runs on the CoroutineRunner singleton, so the load continues even if this object is
		// deactivated.
		SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine (PlaySong(currentSong));
    }

    public IEnumerator PlaySong(SongDefinition song)
    {
		loadingSong = true;
		LoadingSongFailed = false;

		//Disable Songs so memory is free
		yield return SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(SingletonBehaviour<SongDataManager>.Instance.CleanUpAllSongDataFromMemory(song.SongId));

		//Load Song Data
		if (!song.AllDataLoaded && !song.IsDownloading ())
			song.StartDownloads ();

		// Polls once per frame. When the data was already loaded and no download started, the loop
		// is skipped.
		while (song.IsDownloading()) {
			yield return null;
		}

		// A download that ends without all data counts as a failure, and gameplay is not entered.
		if (!song.AllDataLoaded) {
			//Loading the song data has failed

			loadingSong = false;
			LoadingSongFailed = true;

		} else {
			//This is the actual loading. 
			MainGameplayController controller = SingletonBehaviour<MainGameplayController>.Instance;
			controller.SetSongData (song, null);
			controller.EnterMainGameplay (false, true);

			// loadingSong stays true until SetSongData and EnterMainGameplay have returned.
			loadingSong = false;
		}
    }
}
