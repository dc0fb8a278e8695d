/*
 * Describes one song and loads its data. StartDownloads launches coroutines on the CoroutineRunner
 * singleton that fill SongAudioClip (only when ContainsAudio) and GuitarProFile, then rebuilds
 * TimeSections from the parsed tab. The Downloading flags and progress values let callers poll,
 * AllDataLoaded reports when the needed pieces are present, and ReleaseData frees them again.
 */
using System.Collections.Generic;

public class SongDefinition
{
    public SongDefinition(string id, bool containsAudio)
    {
        SongId = id;
        ContainsAudio = containsAudio;
        ExerciseTrackId = 0;
        Type = SongType.PrivarenSong;

        DownloadingAudioClip = false;
        // -1 marks progress that no download has reported yet.
        AudioClipDownloadProgress = -1;
        DownloadingGuitarProFile = false;
        GuitarProFileDownloadProgress = -1;
    }

    public string SongId { get; set; }
    public string Title { get; set; }
    public string Artist { get; set; }
    public string Category { get; set; }
    public int Level { get; set; }
    public string OwnerUserId { get; set; }
    public SongType Type { get; set; }
    public bool ContainsAudio { get; set; }

    public string AudioURL { get; set; }
    public string GuitarProURL { get; set; }

    /// <summary>
    /// True only for PrivarenSkilltestSong, not for the skill test type set from a "skill_test"
    /// key.
    /// </summary>
    public bool IsSkillTest
    {
        get { return Type == SongType.PrivarenSkilltestSong; }
    }

    public UnityEngine.AudioClip SongAudioClip { get; set; }
    public PhoneGuitarTab.Tablature.GuitarPro.GuitarProSong GuitarProFile { get; set; }
    public int ExerciseTrackId { get; set; }

    public bool DownloadingAudioClip { get; private set; }
    public float AudioClipDownloadProgress { get; private set; }
    public bool DownloadingGuitarProFile { get; private set; }
    public float GuitarProFileDownloadProgress { get; private set; }

    public bool EditorSong { get; set; }

    public bool IsUserSong { get; set; }

    public bool IsDownloading()
    {
        return DownloadingAudioClip || DownloadingGuitarProFile;
    }

    /// <summary>
    /// Null until the tab file downloads and parses, and set back to null when a download fails;
    /// ReleaseData leaves it as is.
    /// </summary>
    public List<TimeSection> TimeSections { get; private set; }

    /// <summary>
    /// Audio counts as present when the song has none to download; the tab file is always required.
    /// </summary>
    public bool AllDataLoaded
    {
        get 
        {
            bool audioClipOk = (SongAudioClip != null);
            if (!ContainsAudio)
            {
                audioClipOk = true;
            }

            bool guitarProOk = (GuitarProFile != null);

            return audioClipOk && guitarProOk;
        }
    }
	
	public void StartDownloads()
	{
        if (ContainsAudio)
        {
		    StartAudioDownload();
        }
        StartGuitarProDownload();
	}

    /// <summary>
    /// A second call while the clip downloads is ignored; the flag clears when the coroutine
    /// finishes, on success or failure.
    /// </summary>
    public void StartAudioDownload()
    {
        if (DownloadingAudioClip)
        {
            return;
        }
        DownloadingAudioClip = true;
        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(DownloadAudioClip());
    }

    public System.Collections.IEnumerator DownloadAudioClip()
    {
        yield return null; // Allow show the spinner UI

        using (var www = new UnityEngine.WWW(AudioURL))
        {
            while (!www.isDone)
            {
                AudioClipDownloadProgress = www.progress;
                yield return null;
            }

            if (www != null && www.isDone && string.IsNullOrEmpty(www.error))
            {
                yield return null;
                SongAudioClip = www.GetAudioClip(false, false, DSPSettingsHandler.RequiredAudioType);
                // A clip with zero samples counts as a failed download, so AllDataLoaded stays
                // false for a song with audio.
                if (SongAudioClip == null || SongAudioClip.samples == 0)
                {
                    SongAudioClip = null;
                }
            }
            else
            {
                SongAudioClip = null;
            }

            if (www != null && !string.IsNullOrEmpty(www.error))
            {
                UnityEngine.Debug.Log(www.error);
            }
        }

        DownloadingAudioClip = false;
    }

