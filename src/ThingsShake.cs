/*
 * Jitters this object along X or Y around defaultPosition by move units, switching sides every
 * deltaTime seconds until timeToShake seconds have passed since Animate, then snaps back to
 * defaultPosition. Each pass of Shake starts a fresh coroutine for the next pass, which is how a
 * single-pass coroutine keeps the shake going. With destroyAfteEnd the component removes itself
 * and leaves the object at rest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ThingsShake : MonoBehaviour {
    public float move = 0.0f;
    public float timeToShake = 0.0f;
    public float deltaTime = 0.0f;
    public bool directionX = true;
    public bool destroyAfteEnd = false;
    public bool startOnEnable = false;
    /// <summary>
    /// side is kept between runs, so a new shake may begin on either side.
    /// </summary>
    private bool side = false;
    private float startTime = 0.0f;
    public float defaultPosition = 0.0f;

    void OnEnable() {
        if ( startOnEnable ) {
            Animate();
        }
    }

    public void Animate() {
        startTime = Time.time;
        StartCoroutine( Shake() );
    }

    IEnumerator Shake() {
        if ( directionX ) {
            if ( side ) {
                this.transform.localPosition = new Vector3( defaultPosition + move, this.transform.localPosition.y, this.transform.localPosition.z );
                side = !side;
            } else {
                this.transform.localPosition = new Vector3( defaultPosition - move, this.transform.localPosition.y, this.transform.localPosition.z );
                side = !side;
            }
        } else {
            if ( side ) {
                this.transform.localPosition = new Vector3( this.transform.localPosition.x, defaultPosition + move, this.transform.localPosition.z );
                side = !side;
            } else {
                this.transform.localPosition = new Vector3( this.transform.localPosition.x, defaultPosition - move, this.transform.localPosition.z );
                side = !side;
            }
        }



        // The end check runs after the move, so the last pass still moves once before the snap;
        // for example, timeToShake 0.5 with deltaTime 0.1 gives about six moves.
        if ( startTime + timeToShake <= Time.time ) {
            if ( directionX ) {
                this.transform.localPosition = new Vector3( defaultPosition, this.transform.localPosition.y, this.transform.localPosition.z );
            } else {
                this.transform.localPosition = new Vector3( this.transform.localPosition.x, defaultPosition, this.transform.localPosition.z );
            }
            if ( destroyAfteEnd ) {
                // This destroys only this component, not the GameObject.
                Destroy( this );
            }
        } else {
            yield return new WaitForSeconds( deltaTime );
            StartCoroutine( Shake() );
        }
    }
}
