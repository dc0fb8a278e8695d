/*
 * Routes the app's screen navigation from one scene-wide component. Awake subscribes to static
 * button and state events from other UI classes, which map onto main and secondary screen values
 * and show the matching prefabs loaded from Resources. Each screen object is created once through
 * Instantiator and kept in a field, so later visits only switch it on or off. The static
 * currentMenu and currentSecondaryMenu decide which screens are shown and how Update routes the
 * Escape key to the static back events. Song gameplay runs through coroutines that hide the menus,
 * turn to landscape, preload the gameplay objects and poll until the song has loaded, and
 * CloseGamePlay reverses this. A separate tuning path decides whether a rate or tuned popup may
 * appear, with at most one per instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// RegisterSingleton in Awake and UnregisterSingleton in OnDestroy bracket this instance's
/// lifetime, and the static event subscriptions are added and removed in the same two methods.
/// </summary>
public class GUIStarterAndLoader : SingletonBehaviour<GUIStarterAndLoader>
{
    /// <summary>
    /// Raised first in DisableAllOtherMainScreens, so listeners can close their own screens before
    /// the cached main screens are deactivated.
    /// </summary>
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback OnCloseAllScreens;
    /// <summary>
    /// Raised from Update on Escape when a secondary screen is open and none of the popup,
    /// mini-game or gameplay cases before it matched.
    /// </summary>
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback OnAndroidDeviceBack_Secondary;

    //Warning
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback OnAndroidDeviceBack_Warning;
    //Rate
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback OnAndroidDeviceBack_Rate;
    //Pro
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback OnAndroidDeviceBack_Pro;
    //Popup window
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback OnAndroidDeviceBack_Popup;
    //Mini-game close
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback OnAndroidDeviceBack_CloseMG; //K.SecondaryScreens.Games_InGame
    //Mini-game pause
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback OnAndroidDeviceBack_PauseMG;
    //Mini-game unpause
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback OnAndroidDeviceBack_UnPauseMG;
    //Gameplay close
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback OnAndroidDeviceBack_CloseMGP;
    //Gameplay pause
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback OnAndroidDeviceBack_PauseMGP; 
    //Gameplay unpause
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback OnAndroidDeviceBack_UnPauseMGP; 


    /// <summary>
    /// Receives the secondary screen being left. ProcessSecondaryMenu and ProcessSong raise it
    /// before currentSecondaryMenu is overwritten.
    /// </summary>
    public static event GUIStarterAndLoader.GUIStarterAndLoader_Callback<AppConstants.SecondaryScreens> OnCloseOneScreen;
    public float AnimationSpeed;

    #region Paths
    /// <summary>
    /// Each path is relative to a Resources folder and is joined at compile time from a folder
    /// prefix and a prefab name. A path that matches no prefab makes the load in Instantiator
    /// return null, and the instantiation after it fails.
    /// </summary>
    private const string resources_backgroundPath = "PrefabsUGUI/Background/";
    private const string defaultBackgroundPath = resources_backgroundPath + "DefaultBackground";
    private const string privarenBackgroundPath = resources_backgroundPath + "YSBackground";

    private const string resources_fullScreenPath = "PrefabsUGUI/Main/Fullscreen/";
    private const string introMainPath = resources_fullScreenPath + "IntroScreen";
    private const string privarenFullScreenPath = resources_fullScreenPath + "PrivarenScreen";
    private const string privarenFullScreenNewPath = resources_fullScreenPath + "PrivarenScreenCarousel";
    private const string inGameFullScreenPath = resources_fullScreenPath + "InMiniGameScreen";

    private const string resources_mainPath = "PrefabsUGUI/Main/2Parts_Bottom/";
    private const string tunerMainPath = resources_mainPath + "TunerMain";
    private const string gamesMainPath = resources_mainPath + "GamesMain";
    private const string gamesLevelsMainPath = resources_mainPath + "LevelsMain";
    private const string gamesCustomMainPath = resources_mainPath + "GamesCustomMain";
    private const string metronomeMainPath = resources_mainPath + "MetronomeMain";
    private const string songsMainPath = resources_mainPath + "SongsMain";
    private const string libraryMainPath = resources_mainPath + "LibraryMain";
    private const string shopMainPath = resources_mainPath + "ShopMain";

    private const string resources_SettingsPath = "PrefabsUGUI/Settings/";
    private const string settingsLibraryPath = resources_SettingsPath + "LibrarySettings";
    private const string settingsMetronomePath = resources_SettingsPath + "MetronomeSettings";
    private const string settingsTunerPath = resources_SettingsPath + "TunerSettings";
    private const string settingsLoadSetPath = resources_SettingsPath + "GamesCustomLoadSettings";
    private const string settingsTypeSetPath = resources_SettingsPath + "GamesCustomTypeSettings";

    private const string resources_songsPath = "PrefabsUGUI/Songs/";
    private const string songsLoadingPath = resources_songsPath + "LoadingSong";
    private const string songsEndPath = resources_songsPath + "EndSong";
    private const string songsPausePath = resources_songsPath + "PauseSong";
    private const string songsPlayPath = resources_songsPath + "PlaySong";

    private const string resources_2PartsTopPath = "PrefabsUGUI/Main/2Parts_Top/";
    private const string tunerTopPath = resources_2PartsTopPath + "TunerTop";
    private const string gamesTopPath = resources_2PartsTopPath + "GamesTop";
    private const string gamesLevelsTopPath = resources_2PartsTopPath + "LevelsTop";
    private const string gamesCustomTopPath = resources_2PartsTopPath + "GamesCustomTop";
    private const string metronomeTopPath = resources_2PartsTopPath + "MetronomeTop";
    private const string songsTopPath = resources_2PartsTopPath + "SongsTop";
    private const string libraryTopPath = resources_2PartsTopPath + "LibraryTop";
    /// <summary>
    /// Spells out the same folder as resources_mainPath rather than reusing it, so the two must
    /// change together.
    /// </summary>
    private const string toolsMainPath = "PrefabsUGUI/Main/2Parts_Bottom/" + "ToolsMain";
    private const string settingsAndroidEmptyPath = resources_SettingsPath + "EmptyAndroidSettings";

    private const string resources_mainMenuPath = "PrefabsUGUI/MainMenu/";
    private const string mainMenuiOSBottomPath = resources_mainMenuPath + "BottomMainMenu_iOS";
    private const string mainMenuiOSTopPath = resources_mainMenuPath + "TopMainMenu_iOS";

    private const string topMainMenuAndroidMobilePath = resources_mainMenuPath + "TopMainMenu_Android";
    private const string bottomMainMenuAndroidPath = resources_mainMenuPath + "BottomMainMenu_Android";

    private const string resources_popupPath = "PrefabsUGUI/Popup/";
    private const string warningPopupPath = resources_popupPath + "Warning";
    private const string yesAndNoPopupPath = resources_popupPath + "YesAndNo";
    private const string promodePopupPath = resources_popupPath + "PromodeTutorial";
    private const string savePopupPath = resources_popupPath + "SavePopup";
    private const string rateGatePopupPath = resources_popupPath + "RateGate";
    private const string ysAllTunedPopupPath = resources_popupPath + "YSTuned";

    #endregion

    public Transform panel_iOS_MainMenu;

    /// <summary>
    /// These are Inspector-assigned parents. Start reads a CanvasScaler from the parent of both
    /// Android menu panels, and the gameplay coroutines hide and restore the two panels themselves.
    /// </summary>
    public Transform panel_Android_TopMainMenu;
    public Transform panel_Android_BottomMainMenu;
    /// <summary>
    /// SettingsPressed looks up a child named "Empty" under this panel, so the panel must keep that
    /// child.
    /// </summary>
    public Transform panel_Android_Settings;

    /// <summary>
    /// Background, Fullscreen and Popup are the parents for the created screens. Background also
    /// hosts the intro and the song loading, pause, end and play screens.
    /// </summary>
    public Transform panel_Background;
    public Transform panel_Fullscreen;
    public Transform panel_2Parts_Top;
    public Transform panel_2Parts_Bottom;
    public Transform panel_Popup;


    public float AnimationScale = 1f;

    /// <summary>
    /// Each field caches the instance Instantiator created from the matching path. Null means it
    /// has not been created yet, and the null checks elsewhere depend on that.
    /// </summary>
    private GameObject backgroundDefault_GO;
    private GameObject backgroundPrivaren_GO;

    private GameObject mainMenuAndroidTop_GO;
    private GameObject mainMenuAndroidBottom_GO;

    private GameObject mainMenuiOSTop_GO;
    private GameObject mainMenuiOSBottom_GO;

    private GameObject introMain_GO;

    private GameObject tunerTop_GO;
    private GameObject tunerMain_GO;
    private GameObject privarenFullScreen_GO;

    private GameObject toolsMain_GO;

    private GameObject gamesTop_GO;
    private GameObject gamesMain_GO;
    private GameObject gamesLevelsTop_GO;
    private GameObject gamesLevelsMain_GO;
    private GameObject gamesCustomTop_GO;
    private GameObject gamesCustomMain_GO;

    private GameObject inGameFullScreen_GO;

    private GameObject metronomeTop_GO;
    private GameObject metronomeMain_GO;

    private GameObject libraryTop_GO;
    private GameObject libraryMain_GO;

    private GameObject songsTop_GO;
    private GameObject songsMain_GO;

    private GameObject shopTop_GO;
    private GameObject shopMain_GO;

    private GameObject popupWarning_GO;
    private GameObject popupYesAndNo_GO;
    private GameObject promodePopup_GO;
    private GameObject popupSave_GO;
    private GameObject rateGate_GO;
    private GameObject ysAllTuned_GO;

    private GameObject settingAndroidEmpty_GO;

    private GameObject settingsLibrary_GO;
    private GameObject settingsMetronome_GO;
    private GameObject settingsTuner_GO;
    private GameObject settingsLoadSet_GO;
    private GameObject settingsTypeSet_GO;
    

    private GameObject songsLoading_GO;
    private GameObject songsPause_GO;
    /// <summary>
    /// Not created by Instantiator. LoadGamePlay finds it by the "GamePlay" tag after the preloader
    /// finishes, and NotFirstTimeOpen and DownloadingSong reuse it.
    /// </summary>
    private GameObject songs3D_GO;
    private GameObject songsEnd_GO;
    private GameObject songsPlay_GO;

    /// <summary>
    /// Filled from the ShopChecker prefab by either the delayed ShopScript coroutine or
    /// ShopPressed, whichever runs first. Both check for null, so a second copy is made only while
    /// it is still unset.
    /// </summary>
    [HideInInspector]
    public ShopWindow shopScript;

    /// <summary>
    /// Static so other classes can read it. PermissionGranted acts only while it is None, and
    /// ShowIntroOrTuner sets Intro to keep that callback out while the intro shows.
    /// </summary>
    public static AppConstants.MainScreens currentMenu = AppConstants.MainScreens.None;
    /// <summary>
    /// ProcessMenu and DownloadingSong reset it to None. Update reads it to decide what Escape
    /// does, and ProcessSong sets SongsLoading, which makes Escape do nothing until loading ends.
    /// </summary>
    public static AppConstants.SecondaryScreens currentSecondaryMenu;

    /// <summary>
    /// Index into SongDataManager.Instance.SyllabusSongs. OpenGamePlay sets it and the two load
    /// coroutines read it, so it must be in range for that list.
    /// </summary>
    public static int indexOfSong;

    /// <summary>
    /// Public static, taken from SettingsPressed's argument and not read in this class.
    /// </summary>
    public static bool openSecondScreenInTuner;
    

	/// <summary>
	/// Once true, nothing in this class sets it back, so no further rate or tuned popup is offered
	/// for this object's lifetime.
	/// </summary>
	bool onlyOnePopupToShow;
	/// <summary>
	/// Set by ShowPopupWhenTuningIsDone when the session rules allow a popup, and read by
	/// TunerIsReadyToShowPopup when the tuner reports it is free.
	/// </summary>
	bool readyToRate;
	bool readyToYSTuned;

    #region Logic

    void Awake()
    {
        // Registers the instance before anything else in Awake.
        RegisterSingleton();
        // Creates the prefab loaded from Resources at the world origin with no rotation and no
        // parent, so this class keeps no reference to it.
        UnityEngine.GameObject.Instantiate(Resources.Load("GameAnalytics"), Vector3.zero, Quaternion.identity);

        // Main-screen requests from menu buttons, tools, shop links and the tuned popup all go to
        // ProcessMenu, and game sub-screen requests go to ProcessSecondaryMenu. The events are
        // static, so each subscription must be removed in OnDestroy, or they would keep calling a
        // destroyed instance.
        MainMenuButton_Android.OnPressed += ProcessMenu;
        MainMenuButton_iOS.OnPressed += ProcessMenu;
        ToolsMain.OnPressed += ProcessMenu;

        GamesMenu.OnPressedToSubMenus += ProcessSecondaryMenu;
        LevelsMenu.OnPressedLevel += ProcessSecondaryMenu;
        CustomPackMenu.OnPressedSaveAndPlay += ProcessSecondaryMenu;
        Games.OnCloseMiniGame += ProcessSecondaryMenu;
        GamesCustomWindow.OnStartMinigamePressed += ProcessSecondaryMenu;

        // A settings press creates the empty settings host. The host then raises
        // OnReadyForSettingsMenu or OnReadyForDisabling, which open or hide the settings screen
        // for the current menu.
        AndroidTopBarManager.OnPressed_TopSettings += SettingsPressed;
        AndroidEmptySettings.OnReadyForSettingsMenu += OpenProperSettings;
        AndroidEmptySettings.OnReadyForDisabling += DisableProperSettings;
        AndroidTopBarManager.OnPressed_TopBackButton += Games_SubMenu_Back_Pressed;

        MainSongs.OnSongPressed += ProcessSong;

        IntroMain.OnIntroClosePressed += ShowIntroOrTuner;

        LevelsMenu.OnPressedShop += ProcessMenu;
        TuningListItem.OnShopOpen += ProcessMenu;
        ShortTuningList.OnToShop += ProcessMenu;

        // The first event decides which popup may be offered. The second shows it once the tuner
        // is free.
        TunerHistory.OnAllStringsTuned += ShowPopupWhenTuningIsDone;
        TunerHistory.OnTunerIsNotBusyToShowPopup += TunerIsReadyToShowPopup;

        // These two complete the microphone permission loop that InstantiateMainMenu starts.
        NoodlePermissionGranter.PermissionRequestCallback += PermissionGranted;
        WarningPopUp.OnOk += AskPermission;

        // The shop can destroy the tuner settings screen, so the next open builds a fresh one.
        ShopWindow.OnDestroyTuningList += DestroyTunerSettings;

        Games.OnOpenShop += ProcessMenu;
        YSTuned.OnOpenScreen += ProcessMenu;
    }


    private void OnDestroy()
    {
        // Matches Awake's subscriptions one for one. A subscription added there needs its removal
        // here.
        MainMenuButton_Android.OnPressed -= ProcessMenu;
        MainMenuButton_iOS.OnPressed -= ProcessMenu;
        ToolsMain.OnPressed -= ProcessMenu;

        GamesMenu.OnPressedToSubMenus -= ProcessSecondaryMenu;
        LevelsMenu.OnPressedLevel -= ProcessSecondaryMenu;
        CustomPackMenu.OnPressedSaveAndPlay -= ProcessSecondaryMenu;
        Games.OnCloseMiniGame -= ProcessSecondaryMenu;
        GamesCustomWindow.OnStartMinigamePressed -= ProcessSecondaryMenu;

        AndroidTopBarManager.OnPressed_TopSettings -= SettingsPressed;
        AndroidEmptySettings.OnReadyForSettingsMenu -= OpenProperSettings;
        AndroidEmptySettings.OnReadyForDisabling -= DisableProperSettings;
        AndroidTopBarManager.OnPressed_TopBackButton -= Games_SubMenu_Back_Pressed;

        MainSongs.OnSongPressed -= ProcessSong;

        IntroMain.OnIntroClosePressed -= ShowIntroOrTuner;

        LevelsMenu.OnPressedShop -= ProcessMenu;
        TuningListItem.OnShopOpen -= ProcessMenu;
        ShortTuningList.OnToShop -= ProcessMenu;

        TunerHistory.OnAllStringsTuned -= ShowPopupWhenTuningIsDone;
        TunerHistory.OnTunerIsNotBusyToShowPopup -= TunerIsReadyToShowPopup;

        NoodlePermissionGranter.PermissionRequestCallback -= PermissionGranted;
        WarningPopUp.OnOk -= AskPermission;

        ShopWindow.OnDestroyTuningList -= DestroyTunerSettings;

        Games.OnOpenShop -= ProcessMenu;
        YSTuned.OnOpenScreen -= ProcessMenu;


        // Unregisters last, after every subscription is gone.
        UnregisterSingleton();
    }

    void Start()
    {
        // The same scale value goes to the CanvasScaler on the parent of both Android menu panels.
        // Each parent must carry a CanvasScaler, or GetComponent returns null and the assignment
        // throws.
        var scaleFactor = CanvasScaleProvider.A();
        panel_Android_TopMainMenu.transform.parent.GetComponent<CanvasScaler>().scaleFactor = scaleFactor;
        panel_Android_BottomMainMenu.transform.parent.GetComponent<CanvasScaler>().scaleFactor = scaleFactor;

        // Builds the background and hidden popups, then either the intro or the main menus.
        ShowIntroOrTuner();

        // The shop checker is created after a 5 s delay unless ShopPressed made it earlier.
        StartCoroutine(ShopScript());

        // The same AppInstallChecker.B() call also decides whether DownloadingSong goes on
        // polling.
        if (!AppInstallChecker.B())
        {
            AppConstants.A = 0f;
        }
    }

    void Update()
    {
        // Unity reports the Android back key as Escape, so this block is the back-button router.
        // The checks run from the topmost overlay down: warning, rate, pro, generic popup,
        // mini-game, song gameplay, another secondary screen, and finally quit. Only the first
        // match fires.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (WarningPopUp.warningActive)
            {
                if (OnAndroidDeviceBack_Warning != null)
                    OnAndroidDeviceBack_Warning();
            }
            else if (RateWindow.rateWindow)
            {
                if (OnAndroidDeviceBack_Rate != null)
                    OnAndroidDeviceBack_Rate();
            }
            else if (PromodePopup.popupActive)
            {
                if (OnAndroidDeviceBack_Pro != null)
                    OnAndroidDeviceBack_Pro();
            }
            else if (PopupsWindow.popupActive)
            {
                if (OnAndroidDeviceBack_Popup != null)
                    OnAndroidDeviceBack_Popup();
            }
            else if (currentSecondaryMenu == AppConstants.SecondaryScreens.Games_InGame)
            {
                // While the time-up state is active, back does nothing.
                if (Games.activeTimeUp)
                {
                    return;
                }
                // Closing states are checked before pause. If the end screen and pause flags are
                // both set, back closes the mini-game. A paused game is unpaused, and a running
                // one is paused.
                if (Games.activeEndScreen || Games.activePresent || Games.activeCounter || Games.activeReady)
                {
                    if (OnAndroidDeviceBack_CloseMG != null)
                        OnAndroidDeviceBack_CloseMG();
                }
                else if (Games.activePause)
                {
                    if (OnAndroidDeviceBack_UnPauseMG != null)
                        OnAndroidDeviceBack_UnPauseMG();
                }
                else if (Games.inGame)
                {
                    if (OnAndroidDeviceBack_PauseMG != null)
                        OnAndroidDeviceBack_PauseMG();
                }
            }
            else if (currentMenu == AppConstants.MainScreens.Gameplay)
            {

                // SongsPause unpauses, None (playing) pauses and SongsEndScreen closes. Any other
                // value, such as SongsLoading during a load, makes back do nothing.
                if (currentSecondaryMenu == AppConstants.SecondaryScreens.SongsPause)
                {
                    if (OnAndroidDeviceBack_UnPauseMGP != null)
                        OnAndroidDeviceBack_UnPauseMGP();
                }
                else if (currentSecondaryMenu == AppConstants.SecondaryScreens.None)
                {
                    if (OnAndroidDeviceBack_PauseMGP != null)
                        OnAndroidDeviceBack_PauseMGP();
                }
                else if (currentSecondaryMenu == AppConstants.SecondaryScreens.SongsEndScreen)
                {
                    if (OnAndroidDeviceBack_CloseMGP != null)
                        OnAndroidDeviceBack_CloseMGP();
                }
            }
            else if (currentSecondaryMenu != AppConstants.SecondaryScreens.None)
            {
                if (OnAndroidDeviceBack_Secondary != null)
                    OnAndroidDeviceBack_Secondary();
            }
            else if (currentSecondaryMenu == AppConstants.SecondaryScreens.None)
            {
                Application.Quit();
            }
        }
    }

    void ShowIntroOrTuner()
    {
        HotSpotChecker.FirstTime();

        // On any session after the first, a carousel flag that is still set is cleared and saved
        // without showing the intro. The intro therefore appears only while sessionCount is 1 or
        // less.
        if (SingletonBehaviour<GuitarTunaSettings>.Instance.showCarosel && SingletonBehaviour<GuitarTunaSettings>.Instance.sessionCount > 1)
        {
            SingletonBehaviour<GuitarTunaSettings>.Instance.showCarosel = false;
            GuitarTunaSettings.SaveInt("showCarosel", 1);
            GuitarTunaSettings.Save();
        }

        // Runs in both branches, so the default background and the hidden popups exist before any
        // screen appears.
        InstantiatePopups();
        if (SingletonBehaviour<GuitarTunaSettings>.Instance.showCarosel)
        {
            // Clears and saves the flag before showing the intro. When the intro's close event
            // calls this method again, the else branch builds the main menus.
            currentMenu = AppConstants.MainScreens.Intro;
            SingletonBehaviour<GuitarTunaSettings>.Instance.showCarosel = false;
            GuitarTunaSettings.SaveInt("showCarosel", 1);
            GuitarTunaSettings.Save();
            InstantiateIntro();
        }
        else
        {
            // None lets PermissionGranted act if the microphone permission check below shows the
            // warning.
            currentMenu = AppConstants.MainScreens.None;
            InstantiateMainMenu();
        }
    }
    void InstantiateIntro()
    {
        // The intro is created active under the Background panel, not the Fullscreen one.
        Instantiator(panel_Background, introMainPath, ref introMain_GO, true);

    }

    IEnumerator ShopScript()
    {
        // After the delay, ShopPressed may already have filled shopScript, so the checker is
        // created only when it is still null. The as-cast yields null if the loaded asset is not a
        // GameObject.
        yield return new WaitForSeconds(5);
        GameObject go = null;
        if (shopScript == null)
            go = Instantiate(Resources.Load("Prefabs/ShopChecker"), Vector3.zero, Quaternion.identity) as GameObject;
        if (shopScript == null && go != null)
            shopScript = go.GetComponent<ShopWindow>();
    }

    /// <summary>
    /// Hides every cached main screen before the state changes, then resets the secondary state to
    /// None. Gameplay only records the state, and values with no case, such as None, leave all main
    /// screens hidden.
    /// </summary>
    void ProcessMenu(AppConstants.MainScreens A)
    {
        DisableAllOtherMainScreens();

        currentMenu = A;
        currentSecondaryMenu = AppConstants.SecondaryScreens.None;

        switch (A)
        {
            case AppConstants.MainScreens.Tuner:
                TunerPressed();
                break;
            case AppConstants.MainScreens.Games:
                GamesPressed();
                break;
            case AppConstants.MainScreens.Metronome:
                MetronomePressed();
                break;
            case AppConstants.MainScreens.Library:
                LibraryPressed();
                break;
            case AppConstants.MainScreens.Privaren:
                PrivarenPressed();
                break;
            case AppConstants.MainScreens.Songs:
                SongsPressed();
                break;
            case AppConstants.MainScreens.Shop:
                ShopPressed();
                break;
            case AppConstants.MainScreens.Tools:
                ToolsPressed();
                break;
            case AppConstants.MainScreens.Gameplay:
                break;
        }
    }

    /// <summary>
    /// Listeners hear the old value before it is replaced. None rebuilds the current main screen
    /// through ProcessMenu, so a None request while currentMenu is Games reopens the games main
    /// screen. The other cases open their screen over the main screen without hiding it.
    /// </summary>
    void ProcessSecondaryMenu(AppConstants.SecondaryScreens A)
    {
        if (OnCloseOneScreen != null)
            OnCloseOneScreen(currentSecondaryMenu);
        currentSecondaryMenu = A;
        switch (A)
        {
            case AppConstants.SecondaryScreens.None:
                ProcessMenu(currentMenu);
                break;
            case AppConstants.SecondaryScreens.Games_Levels:
                Games_Levels_Pressed();
                break;
            case AppConstants.SecondaryScreens.Games_Custom:
                Games_Custom_Pressed();
                break;
            case AppConstants.SecondaryScreens.Games_CustomType:
                Games_CustomType_Open();
                break;
            case AppConstants.SecondaryScreens.Games_CustomLoad:
                Games_CustomLoad_Open();
                break;
            case AppConstants.SecondaryScreens.Games_InGame:
                Games_InGame_Pressed();
                break;
        }
    }



    /// <summary>
    /// Closes the current secondary screen and all main screens, then marks Gameplay with
    /// SongsLoading. Escape ignores the loading state until DownloadingSong sets None.
    /// </summary>
    void ProcessSong(int A)
    {
        if (OnCloseOneScreen != null)
            OnCloseOneScreen(currentSecondaryMenu);
        DisableAllOtherMainScreens();
        currentMenu = AppConstants.MainScreens.Gameplay;
        currentSecondaryMenu = AppConstants.SecondaryScreens.SongsLoading;
        OpenGamePlay(A);
    }
    #endregion
    #region Process Regular Menus

    /// <summary>
    /// Screens never created are still null and are skipped. Game sub-screens, settings screens,
    /// backgrounds and popups are left as they are, and each *Pressed method handles the Privaren
    /// background.
    /// </summary>
    void DisableAllOtherMainScreens()
    {
        if (OnCloseAllScreens != null)
            OnCloseAllScreens();
        if (tunerTop_GO != null)
            tunerTop_GO.SetActive(false);
        if (tunerMain_GO != null)
            tunerMain_GO.SetActive(false);
        if (privarenFullScreen_GO != null)
            privarenFullScreen_GO.SetActive(false);

        if (gamesTop_GO != null)
            gamesTop_GO.SetActive(false);
        if (gamesMain_GO != null)
            gamesMain_GO.SetActive(false);

        if (metronomeTop_GO != null)
            metronomeTop_GO.SetActive(false);
        if (metronomeMain_GO != null)
            metronomeMain_GO.SetActive(false);

        if (libraryTop_GO != null)
            libraryTop_GO.SetActive(false);
        if (libraryMain_GO != null)
            libraryMain_GO.SetActive(false);

        if (songsTop_GO != null)
            songsTop_GO.SetActive(false);
        if (songsMain_GO != null)
            songsMain_GO.SetActive(false);

        if (shopTop_GO != null)
            shopTop_GO.SetActive(false);
        if (shopMain_GO != null)
            shopMain_GO.SetActive(false);

        if (toolsMain_GO != null)
            toolsMain_GO.SetActive(false);
    }

    /// <summary>
    /// A is the parent, B the Resources path, C the cache field and D the wanted active state. If C
    /// is already set, the call only switches its active state to match D: an inactive C with D
    /// true is switched on, and an active C with D false is switched off. B and A are then ignored,
    /// so a field keeps the first prefab and parent it was created with.
    /// </summary>
    void Instantiator(Transform A, string B, ref GameObject C, bool D = true)
    {

        if (C != null)
        {
            if (!C.activeSelf && D)
                C.SetActive(true);
            else if (C.activeSelf && !D)
                C.SetActive(false);
            return;

        }
        // Resources.Load gives null for an unknown path or a non-GameObject asset, and the
        // instantiation after it then fails.
        GameObject TEMP = Resources.Load(B) as GameObject;
        C = Instantiate(TEMP) as GameObject;
        // SetParent keeps world position by default, which shifts the local layout. The prefab's
        // anchored position and offsets are copied back after it, and its root must have a
        // RectTransform, or the casts throw.
        C.transform.SetParent(A);


        RectTransform CRT = (RectTransform)C.transform;
        RectTransform TEMPRT = (RectTransform)TEMP.transform;

        CRT.anchoredPosition3D = TEMPRT.anchoredPosition3D;
        CRT.offsetMax = TEMPRT.offsetMax;
        CRT.offsetMin = TEMPRT.offsetMin;
        // Parenting under a scaled canvas changes localScale, so it is reset to one.
        CRT.localScale = Vector3.one;

        // A new instance starts with the prefab root's own active state, so it is changed only
        // when that differs from D.
        if (C.activeSelf != D)
            C.SetActive(D);
    }

    void InstantiatePopups()
    {
        // The default background is created active. The warning and save popups are created
        // hidden, and the pro tutorial popup is created only while tutorialPro is false.
        Instantiator(panel_Background, defaultBackgroundPath, ref backgroundDefault_GO);
        Instantiator(panel_Popup, warningPopupPath, ref popupWarning_GO, false);

        Instantiator(panel_Popup, savePopupPath, ref popupSave_GO, false);
        if (!SingletonBehaviour<GuitarTunaSettings>.Instance.tutorialPro)
            Instantiator(panel_Popup, promodePopupPath, ref promodePopup_GO, false);
    }

    void InstantiateMainMenu()
    {
        // Without RECORD_AUDIO, neither menu is built. The warning carries id 9156, AskPermission
        // asks for the permission when that id comes back from OK, and PermissionGranted builds
        // the menus later.
        if (!NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.RECORD_AUDIO))
        {
            WarningPopUp.ShowWarningWindow(true, "permissionAgainTitle", "permissionAgainText", 9156);
            return;
        }


        // Both menus are created active, and a later call only reactivates them.
        Instantiator(panel_Android_TopMainMenu, topMainMenuAndroidMobilePath, ref mainMenuAndroidTop_GO);
        Instantiator(panel_Android_BottomMainMenu, bottomMainMenuAndroidPath, ref mainMenuAndroidBottom_GO);
    }

    void AskPermission(int A)
    {
        // Only OK on the warning with the id used by InstantiateMainMenu requests the permission.
        // Other warnings, such as the failed-song warning with id 0, are ignored here.
        if (A == 9156)
        {
            NoodlePermissionGranter.GrantPermission(NoodlePermissionGranter.NoodleAndroidPermission.RECORD_AUDIO);
        }
    }

    /// <summary>
    /// Answers the request of the permission warning, shown while currentMenu is None (the intro
    /// handles its own). The 2 s wait gives time before the menus are built or the warning is shown again.
    /// </summary>
    void PermissionGranted(bool A)
    {
        if (currentMenu == AppConstants.MainScreens.None)
            StartCoroutine(PermissionGrantedCoroutine(A));
    }

    IEnumerator PermissionGrantedCoroutine(bool permission)
    {
        yield return new WaitForSeconds(2f);
        // A grant builds the same two menus as InstantiateMainMenu, and a repeated grant only
        // reactivates them. A refusal shows the same warning with the same id, so the loop goes on
        // until the permission is granted.
        if (permission)
        {
            Instantiator(panel_Android_TopMainMenu, topMainMenuAndroidMobilePath, ref mainMenuAndroidTop_GO);
            Instantiator(panel_Android_BottomMainMenu, bottomMainMenuAndroidPath, ref mainMenuAndroidBottom_GO);
        }
        else
        {
            WarningPopUp.ShowWarningWindow(true, "permissionAgainTitle", "permissionAgainText", 9156);
        }
    }

    void TunerPressed()
    {
        // The Privaren background is shown only for the Privaren screen, so each other main screen
        // hides it before opening.
        if (backgroundPrivaren_GO != null)
            backgroundPrivaren_GO.SetActive(false);
        Instantiator(panel_Fullscreen, tunerMainPath, ref tunerMain_GO);
    }

    void MetronomePressed()
    {
        HotSpotChecker.Recalculate(RedDots.Metronome);
        if (backgroundPrivaren_GO != null)
            backgroundPrivaren_GO.SetActive(false);
        Instantiator(panel_Fullscreen, metronomeMainPath, ref metronomeMain_GO);
    }

    void LibraryPressed()
    {
        HotSpotChecker.Recalculate(RedDots.Library);
        if (backgroundPrivaren_GO != null)
            backgroundPrivaren_GO.SetActive(false);
        Instantiator(panel_Fullscreen, libraryMainPath, ref libraryMain_GO);
    }

    #region RTCheckers
    void GamesPressed()
    {
        HotSpotChecker.Recalculate(RedDots.Games);
        if (backgroundPrivaren_GO != null)
            backgroundPrivaren_GO.SetActive(false);
        Instantiator(panel_Fullscreen, gamesMainPath, ref gamesMain_GO);
    }

    void Games_Levels_Pressed()
    {
        // Opens over the games main screen, which stays active.
        Instantiator(panel_Fullscreen, gamesLevelsMainPath, ref gamesLevelsMain_GO);
    }

    void Games_SubMenu_Back_Pressed()
    {
        // Levels and Custom go back to the games main screen through ProcessMenu, which also
        // resets the secondary state to None. CustomLoad and CustomType go back to Custom. Any
        // other secondary value makes the top back button do nothing.
        switch (currentSecondaryMenu)
        {
            case AppConstants.SecondaryScreens.Games_Levels:
            case AppConstants.SecondaryScreens.Games_Custom:
                ProcessMenu(AppConstants.MainScreens.Games);
                break;
            case AppConstants.SecondaryScreens.Games_CustomLoad:
            case AppConstants.SecondaryScreens.Games_CustomType:
                ProcessSecondaryMenu(AppConstants.SecondaryScreens.Games_Custom);
                break;
            default:
                return;
        }
    }

    void Games_Custom_Pressed()
    {
        Instantiator(panel_Fullscreen, gamesCustomMainPath, ref gamesCustomMain_GO);
    }

    /// <summary>
    /// Returns null until the custom games screen has been opened once.
    /// </summary>
    public GameObject GetCustomMiniGameGO()
    {
        return gamesCustomMain_GO;
    }

    void Games_CustomType_Open()
    {
        Instantiator(panel_Fullscreen, settingsTypeSetPath, ref settingsTypeSet_GO);
    }

    void Games_CustomLoad_Open()
    {
        Instantiator(panel_Fullscreen, settingsLoadSetPath, ref settingsLoadSet_GO);
    }

    /// <summary>
    /// Returns null until the in-game screen has been opened once.
    /// </summary>
    public GameObject GetGamesGO()
    {
        return inGameFullScreen_GO;
    }

    void Games_InGame_Pressed()
    {
        Instantiator(panel_Fullscreen, inGameFullScreenPath, ref inGameFullScreen_GO);
    }
    #endregion

    void SongsPressed()
    {
        HotSpotChecker.Recalculate(RedDots.Songs);
        if (backgroundPrivaren_GO != null)
            backgroundPrivaren_GO.SetActive(false);
        Instantiator(panel_Fullscreen, songsMainPath, ref songsMain_GO);
        // The GetComponent checks add each component to this GameObject only once, however often
        // Songs is opened. LoadGamePlay reads SongDataManager.Instance, which is added here.
        if (gameObject.GetComponent<CoroutineRunner>() == null)
            gameObject.AddComponent<CoroutineRunner>();
        if (gameObject.GetComponent<SongDataManager>() == null)
            gameObject.AddComponent<SongDataManager>();
    }
    #region YS Region

    /// <summary>
    /// The background is created on first use and reactivated after that. AbTestGroup below 2
    /// selects the classic screen and other values the carousel. Whichever loads first fills
    /// privarenFullScreen_GO and is reused from then on.
    /// </summary>
    void PrivarenPressed()
    {
        HotSpotChecker.Recalculate(RedDots.Privaren);

        if (backgroundPrivaren_GO != null)
            backgroundPrivaren_GO.SetActive(true);
        if (backgroundPrivaren_GO == null)
            Instantiator(panel_Fullscreen, privarenBackgroundPath, ref backgroundPrivaren_GO);

        if (SingletonBehaviour<GuitarTunaSettings>.Instance.AbTestGroup < 2)
        {
            Instantiator(panel_Fullscreen, privarenFullScreenPath, ref privarenFullScreen_GO);
        }
        else
        {
            Instantiator(panel_Fullscreen, privarenFullScreenNewPath, ref privarenFullScreen_GO);
        }
    }
    #endregion

    void ToolsPressed()
    {
        if (backgroundPrivaren_GO != null)
            backgroundPrivaren_GO.SetActive(false);
        Instantiator(panel_Fullscreen, toolsMainPath, ref toolsMain_GO);
    }

    void ShopPressed()
    {
        if (backgroundPrivaren_GO != null)
            backgroundPrivaren_GO.SetActive(false);
        // The shop checker is created here if the delayed ShopScript coroutine has not created it
        // yet.
        GameObject go = null;
        if (shopScript == null)
            go = Instantiate(Resources.Load("Prefabs/ShopChecker"), Vector3.zero, Quaternion.identity) as GameObject;
        if (shopScript == null && go != null)
            shopScript = go.GetComponent<ShopWindow>();
        Instantiator(panel_Fullscreen, shopMainPath, ref shopMain_GO);
        // Waits 1 s, then opens the shop window with 0 if a ShopWindow was found. Without one,
        // only the shop main screen shows.
        StartCoroutine(ShowShop());
    }
    IEnumerator ShowShop()
    {
        yield return new WaitForSeconds(1);

        if (shopScript != null)
            shopScript.ShowShopWindow(0);
    }

    void SettingsPressed(bool A)
    {
        // The host goes under the panel's "Empty" child, and FindChild returns null without that
        // child, so the call throws.
        openSecondScreenInTuner = A;
        Instantiator(panel_Android_Settings.FindChild("Empty").transform, settingsAndroidEmptyPath, ref settingAndroidEmpty_GO);
    }

    void OpenProperSettings()
    {
        // Called once the empty settings host is ready. Tuner, Metronome and Library open their
        // own settings screen. Games opens the custom load screen only from Custom, through
        // ProcessSecondaryMenu, so the state becomes Games_CustomLoad. Other menus open nothing.
        switch (currentMenu)
        {
            case AppConstants.MainScreens.Tuner:
                Instantiator(panel_Fullscreen, settingsTunerPath, ref settingsTuner_GO);
                break;
            case AppConstants.MainScreens.Metronome:
                Instantiator(panel_Fullscreen, settingsMetronomePath, ref settingsMetronome_GO);
                break;
            case AppConstants.MainScreens.Library:
                Instantiator(panel_Fullscreen, settingsLibraryPath, ref settingsLibrary_GO);
                break;
            case AppConstants.MainScreens.Games:
                if (currentSecondaryMenu == AppConstants.SecondaryScreens.Games_Custom)
                {
                    ProcessSecondaryMenu(AppConstants.SecondaryScreens.Games_CustomLoad);
                }
                break;
        }
    }

    void DisableProperSettings()
    {
        // The reverse of OpenProperSettings: it hides the settings screen for the current menu.
        // For Games it hides the load screen only while the state is Games_CustomLoad.
        switch (currentMenu)
        {
            case AppConstants.MainScreens.Tuner:
                if (settingsTuner_GO != null)
                    settingsTuner_GO.SetActive(false);
                break;
            case AppConstants.MainScreens.Metronome:
                if (settingsMetronome_GO != null)
                    settingsMetronome_GO.SetActive(false);
                break;
            case AppConstants.MainScreens.Library:
                if (settingsLibrary_GO != null)
                    settingsLibrary_GO.SetActive(false);
                break;
            case AppConstants.MainScreens.Games:
                if (currentSecondaryMenu == AppConstants.SecondaryScreens.Games_CustomLoad)
                {
                    if (settingsLoadSet_GO != null)
                        settingsLoadSet_GO.SetActive(false);
                }
                break;
        }
    }

    #endregion

    #region Preset Screens

    void DestroyTunerSettings()
    {
        // Destroy takes effect only after the current frame, so the field is set to null at once.
        // Otherwise an Instantiator call in the same frame would reuse the dying object instead of
        // building a new one.
        Destroy(settingsTuner_GO);
        settingsTuner_GO = null;
    }

    #endregion

    #region Gameplay

    /// <summary>
    /// Public entry for leaving song gameplay. It shows the loading screen over the transition and
    /// turns both Android menu panels back on before the coroutine rebuilds a main screen.
    /// </summary>
    public void CloseGamePlay(AppConstants.MainScreens A)
    {
        if (songsLoading_GO != null)
            songsLoading_GO.SetActive(true);
        if (!panel_Android_TopMainMenu.gameObject.activeSelf)
            panel_Android_TopMainMenu.gameObject.SetActive(true);
        if (!panel_Android_BottomMainMenu.gameObject.activeSelf)
            panel_Android_BottomMainMenu.gameObject.SetActive(true);
        StartCoroutine(CloseGP(A));
    }
    IEnumerator CloseGP(AppConstants.MainScreens screen)
    {
        // The paired frame waits space out the steps: the loading screen and menus are drawn
        // before the orientation returns to auto-rotation, and the layout settles before the
        // screens are rebuilt.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        Screen.orientation = ScreenOrientation.AutoRotation;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Only Songs returns to the song list. Any other value goes to the Privaren screen with
        // its background.
        if (screen == AppConstants.MainScreens.Songs)
        {
            if (backgroundPrivaren_GO != null)
                backgroundPrivaren_GO.SetActive(false);
            if (backgroundDefault_GO != null)
                backgroundDefault_GO.SetActive(true);
            SongsPressed();
        }
        else
        {
            if (backgroundPrivaren_GO != null)
                backgroundPrivaren_GO.SetActive(true);
            if (backgroundDefault_GO != null)
                backgroundDefault_GO.SetActive(false);
            PrivarenPressed();
        }
        // SongsPressed and PrivarenPressed do not set currentMenu, so it takes the passed value
        // here, after the screens are built.
        currentMenu = screen;


        yield return new WaitForEndOfFrame();
        // The loading screen is hidden last, one frame after the new screen is built.
        if (songsLoading_GO != null)
            songsLoading_GO.SetActive(false);
    }

    public void OpenGamePlay(int A)
    {
        // A loading screen that exists but is inactive means an earlier song has been loaded and
        // closed, so the faster reuse path runs. The first song finds songsLoading_GO null and
        // takes LoadGamePlay. After CloseGP hides the loading screen, the next song takes
        // NotFirstTimeOpen.
        indexOfSong = A;
        if (songsLoading_GO != null && !songsLoading_GO.activeSelf)
            StartCoroutine(NotFirstTimeOpen());
        else
            StartCoroutine(LoadGamePlay());
    }

    IEnumerator LoadGamePlay()
    {
        // The loading screen is created active first, so it covers every step below.
        Instantiator(panel_Background, songsLoadingPath, ref songsLoading_GO);

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // The panels themselves are hidden, not the cached menu objects, and CloseGamePlay turns
        // them back on.
        if (panel_Android_TopMainMenu.gameObject.activeSelf)
            panel_Android_TopMainMenu.gameObject.SetActive(false); // Turn Off top main menu
        if (panel_Android_BottomMainMenu.gameObject.activeSelf)
            panel_Android_BottomMainMenu.gameObject.SetActive(false); // Turn Off bottom main menu

		if (backgroundPrivaren_GO != null)
			backgroundPrivaren_GO.SetActive(false);
		if (backgroundDefault_GO != null)
			backgroundDefault_GO.SetActive(false);

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // The half-second wait after this gives the switch to landscape time before more screens
        // are built.
        Screen.orientation = ScreenOrientation.LandscapeLeft;

        yield return new WaitForSeconds(.5f);

        // The pause and end screens are created hidden. Instantiator has filled their fields when
        // it returns, so their components can be read at once.
        Instantiator(panel_Background, songsPausePath, ref songsPause_GO, false);

        YSPauseMenu ysPause = songsPause_GO.GetComponent<YSPauseMenu>();

        Instantiator(panel_Background, songsEndPath, ref songsEnd_GO, false);

        YSEndScreen ysEnd = songsEnd_GO.GetComponent<YSEndScreen>();

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Yielding on StartCoroutine waits until the preloader finishes. The object tagged
        // "GamePlay" must exist after it, or FindWithTag returns null and the GetComponent below
        // throws.
        yield return StartCoroutine(GamePlayPreloader.A("YsMainGamePlay", 1));
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        songs3D_GO = GameObject.FindWithTag("GamePlay");

        YSMainGamePlay ysGamePlay = songs3D_GO.GetComponent<YSMainGamePlay>();

        // indexOfSong must be a valid index into SyllabusSongs.
        ysGamePlay.Init(SongDataManager.Instance.SyllabusSongs[indexOfSong]);

        Instantiator(panel_Background, songsPlayPath, ref songsPlay_GO);

        YSMainScreen ysMainScreen = songsPlay_GO.GetComponent<YSMainScreen>();

        // The main screen receives the gameplay, pause and end components. Then the end and pause
        // screens receive the main screen, so each pair can reach the other.
        ysMainScreen.Init(ysGamePlay, ysPause, ysEnd);
        ysEnd.Init(ysMainScreen);
        ysPause.Init(ysMainScreen);

        yield return new WaitForSeconds(.5f);

        // Hands over to polling, which hides the loading screen once the song has loaded.
        StartCoroutine(DownloadingSong());
    }

    IEnumerator NotFirstTimeOpen()
    {
        // Reuses every object LoadGamePlay created. songsPause_GO, songsEnd_GO, songs3D_GO and
        // songsPlay_GO are non-null only after one full LoadGamePlay has finished.
        songsLoading_GO.SetActive(true);

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (panel_Android_TopMainMenu.gameObject.activeSelf)
            panel_Android_TopMainMenu.gameObject.SetActive(false); 
        if (panel_Android_BottomMainMenu.gameObject.activeSelf)
            panel_Android_BottomMainMenu.gameObject.SetActive(false); 

		if (backgroundPrivaren_GO != null)
			backgroundPrivaren_GO.SetActive(false);
		if (backgroundDefault_GO != null)
			backgroundDefault_GO.SetActive(false);

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Screen.orientation = ScreenOrientation.LandscapeLeft;

        yield return new WaitForSeconds(.5f);

        // Hides the pause and end screens left over from the previous song before the new one
        // starts.
        songsPause_GO.SetActive(false);
        songsEnd_GO.SetActive(false);

        YSMainGamePlay ysGamePlay = songs3D_GO.GetComponent<YSMainGamePlay>();

        // The same gameplay object is initialised again with the newly chosen song.
        ysGamePlay.Init(SongDataManager.Instance.SyllabusSongs[indexOfSong]);

        songsPlay_GO.SetActive(true);
        songs3D_GO.SetActive(true);

        yield return new WaitForSeconds(.5f);
        StartCoroutine(DownloadingSong());
    }

    IEnumerator DownloadingSong()
    {
        // Polls about every 0.1 s. While loadingSong is true, each run starts a new copy of itself
        // and then ends, so only one copy waits at a time.
        yield return new WaitForSeconds(0.1f);

        // When AppInstallChecker.B() is false, the coroutine ends here without checking the song.
        if (!AppInstallChecker.B())
            yield break;

        YSMainGamePlay ysGamePlay = songs3D_GO.GetComponent<YSMainGamePlay>();
        if (!ysGamePlay.loadingSong)
        {
            // Whether loading succeeded or failed, the loading screen is hidden.
            songsLoading_GO.SetActive(false);
            if (ysGamePlay.LoadingSongFailed)
            {
                // Id 0 keeps AskPermission from acting on this warning's OK. The state goes back
                // to None and the song list is reopened.
                WarningPopUp.ShowWarningWindow(true, "FailedToLoadSongTitle", "FailedToLoadSongText", 0);
                currentSecondaryMenu = AppConstants.SecondaryScreens.None;
                SongsPressed();
            }
            else
            {
                // None means playing, so Escape now pauses through Update's gameplay branch.
                currentSecondaryMenu = AppConstants.SecondaryScreens.None;
            }
        }
        else
        {
            StartCoroutine(DownloadingSong());
        }
    }


    #endregion

    #region Rate Gate/YS Tuned Window

    void ShowPopupWhenTuningIsDone() 
    {
		// An active pro popup, or neither tutorialPro nor proAccuracy being set, blocks all later
		// popups without showing any. Because this is an else-if chain, one call marks at most one
		// popup. Once the tuned flag is set, a later call can go on to the rate branch, so both
		// flags can end up true.
		if (PromodePopup.popupActive || (!SingletonBehaviour<GuitarTunaSettings>.Instance.tutorialPro && !SingletonBehaviour<GuitarTunaSettings>.Instance.proAccuracy)){
			onlyOnePopupToShow = true;
		}
		else if(!onlyOnePopupToShow && !readyToYSTuned && 
				SingletonBehaviour<GuitarTunaSettings>.Instance.tunedYS == 0 && 
				Application.internetReachability != NetworkReachability.NotReachable && 
				SingletonBehaviour<GuitarTunaSettings>.Instance.sessionCount >= 2 &&
				SingletonBehaviour<GuitarTunaSettings>.Instance.tunedPrevious + 2 < SingletonBehaviour<GuitarTunaSettings>.Instance.sessionCount){
				// The session is recorded and saved when the popup is marked, not when it shows,
				// so the gap counts from here. Example: tunedPrevious 0 at session 3 passes (0 + 2
				// < 3) and stores 3, and the next chance is session 6 (3 + 2 < 6).
				SingletonBehaviour<GuitarTunaSettings>.Instance.tunedPrevious = SingletonBehaviour<GuitarTunaSettings>.Instance.sessionCount;
				PlayerPrefs.SetInt("TunedPreviousTime", SingletonBehaviour<GuitarTunaSettings>.Instance.sessionCount);
				PlayerPrefs.Save();
                readyToYSTuned = true;
		}
		else if(!onlyOnePopupToShow && !readyToRate && SingletonBehaviour<GuitarTunaSettings>.Instance.isRate == 0 && 
				Application.internetReachability != NetworkReachability.NotReachable && 
				SingletonBehaviour<GuitarTunaSettings>.Instance.sessionCount >= 3 &&
				SingletonBehaviour<GuitarTunaSettings>.Instance.ratePrevious + 5 < SingletonBehaviour<GuitarTunaSettings>.Instance.sessionCount){
				// The rate gap is wider. Example: ratePrevious 0 at session 6 passes (0 + 5 < 6)
				// and stores 6, and the next chance is session 12.
				SingletonBehaviour<GuitarTunaSettings>.Instance.ratePrevious = SingletonBehaviour<GuitarTunaSettings>.Instance.sessionCount;
				PlayerPrefs.SetInt("RatePreviousTime", SingletonBehaviour<GuitarTunaSettings>.Instance.sessionCount);
				PlayerPrefs.Save();
				readyToRate = true;
		}
	}

	void TunerIsReadyToShowPopup()
	{
		// If both popups are ready, rate wins. Either one sets the block flag, so only the first
		// shown popup ever appears.
		if (!onlyOnePopupToShow && readyToRate) {
			onlyOnePopupToShow = true;
			StartRateCoroutine();
		} else if (!onlyOnePopupToShow && readyToYSTuned) {
			onlyOnePopupToShow = true;
			StartTunedCoroutine();
		}
	}

    IEnumerator StartRateWindow()
    {
        // The popup appears 1.5 s after the tuner reports it is free.
        yield return new WaitForSeconds(1.5f);
        ShowRateWindow();
    }

    void StopRateCor()
    {
        StopCoroutine(StartRateWindow());
    }

    void StartRateCoroutine()
    {
        StartCoroutine(StartRateWindow());
    }

    IEnumerator StartTunedWindow()
    {
        yield return new WaitForSeconds(1.5f);
        ShowTunedWindow();
    }

    void StartTunedCoroutine()
    {
        StartCoroutine(StartTunedWindow());
    }
    void ShowRateWindow()
    {
        // The rate gate is created active under Fullscreen, and later calls only reactivate the
        // cached instance.
        Instantiator(panel_Fullscreen, rateGatePopupPath, ref rateGate_GO);
    }

    void ShowTunedWindow()
    {
        // The tuned popup is created active under Fullscreen and cached like the rate gate.
        Instantiator(panel_Fullscreen, ysAllTunedPopupPath, ref ysAllTuned_GO);
    }
    #endregion
    #region callbacks
    /// <summary>
    /// The generic form carries the screen value for OnCloseOneScreen. The parameterless form
    /// serves the close-all and back events.
    /// </summary>
    public delegate void GUIStarterAndLoader_Callback<T>(T parameter);
    public delegate void GUIStarterAndLoader_Callback();
    #endregion

}
