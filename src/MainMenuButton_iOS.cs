/*
 * Drives one iOS main-menu button. All buttons share the static OnPressed event, so each press
 * reaches every button, which turns its Image green when it matches the pressed screen and dark
 * grey otherwise. The Tools button also toggles a tools panel through ShowTools and HideTools;
 * these wait three end-of-frame points before flipping toolsActive and playing their clip. The
 * Metronome, Library and Shop buttons disable themselves in Awake, and the Tuner button presses
 * itself in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 108,114

public class MainMenuButton_iOS : MonoBehaviour
{
    public AppConstants.MainScreens buttonName = AppConstants.MainScreens.None;

    public Animation animationTools;

    private bool toolsActive;

    public static event MainMenuButton_iOS.MainMenu_Callback<AppConstants.MainScreens> OnPressed;

    public delegate void MainMenu_Callback<T>(T parameter);

    private void Awake()
    {
        switch (this.buttonName)
        {
            case AppConstants.MainScreens.Metronome:
            case AppConstants.MainScreens.Library:
                base.gameObject.SetActive(false);
                break;
            case AppConstants.MainScreens.Shop:
                base.gameObject.SetActive(false);
                break;
            case AppConstants.MainScreens.Songs:
                break;
        }
        MainMenuButton_iOS.OnPressed += ProcessPressed;
    }

    private void Start()
    {
        if (this.buttonName == AppConstants.MainScreens.Tuner)
        {
            this.Pressed();
        }
    }

    private void OnDestroy()
    {
        MainMenuButton_iOS.OnPressed -= ProcessPressed;
    }

    public void Pressed()
    {
        if (MainMenuButton_iOS.OnPressed != null)
        {
            MainMenuButton_iOS.OnPressed(this.buttonName);
        }
    }

    private void ProcessPressed(AppConstants.MainScreens screen)
    {
        switch (screen)
        {
            case AppConstants.MainScreens.Tools:
                // A Tools press only toggles the panel; every other button keeps its current
                // colour.
                if (this.buttonName == AppConstants.MainScreens.Tools)
                {
                    if (this.toolsActive)
                    {
                        this.CloseTools();
                    }
                    else
                    {
                        this.OpenTools();
                    }
                }
                break;
            case AppConstants.MainScreens.Metronome:
            case AppConstants.MainScreens.Library:
                // A press on Metronome or Library highlights the Tools button and closes the
                // panel. The pressed button itself turns green and the others turn grey.
                if (this.buttonName == AppConstants.MainScreens.Tools)
                {
                    this.Activate();
                    this.CloseTools();
                }
                else if (screen == this.buttonName)
                {
                    this.Activate();
                }
                else
                {
                    this.Deactivate();
                }
                break;
            default:
                if (screen == this.buttonName)
                {
                    this.Activate();
                }
                else
                {
                    this.Deactivate();
                }
                // Pressing any other screen also closes the panel if it is open.
                if (this.toolsActive && this.buttonName == AppConstants.MainScreens.Tools)
                {
                    this.CloseTools();
                }
                break;
        }
    }

    private void Deactivate()
    {
        base.transform.GetComponent<Image>().color = new Color32(36, 36, 36, byte.MaxValue);
    }

    private void Activate()
    {
        base.transform.GetComponent<Image>().color = new Color32(128, 201, 0, byte.MaxValue);
    }

    private void OpenTools()
    {
        this.animationTools.Stop();
        // toolsActive is only flipped after the coroutine's waits, so a second press within those
        // frames still sees the old value.
        if (!this.toolsActive)
        {
            base.StartCoroutine(this.ShowTools());
            return;
        }
        base.StartCoroutine(this.HideTools());
    }

    private void CloseTools()
    {
        this.animationTools.Stop();
        // Starts the hide sequence whether or not the panel is open.
        base.StartCoroutine(this.HideTools());
    }

    private IEnumerator ShowTools()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        this.toolsActive = true;
        this.animationTools.Play("ShowTools");
        yield break;
    }

    private IEnumerator HideTools()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        this.toolsActive = false;
        this.animationTools.Play("HideTools");
        yield break;
    }
}
