/*
 * Animates one particle spawned by NewParticalSystem. Set stores the velocity, lifetime and easing
 * speeds, then starts Hide. Each frame Update moves the object by its velocity, turns it against
 * the horizontal velocity, and eases x toward 0 and y toward -fallingSpeed, so the particle arcs
 * downward. Once the lifetime ends, Hide sets startHideChanges, and Update shrinks and fades the
 * particle until scale or alpha drops below 0.05, then destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 108,114

public class NewParticalSystemItem : MonoBehaviour
{
    private float rotationSpeed = 0.5f;

    private float xSpeed = 1f;

    private float ySpeed = 2f;

    private float scaleSpeed = 3f;

    private float transparentSpeed = 2f;

    private int fallingSpeed = 25;

    private float x;

    private float y;

    private float life;

    private float scaleSize = 1f;

    private float transparentAmount = 1f;

    private bool startHideChanges;

    private Image image;

    private void Start()
    {
        // Start runs after Set, which is called right after Instantiate, so every particle begins
        // at the parent's origin. The Image is only used once startHideChanges is true.
        base.transform.localPosition = Vector3.zero;
        this.image = base.gameObject.GetComponent<Image>();
    }

    private void OnDisable()
    {
        base.StopCoroutine(this.Hide());
        // Disabling removes the particle outright, so a re-enabled spawner never reuses old items.
        UnityEngine.Object.Destroy(base.gameObject);
    }

    private void Update()
    {
        // Velocity is in local units per frame: an x of 20 moves the particle 20 units right this
        // frame.
        base.transform.localPosition += Vector3.right * this.x;
        base.transform.localPosition += Vector3.up * this.y;
        // Rotation changes by x * rotationSpeed degrees per frame. With x 10 and speed 0.5, z
        // drops by 5 degrees, turning the particle clockwise.
        base.transform.localEulerAngles = new Vector3(0f, 0f, base.transform.localEulerAngles.z - this.x * this.rotationSpeed);
        this.x = Mathf.Lerp(this.x, 0f, Time.deltaTime * this.xSpeed);
        // Lerp with t = deltaTime * speed: at 0.02 s per frame and ySpeed 2, y covers 4% of the
        // remaining distance to -fallingSpeed each frame.
        this.y = Mathf.Lerp(this.y, (float)(-1 * this.fallingSpeed), Time.deltaTime * this.ySpeed);
        if (this.startHideChanges)
        {
            this.scaleSize = Mathf.Lerp(this.scaleSize, 0f, Time.deltaTime * this.scaleSpeed);
            base.transform.localScale = new Vector3(this.scaleSize, this.scaleSize, this.scaleSize);
            if (this.scaleSize < 0.05f)
            {
                // Destroy takes effect at the end of the frame, so the fade below still runs
                // during this frame.
                UnityEngine.Object.Destroy(base.gameObject);
            }
            this.transparentAmount = Mathf.Lerp(this.transparentAmount, 0f, Time.deltaTime * this.transparentSpeed);
            this.image.color = new Color(this.image.color.r, this.image.color.g, this.image.color.b, this.transparentAmount);
            if (this.transparentAmount < 0.05f)
            {
                UnityEngine.Object.Destroy(base.gameObject);
                return;
            }
        }
    }

    public void Set(int startX, int startY, float lifeTime, float rotation, float speedX, float speedY, float scaling, float fading, int falling)
    {
        this.x = (float)startX;
        this.y = (float)startY;
        this.life = lifeTime;
        this.rotationSpeed = rotation;
        this.xSpeed = speedX;
        this.ySpeed = speedY;
        this.scaleSpeed = scaling;
        this.transparentSpeed = fading;
        this.fallingSpeed = falling;
        base.StartCoroutine(this.Hide());
    }

    private IEnumerator Hide()
    {
        yield return new WaitForSeconds(this.life);
        this.startHideChanges = true;
        yield break;
    }
}
