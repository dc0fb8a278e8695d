/*
 * Grows a 2D scale from defaultValue toward endValue in FixedUpdate by lerping the current size
 * with a fraction that rises by speedStep each tick. Once the scale is within distanceFrom of
 * endValue, it snaps to endValue and can then deactivate the object, either right away or after
 * hideAfterSeconds. Animate restarts a run from defaultValue, and Default halts it there and
 * reactivates the object.
 */
using System.Collections;
using UnityEngine;

public class ThingsResizer : MonoBehaviour {
    public bool animateOnStart = true;
    public bool animateOnEnable;
    public int defaultValue = 1;
    public int endValue = 3;
    public float speedStep = 0.05f;
    public float distanceFrom = 0.1f;
    public float distanceIn = 0.1f;
    public float hideAfterSeconds;
    public bool hideAfterAnimation;
    private bool finished;
    private float resize;
    private float step;

    private void Awake() {
        // Start only resets the scale, so this flag alone decides whether the first growth runs;
        // with animateOnStart false nothing moves until Animate is called.
        this.finished = !this.animateOnStart;
    }

    private void Start() {
        this.transform.localScale = new Vector3(this.defaultValue, this.defaultValue, 1);
        this.resize = this.defaultValue;
    }

    private void FixedUpdate() {
        if (!this.finished) {
            this.step += this.speedStep;
            // Mathf.Lerp clamps its fraction at 1 and step keeps rising, so the scale reaches
            // endValue within about 1/speedStep ticks (20 at 0.05).
            this.resize = Mathf.Lerp(this.resize, this.endValue, this.step);
            this.transform.localScale = new Vector3(this.resize, this.resize, 1);
            if (Mathf.Abs(Vector3.Distance(this.transform.localScale,
                    new Vector3(this.endValue, this.endValue, 1))) < this.distanceFrom) {
                this.finished = true;
                this.transform.localScale = new Vector3(this.endValue, this.endValue, 1);

                if (this.hideAfterAnimation) {
                    this.gameObject.SetActive(false);
                }

                if (this.hideAfterSeconds != 0) {
                    this.StartCoroutine(this.Hide());
                }
            }
        }
    }

    private void OnEnable() {
        if (this.animateOnEnable) {
            this.Animate();
        }
    }

    public void Animate() {
        this.finished = false;
        this.transform.localScale = new Vector3(this.defaultValue, this.defaultValue, 1);
        this.step = 0;
        this.resize = this.defaultValue;
    }

    public void Default() {
        this.finished = true;
        this.transform.localScale = new Vector3(this.defaultValue, this.defaultValue, 1);
        this.gameObject.SetActive(true);
        this.step = 0;
        this.resize = this.defaultValue;
    }

    private IEnumerator Hide() {
        yield return new WaitForSeconds(this.hideAfterSeconds);
        this.gameObject.SetActive(false);
    }
}