    public void StartGuitarProDownload()
    {
        if (DownloadingGuitarProFile)
        {
            return;
        }
        DownloadingGuitarProFile = true;
        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(DownloadGuitarProFile());
    }

    public System.Collections.IEnumerator DownloadGuitarProFile()
    {
        using (var www = new UnityEngine.WWW(GuitarProURL))
        {
            yield return www;

            if (www != null && www.isDone && string.IsNullOrEmpty(www.error))
            {
                yield return null;
                // Null when the bytes do not parse, which also leaves TimeSections null below.
                GuitarProFile = ParseGuitarProBytes(www.bytes);
            }
            else
            {
                GuitarProFile = null;
            }
            if (www != null && !string.IsNullOrEmpty(www.error))
            {
                UnityEngine.Debug.Log(www.error);
            }
        }
        if (GuitarProFile == null)
        {
            TimeSections = null;
        }
        else
        {
            TimeSections = TimeSection.BuildSections(GuitarProFile);
            // The merged section spans from the first section's first measure to the last
            // section's last measure.
            if (IsSkillTest)
            {
                // Join all the TimeSections into one for skill test.
                var skillTestSection = new TimeSection("Skill test", TimeSections[0].FirstMeasureIndex, TimeSections[TimeSections.Count - 1].LastMeasureIndex, -1, -1);
                TimeSections.Clear();
                TimeSections.Add(skillTestSection);            
            }
        }
        DownloadingGuitarProFile = false;
    }

    /// <summary>
    /// Any exception from the reader is logged and turned into a null result.
    /// </summary>
    public static PhoneGuitarTab.Tablature.GuitarPro.GuitarProSong ParseGuitarProBytes(byte[] guitarProBytes)
    {
        PhoneGuitarTab.Tablature.GuitarPro.GuitarProSong tab = null;
        using (var stream = new System.IO.MemoryStream(guitarProBytes))
        {
            try
            {
                tab = PhoneGuitarTab.Tablature.GuitarPro.GuitarProReader.Read(stream);
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogWarning("Catched exception when importing guitar pro file, cancelling import. " + (e != null ? "Error: " + e.ToString() : string.Empty));
                tab = null;
            }
        }
        return tab;
    }

    /// <summary>
    /// Linear search by SectionId that returns the first match; null when sections are not loaded
    /// or none matches.
    /// </summary>
    public TimeSection FindTimeSection(string songPartId)
    {
        if (TimeSections == null)
        {
            return null;
        }

        for (int i=0 ; i < TimeSections.Count ; i++)
        {
            if (TimeSections[i].SectionId == songPartId)
            {
                return TimeSections[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Destroys the audio clip object and drops the tab reference, so AllDataLoaded turns false;
    /// TimeSections and the flags stay.
    /// </summary>
    public void ReleaseData()
    {
        if (SongAudioClip != null)
        {
            UnityEngine.Object.Destroy(SongAudioClip);
            SongAudioClip = null;
        }
        GuitarProFile = null;
    }

    /// <summary>
    /// Unlike the download path, this does not merge skill test sections into one.
    /// </summary>
    public void RebuildTimeSections()
    {
        TimeSections = TimeSection.BuildSections(GuitarProFile);
    }

    /// <summary>
    /// SongDataManager casts the integer "type" value to this enum, so 0, 1 and 2 map to these
    /// members in declared order.
    /// </summary>
    public enum SongType
    {
        PrivarenSong,
        PrivarenSkilltestSong,
        GuitarTunaSkilltestSong
    }
}
