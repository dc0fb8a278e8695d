/*
 * Keeps the top bar's buttons and header in step with the app's current screen. Menu and sub-menu
 * events from many screens, subscribed in Awake and removed in OnDestroy, toggle the settings and
 * library sign buttons and switch the header between a logo and a back button with a title.
 * backButtonActive records which of the two the header shows, and it guards each clip so that a
 * clip is not replayed. Settings, back, library sign and forced-close presses are passed on
 * through static events, and AndroidEmptySettings listens to three of them.
 */
using UnityEngine;
using UnityEngine.UI;

public class AndroidTopBarManager : MonoBehaviour {
    public GameObject settingsGO;
    public Animation animaiton;
    public Text title;
    public GameObject librarySingGO;
    public UnityEngine.UI.Text librarySign;

    /// <summary>
    /// The generic form of this delegate name carries one argument, which OnPressed_TopSettings
    /// uses to tell subscribers whether the press came from SettingsSecondScreenPressed (true) or
    /// SettingsPressed (false).
    /// </summary>
    public delegate void ToolsMenu_Callback();
    public delegate void ToolsMenu_Callback<T>( T parameter );

    public static event ToolsMenu_Callback OnPressed_TopBackButton;
    public static event ToolsMenu_Callback OnPressed_TopLibrarySign;
    public static event ToolsMenu_Callback OnPressed_TopForceClose;
    public static event ToolsMenu_Callback<bool> OnPressed_TopSettings;

    /// <summary>
    /// True while the header shows the back button. ShowBackButton sets it, and ShowLogo and
    /// ForceShowLogo clear it.
    /// </summary>
    private bool backButtonActive = false;

    void Awake() {
        MainMenuButton_Android.OnPressed += ProcessMenu;
        MainMenuButton_iOS.OnPressed += ProcessMenu;
        ToolsMain.OnPressed += ProcessMenu;
        LevelsMenu.OnPressedShop += ProcessMenu;
        TuningListItem.OnShopOpen += ProcessMenu;
        ShortTuningList.OnToShop += ProcessMenu;

        GamesMenu.OnPressedToSubMenus += ProcessSecondaryMenu;
        LevelsMenu.OnPressedLevel += ProcessSecondaryMenu;
        CustomPackMenu.OnPressedSaveAndPlay += ProcessSecondaryMenu;
        Games.OnCloseMiniGame += ProcessSecondaryMenu;
        GamesCustomWindow.OnStartMinigamePressed += ProcessSecondaryMenu;

        MainMetronome.OnOpenSettings += SettingsPressed;
        UGUI_ButtonScript.OnPressed_Tuningname += SettingsSecondScreenPressed;

        TunerSettings.OnCloseSettigns += ForceCloseSettings;
        TuningListItem.OnCloseSettigns += ForceCloseSettings;
        MetronomeSettings.OnCloseSettings += ForceCloseSettings;
        LibrarySettings.OnCloseSettings += ForceCloseSettings;
        GUIStarterAndLoader.OnAndroidDeviceBack_Secondary += BackButtonPressed;
    }

    void OnDestroy() {
        MainMenuButton_Android.OnPressed -= ProcessMenu;
        MainMenuButton_iOS.OnPressed -= ProcessMenu;
        ToolsMain.OnPressed -= ProcessMenu;
        LevelsMenu.OnPressedShop -= ProcessMenu;
        TuningListItem.OnShopOpen -= ProcessMenu;
        ShortTuningList.OnToShop -= ProcessMenu;

        GamesMenu.OnPressedToSubMenus -= ProcessSecondaryMenu;
        LevelsMenu.OnPressedLevel -= ProcessSecondaryMenu;
        CustomPackMenu.OnPressedSaveAndPlay -= ProcessSecondaryMenu;
        Games.OnCloseMiniGame -= ProcessSecondaryMenu;
        GamesCustomWindow.OnStartMinigamePressed -= ProcessSecondaryMenu;

        MainMetronome.OnOpenSettings -= SettingsPressed;
        UGUI_ButtonScript.OnPressed_Tuningname -= SettingsSecondScreenPressed;

        TunerSettings.OnCloseSettigns -= ForceCloseSettings;
        TuningListItem.OnCloseSettigns -= ForceCloseSettings;
        MetronomeSettings.OnCloseSettings -= ForceCloseSettings;
        LibrarySettings.OnCloseSettings -= ForceCloseSettings;
        GUIStarterAndLoader.OnAndroidDeviceBack_Secondary -= BackButtonPressed;
    }

