/*
 * Shows the player's lives as a row of heart objects and opens the pause menu during play. Update
 * polls the score's lives each frame and redraws the hearts only when the count changes, and it
 * shows the end screen while the gameplay controller is in it. Init must supply the gameplay,
 * pause and end screen objects before Update runs or a pause is pressed.
 */
using UnityEngine;

public class YSMainScreen : MonoBehaviour
{
	public Transform handIcon;
	public GameObject[] hearts;

	public bool loadingSong = false;

	YSPauseMenu pauseMenu;
	YSEndScreen endScreen;
	YSMainGamePlay ys3dPart;
	ScoringHandler scoringHandler;

	int oldHearts;
	int newHearts;


	void Awake ()
	{
		GUIStarterAndLoader.OnAndroidDeviceBack_PauseMGP += PausePressed;

	}

	void OnDestroy ()
	{
		GUIStarterAndLoader.OnAndroidDeviceBack_PauseMGP -= PausePressed;

	}

	void Start ()
	{
		SetHearts (10);

		if (!GuitarTunaSettings.Instance.rightHand && handIcon != null) {
			// A left-handed setting mirrors the hand icon.
			handIcon.localEulerAngles = new Vector3 (0f, 180f, 0f);
		}

		scoringHandler = ScoringHandler.Instance;
	}

	void Update ()
	{
		newHearts = scoringHandler.scoreCalculator.Lives;
		// SetHearts updates oldHearts, so each change is drawn once.
		if (oldHearts != newHearts) {
			SetHearts (newHearts);
		}

		//Show end screen if necessary
		if (MainGameplayController.Instance.InSongEndScreen) {
			endScreen.ShowEndScreen (true);
		}
	}

	public void Init (YSMainGamePlay A, YSPauseMenu B, YSEndScreen C)
	{
		pauseMenu = B;
		endScreen = C;
		ys3dPart = A;
	}

	public void PausePressed ()
	{
		// Pausing is ignored while the gameplay part is loading a song.
		if (ys3dPart.loadingSong) {
			return;
		}

		MainGameplayController.Instance.Pause ();
		pauseMenu.ShowPauseMenu (true);
	}

	public void ResetHearts ()
	{

		SetHearts (10);

		// Expects at least ten hearts.
		for (int i = 0; i < 10; i++) {
			ResetHeartAnimation (hearts [i]);
		}
	}

	public void SetHearts (int A)
	{
		oldHearts = A;

		for (int i = 0; i < hearts.Length; i++) {
			// Hearts at index A and above play the lose animation and the rest play the gain
			// animation: with 7 lives and 10 hearts, hearts 0–6 gain and 7–9 lose.
			if (i >= A) {
				PlayLoseHeartAnimation (hearts [i]);
			} else {
				PlayGetHeartAnimation (hearts [i]);
			}
		}
	}

	void ResetHeartAnimation (GameObject A)
	{
		LoseHeartAnimation _loseHeartAnimation = A.GetComponent<LoseHeartAnimation> ();
		_loseHeartAnimation.ResetHeart ();
	}

	void PlayLoseHeartAnimation (GameObject A)
	{
		LoseHeartAnimation _loseHeartAnimation = A.GetComponent<LoseHeartAnimation> ();
		_loseHeartAnimation.PlayLoseHeart ();
	}

	void PlayGetHeartAnimation (GameObject A)
	{
		LoseHeartAnimation _loseHeartAnimation = A.GetComponent<LoseHeartAnimation> ();
		_loseHeartAnimation.PlayGetHeart ();
	}
}
