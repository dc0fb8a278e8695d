/*
 * Fades an Image's alpha, on a 0 to 255 scale, from defaultTrans toward endTrans and optionally
 * back, with a lerp factor that grows by speedStep each physics step. way is false on the leg
 * toward endTrans and true on the return; getting within distance of a target snaps alpha to it
 * and resets step. loop repeats the cycle and oneWay skips the return. When a non-looping run
 * finishes with hideAfterSeconds set, the object is deactivated after that delay. Animate restarts
 * from defaultTrans, and Default stops there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ThingsTransChanger : MonoBehaviour {

    public bool animateOnStart = true;
    public bool animateOnEnable;
    public float hideAfterSeconds;
    public bool loop = true;
    public bool oneWay;
    public Image sprite;

    /// <summary>
    /// Alpha targets are given in 0 to 255 units and are cast to byte, so they must stay within
    /// that range.
    /// </summary>
    public float defaultTrans = 255;
    public float speedStep = 0.005f;
    public float distance = 5.0f;
    public float endTrans;

    private bool finished = false;
    private float step = 0.0f;
    private bool way = false;

    private void Awake() {
        // When animateOnStart is false, fading waits for Animate, which OnEnable calls when
        // animateOnEnable is set.
        finished = !animateOnStart;
        sprite.color = new Color32( (byte)( sprite.color.r * 255 ), (byte)( sprite.color.g * 255 ), (byte)( sprite.color.b * 255 ), (byte)defaultTrans );
    }

    void FixedUpdate() {
        if ( !finished ) {
            step += speedStep;
        }

        if ( !finished ) {
            if ( !way ) {
                // Each step lerps from the current alpha, not the starting one, so the fade eases
                // out; for example, going from 255 to 0 with speedStep 0.005, the first step only
                // reaches 253.
                sprite.color = new Color32( (byte)( sprite.color.r * 255 ), (byte)( sprite.color.g * 255 ), (byte)( sprite.color.b * 255 ), (byte)Mathf.Lerp( sprite.color.a * 255, endTrans, step ) );
                if ( Mathf.Abs( sprite.color.a * 255 - endTrans ) < distance ) {
                    way = true;
                    step = 0;
                    sprite.color = new Color32( (byte)( sprite.color.r * 255 ), (byte)( sprite.color.g * 255 ), (byte)( sprite.color.b * 255 ), (byte)endTrans );
                    if ( oneWay && !loop ) {
                        finished = true;
                        if ( hideAfterSeconds != 0.0f ) {
                            StartCoroutine( Hide() );
                        }
                    }
                }
            } else {
                if ( !oneWay ) {
                    sprite.color = new Color32( (byte)( sprite.color.r * 255 ), (byte)( sprite.color.g * 255 ), (byte)( sprite.color.b * 255 ), (byte)Mathf.Lerp( sprite.color.a * 255, defaultTrans, step ) );
                    if ( Mathf.Abs( sprite.color.a * 255 - defaultTrans ) < distance ) {
                        way = false;
                        step = 0;
                        sprite.color = new Color32( (byte)( sprite.color.r * 255 ), (byte)( sprite.color.g * 255 ), (byte)( sprite.color.b * 255 ), (byte)defaultTrans );
                        if ( !loop ) {
                            finished = true;
                            if ( hideAfterSeconds != 0.0f ) {
                                StartCoroutine( Hide() );
                            }
                        }
                    }
                } else {
                    // With both oneWay and loop set, alpha jumps straight back to defaultTrans and
                    // the next fade toward endTrans begins.
                    if ( oneWay && loop ) {
                        way = false;
                        step = 0;
                        sprite.color = new Color32( (byte)( sprite.color.r * 255 ), (byte)( sprite.color.g * 255 ), (byte)( sprite.color.b * 255 ), (byte)defaultTrans );
                    }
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
        finished = false;
        sprite.color = new Color32( (byte)( sprite.color.r * 255 ), (byte)( sprite.color.g * 255 ), (byte)( sprite.color.b * 255 ), (byte)defaultTrans );
        step = 0;
        way = false;
    }

    public void Default() {
        finished = true;
        sprite.color = new Color32( (byte)( sprite.color.r * 255 ), (byte)( sprite.color.g * 255 ), (byte)( sprite.color.b * 255 ), (byte)defaultTrans );
        step = 0;
        way = false;
    }

    IEnumerator Hide() {
        yield return new WaitForSeconds( hideAfterSeconds );
        this.gameObject.SetActive( false );
    }
}
