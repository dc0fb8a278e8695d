using UnityEngine;

/// <summary>
/// Chooses the game type for the custom pack just made or loaded, and starts it.
/// </summary>
public class GamesCustomWindow : MonoBehaviour
{
	public delegate void GamesCustomWindow_Callback<T>(T parameter);

	public static event GamesCustomWindow_Callback<AppConstants.SecondaryScreens> OnStartMinigamePressed;

	public void PressedGame(int gameType)
	{
		CustomPackMenu pack = FindObjectOfType<CustomPackMenu>();
		if (pack != null)
		{
			Games.customChords = new System.Collections.Generic.List<AppConstants.Chords>(pack.chords);
		}
		Games.gameType = gameType;
		Games.packNumber = 100;
		if (OnStartMinigamePressed != null)
		{
			OnStartMinigamePressed(AppConstants.SecondaryScreens.Games_InGame);
		}
	}
}
