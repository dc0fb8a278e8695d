using UnityEngine;

public class LoseHeartAnimation : MonoBehaviour {
    private Animation heartAnimation;       // Animation component of the Heart.
    private bool initialized;               // True if the component vars was initialized.       
    /// <summary>
    /// The state starts as Undefined, so the first PlayLoseHeart or PlayGetHeart call always plays.
    /// </summary>
    private HeartStates state;              // Store the current state of Heart.   

    /// <summary>
    /// SetUp necessary vars for script execute.
    /// </summary>
    private void Init() {
        // The component is looked up once, on first use by any public method.
        if (!this.initialized) {
            this.heartAnimation = this.gameObject.GetComponent<Animation>();
            this.initialized = true;
        }
    }

    /// <summary>
    /// Used to reset Heart to full HP.
    /// </summary>
    public void ResetHeart() {
        this.Init();
        // Frame 0 of "loseheart" is treated as the full heart.
        AnimationHelpers.ShowClipFirstFrame(this.heartAnimation, "loseheart");
        state = HeartStates.Alive;
    }

    /// <summary>
    /// Plays a animation of losing the Heart.
    /// It does nothing if the Heart is already lost.
    /// </summary>
    public void PlayLoseHeart() {
        if (state != HeartStates.Lost) {
            this.Init();
            // The state is set before playing, so repeat calls while Lost are ignored.
            state = HeartStates.Lost;
            AnimationHelpers.PlayClip(this.heartAnimation, "loseheart");
        }
    }

    /// <summary>
    /// Plays a animation of recovering the Heart.
    /// It watches out if the Heart already has full HP.
    /// </summary>
    public void PlayGetHeart() {
        if (state != HeartStates.Alive) {
            this.Init();
            AnimationHelpers.PlayClip(this.heartAnimation, "getheart");
            // Calls made while Alive do nothing.
            state = HeartStates.Alive;
        }
    }

    /// <summary>
    /// Possible states of the Heart.
    /// </summary>
    private enum HeartStates {
        Undefined,
        Alive,
        Lost
    }
}
