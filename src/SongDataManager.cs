/*
 * Keeps the song catalogue as two lists, syllabus songs and skill test songs, built from JSON song
 * entries. A server refresh, started from Awake and guarded by RefreshingSongsFromServer, runs as
 * a coroutine on the CoroutineRunner singleton. It releases loaded song data, downloads the song
 * list, and splits the parsed entries by type into the two lists. ParseAndAppendSyllabusSongs and
 * ParseAndUpdateSyllabusSongs send already-decoded JSON through the same ParseSongs path: the
 * first merges by SongId, and the second replaces both lists and raises OnSongListUpdate.
 */
using MiniJSON;
using PhoneGuitarTab.Tablature.GuitarPro;
using System.Collections.Generic;
using UnityEngine;

public class SongDataManager : SingletonBehaviour<SongDataManager>
{
    public delegate void SongDataManagerCallback<T>(T parameter);
    /// <summary>
    /// Raised only by ParseAndUpdateSyllabusSongs, always with true; a server refresh does not
    /// raise it.
    /// </summary>
    public static event SongDataManagerCallback<bool> OnSongListUpdate;

    public const string PrivarenTestSongsURL = "http://songs.example/testsongs/";

    public const string audioFileExt = ".mp3";
    
    /// <summary>
    /// True for the whole download coroutine; RefreshSongListFromServer ignores calls while it is
    /// set.
    /// </summary>
    public bool RefreshingSongsFromServer { get; private set; }

    List<SongDefinition> sillabusSongs;
    List<SongDefinition> skilltestSongs;

    void Awake()
    {
        RefreshingSongsFromServer = false;
        sillabusSongs = new List<SongDefinition>();
        skilltestSongs = new List<SongDefinition>();

        RefreshSongListFromServer();
        RegisterSingleton();
    }

    void OnDestroy()
    {
        UnregisterSingleton();
    }

    /// <summary>
    /// Ignored while a refresh runs; otherwise both lists are emptied at once and stay empty until
    /// the download is parsed.
    /// </summary>
    public void RefreshSongListFromServer()
    {
        if (RefreshingSongsFromServer)
        {
            return;
        }
        ClearSongDefinitions();
        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(DownloadSongListFromServer());
    }

    void ClearSongDefinitions()
    {
        sillabusSongs.Clear();
        skilltestSongs.Clear();
    }

	System.Collections.IEnumerator DownloadSongListFromServer()
	{
		RefreshingSongsFromServer = true;

        yield return SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(CleanUpAllSongDataFromMemory());
        ClearSongDefinitions();

		using (var www = new WWW(GameSettings.ResolveUrl(PrivarenTestSongsURL + "SongList.json")))
        {
            yield return www;

            // On a request error or a non-array reply, both lists stay empty.
            if (string.IsNullOrEmpty(www.error) && www.text != null)
            {
                var parsed = Json.Deserialize(www.text);
                var songsList = parsed as List<object>;

                // If the JSON root is not an array, songsList is null and nothing is parsed.
                if (songsList != null)
                    ParseSongs(songsList, sillabusSongs, skilltestSongs);
                else
                    Debug.LogWarning("Song list from server is not an array");
            }
            else
            {
                Debug.LogWarning("Failed to refresh songs from server, error: " + www.error);
            }
        }

        RefreshingSongsFromServer = false;
	}

    /// <summary>
    /// Both parsed groups, skill test songs included, go into the syllabus list, and only ids
    /// GetSong cannot already find are added; since GetSong sees songs added earlier in the same
    /// call, a repeated id in the input is added once.
    /// </summary>
    public void ParseAndAppendSyllabusSongs(List<object> songsList)
    {
        List<SongDefinition> parsedAvailableSongs = new List<SongDefinition>();
        List<SongDefinition> parsedTrainingSongs = new List<SongDefinition>();
        ParseSongs(songsList, parsedAvailableSongs, parsedTrainingSongs);

        foreach (var availableSong in parsedAvailableSongs)
        {
            if (GetSong(availableSong.SongId) == null)
            {
                sillabusSongs.Add(availableSong);
            }
        }

        foreach (var trainingSong in parsedTrainingSongs)
        {
            if (GetSong(trainingSong.SongId) == null)
            {
                sillabusSongs.Add(trainingSong);
            }
        }
    }

    /// <summary>
    /// Replaces both lists outright without releasing the old songs' data, then raises
    /// OnSongListUpdate with true.
    /// </summary>
    public void ParseAndUpdateSyllabusSongs(List<object> songsList)
    {
        List<SongDefinition> parsedAvailableSongs = new List<SongDefinition>();
        List<SongDefinition> parsedTrainingSongs = new List<SongDefinition>();
        ParseSongs(songsList, parsedAvailableSongs, parsedTrainingSongs);

        // Update lists
        sillabusSongs = parsedAvailableSongs;
        skilltestSongs = parsedTrainingSongs;

        if (OnSongListUpdate != null)
        {
            OnSongListUpdate(true);
        }
    }

