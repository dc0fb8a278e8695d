/*
 * Shows the results after a song or a skill test and handles the screen's buttons. ShowEndScreen
 * picks the layout from GUIStarterAndLoader.indexOfSong, where 3 means the skill test. On first
 * opening it calls PrintOutJustPlayedStatistics, which reads the ScoringHandler results, keeps a
 * best score in PlayerPrefs, sends FlurryStuff events, fills the stars, bars and texts, and picks
 * voiceToPlay. ShowEndScreen then plays that voice after a delay. Init must supply the
 * YSMainScreen before Restart or Back is used.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class YSEndScreen : MonoBehaviour {

	public GameObject songsGO;
	public GameObject skillTestGO;

	public AccuracyTextAnimator percent;
	public Image[] timingSongs;
	public Image[] timingSkillText;
	public Text bottomText;
	public Text topTextSkillText;
	public GameObject[] starsSongs;
	public Text greenButtonText;

	private YSMainScreen mainScreen;
	/// <summary>
	/// Set by PrintOutJustPlayedStatistics and read when the screen opens, so the statistics must
	/// be printed first.
	/// </summary>
	private int voiceToPlay;

	void Awake()
	{
		// Routes the Android back key to BackPressed for as long as this component exists.
		GUIStarterAndLoader.OnAndroidDeviceBack_CloseMGP += new GUIStarterAndLoader.GUIStarterAndLoader_Callback(this.BackPressed);
	}

	void OnDestroy()
	{
		GUIStarterAndLoader.OnAndroidDeviceBack_CloseMGP -= new GUIStarterAndLoader.GUIStarterAndLoader_Callback(this.BackPressed);
	}


	public void Init(YSMainScreen screen)
	{
		mainScreen = screen;
	}

	public void RestartPressed()
	{
		// Refills the hearts to 10 before the run restarts.
		mainScreen.SetHearts (10);
		SingletonBehaviour<MainGameplayController>.Instance.Restart ();
		this.ShowEndScreen (false);
	}

	public void BackPressed()
	{
		SingletonBehaviour<MainGameplayController>.Instance.ExitMainGameplay ();
		SingletonBehaviour<GUIStarterAndLoader>.Instance.CloseGamePlay (AppConstants.MainScreens.Songs);

		this.mainScreen.gameObject.SetActive (false);
		this.ShowEndScreen (false);
	}

	public void YSPressed()
	{
		if (GUIStarterAndLoader.indexOfSong != 3) {
			FlurryStuff.Instance.SendToFlurry ("SongEndScreenButtonClicked");
		} else {
			FlurryStuff.Instance.SendToFlurry ("SkillTestEndScreenButtonClicked");
		}

        if (AppInstallChecker.B())
             ABTests.GetInstance().SendClick(ABText.SES, "market://details?id=com.example.learnapp", true);
        else
             ABTests.GetInstance().SendClick(ABText.SES, "http://www.learnapp.example", true);     
	}

	public void ShowEndScreen(bool show)
	{
		// These two guards make the call do nothing when the screen is already in the requested
		// state, so statistics, events and the voice run once per opening.
		if (!this.gameObject.activeInHierarchy && !show)
			return;
		if (this.gameObject.activeInHierarchy && show)
			return;

		if (show)
			GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.SongsEndScreen;
		else
			GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.None;

		// The object is still inactive here, since SetActive comes later, so this runs only on the
		// change from hidden to shown.
		if(!this.gameObject.activeInHierarchy && show)
			this.PrintOutJustPlayedStatistics ();

		if (GUIStarterAndLoader.indexOfSong != 3) {
			//Song
			this.starsSongs [0].transform.parent.gameObject.SetActive (true);
			this.songsGO.SetActive (true);
			this.skillTestGO.SetActive (false);
		} else {
			//Skill test
			this.starsSongs [0].transform.parent.gameObject.SetActive (false);
			this.songsGO.SetActive (false);
			this.skillTestGO.SetActive (true);
		}

		this.gameObject.SetActive (show);

		if (show)
			this.PlayVoice (this.voiceToPlay);


	}

	void PrintOutJustPlayedStatistics()
	{
		ScoringHandler scoringHandler = SingletonBehaviour<ScoringHandler>.Instance;

		float accuracyPercent = scoringHandler.GetAccuracyPercentOnFinishedSong ();
		int starAmount = scoringHandler.GetStarCountOnFinishedSong ();
		float[] timingAccuracies = scoringHandler.GetTimingAccuraciesOnFinishedSong ();


		if (GUIStarterAndLoader.indexOfSong != 3) {

			// Stores the star count only when it beats the saved best; a missing key reads as 0.
			if (PlayerPrefs.GetInt ("song_" + SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs [GUIStarterAndLoader.indexOfSong].SongId, 0) < starAmount) {
				PlayerPrefs.SetInt ("song_" + SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs [GUIStarterAndLoader.indexOfSong].SongId, starAmount);
				PlayerPrefs.Save ();
			}

			//FLURRY
			FlurryStuff.Instance.SendToFlurry ("SongEndScreenIsOpen");
			FlurryStuff.Instance.SendToFlurry ("SongEndScreen", "Song", (GUIStarterAndLoader.indexOfSong+1).ToString ());
			FlurryStuff.Instance.SendToFlurry ("SongEndScreen", "Stars", starAmount.ToString ());
			FlurryStuff.Instance.SendToFlurry ("SongEndScreen", "Accuracy", ((int)(accuracyPercent*100)).ToString ());
			// Formats the five timing values with one decimal each, so 0.84, 0.6, 0.3, 0.1 and 0
			// become 0.8/0.6/0.3/0.1/0.0.
			FlurryStuff.Instance.SendToFlurry ("SongEndScreen", "Timing", timingAccuracies[0].ToString("0.0")+"/"+timingAccuracies[1].ToString("0.0")+"/"+timingAccuracies[2].ToString("0.0")+"/"+timingAccuracies[3].ToString("0.0")+"/"+timingAccuracies[4].ToString("0.0"));

			// A perfect run (4) shows the three stars too.
			switch (starAmount) {
				// Needs at least three entries in starsSongs; a count outside 0 to 4 leaves the
				// stars as they were.
				case 0:
					this.starsSongs [0].SetActive (false);
					this.starsSongs [1].SetActive (false);
					this.starsSongs [2].SetActive (false);
					break;
				case 1:
					this.starsSongs [0].SetActive (true);
					this.starsSongs [1].SetActive (false);
					this.starsSongs [2].SetActive (false);
					break;
				case 2:
					this.starsSongs [0].SetActive (true);
					this.starsSongs [1].SetActive (true);
					this.starsSongs [2].SetActive (false);
					break;
				case 3:
				case 4:
					this.starsSongs [0].SetActive (true);
					this.starsSongs [1].SetActive (true);
					this.starsSongs [2].SetActive (true);
					break;
			}

			percent.SetPercentage ((int)(accuracyPercent*100));
			// timingSongs and timingAccuracies both need at least five entries.
			timingSongs [0].fillAmount = timingAccuracies [0];
			timingSongs [1].fillAmount = timingAccuracies [1];
			timingSongs [2].fillAmount = timingAccuracies [2];
			timingSongs [3].fillAmount = timingAccuracies [3];
			timingSongs [4].fillAmount = timingAccuracies [4];

			// The order of tests matters. Accuracy below 0.5 wins over star count, and a third
			// timing value under 0.4 is reached only when stars are not 1 or 2. For example,
			// accuracy 0.8, 3 stars and timingAccuracies[2] of 0.3 give the bad-timing text and
			// voice 6.
			if (accuracyPercent > 0.3f && accuracyPercent < 0.5f) {
				bottomText.text = Localization.G ("sesSongsBottomAlmost1Star");
				voiceToPlay = 11;
			} else if (accuracyPercent <= 0.3f) {
				bottomText.text = Localization.G ("sesSongsBottomVeryBad");
				voiceToPlay = 10;
			} else if (starAmount == 1) {
				bottomText.text = Localization.G ("sesSongsBottom1Stars");
				voiceToPlay = 9;
			} else if (starAmount == 2) {
				bottomText.text = Localization.G ("sesSongsBottom2Stars");
				voiceToPlay = 8;
			} else if (timingAccuracies [2] < 0.4f) {
				bottomText.text = Localization.G ("sesSongsBottomBadTiming");
				voiceToPlay = 6;
			} else if (starAmount == 3) {
				bottomText.text = Localization.G ("sesSongsBottom3Stars");
				voiceToPlay = 7;
			} else {
				bottomText.text = Localization.G ("sesSongsBottomDefault");
				voiceToPlay = 10;
			}

			greenButtonText.text = Localization.G ("sesSongsButton");

		} else {
			// A value of -1 means no part failed; it is replaced by the section count, so a full
			// clear of 12 sections shows 12/12.
			int failedAtPart = scoringHandler.GetPartIndexWhereThePlayerFailedOnFinishedSong ();

			//If failedAtPart is -1 it is a complete success!
			if (failedAtPart == -1)
				failedAtPart = SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData.TimeSections.Count;

			//FLURRY
			FlurryStuff.Instance.SendToFlurry ("SkillTestEndScreenIsOpen");
			FlurryStuff.Instance.SendToFlurry ("SkillTestEndScreen", "Level", failedAtPart.ToString ());
			FlurryStuff.Instance.SendToFlurry ("SkillTestEndScreen", "Timing", timingAccuracies[0].ToString("0.0")+"/"+timingAccuracies[1].ToString("0.0")+"/"+timingAccuracies[2].ToString("0.0")+"/"+timingAccuracies[3].ToString("0.0")+"/"+timingAccuracies[4].ToString("0.0"));

			// The default of -2 lets the first result be stored even when it is 0; after that, a
			// result is stored only when it is higher.
			if (PlayerPrefs.GetInt ("skill_" + SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs [GUIStarterAndLoader.indexOfSong].SongId, -2) < failedAtPart) {
				PlayerPrefs.SetInt ("skill_" + SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs [GUIStarterAndLoader.indexOfSong].SongId, failedAtPart);
				PlayerPrefs.Save ();
			}

			topTextSkillText.text = Localization.G ("sesSkillTestTop") + " " + failedAtPart + "/" + SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData.TimeSections.Count + "!";
			timingSkillText [0].fillAmount = timingAccuracies [0];
			timingSkillText [1].fillAmount = timingAccuracies [1];
			timingSkillText [2].fillAmount = timingAccuracies [2];
			timingSkillText [3].fillAmount = timingAccuracies [3];
			timingSkillText [4].fillAmount = timingAccuracies [4];

			// Asks ScoringHandler again, because failedAtPart no longer holds -1 after the
			// replacement above.
			if (scoringHandler.GetPartIndexWhereThePlayerFailedOnFinishedSong () == -1) {
				bottomText.text = Localization.G ("sesSkillTextBottomPerfect");
				voiceToPlay = 14;
			} else {
				
				// For example, failing at part 7 gives the Good text and voice 13.
				if (failedAtPart >= 10) {
					bottomText.text = Localization.G ("sesSkillTextBottomVeryGood");
					voiceToPlay = 14;
				} else if (failedAtPart >= 5) {
					bottomText.text = Localization.G ("sesSkillTextBottomGood");
					voiceToPlay = 13;
				} else {
					bottomText.text = Localization.G ("sesSkillTextBottomNotGood");
					voiceToPlay = 12;
				}
			}
		
			greenButtonText.text = Localization.G ("sesSkillTextButton");
		}
	}

	void PlayVoice(int index)
	{
		// Voices play only when the language is English; otherwise nothing is scheduled.
		if (Localization.language != "English")
			return;
		
		if (VoicePlayer.isVoice) {
			VoicePlayer.isVoice = false;
		}

		// The coroutine runs on this component, so hiding the screen during the 2-second wait
		// stops it before the voice is set up.
		StartCoroutine (this.PlayVoiceCoroutine (index));
	}


	IEnumerator PlayVoiceCoroutine(int index)
	{
		yield return new WaitForSeconds (2);

		VoicePlayer.index = index;
		VoicePlayer.wait = 0f;
		this.StartCoroutine (GamePlayPreloader.A("VoiceStuff", 1f));
	}
}
