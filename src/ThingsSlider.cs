/*
 * Slides this object along X or Y in physics steps by lerping tempPos toward endPos with a growing
 * factor. Animate sends it moveAmount units below defaultValue. Once it is near that target, it
 * jumps to defaultValue plus moveAmount (ChangeSide) or to defaultValue minus moveAmount (Change)
 * and slides in to defaultValue. FirstTime parks it far off and deactivates root until ChangeSide
 * turns root on again. When hideAfterSeconds is non-zero, the object is deactivated that many
 * seconds after the outbound leg ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ThingsSlider : MonoBehaviour {

    public Games quiz;

    public bool animateOnEnable = false;
    public float hideAfterSeconds = 0.0f;

    public bool animateOnStart = true;
    public bool directionX = true;
    public bool goToOneSideAndComeFromOtherSide = true;
    public int moveAmount = 100;
    public int defaultValue = 0;
    public float speedStep = 0.05f;
    public float distanceFrom = 1.0f;
    public float distanceIn = 1.0f;

    /// <summary>
    /// This is the current position on the moving axis. Every step writes it to localPosition,
    /// which also holds the object still after the motion ends.
    /// </summary>
    private float tempPos = 10.0f;
    private float endPos;
    /// <summary>
    /// The lerp factor grows by speedStep each step; at 0.05 it reaches 1 after 20 steps, which
    /// puts tempPos exactly on endPos.
    /// </summary>
    private float step = 0.0f;
    private bool hide = false;

    private bool firstTime = false;

    public GameObject root;

    void FixedUpdate() {
        // Each leg has its own stop tolerance: distanceFrom for the outbound target and distanceIn
        // when heading to defaultValue. For example, with defaultValue 0, moveAmount 100 and
        // distanceFrom 1, the outbound leg stops once tempPos is within 1 of -100.
        if ( ( Mathf.Abs( tempPos - endPos ) > distanceFrom && endPos != defaultValue ) || ( Mathf.Abs( tempPos - endPos ) > distanceIn && endPos == defaultValue ) ) {
            tempPos = Mathf.Lerp( tempPos, endPos, step );
            step += speedStep;

            if ( directionX ) {
                this.transform.localPosition = new Vector3( tempPos, this.transform.localPosition.y, this.transform.localPosition.z );
            } else {
                this.transform.localPosition = new Vector3( this.transform.localPosition.x, tempPos, this.transform.localPosition.z );
            }
        } else {
            if ( directionX ) {
                this.transform.localPosition = new Vector3( tempPos, this.transform.localPosition.y, this.transform.localPosition.z );
            } else {
                this.transform.localPosition = new Vector3( this.transform.localPosition.x, tempPos, this.transform.localPosition.z );
            }
            if ( hide ) {
                if ( goToOneSideAndComeFromOtherSide ) {
                    ChangeSide();
                } else {
                    Change();
                }
                if ( hideAfterSeconds != 0.0f ) {
                    StartCoroutine( Hide() );
                }
            }
        }
    }

    void OnEnable() {
        if ( animateOnEnable ) {
            Animate();
        }
    }

    public void Animate() {
        hide = true;
        // Right after FirstTime, this keeps the parked -800 and step 1, so the first lerp jumps
        // straight to the outbound target and the slide-in starts on the next step.
        if ( !firstTime ) {
            step = 0.0f;
            tempPos = defaultValue;
        } else {
            firstTime = false;
        }
        endPos = defaultValue - moveAmount;
    }

    /// <summary>
    /// hide is set to false so that the end of this inbound leg does not trigger another switch.
    /// </summary>
    public void ChangeSide() {
        if ( !root.activeSelf ) {
            root.SetActive( true );
        }
        hide = false;
        step = 0.0f;
        if ( directionX ) {
            this.transform.localPosition = new Vector3( defaultValue + moveAmount, this.transform.localPosition.y, this.transform.localPosition.z );
        } else {
            this.transform.localPosition = new Vector3( this.transform.localPosition.x, defaultValue + moveAmount, this.transform.localPosition.z );
        }
        tempPos = defaultValue + moveAmount;
        endPos = defaultValue;
    }

    void Change() {
        hide = false;
        step = 0.0f;
        if ( directionX ) {
            this.transform.localPosition = new Vector3( defaultValue - moveAmount, this.transform.localPosition.y, this.transform.localPosition.z );
        } else {
            this.transform.localPosition = new Vector3( this.transform.localPosition.x, defaultValue - moveAmount, this.transform.localPosition.z );
        }
        tempPos = defaultValue - moveAmount;
        endPos = defaultValue;
    }

    public void FirstTime() {
        firstTime = true;
        tempPos = -800;
        step = 1;
        if ( directionX ) {
            this.transform.localPosition = new Vector3( tempPos, this.transform.localPosition.y, this.transform.localPosition.z );
        } else {
            this.transform.localPosition = new Vector3( this.transform.localPosition.x, tempPos, this.transform.localPosition.z );
        }
        root.SetActive( false );
    }

    IEnumerator Hide() {
        yield return new WaitForSeconds( hideAfterSeconds );
        this.gameObject.SetActive( false );
    }
}