	/// <summary>
	/// An exception from one entry, such as a missing required key or a value of the wrong type, is
	/// logged and that entry skipped, so the rest still parse.
	/// </summary>
	static void ParseSongs(List<object> songsList, List<SongDefinition> availableSongs, List<SongDefinition> trainingSongs = null)
	{
		foreach(var guitatunaObject in songsList)
		{
			try {
				var guitartunaSongDictionary = guitatunaObject as Dictionary<string, object>;
                if (guitartunaSongDictionary == null)
                {
                    Debug.LogError("Invalid song: " + guitatunaObject.ToString());
                    continue;
                }

                SongDefinition songData = ParseSongDataFromDictionary(guitartunaSongDictionary);

                // Every song that is not a PrivarenSkilltestSong goes to availableSongs. When
                // trainingSongs is null, skill test songs are dropped.
                if (songData.Type != SongDefinition.SongType.PrivarenSkilltestSong)
                {
					availableSongs.Add(songData);
				} else if(trainingSongs != null) {
					trainingSongs.Add(songData);
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError("Invalid song found: " + e + ", song: " + guitatunaObject);
				continue;
			}
		
		}
	}

    public static SongDefinition ParseSongDataFromDictionary(Dictionary<string, object> d)
    {
        // _id, audio, gp_track, level and type are required: the indexer throws when one is
        // missing, and ParseSongs catches it. Convert.ToInt32 accepts whichever numeric type the
        // JSON decoder produced.
        string id = (string)d["_id"];
        bool containsAudio = (bool)d["audio"];
        SongDefinition songData = new SongDefinition(id, containsAudio);

        songData.Title = TryGetDictionaryString(d, "title");
        songData.Artist = TryGetDictionaryString(d, "artist");
        songData.Category = TryGetDictionaryString(d, "category");
        songData.ExerciseTrackId = System.Convert.ToInt32(d["gp_track"]);
        songData.Level = System.Convert.ToInt32(d["level"]);
        songData.Type = (SongDefinition.SongType)System.Convert.ToInt32(d["type"]);
        // Only the key's presence counts, not its value.
        songData.IsUserSong = d.ContainsKey("user_song");

        // A "skill_test" key makes the song a GuitarTunaSkilltestSong; otherwise the type parsed
        // from "type" above stays.
        songData.Type = d.ContainsKey("skill_test") ? SongDefinition.SongType.GuitarTunaSkilltestSong : songData.Type;

        string songVersionString = TryGetDictionaryString(d, "version");
        string songVersionParameter = null;
        if (songVersionString != null)
        {
            songVersionParameter = "?version=" + songVersionString;
        }

        // A missing path string concatenates as empty. With audioPath "a/b" and version "3",
        // AudioURL becomes the base URL plus "a/b.mp3?version=3", and ResolveUrl is then applied
        // to the full string.
        songData.AudioURL = PrivarenTestSongsURL + TryGetDictionaryString(d, "audioPath") + audioFileExt;
        songData.GuitarProURL = PrivarenTestSongsURL + TryGetDictionaryString(d, "gpPath");
        if (songVersionParameter != null)
        {
            songData.AudioURL += songVersionParameter;
            songData.GuitarProURL += songVersionParameter;
        }
        songData.AudioURL = GameSettings.ResolveUrl(songData.AudioURL);
        songData.GuitarProURL = GameSettings.ResolveUrl(songData.GuitarProURL);

        if (d.ContainsKey("owner"))
        {
            songData.OwnerUserId = TryGetDictionaryString(d, "owner");
        }

        return songData;
    }
		
	/// <summary>
	/// Returns null with a warning when the key is absent; a present non-string value throws on the
	/// cast.
	/// </summary>
	public static string TryGetDictionaryString(Dictionary<string, object> d, string key)
	{
		if(d.ContainsKey(key))
			return (string)d[key];
		Debug.LogWarning("Could not get song dictionary item with key "+key);
		return null;
	}

    public List<SongDefinition> SyllabusSongs
    {
        get { return sillabusSongs; }
    }

    public List<SongDefinition> SkilltestSongs
    {
        get { return skilltestSongs; }
    }
	
	/// <summary>
	/// Releases every song in both lists except the one whose id equals songIdToKeep, then waits
	/// for Unity to unload unused assets.
	/// </summary>
	public System.Collections.IEnumerator CleanUpAllSongDataFromMemory(string songIdToKeep = null)
	{
        for (int i=0 ; i < sillabusSongs.Count ; i++)
        {
            if (sillabusSongs[i].SongId != songIdToKeep)
            {
                sillabusSongs[i].ReleaseData();
            }
        }
        for (int i=0 ; i < skilltestSongs.Count ; i++)
        {
            if (skilltestSongs[i].SongId != songIdToKeep)
            {
                skilltestSongs[i].ReleaseData();
            }
        }

        yield return Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Searches only the syllabus list and returns the first song with that id, or null.
	/// </summary>
	public SongDefinition GetSong(string songId)
	{
		foreach (var song in sillabusSongs)
        {
			if(song.SongId == songId)
				return song;
		}
		return null;
	}

    /// <summary>
    /// Applies to syllabus songs only; afterwards StartDownloads skips their audio and
    /// AllDataLoaded stops requiring a clip.
    /// </summary>
    public void DoNotDownloadAudioForSongs()
    {
        for (int i = 0,len = sillabusSongs.Count; i < len; i++)
        {
            sillabusSongs[i].ContainsAudio = false;
        }
    }
}
