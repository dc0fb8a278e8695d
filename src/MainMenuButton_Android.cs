/*
 * Drives one Android main-menu tab. Every button shares the static OnPressed event and also
 * listens to YSTuned.OnOpenScreen, so a press on any tab, or a screen opened elsewhere, reaches
 * all buttons: the matching one activates and the rest deactivate. Update then animates the layout
 * width by 2.5 per frame, growing an active tab toward 96 and shrinking an inactive one to 64. The
 * Tuner button presses itself shortly after start, so the menu opens on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 108,114

public class MainMenuButton_Android : MonoBehaviour
{
    public AppConstants.MainScreens buttonName = AppConstants.MainScreens.None;

    public Animation buttonAnimation;

    public Text text;

    public Image image;

    private bool deactivated;

    private bool stopIt;

    public LayoutElement element;

    public static event MainMenuButton_Android.MainMenu_Callback<AppConstants.MainScreens> OnPressed;

    public delegate void MainMenu_Callback<T>(T parameter);

    private void Awake()
    {
        // Songs is hidden when I.B() is false. Shop is the reverse and is shown only when I.B() is
        // false.
        if (this.buttonName == AppConstants.MainScreens.Songs)
        {
            if (!I.B())
            {
                base.gameObject.SetActive(false);
            }
        }
        else if (this.buttonName == AppConstants.MainScreens.Shop)
        {
            if (!I.B())
            {
                base.gameObject.SetActive(true);
            }
            else
            {
                base.gameObject.SetActive(false);
            }
        }
        MainMenuButton_Android.OnPressed += ProcessPressed;
        YSTuned.OnOpenScreen += ProcessPressed;
    }

    private void Start()
    {
        base.StartCoroutine(this.StartTuner());
    }

    private void OnDestroy()
    {
        MainMenuButton_Android.OnPressed -= ProcessPressed;
        YSTuned.OnOpenScreen -= ProcessPressed;
    }

    private void Update()
    {
        if (this.element != null && !this.stopIt)
        {
            if (!this.deactivated)
            {
                // From 64, growth takes 13 frames: the thirteenth step reaches 96.5, and the next
                // frame clamps it to 96.
                if (this.element.preferredWidth < 96f)
                {
                    this.element.preferredWidth += 2.5f;
                }
                else if (this.element.preferredWidth > 96f)
                {
                    this.element.preferredWidth = 96f;
                }
                return;
            }
            if (this.deactivated)
            {
                if (this.element.preferredWidth > 64f)
                {
                    this.element.preferredWidth -= 2.5f;
                    return;
                }
                this.element.preferredWidth = 64f;
                // stopIt ends the per-frame work once the tab has shrunk, and Activate clears it
                // to start growing again. An active tab keeps running the clamp check every frame.
                this.stopIt = true;
            }
        }
    }

    private IEnumerator StartTuner()
    {
        // Every button subscribes in Awake, so all of them receive this initial Tuner press.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        if (this.buttonName == AppConstants.MainScreens.Tuner)
        {
            this.Pressed();
        }
        yield break;
    }

    public void Pressed()
    {
        if (MainMenuButton_Android.OnPressed != null)
        {
            MainMenuButton_Android.OnPressed(this.buttonName);
        }
    }

    private void ProcessPressed(AppConstants.MainScreens screen)
    {
        if (screen == this.buttonName)
        {
            this.Activate();
        }
        else
        {
            this.Deactivate();
        }
    }

    private void Deactivate()
    {
        // deactivated starts false, so a button counts as active until it is first deactivated.
        // Repeated deactivations skip the colour change and the hide clip.
        if (this.deactivated)
        {
            return;
        }
        this.image.color = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
        this.buttonAnimation.Play("AndroidMainMenuHide");
        this.deactivated = true;
    }

    private void Activate()
    {
        // Only a previously deactivated button reacts. Its width is reset to 64, so Update grows
        // it from the narrow size.
        if (!this.deactivated)
        {
            return;
        }
        this.element.preferredWidth = 64f;
        this.stopIt = false;
        this.text.color = new Color32(128, 201, 0, byte.MaxValue);
        this.image.color = new Color32(128, 201, 0, byte.MaxValue);
        this.buttonAnimation.Play("AndroidMainMenuShow");
        this.deactivated = false;
    }
}