    void Start() {
        // The flat sign is shown first; LibrarySignButtonPressed later sets it from
        // MainLibrary.sharp.
        librarySign.text = '♭'.ToString();
    }

    /// <summary>
    /// Library shows both buttons, Tuner and Metronome show only settings, and the other listed
    /// screens show neither; an unlisted value leaves both as they were. The header then goes back
    /// to the logo if ShowLogo's rules allow it.
    /// </summary>
    void ProcessMenu( AppConstants.MainScreens A ) {
        switch ( A ) {
            case AppConstants.MainScreens.Library:
                librarySingGO.SetActive( true );
                settingsGO.SetActive( true );
                break;
            case AppConstants.MainScreens.Tuner:
            case AppConstants.MainScreens.Metronome:
                librarySingGO.SetActive( false );
                settingsGO.SetActive( true );
                break;
            case AppConstants.MainScreens.Games:
            case AppConstants.MainScreens.Tools:
            case AppConstants.MainScreens.Privaren:
            case AppConstants.MainScreens.Songs:
            case AppConstants.MainScreens.Shop:
            case AppConstants.MainScreens.Gameplay:
                librarySingGO.SetActive( false );
                settingsGO.SetActive( false );
                break;
        }

        ShowLogo();
    }

    public void DisableSettingsButton() {
        // On the Games_Custom sub-screen the settings button stays visible, matching what
        // ProcessSecondaryMenu and ShowLogo do there.
        if ( GUIStarterAndLoader.currentSecondaryMenu != AppConstants.SecondaryScreens.Games_Custom ) {
            settingsGO.SetActive( false );
        }
    }

    public void EnableSettingsButton() {
        // Applies the button rules for the current main screen again, and that also runs ShowLogo.
        ProcessMenu( GUIStarterAndLoader.currentMenu );
    }

    /// <summary>
    /// Most sub-screens bring up the back button. Games_InGame goes back to the logo, and
    /// Games_Custom shows settings again after ShowBackButton has hidden it.
    /// </summary>
    void ProcessSecondaryMenu( AppConstants.SecondaryScreens A ) {
        switch ( A ) {
            case AppConstants.SecondaryScreens.Games_Levels:
                ShowBackButton();
                break;
            case AppConstants.SecondaryScreens.Games_InGame:
                ShowLogo();
                break;
            case AppConstants.SecondaryScreens.Games_Custom:
                ShowBackButton();
                settingsGO.SetActive( true );
                break;
            case AppConstants.SecondaryScreens.Games_CustomLoad:
                ShowBackButton();
                break;
            case AppConstants.SecondaryScreens.Games_CustomType:
                ShowBackButton();
                break;
        }
    }

    public void ShowBackButton() {
        // Settings is hidden even when the back button is already up, so repeated calls keep it
        // hidden.
        settingsGO.SetActive( false );
        // This guard keeps the show clip and the title from being replayed while the back button
        // is already shown.
        if ( backButtonActive )
            return;
        backButtonActive = true;
        animaiton.Play( "AndroidMainMenuBackShow" );

        // The title key follows the main screen: Metronome uses keyList, Games uses chooseChords,
        // and every other screen uses settingsMenu.
        switch ( GUIStarterAndLoader.currentMenu ) {
            case AppConstants.MainScreens.Tuner:
                title.text = Localization.G( "settingsMenu" );
                break;
            case AppConstants.MainScreens.Metronome:
                title.text = Localization.G( "keyList" );
                break;
            case AppConstants.MainScreens.Library:
                title.text = Localization.G( "settingsMenu" );
                break;
            case AppConstants.MainScreens.Games:
                title.text = Localization.G( "chooseChords" );
                break;
            default:
                title.text = Localization.G( "settingsMenu" );
                break;
        }
    }

