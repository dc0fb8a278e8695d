using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A chord mini-game on the in-game screen: the round's chords are presented, then (after a
/// countdown for the microphone games) the round runs against the clock on the game screen; when
/// time is up the correct chords are counted into stars and the level's high score. The phone's
/// back key closes, pauses or resumes it.
/// </summary>
public class Games : MonoBehaviour
{
	public delegate void Games_Callback();
	public delegate void Games_Callback<T>(T parameter);
	public delegate void Games_Callback<T1, T2>(T1 first, T2 second);

	public static event Games_Callback<AppConstants.SecondaryScreens> OnCloseMiniGame;
	public static event Games_Callback<AppConstants.MainScreens> OnOpenShop;
	public static event Games_Callback<AppConstants.Chords, float> OnPlayChord;
	public static event Games_Callback OnResetTime;
	public static event Games_Callback OnResumeTime;
	public static event Games_Callback OnStopTime;
	public static event Games_Callback OnPauseTime;

	/// <summary>
	/// 1 name the shown chord, 2 name the heard chord, 3 tap the fingering, 4 play the shown chord,
	/// 5 play the named chord, 6 play the chords in order.
	/// </summary>
	public static int gameType = 1;

	public static int levelNumber;

	/// <summary>
	/// The chord pack; 100 is the user's custom pack (customChords).
	/// </summary>
	public static int packNumber;

	public static List<AppConstants.Chords> customChords = new List<AppConstants.Chords>();

	public static bool inGame, inPacksMenu;
	public static bool activePause, activeEndScreen, activeTimeUp, activePresent, activeCounter, activeReady;

	/// <summary>
	/// The screen the round runs on; it carries Diagrams.
	/// </summary>
	public GameObject gameScreen;

	public PresentWindow presentScreen;
	public GameObject counterScreen;
	public GameObject readyScreen;
	public GameObject pauseScreen;
	public GameObject timeUpScreen;
	public GameObject endScreen;

	/// <summary>
	/// The end screen's three stars and its count of correct chords.
	/// </summary>
	public GameObject[] stars;
	public Text correctText;

	/// <summary>
	/// Stars of the last round.
	/// </summary>
	public int Stars { get; private set; }

	List<AppConstants.Chords> roundChords = new List<AppConstants.Chords>();

	void Awake()
	{
		GUIStarterAndLoader.OnAndroidDeviceBack_CloseMG += Close;
		GUIStarterAndLoader.OnAndroidDeviceBack_PauseMG += Pause;
		GUIStarterAndLoader.OnAndroidDeviceBack_UnPauseMG += UnPause;
		CounterScreen.OnCloseCounterScreen += StartRound;
		TimeScript.OnTimeZero += TimeUp;
	}

	void OnDestroy()
	{
		GUIStarterAndLoader.OnAndroidDeviceBack_CloseMG -= Close;
		GUIStarterAndLoader.OnAndroidDeviceBack_PauseMG -= Pause;
		GUIStarterAndLoader.OnAndroidDeviceBack_UnPauseMG -= UnPause;
		CounterScreen.OnCloseCounterScreen -= StartRound;
		TimeScript.OnTimeZero -= TimeUp;
	}

	/// <summary>
	/// The screen opens on the present screen with the round's chords.
	/// </summary>
	void OnEnable()
	{
		roundChords = packNumber == 100 ? new List<AppConstants.Chords>(customChords) : ChordLibrary.GetLevelChords();
		SetState(presentScreen != null ? presentScreen.gameObject : null);
		activePresent = true;
		if (presentScreen != null)
		{
			presentScreen.Show(roundChords);
		}
	}

	/// <summary>
	/// The present screen's board subscribes after this screen's first OnEnable: the first chord
	/// is shown again once every part has woken.
	/// </summary>
	void Start()
	{
		if (activePresent && presentScreen != null)
		{
			presentScreen.Show(roundChords);
		}
	}

	void OnDisable()
	{
		StopAllCoroutines();
		ClearFlags();
	}

	/// <summary>
	/// The present screen's play button: the microphone games count down first.
	/// </summary>
	public void Play()
	{
		if (gameType >= 4)
		{
			SetState(counterScreen);
			activeCounter = true;
		}
		else
		{
			StartCoroutine(Ready());
		}
	}

