using UnityEngine;

/// <summary>
/// The mini-games' menu: a game type opens its levels, the custom entry the custom packs.
/// </summary>
public class GamesMenu : MonoBehaviour
{
	public delegate void GamesMenu_Callback<T>(T parameter);

	public static event GamesMenu_Callback<AppConstants.SecondaryScreens> OnPressedToSubMenus;

	public void PressedGame(int gameType)
	{
		Games.gameType = gameType;
		Games.inPacksMenu = false;
		if (OnPressedToSubMenus != null)
		{
			OnPressedToSubMenus(AppConstants.SecondaryScreens.Games_Levels);
		}
	}

	public void PressedCustom()
	{
		Games.inPacksMenu = true;
		if (OnPressedToSubMenus != null)
		{
			OnPressedToSubMenus(AppConstants.SecondaryScreens.Games_Custom);
		}
	}
}
