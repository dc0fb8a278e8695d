/*
 * Plays an overlay panel's show, hide and transparency clips on mainAnimation in response to top
 * bar presses, and reports stages to other code through three static events. The
 * AndroidTopBarManager subscriptions are added in Awake and removed in OnDestroy; because those
 * events are static, leaving out the removal would keep the destroyed component in their
 * delegates.
 */
using UnityEngine;

public class AndroidEmptySettings : MonoBehaviour {
    public UnityEngine.Animation mainAnimation;

    public delegate void ToolsMenu_Callback();

    public static event ToolsMenu_Callback OnReadyForSettingsMenu;
    public static event ToolsMenu_Callback OnReadyForDisabling;
    public static event ToolsMenu_Callback OnEveryThingReady;

    void Awake() {
        AndroidTopBarManager.OnPressed_TopSettings += StartScaleUpSettings;
        AndroidTopBarManager.OnPressed_TopBackButton += MakeitNonTransparent;
        AndroidTopBarManager.OnPressed_TopForceClose += ForceClose;
    }

    void OnDestroy() {
        AndroidTopBarManager.OnPressed_TopSettings -= StartScaleUpSettings;
        AndroidTopBarManager.OnPressed_TopBackButton -= MakeitNonTransparent;
        AndroidTopBarManager.OnPressed_TopForceClose -= ForceClose;
    }

    /// <summary>
    /// The bool from OnPressed_TopSettings is ignored, so first-screen and second-screen settings
    /// presses play the same show clip.
    /// </summary>
    void StartScaleUpSettings( bool A ) {
        mainAnimation.Play( "EmptyAndroidMenu_Show" );
    }

    public void StartScaleDownSettings() {
        mainAnimation.Play( "EmptyAndroidMenu_Hide" );
    }

    public void ReadyForSettingsView() {
        if ( OnReadyForSettingsMenu != null ) {
            OnReadyForSettingsMenu();
        }
    }

    /// <summary>
    /// Subscribers to OnEveryThingReady are notified before the transparency clip starts, not after
    /// it ends.
    /// </summary>
    public void MakeItTransparent() {
        if ( OnEveryThingReady != null ) {
            OnEveryThingReady();
        }
        mainAnimation.Play( "EmptyAndroidMenu_MakeTransparent" );
    }

    /// <summary>
    /// Opacity is not restored on the Games screen, nor on the Tuner screen while one of the five
    /// tuner sub-screens is the secondary menu; for example, a back press with Tuner and
    /// Tuner_Tunings current leaves the panel transparent.
    /// </summary>
    public void MakeitNonTransparent() {
        switch ( GUIStarterAndLoader.currentMenu ) {
            case AppConstants.MainScreens.Games:
                return;
        }
        switch ( GUIStarterAndLoader.currentSecondaryMenu ) {
            case AppConstants.SecondaryScreens.Tuner_Headstock:
            case AppConstants.SecondaryScreens.Tuner_Convention:
            case AppConstants.SecondaryScreens.Tuner_Instruments:
            case AppConstants.SecondaryScreens.Tuner_Tunings:
            case AppConstants.SecondaryScreens.Tuner_CustomTunings:

                if ( GUIStarterAndLoader.currentMenu != AppConstants.MainScreens.Tuner ) {
                    mainAnimation.Play( "EmptyAndroidMenu_MakeNonTransparent" );
                }
                break;
            default:
                mainAnimation.Play( "EmptyAndroidMenu_MakeNonTransparent" );
                break;
        }
    }

    void ForceClose() {
        mainAnimation.Play( "EmptyAndroidMenu_MakeNonTransparent" );
    }

    public void ReadyForDisabling() {
        if ( OnReadyForDisabling != null ) {
            OnReadyForDisabling();
        }
    }
}
