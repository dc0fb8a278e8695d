/*
 * Hides its GameObject according to inspector flags: android always hides it, and androidOld hides
 * it unless I.D() is true. Without update the check runs once in Start and the component then
 * destroys itself. With update the same check repeats every frame.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 108,114

public class OSBlock : MonoBehaviour
{
    public bool update;

    public bool ios;

    public bool android;

    public bool androidOld;

    public bool wp8;

    public bool blackBerry;

    public bool amazon;

    public bool tizen;

    private void Start()
    {
        if (this.android)
        {
            base.gameObject.SetActive(false);
        }
        if (this.androidOld && !I.D())
        {
            base.gameObject.SetActive(false);
        }
        if (!this.update)
        {
            UnityEngine.Object.Destroy(this);
        }
    }

    private void Update()
    {
        if (this.update)
        {
            if (this.android)
            {
                base.gameObject.SetActive(false);
            }
            if (this.androidOld && !I.D())
            {
                base.gameObject.SetActive(false);
            }
        }
    }
}
