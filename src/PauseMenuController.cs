/*
 * Holds only an open/closed flag for the pause menu, and forwards menu actions to the gameplay
 * controller given at construction, or to the singleton instance when leaving gameplay.
 */
using UnityEngine;

/// <summary>
/// Controls the pause-menu interface.
/// </summary>
public class PauseMenuController {
    MainGameplayController _gameController;

    public PauseMenuController(MainGameplayController gameController) {
        _gameController = gameController;
    }



    public void SetUI(GameObject ui) {
    }

    public bool IsOpened() {
        return _opened;
    }

    public bool IsReallyOpened() {
        return false;
    }

    /// <summary>
    /// IsReallyOpened returns false, so this is true exactly while the flag is set.
    /// </summary>
    public bool IsOpeningOrClosing() {
        return _opened != IsReallyOpened();
    }

    public void Open() {
        _opened = true;
    }

    public void Close() {
        _opened = false;
    }

    /// <summary>
    /// Both entries toggle the mode rather than set it, so each one flips the current practice
    /// state.
    /// </summary>
    public void EnablePlayMode() {
        _gameController.TogglePracticeMode();
    }

    public void EnablePracticeMode() {
        _gameController.TogglePracticeMode();
    }

    public void Restart() {
        _gameController.UserRequestedRestart();
    }

    public void OpenTuner() {
        _gameController.OpenTuner();
    }

    public void BackToMission() {
        SingletonBehaviour<MainGameplayController>.Instance.ExitMainGameplay();
    }

    bool _opened;
}
