/*
 * Fills the song tab from the SongDataManager singleton: three syllabus songs with title and
 * level, plus a fourth skill-test entry. Stars and the skill level come from PlayerPrefs. Start
 * requests a server refresh and polls until it ends, then writes the UI, and polling resumes on
 * re-enable if it was cut off. A song tap waits, logs the press, and either plays the tutorial
 * video the first time or raises OnSongPressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainSongs : MonoBehaviour {
	
	public Text[] songsTitle;
	public LevelIcon[] levelIcon;
	public GameObject[] songsLoadingIcon;
	public GameObject[] songsStars;
	public Text[] skillTestText;
	public Image skillTestLevelIcon;
	public Text skillTestLevelText;
	public Text moreSongs;

	public delegate void MainSkillTest_Callback<T>(T parameter);
	/// <summary>
	/// Raised with the tapped index, 0 to 3, but only once the tutorial video has been shown.
	/// </summary>
	public static event MainSkillTest_Callback<int> OnSongPressed;
	
	private SongDataManager songDataManager;
	private bool showVideo;
	private int pressedSong;
	/// <summary>
	/// True from the refresh request until SetSongs, so OnEnable can restart polling that stopped
	/// while the object was inactive.
	/// </summary>
	private bool checkingSongs;
	
	void Start () {
		if(ABTests.listABText[ABText.SONGS_TEXT].Length != 0) {
			LocalizeUGUI localizeMore = moreSongs.GetComponent<LocalizeUGUI>();
			localizeMore.enabled = false;
			moreSongs.text = ABTests.listABText[ABText.SONGS_TEXT];
		}
		
		songDataManager = SingletonBehaviour<SongDataManager>.Instance;

		RefreshSongs();
		
		StartCoroutine (CheckInternet());

		// A stored 1 means the tutorial video was already shown; the default 0 leaves it pending
		// for the next tap.
		showVideo = PlayerPrefs.GetInt("ShowTutorialVideo", 0) == 1 ? true : false;

		gameObject.AddComponent<LatencyUpdater> ();
	}

	private void OnEnable() {
		if(checkingSongs) StartCoroutine(CheckSongs());
		// Stars are redrawn on enable only with at least four songs and a non-null first entry,
		// since CheckStars reads indexes 0 to 3.
		if(songDataManager == null || songDataManager.SyllabusSongs == null) return;
		if(songDataManager.SyllabusSongs.Count < 4) return;
		if(songDataManager.SyllabusSongs[0] == null) return;

		CheckStars();
	}

	private IEnumerator CheckInternet(){
		yield return new WaitForSeconds (8.0f);
		// The eight-second wait gives InternetChecker's delayed test time to finish. The warning
		// shows only if this object is active and the flag is still false.
		if (gameObject.activeSelf && InternetChecker.isConnection == false) {
			WarningPopUp.ShowWarningWindow(true,"offlineTitle","offlineTextAndroid",0);
		}
	}

	public void SongPressed(int songIndex)
	{	
		StartCoroutine(SongCoroutine(songIndex));
	}

	private IEnumerator SongCoroutine(int index) {
		yield return new WaitForSeconds(AppConstants.PressDelay);

		// Ignores taps the list does not cover; for example, index 3 needs at least four songs.
		if(songDataManager == null || songDataManager.SyllabusSongs.Count < index + 1) yield break;
		if(songDataManager.SyllabusSongs[index] == null) yield break;

		if(index != 3){
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SongClicked","Song",(index+1).ToString());
		}else{
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SongClicked","Song","SkillTest");
		}

		pressedSong = index;
		
		if(showVideo == false){
			ShowVideo();
		}else{			
			if(OnSongPressed != null) {
				OnSongPressed(pressedSong);
			}
		}
	}

	public void YSPressed(){
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SongsButtonClicked");

		if(AppInstallChecker.B()) {
			ABTests.GetInstance().SendClick (ABText.OPEN_TAB,"market://details?id=com.example.lessonsapp",true);
		}else{
			ABTests.GetInstance().SendClick (ABText.OPEN_TAB,"http://www.lessonsapp.example",true);
		}
	}

	private void RefreshSongs() {
		
		// When offline, the warning shows and no refresh or polling starts, so the loading icons
		// stay visible.
		if(Application.internetReachability == NetworkReachability.NotReachable) {
			WarningPopUp.ShowWarningWindow(true,"offlineTitle","offlineTextAndroid",0);
			return;
		}

		if(songDataManager == null) return;
		// Avoids starting a second server refresh while one runs; polling starts either way.
		if(songDataManager.RefreshingSongsFromServer == false){
			songDataManager.RefreshSongListFromServer();
		}
		
		checkingSongs = true;
		if(gameObject.activeSelf){
			StartCoroutine(CheckSongs());
		}
	}
	
	/// <summary>
	/// Polls every quarter second until the server refresh finishes; polling stops if the object is
	/// deactivated and restarts when it is enabled again.
	/// </summary>
	private IEnumerator CheckSongs() {
		yield return new WaitForSeconds(0.25f);
		
		if(songDataManager.RefreshingSongsFromServer) {
			if(gameObject.activeSelf){
				StartCoroutine(CheckSongs());
			}
		}else{
			SetSongs();
		}
	}
	
	private void SetSongs() {
		if(songDataManager == null) return;
		checkingSongs = false;
		List<SongDefinition> syllabusSongs = songDataManager.SyllabusSongs;
		
		// Only the first three entries get a title and level. Entry 3 just has its loading icon
		// hidden, and its display comes from the skill level in CheckStars.
		for (int i=0; i<3; ++i)
		{
			songsLoadingIcon[i].SetActive(false);
			songsTitle[i].text = syllabusSongs[i].Title;
			levelIcon[i].SetLevel(syllabusSongs[i].Level);
		}
		songsLoadingIcon[3].SetActive(false);
		CheckStars();
	}
	
	private void CheckStars() {
        List<SongDefinition> syllabusSongs = songDataManager.SyllabusSongs;
        // songsStars holds three objects per song, so song i uses slots i*3 to i*3+2. A perfect
        // run (4) shows the three stars too.
        for (int i = 0; i < 3; i++)
		{
			// A stored count outside 0 to 4 matches no case and leaves that song's stars
			// unchanged.
			int stars = PlayerPrefs.GetInt("song_"+syllabusSongs[i].SongId,0);

			switch (stars)
			{
				case (0):
					songsStars[i*3+0].SetActive(false);
					songsStars[i*3+1].SetActive(false);
					songsStars[i*3+2].SetActive(false);
					break;
				
				case (1):
					songsStars[i*3+0].SetActive(true);
					songsStars[i*3+1].SetActive(false);
					songsStars[i*3+2].SetActive(false);
					break;
				
				case (2):
					songsStars[i*3+0].SetActive(true);
					songsStars[i*3+1].SetActive(true);
					songsStars[i*3+2].SetActive(false);
					break;
				
				case (3):
				case (4):
					songsStars[i*3+0].SetActive(true);
					songsStars[i*3+1].SetActive(true);
					songsStars[i*3+2].SetActive(true);
					break;
			}
		}
		// -2 means no stored skill level and shows an empty icon with "?". Otherwise the icon
		// fills by level out of 15; for example, level 6 fills 0.4.
		int skillLevel = PlayerPrefs.GetInt("skill_" + syllabusSongs[3].SongId, -2);
		if(skillLevel == -2) {
			skillTestLevelIcon.fillAmount = 0;
			skillTestLevelText.text = "?";
		} else {
			skillTestLevelIcon.fillAmount = skillLevel / 15f;
			skillTestLevelText.text = skillLevel.ToString();
		}
	}
	
	private void ShowVideo() {
		// The flag is set and saved before playing, so later taps raise OnSongPressed instead of
		// replaying the video.
		showVideo = true;
		PlayerPrefs.SetInt("ShowTutorialVideo", 1);
		PlayerPrefs.Save();

		string videoUrl = "https://cdn.lessonsapp.example/GuitarTunaVideos/GT+How+to+Read+Tab+Real+Final.mp4";
		string videoUrlDesktop = "https://www.youtube.com/embed/9reC_7RZDlw?rel=0&autoplay=1&playsinline=0";
		SingletonBehaviour<VideoPlayer>.Instance.Play(videoUrl,videoUrlDesktop);
	}
}
