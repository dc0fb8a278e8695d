/*
 * Controls a single save popup through static calls. ShowWindow finds the popup once by its scene
 * path, caches its transform and toggles it. When showing, it fills Title and, if one is given,
 * Text from the keys passed in, and popupActive mirrors the last requested state. The instance
 * buttons raise OnOk, OnCancel or OnSave (with the input text) and then hide the popup, and the
 * Android back event is routed to CancelPressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 108,114

public class PopupsWindow : MonoBehaviour
{
    public static bool popupActive;

    private static Transform popupTransform;

    public static event PopupsWindow.PopupsWindow_Callback OnOk;

    public static event PopupsWindow.PopupsWindow_Callback OnCancel;

    public static event PopupsWindow.PopupsWindow_Callback<string> OnSave;

    public delegate void PopupsWindow_Callback();

    public delegate void PopupsWindow_Callback<T>(T parameter);

    private void Awake()
    {
        GUIStarterAndLoader.OnAndroidDeviceBack_Popup += CancelPressed;
    }

    private void OnDestroy()
    {
        GUIStarterAndLoader.OnAndroidDeviceBack_Popup -= CancelPressed;
    }

    public static void ShowWindow(bool show, string title = "", string text = "")
    {
        PopupsWindow.popupActive = show;
        // GameObject.Find skips inactive objects, so the first call must come while the popup is
        // active. A destroyed cached object compares equal to null, which triggers a fresh search.
        if (PopupsWindow.popupTransform == null)
        {
            PopupsWindow.popupTransform = GameObject.Find("Canvas/Popup/SavePopup(Clone)").transform;
            PopupsWindow.popupTransform.gameObject.SetActive(show);
        }
        else
        {
            PopupsWindow.popupTransform.gameObject.SetActive(show);
        }
        if (show)
        {
            PopupsWindow.popupTransform.Find("Title").GetComponent<Text>().text = global::Localization.G(title);
            // An empty text keeps whatever body text the popup showed last.
            if (text != string.Empty)
            {
                PopupsWindow.popupTransform.Find("Text").GetComponent<Text>().text = global::Localization.G(text);
            }
        }
    }

    public void OkPressed()
    {
        if (PopupsWindow.OnOk != null)
        {
            PopupsWindow.OnOk();
        }
        PopupsWindow.ShowWindow(false);
    }

    public void CancelPressed()
    {
        if (PopupsWindow.OnCancel != null)
        {
            PopupsWindow.OnCancel();
        }
        PopupsWindow.ShowWindow(false);
    }

    public void OkInputPressed()
    {
        if (PopupsWindow.OnSave != null)
        {
            // Reads the typed text from this object's InputField/Text child before the popup is
            // hidden.
            PopupsWindow.OnSave(base.transform.Find("InputField/Text").GetComponent<Text>().text);
        }
        PopupsWindow.ShowWindow(false);
    }
}