	/// <summary>
	/// The present screen's listen button: the shown chord is played.
	/// </summary>
	public void PlayShownChord()
	{
		if (OnPlayChord != null && presentScreen != null && roundChords.Count > 0)
		{
			OnPlayChord(roundChords[presentScreen.CurrentIndex], 0f);
		}
	}

	IEnumerator Ready()
	{
		SetState(readyScreen);
		activeReady = true;
		yield return new WaitForSeconds(1f);
		StartRound();
	}

	void StartRound()
	{
		SetState(gameScreen);
		inGame = true;
		// The clock restarts at the game type's time, stopped; pausing and resuming at once starts
		// it from there.
		if (OnResetTime != null)
		{
			OnResetTime();
		}
		if (OnPauseTime != null)
		{
			OnPauseTime();
		}
		if (OnResumeTime != null)
		{
			OnResumeTime();
		}
		gameScreen.GetComponent<Diagrams>().StartRound(roundChords);
	}

	public void Pause()
	{
		if (!inGame || activePause)
		{
			return;
		}
		activePause = true;
		if (pauseScreen != null)
		{
			pauseScreen.SetActive(true);
		}
		if (OnPauseTime != null)
		{
			OnPauseTime();
		}
	}

	public void UnPause()
	{
		if (!activePause)
		{
			return;
		}
		activePause = false;
		if (pauseScreen != null)
		{
			pauseScreen.SetActive(false);
		}
		if (OnResumeTime != null)
		{
			OnResumeTime();
		}
	}

	void TimeUp()
	{
		StartCoroutine(EndRound());
	}

	/// <summary>
	/// Time is up: the round stops, then the end screen shows the stars; the score is kept as the
	/// level's high score when it beats it (custom packs keep none).
	/// </summary>
	IEnumerator EndRound()
	{
		Diagrams diagrams = gameScreen.GetComponent<Diagrams>();
		diagrams.StopRound();
		if (OnStopTime != null)
		{
			OnStopTime();
		}
		inGame = false;
		activeTimeUp = true;
		if (timeUpScreen != null)
		{
			timeUpScreen.SetActive(true);
		}
		yield return new WaitForSeconds(1.5f);
		activeTimeUp = false;
		int correct = diagrams.CorrectCount;
		Stars = HighScore.StarsFor(gameType, correct);
		if (packNumber != 100)
		{
			HighScore.Submit(gameType, levelNumber, correct);
		}
		SetState(endScreen);
		activeEndScreen = true;
		for (int i = 0; stars != null && i < stars.Length; i++)
		{
			stars[i].SetActive(i < Stars);
		}
		if (correctText != null)
		{
			correctText.text = correct.ToString();
		}
	}

	/// <summary>
	/// The end screen's replay button.
	/// </summary>
	public void Replay()
	{
		OnEnable();
	}

	/// <summary>
	/// Leaves the game for the levels, or for the custom packs after a custom pack.
	/// </summary>
	public void Close()
	{
		if (inGame)
		{
			gameScreen.GetComponent<Diagrams>().StopRound();
			if (OnStopTime != null)
			{
				OnStopTime();
			}
		}
		gameObject.SetActive(false);
		if (OnCloseMiniGame != null)
		{
			OnCloseMiniGame(packNumber == 100 ? AppConstants.SecondaryScreens.Games_Custom : AppConstants.SecondaryScreens.Games_Levels);
		}
	}

	/// <summary>
	/// The end screen's unlock button.
	/// </summary>
	public void OpenShop()
	{
		gameObject.SetActive(false);
		if (OnOpenShop != null)
		{
			OnOpenShop(AppConstants.MainScreens.Shop);
		}
	}

	/// <summary>
	/// Shows one of the in-game screens and hides the others.
	/// </summary>
	void SetState(GameObject shown)
	{
		ClearFlags();
		foreach (GameObject screen in new[] { presentScreen != null ? presentScreen.gameObject : null, counterScreen, readyScreen, pauseScreen, timeUpScreen, endScreen, gameScreen })
		{
			if (screen != null)
			{
				screen.SetActive(screen == shown);
			}
		}
	}

	static void ClearFlags()
	{
		inGame = false;
		activePause = false;
		activeEndScreen = false;
		activeTimeUp = false;
		activePresent = false;
		activeCounter = false;
		activeReady = false;
	}
}
