/*
 * Pulses a 2D scale around a base size read from the object's x scale, cycling in FixedUpdate
 * until a set number of cycles is done. side holds the phase: 0 eases toward a first offset size,
 * 1 eases toward a second offset size, and 2 eases back to the base size. After phase 2 the run
 * either stops at the base size or starts another cycle. Animate begins a run from the base size,
 * and Default halts it there.
 */
using UnityEngine;

public class ThingsResizerManyTimes : MonoBehaviour {
    public bool animateOnStart = true;
    public bool animateOnEnable;
    public bool oneValue = true;
    public int times = 1;
    public bool firstSmaller;
    public float resizeValue = 0.25f;
    public float resizeValue2 = 0.25f;
    public float speedStep = 0.05f;
    private bool finished;
    private float resize;
    private float step;
    private int side = 2;
    private float endSize;
    private float defaultSize;
    private int hidenTimes;

    private void Awake() {
        // The base size is read here as well as in Start because OnEnable runs between the two,
        // and its Animate call needs the base size already set.
        this.defaultSize = this.transform.localScale.x;
    }

    private void Start() {
        // The run is idle only when neither flag is set; with animateOnEnable, OnEnable has
        // already called Animate before Start, so the run is left going.
        this.finished = !this.animateOnStart && !this.animateOnEnable;
        this.defaultSize = this.transform.localScale.x;

        if (this.animateOnStart) {
            this.Animate();
        }
    }

    private void FixedUpdate() {
        if (!this.finished) {
            this.step += this.speedStep;
            // The lerp fraction grows by speedStep each tick and is clamped at 1, so each phase
            // lands on endSize in about 1/speedStep ticks, and then the 0.025 check below moves to
            // the next phase.
            this.resize = Mathf.Lerp(this.resize, this.endSize, this.step);
            this.transform.localScale = new Vector3(this.resize, this.resize, 1);
            if (Mathf.Abs(Vector3.Distance(this.transform.localScale,
                    new Vector3(this.endSize, this.endSize, 1))) < 0.025f) {
                // With oneValue and firstSmaller set, a base of 1 and a resizeValue of 0.25, each
                // cycle goes from 1 to 0.75, then to 1.25, then back to 1.
                if (this.side == 0) {
                    this.hidenTimes++;
                    this.step = 0;
                    if (this.oneValue) {
                        if (this.firstSmaller) {
                            this.endSize = this.defaultSize + this.resizeValue;
                        } else {
                            this.endSize = this.defaultSize - this.resizeValue;
                        }
                    } else {
                        if (this.firstSmaller) {
                            this.endSize = this.defaultSize + this.resizeValue;
                        } else {
                            this.endSize = this.defaultSize + this.resizeValue2;
                        }
                    }

                    this.side = 1;
                } else if (this.side == 1) {
                    this.step = 0;
                    // The return phase runs at double speed. The side 2 branch halves it again
                    // before the next cycle, and Animate halves it at the start, so a completed run
                    // ends with speedStep at its set value.
                    this.speedStep *= 2;
                    if (this.firstSmaller) {
                        this.endSize = this.defaultSize;
                    } else {
                        this.endSize = this.defaultSize;
                    }

                    this.side = 2;
                } else if (this.side == 2) {
                    // hidenTimes counts arrivals at the first offset, so a times of 2 gives two
                    // full cycles; a times of 0 or less never matches, so the pulsing goes on
                    // until Default is called.
                    if (this.times == this.hidenTimes) {
                        this.finished = true;
                        this.Default();
                    } else {
                        this.step = 0;
                        this.speedStep /= 2;
                        if (this.oneValue) {
                            if (this.firstSmaller) {
                                this.endSize = this.defaultSize - this.resizeValue;
                            } else {
                                this.endSize = this.defaultSize + this.resizeValue;
                            }
                        } else {
                            if (this.firstSmaller) {
                                this.endSize = this.defaultSize + this.resizeValue2;
                            } else {
                                this.endSize = this.defaultSize + this.resizeValue;
                            }
                        }

                        this.side = 0;
                    }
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
        this.transform.localScale = new Vector3(this.defaultSize, this.defaultSize, 1);
        this.step = 0;
        // Animate leaves speedStep at half its set value for the first two phases. Mid-run (side 0
        // or 1) it is already halved, so it is doubled back before halving again; at side 2 it is
        // at its set value. A speedStep of 0.05 gives 0.025.
        if (this.side != 2) {
            this.speedStep *= 2;
        }
        this.speedStep /= 2;
        this.resize = this.defaultSize;
        this.side = 0;
        this.hidenTimes = 0;
        if (this.oneValue) {
            if (this.firstSmaller) {
                this.endSize = this.defaultSize - this.resizeValue;
            } else {
                this.endSize = this.defaultSize + this.resizeValue;
            }
        } else {
            if (this.firstSmaller) {
                this.endSize = this.defaultSize + this.resizeValue2;
            } else {
                this.endSize = this.defaultSize + this.resizeValue;
            }
        }
    }

    public void Default() {
        this.finished = true;
        this.transform.localScale = new Vector3(this.defaultSize, this.defaultSize, 1);
        this.step = 0;
        this.resize = this.defaultSize;
    }
}
