/*
 * Runs the intro carousel. Page widths are sized to the gap between two dot markers, forward page
 * changes play the matching slide animation, and the final button requests the audio recording
 * permission before closing. Permission results arrive through the static NoodlePermissionGranter
 * callback: a grant closes the intro after one second, and a refusal shows a warning popup
 * instead. Closing raises OnIntroClosePressed and deactivates the object. Awake and OnDestroy add
 * and remove the two subscriptions as a pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 108,114

public class IntroMain : MonoBehaviour
{
    public Image[] pages;

    public Animation slideAnimation;

    public Text allowDescription;

    public Text allowButtonText;

    private bool continueButtonPressed;

    public RectTransform leftDot;

    public RectTransform rightDot;

    public LayoutElement[] layoutElements;

    public HorizontalLayoutGroup horizontalLayoutGroup;

    public SnappingScrollView snappingScrollView;

    private float distance;

    private int prevPage = -1;

    public static event IntroMain.IntroMain_Callback OnIntroClosePressed;

    public delegate void IntroMain_Callback();

    private void Awake()
    {
        NoodlePermissionGranter.PermissionRequestCallback += PermissionGranted;
        this.snappingScrollView.CurrentPageChanged += HandleCurrentPageChanged;
    }

    private void OnDestroy()
    {
        NoodlePermissionGranter.PermissionRequestCallback -= PermissionGranted;
        this.snappingScrollView.CurrentPageChanged -= HandleCurrentPageChanged;
    }

    private void Start()
    {
        // Every page gets the distance between the dots as its width; dots at x -150 and 150 give
        // 300. The group is off while widths change and lays out again when re-enabled.
        this.distance = Vector2.Distance(this.leftDot.localPosition, this.rightDot.localPosition);
        this.horizontalLayoutGroup.enabled = false;
        foreach (LayoutElement layoutElement in this.layoutElements)
        {
            layoutElement.preferredWidth = this.distance;
        }
        this.horizontalLayoutGroup.enabled = true;
        // I.C() chooses between the allow-permission wording and a plain start label with an empty
        // description.
        if (I.C())
        {
            this.allowDescription.text = Localization.G("slide4_allowText");
            this.allowButtonText.text = Localization.G("slide4_allowButton");
        }
        else
        {
            this.allowDescription.text = string.Empty;
            this.allowButtonText.text = Localization.G("slide4_start");
        }
        this.slideAnimation.Play("Slide1");
    }

    private void HandleCurrentPageChanged(object sender, EventArgs e)
    {
        // Only a move past the furthest page reached plays a clip. CurrentPage is zero-based and
        // clip names are one-based, so page 2 plays "Slide3". Swiping back and then forward again
        // replays nothing.
        if (this.snappingScrollView.CurrentPage > this.prevPage)
        {
            this.slideAnimation.Play("Slide" + (this.snappingScrollView.CurrentPage + 1));
            this.prevPage = this.snappingScrollView.CurrentPage;
        }
    }

    public void ContinueButtonPressed()
    {
        this.continueButtonPressed = true;
        // If the permission is already held, the intro closes at once. Otherwise the result of the
        // request comes back through PermissionGranted.
        if (NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.RECORD_AUDIO))
        {
            this.CloseIntro();
        }
        else
        {
            NoodlePermissionGranter.GrantPermission(NoodlePermissionGranter.NoodleAndroidPermission.RECORD_AUDIO);
        }
    }

    private void PermissionGranted(bool granted)
    {
        // The permission callback is static and may fire for requests made elsewhere. It is acted
        // on only after this intro's button was pressed, and only while the object is active,
        // because a coroutine cannot start on an inactive object.
        if (this.continueButtonPressed && base.gameObject.activeSelf)
        {
            base.StartCoroutine(this.PermissionGrantedCoroutine(granted));
        }
    }

    private IEnumerator PermissionGrantedCoroutine(bool granted)
    {
        yield return new WaitForSeconds(1f);
        if (granted)
        {
            this.CloseIntro();
        }
        else
        {
            // The intro stays open, so the button can be pressed again to repeat the request.
            WarningPopUp.ShowWarningWindow(true, "permissionAgainTitle", "permissionAgainText", 0);
        }
        yield break;
    }

    private void CloseIntro()
    {
        if (IntroMain.OnIntroClosePressed != null)
        {
            IntroMain.OnIntroClosePressed();
        }
        base.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sends an event through the FlurryStuff singleton, then hands an InstallTracker either a
    /// store link or a web link, chosen by I.B(), labelled with the INTRO name of ABText.
    /// </summary>
    public void OpenYS()
    {
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("YS_Carousel_Pressed");
        InstallTracker installTracker = new InstallTracker();
        if (I.B())
        {
            installTracker.TrackInstall(this, "market://details?id=com.example.tutorapp", ABText.INTRO.ToString());
        }
        else
        {
            installTracker.TrackInstall(this, "http://www.tutorapp.example", ABText.INTRO.ToString());
        }
    }
}
