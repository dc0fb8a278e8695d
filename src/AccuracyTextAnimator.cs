/*
 * Counts a Text label up from 0% to the set percentage each time the object is enabled, showing
 * one value every speed seconds while an AudioSource on the same GameObject plays, then stops the
 * sound.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AccuracyTextAnimator : MonoBehaviour {
    public Text label;
    public float speed = 0.01f;
    private int targetValue;
    private int currentValue;
    private AudioSource counterSound;

    private void OnEnable() {
        StartCoroutine(PlayCountAnimation());
    }

    public void SetPercentage(int n) {
        targetValue = n;
    }

    private IEnumerator PlayCountAnimation() {
        label.text = "0%";
        currentValue = 0;

        if (counterSound == null) {
            counterSound = gameObject.GetComponent<AudioSource>();
        }

        // The bound is inclusive, so a target of 3 shows 0%, 1%, 2% and 3%.
        while (currentValue <= targetValue) {
            label.text = currentValue + "%";

            if (!counterSound.isPlaying) {
                counterSound.Play();
            }

            currentValue++;
            yield return new WaitForSeconds(speed);
        }

        counterSound.Stop();
        yield return null;
    }
}
