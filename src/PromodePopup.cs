/*
 * Shows and hides the pro-mode tutorial popup through static calls, caching its transform after
 * one path lookup as PopupsWindow does. Accepting turns on tutorialPro and proAccuracy, shows a
 * warning window, raises OnOk and hides the popup. Cancelling, or the Android back event, raises
 * OnCancel and hides it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 108,114

public class PromodePopup : MonoBehaviour
{
    public static bool popupActive;

    private static Transform popupTransform;

    public static event PromodePopup.PromodePopup_Callback OnOk;

    public static event PromodePopup.PromodePopup_Callback OnCancel;

    public delegate void PromodePopup_Callback();

    private void Awake()
    {
        GUIStarterAndLoader.OnAndroidDeviceBack_Pro += CancelPressed;
    }

    private void OnDestroy()
    {
        GUIStarterAndLoader.OnAndroidDeviceBack_Pro -= CancelPressed;
    }

    public static void ShowWindow(bool show)
    {
        PromodePopup.popupActive = show;
        if (PromodePopup.popupTransform == null)
        {
            // GameObject.Find only sees active objects, so the first call needs the popup active
            // in the scene.
            PromodePopup.popupTransform = GameObject.Find("Canvas/Popup/PromodeTutorial(Clone)").transform;
            PromodePopup.popupTransform.gameObject.SetActive(show);
        }
        else
        {
            PromodePopup.popupTransform.gameObject.SetActive(show);
        }
    }

    public void OkPressed()
    {
        SingletonBehaviour<GuitarTunaSettings>.Instance.tutorialPro = true;
        SingletonBehaviour<GuitarTunaSettings>.Instance.proAccuracy = true;
        // The singleton flags cover the current run, and the saved prefs carry both values as 1
        // into later runs.
        PlayerPrefs.SetInt("TutorialPro", 1);
        PlayerPrefs.SetInt("ProAccuracy", 1);
        PlayerPrefs.Save();
        WarningPopUp.ShowWarningWindow(true, "proAccuracy", "proPopup", 0);
        if (PromodePopup.OnOk != null)
        {
            PromodePopup.OnOk();
        }
        PromodePopup.ShowWindow(false);
    }

    public void CancelPressed()
    {
        if (PromodePopup.OnCancel != null)
        {
            PromodePopup.OnCancel();
        }
        PromodePopup.ShowWindow(false);
    }
}
