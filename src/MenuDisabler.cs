/*
 * Deactivates its GameObject when GUIStarterAndLoader announces that all screens are closing, or
 * that one screen matching secondaryScreen is closing; a None screen is ignored. Handlers are
 * attached in Awake and removed in OnDestroy.
 */
using UnityEngine;

public class MenuDisabler : MonoBehaviour
{
	public AppConstants.SecondaryScreens secondaryScreen;
	
	private void Awake ( ) {
		GUIStarterAndLoader.OnCloseAllScreens += DisableIt;
		GUIStarterAndLoader.OnCloseOneScreen += ProcessIt;
	}
	
	private void OnDestroy ( ) {
		GUIStarterAndLoader.OnCloseAllScreens -= DisableIt;
		GUIStarterAndLoader.OnCloseOneScreen -= ProcessIt;
	}
	
	private void ProcessIt ( AppConstants.SecondaryScreens screen ) {
		if (screen == AppConstants.SecondaryScreens.None ) {
			return;
		}
		
		if ( secondaryScreen == screen ) {
			DisableIt ();
		}
	}
	
	private void DisableIt ( ) {
		gameObject.SetActive ( false );
	}
}
