/*
 * Fades the public currentColor toward a color picked from the score multiplier, practice mode or
 * the no-feedback setting. Start subscribes to two static gameplay events, and through a coroutine
 * it also subscribes to multiplier changes once the scoring singleton exists. Every handler ends
 * in BeginFade, which records the start color, resets currentFade and re-enables the component.
 * Update then lerps until the fade completes and disables itself again. No-feedback outranks
 * practice mode, which outranks the multiplier.
 */
using UnityEngine;
using System.Collections;

public class ScoreMultiplierColorChanger : MonoBehaviour
{

	public Color poorColor = Color.red;
	public Color badColor = Color.magenta;
	public Color okColor = Color.yellow;
	public Color goodColor = Color.green;
	public Color onFireColor = Color.gray;
	public Color practiceModeColor = Color.cyan;
	public Color noFeedbackToUserColor = Color.gray;

	private Color targetColor;
	public Color currentColor;
	private Color fadeStartColor;
	public float fadeSpeed = 2;
	public float currentFade = 1;

	private int lastSetMultiplier;
	
	void Start ()
	{
		targetColor = goodColor;
		MainGameplayController.OnPracticeModeEnabled += HandleOnPracticeModeEnabled;
		MainGameplayController.OnNoUserFeedbackChanged += HandleOnNoUserFeedbackChanged;

		// The coroutine runs on the shared CoroutineRunner, so its lifetime follows that object
		// rather than this component.
		SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(HookUpScoreMultiplierChangeListener());
	}

	private IEnumerator HookUpScoreMultiplierChangeListener()
	{
		// Skips one frame, then polls every frame; if the scoring singleton never appears, the
		// loop never ends and the multiplier event is never subscribed.
		yield return null;
		while (SingletonBehaviour<ScoringHandler>.Instance == null)
		{
			yield return null;
		}
		SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator.OnScoreMultiplierChanged += HandleOnScoreMultiplierChanged;
	}

	private void HandleOnNoUserFeedbackChanged(bool obj)
	{
		// The event argument is ignored; the current practice-mode flag is read instead, so both
		// settings are re-evaluated together.
		HandleOnPracticeModeEnabled(SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode);
	}

	void HandleOnPracticeModeEnabled (bool obj)
	{
		if (SingletonBehaviour<MainGameplayController>.Instance.NoFeedbackToUser)
		{
			BeginFade(currentColor, noFeedbackToUserColor);
			return;
		}
		if (obj)
		{
			BeginFade(currentColor, practiceModeColor);
		}
		else
		{
			// Leaving practice mode replays the stored multiplier to restore its color; before any
			// multiplier arrives it is 0, which maps to poorColor.
			HandleOnScoreMultiplierChanged(lastSetMultiplier);
		}
	}

    void BeginFade(Color A, Color B)
    {
		fadeStartColor = A;
		targetColor = B;
		currentFade = 0;
		enabled = true;
	}

	void HandleOnScoreMultiplierChanged (int multiplierValue)
	{
		// Multiplier changes during practice mode are dropped without updating lastSetMultiplier,
		// so the value from before practice mode is restored on exit.
		if (SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode)
		{
			return;
		}

		lastSetMultiplier = multiplierValue;
		// Values above 5 match no branch and fade to black; 0 and negatives fall into the first
		// branch.
		Color target = Color.black;
		
		if (multiplierValue <= 1)
		{
			target = poorColor;
		}
		else if (multiplierValue == 2)
		{
			target = badColor;
		}
		else if (multiplierValue == 3)
		{
			target = okColor;
		}
		else if (multiplierValue == 4)
		{
			target = goodColor;
		}
		else if (multiplierValue == 5)
		{
			target = onFireColor;
		}

        if (SingletonBehaviour<MainGameplayController>.Instance.NoFeedbackToUser) {
            target = noFeedbackToUserColor;
        }

		// Starting from currentColor lets an interrupted fade continue from the color on screen
		// instead of jumping.
		BeginFade(currentColor, target);
		
	}

	void Update ()
	{
		// With fadeSpeed 2, a fade from 0 passes 1 after about 0.5 s, then stops updating until
		// BeginFade re-enables it.
		currentFade += fadeSpeed * Time.deltaTime;
		bool beforelol = currentFade > 1;
		if (beforelol)
		{
			currentFade = 1;
			enabled = false;
		}
		currentColor = Color.Lerp(fadeStartColor, targetColor, currentFade);
	}

	void OnDestroy()
	{
		if (SingletonBehaviour<ScoringHandler>.Instance != null)
		{
			if (SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator != null)
			{
				SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator.OnScoreMultiplierChanged -= HandleOnScoreMultiplierChanged;
			}
		}
		MainGameplayController.OnPracticeModeEnabled -= HandleOnPracticeModeEnabled;
		MainGameplayController.OnNoUserFeedbackChanged -= HandleOnNoUserFeedbackChanged;
	}
}