    public void ShowLogo() {
        if ( !backButtonActive ) {
            return;
        }
        // While a Tuner sub-screen is the secondary menu, the back button stays and
        // backButtonActive remains true.
        if ( GUIStarterAndLoader.currentMenu == AppConstants.MainScreens.Tuner ) {
            switch ( GUIStarterAndLoader.currentSecondaryMenu ) {
                case AppConstants.SecondaryScreens.Tuner_Headstock:
                case AppConstants.SecondaryScreens.Tuner_Convention:
                case AppConstants.SecondaryScreens.Tuner_Instruments:
                case AppConstants.SecondaryScreens.Tuner_Tunings:
                case AppConstants.SecondaryScreens.Tuner_CustomTunings:
                    return;
            }
        }
        // In the Games custom flow the back button also stays, and only the settings button is
        // toggled: shown on Games_Custom, hidden on its load and type screens.
        if ( GUIStarterAndLoader.currentMenu == AppConstants.MainScreens.Games ) {
            switch ( GUIStarterAndLoader.currentSecondaryMenu ) {
                case AppConstants.SecondaryScreens.Games_CustomLoad:
                case AppConstants.SecondaryScreens.Games_CustomType:
                    settingsGO.SetActive( false );
                    return;
                case AppConstants.SecondaryScreens.Games_Custom:
                    settingsGO.SetActive( true );
                    return;
            }
        }
        animaiton.Play( "AndroidMainMenuLogoShow" );
        backButtonActive = false;
    }

    /// <summary>
    /// Subscribers get true here and false from SettingsPressed, and in both the event fires before
    /// the header changes.
    /// </summary>
    public void SettingsSecondScreenPressed() {
        if ( OnPressed_TopSettings != null ) {
            OnPressed_TopSettings( true );
        }

        ShowBackButton();
    }

    public void SettingsPressed() {
        if ( OnPressed_TopSettings != null ) {
            OnPressed_TopSettings( false );
        }

        ShowBackButton();
    }

    /// <summary>
    /// The event is raised before ShowLogo, so ShowLogo's checks already see any change a
    /// subscriber makes to GUIStarterAndLoader's current menus.
    /// </summary>
    public void BackButtonPressed() {
        if ( OnPressed_TopBackButton != null ) {
            OnPressed_TopBackButton();
        }
        ShowLogo();
    }

    public void LibrarySignButtonPressed() {
        // The sign shows the MainLibrary.sharp state read at the moment of the press, before the
        // event is raised.
        if ( MainLibrary.sharp )
            librarySign.text = '♯'.ToString();
        else
            librarySign.text = '♭'.ToString();
        if ( OnPressed_TopLibrarySign != null )
            OnPressed_TopLibrarySign();
    }

    /// <summary>
    /// Nothing happens when the logo is already shown, so close requests then neither raise
    /// OnPressed_TopForceClose nor replay the clip.
    /// </summary>
    void ForceCloseSettings() {
        if ( !backButtonActive )
            return;
        if ( OnPressed_TopForceClose != null ) {
            OnPressed_TopForceClose();
        }
        ForceShowLogo();
    }

    /// <summary>
    /// Unlike ShowLogo, this skips the sub-screen checks and always goes back to the logo.
    /// </summary>
    void ForceShowLogo() {
        animaiton.Play( "AndroidMainMenuLogoShow" );
        backButtonActive = false;
    }
}
