/*
 * Forwards the global-settings and settings button presses to static events and keeps no state;
 * each raise is skipped when nothing is subscribed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 108,114

public class MainMenuAndroid : MonoBehaviour
{
    public static event MainMenuAndroid.MainMenu_Callback OnGlobalSettingsPressed;

    public static event MainMenuAndroid.MainMenu_Callback OnSettingsPressed;

    public delegate void MainMenu_Callback();

    public void GlobalSettingsPressed()
    {
        if (MainMenuAndroid.OnGlobalSettingsPressed != null)
        {
            MainMenuAndroid.OnGlobalSettingsPressed();
        }
    }

    public void SettingsPressed()
    {
        if (MainMenuAndroid.OnSettingsPressed != null)
        {
            MainMenuAndroid.OnSettingsPressed();
        }
    }
}
