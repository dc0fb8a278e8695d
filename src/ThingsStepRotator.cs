/*
 * Rotates this object about Z in fixed jumps of 360/steps degrees, one jump every speed seconds of
 * game time, checked each physics step, and wraps to zero at a full turn.
 */
using UnityEngine;

public class ThingsStepRotator : MonoBehaviour {
    public int steps = 12;
    public float speed = 0.25f;
    public bool toLeft = true;

    private int oneStep = 0;

    private float angle = 0.0f;
    private float prevTime = 0.0f;

    // Use this for initialization
    void Start() {
        // Integer truncation sets the jump size; for example, steps 7 gives 51 degrees.
        oneStep = (int)( 360.0f / ( steps * 1.0f ) );
        prevTime = Time.time;
    }

    void FixedUpdate() {
        if ( prevTime + speed <= Time.time ) {
            prevTime = Time.time;
            if ( toLeft ) {
                angle += oneStep;
            } else {
                angle -= oneStep;
            }
        }

        if ( angle >= 360.0f || angle <= -360.0 ) {
            angle = 0.0f;
        }

        this.transform.eulerAngles = new Vector3( 0.0f, 0.0f, angle );
    }
}
