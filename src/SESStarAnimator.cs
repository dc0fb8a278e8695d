using System.Collections;
using UnityEngine;

public class SESStarAnimator : MonoBehaviour {
    public float animationDelay;        // The delay between the Star animations on the SES. 
    public GameObject starBg;           // The Star BG that sits behind of each star.

    private Animation starAnimation;    // The star Animation component.
    private AudioSource starSound;      // The star Audio Source component.

    private void OnDisable() {
        // The background is hidden while the star animates and shown again whenever the star is
        // disabled.
        starBg.SetActive(true);
    }

    private void OnEnable() {
        starBg.SetActive(false);
        StartCoroutine(PlayAnimations());
    }

    private IEnumerator PlayAnimations() {
        if (starAnimation == null) {
            starAnimation = gameObject.GetComponent<Animation>();
        }

        // Rewinding first makes the star hold its first frame during the delay instead of keeping
        // the pose from the previous run.
        AnimationHelpers.RewindToStart(starAnimation);
        // Each star has its own delay, which staggers the reveals.
        yield return new WaitForSeconds(animationDelay);
        AnimationHelpers.ResetAndPlay(starAnimation);
        PlayStarSound();
    }

    private void PlayStarSound() {
        if (starSound == null) {
            starSound = gameObject.GetComponent<AudioSource>();
        }

        starSound.Play();
    }
}
