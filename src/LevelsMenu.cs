using UnityEngine;

/// <summary>
/// The levels of the chosen game type with the stars earned on each; an open level starts the
/// game, a locked one opens the shop. Levels are the chord packs, locked as CustomPackMenu locks them.
/// </summary>
public class LevelsMenu : MonoBehaviour
{
	public delegate void LevelsMenu_Callback<T>(T parameter);

	public static event LevelsMenu_Callback<AppConstants.SecondaryScreens> OnPressedLevel;

	public static event LevelsMenu_Callback<AppConstants.MainScreens> OnPressedShop;

	/// <summary>
	/// Per level, the star images (three each, in order) and the lock image.
	/// </summary>
	public GameObject[] stars;

	public GameObject[] locks;

	void OnEnable()
	{
		for (int level = 0; level < HighScore.Levels; level++)
		{
			int earned = HighScore.StarsFor(Games.gameType, HighScore.Get(Games.gameType, level));
			for (int star = 0; star < 3; star++)
			{
				int index = level * 3 + star;
				if (stars != null && index < stars.Length)
				{
					stars[index].SetActive(star < earned);
				}
			}
			if (locks != null && level < locks.Length)
			{
				locks[level].SetActive(!IsOpen(level));
			}
		}
	}

	public void PressedLevel(int level)
	{
		if (!IsOpen(level))
		{
			if (OnPressedShop != null)
			{
				OnPressedShop(AppConstants.MainScreens.Shop);
			}
			return;
		}
		Games.levelNumber = level;
		Games.packNumber = level;
		if (OnPressedLevel != null)
		{
			OnPressedLevel(AppConstants.SecondaryScreens.Games_InGame);
		}
	}

	static bool IsOpen(int level)
	{
		return CustomPackMenu.CheckPacks(level);
	}
}
