/*
 * Spins this object about Z, adding speed degrees each physics step when toLeft and subtracting
 * them otherwise, and resets to zero at a full turn either way.
 */
using UnityEngine;

public class ThingsRotator : MonoBehaviour {

    private float angle = 0.0f;
    public float speed = 0.25f;
    public bool toLeft = true;


    void FixedUpdate() {
        if (toLeft) {
            angle += speed;
        } else {
            angle -= speed;
        }

        if (angle >= 360.0f || angle <= -360.0) {
            angle = 0.0f;
        }

        this.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
    }
}
