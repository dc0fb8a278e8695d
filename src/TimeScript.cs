/*
 * Runs a countdown for a game round and raises OnTimeZero when it expires. The remaining time is
 * computed each frame as startTime + maxTime - Time.time. Pausing and resuming work by adding the
 * paused span to maxTime, and time bonuses or penalties change maxTime too. Static events from
 * Games and Diagrams drive reset, pause, resume, stop and the time changes. Awake subscribes to
 * them, OnDestroy unsubscribes, and Awake leaves the timer reset and paused.
 */
using UnityEngine; using System.Collections; using System.Collections.Generic; using System.Diagnostics; using System; using System.Text; using System.Security.Cryptography; using System.IO; using System.Linq; using System.Xml; using System.Xml.Serialization; using Object = UnityEngine.Object; using UI = UnityEngine.UI; using Text = UnityEngine.UI.Text; using Image = UnityEngine.UI.Image; using RectTransform = UnityEngine.RectTransform; using System.Collections.ObjectModel;
public class TimeScript : MonoBehaviour {
    public UnityEngine.UI.Text timeLabel;
    public AudioSource audioSource;
    public AudioClip tickSound, endSound;
    public delegate void TimeScript_Callback ();
    public static event TimeScript_Callback OnTimeZero;
    public GameObject particalsCorrect, particalsWrong;
    public GameObject gradientCorrect, gradientWrong;
    /// <summary>
    /// In unlimited mode, time changes are ignored for every pack, but the countdown and label are
    /// turned off only for pack 100.
    /// </summary>
    public static bool unlimited;
    bool inPause;
    void Awake () {
        Diagrams.OnMinusTime += MinusTime;
        Diagrams.OnPlusTime += PlusTime;
        Games.OnResetTime += Reset;
        Games.OnResumeTime += Resume;
        Games.OnStopTime += Stop;
        Games.OnPauseTime += Pause;
        Reset ();
        Pause ();
    }
    void OnDestroy () {
        Diagrams.OnMinusTime -= MinusTime;
        Diagrams.OnPlusTime -= PlusTime;
        Games.OnResetTime -= Reset;
        Games.OnResumeTime -= Resume;
        Games.OnStopTime -= Stop;
        Games.OnPauseTime -= Pause;
    }
    void OnEnable () {
        audioSource.Stop ();
    }
    float startTime, currentTime, maxTime, startPauseTime;
    void Update () {
        // Skips the whole countdown, so OnTimeZero is never raised in this mode.
        if (unlimited && Games.packNumber == 100) return;
        if (!inPause) {
            // A value of -1 is the marker for expiry. The frame that drops below zero only plays
            // the end sound, and the next unpaused frame stops the timer and raises OnTimeZero.
            if (currentTime >= 0) {
                currentTime = startTime + maxTime - Time.time;
                timeLabel.text = (string.Format ("{0:0.0}", currentTime));
                // Under five seconds, a looping tick and the HeartBeat animation start once and
                // keep running while the clip plays.
                if (currentTime < 5 && currentTime > 0) {
                    if (!audioSource.isPlaying) {
                        audioSource.loop = true;
                        audioSource.clip = tickSound;
                        audioSource.Play ();
                        GetComponent<Animation> ().wrapMode = WrapMode.Loop;
                        GetComponent<Animation> ().PlayQueued ("HeartBeat", QueueMode.CompleteOthers);
                    }
                } else if (audioSource.clip != null && audioSource.clip.name == "clockloop1") {
                    audioSource.Stop ();
                    audioSource.clip = null;
                    GetComponent<Animation> ().Stop ("HeartBeat");
                    transform.localScale = Vector3.one;
                    transform.localEulerAngles = Vector3.zero;
                    timeLabel.color = Color.white;
                }
                if (currentTime < 0) {
                    currentTime = -1;
                    timeLabel.text = "0.0";
                    audioSource.PlayOneShot (endSound);
                }
            } else {
                Stop ();
                if (OnTimeZero != null)
                    OnTimeZero ();
            }
        }
    }
    /// <summary>
    /// Does not unpause the timer; a Resume or Play call is needed before counting starts.
    /// </summary>
    void Reset () {
        if (Games.packNumber == 100) {
            (timeLabel.transform.parent).gameObject.SetActive (!unlimited);
        } else
            (timeLabel.transform.parent).gameObject.SetActive (true);
        startPauseTime = -1;
        startTime = Time.time;
        // Setting currentTime to Time.time keeps it at or above zero, so the next Update
        // recomputes it instead of firing expiry.
        currentTime = startTime;
        audioSource.Stop ();
        audioSource.clip = null;
        GetComponent<Animation> ().Stop ();
        GetComponent<Animation> ().clip = null;
        timeLabel.color = Color.white;
        transform.localScale = Vector3.one;
        transform.localEulerAngles = Vector3.zero;
        gradientCorrect.SetActive (false);
        gradientWrong.SetActive (false);
        // Round length in seconds by game type; any other type keeps the previous maxTime.
        switch (Games.gameType) {
            case 1:
                maxTime = 20;
                break;
            case 2:
                maxTime = 30;
                break;
            case 3:
                maxTime = 60;
                break;
            case 4:
                maxTime = 40;
                break;
            case 5:
                maxTime = 40;
                break;
            case 6:
                maxTime = 60;
                break;
        }
    }
    void Play () {
        inPause = false;
        startTime = Time.time;
    }
    void Stop () {
        inPause = true;
    }
    void Pause () {
        inPause = true;
        startPauseTime = Time.time;
        audioSource.Stop ();
    }
    void Resume () {
        inPause = false;
        // For example, maxTime 30 with a 4-second pause becomes 34, so the remaining time is
        // unchanged when counting resumes.
        maxTime += Time.time - startPauseTime;
        startPauseTime = -1;
    }
    void MinusTime (int seconds) {
        if (unlimited) return;
        maxTime -= seconds;
        GetComponent<Animation> ().wrapMode = WrapMode.Once;
        GetComponent<Animation> ().Play ("Hurt");
        gradientWrong.SetActive (true);
        StartCoroutine (ActivateWrong ());
    }

    void PlusTime (int seconds) {
        if (unlimited) return;
        StartCoroutine (ActivateCorrect ());
        gradientCorrect.SetActive (true);
        maxTime += seconds;
    }
    /// <summary>
    /// The particles are deactivated and reactivated a frame later so that they restart even if
    /// they were already active.
    /// </summary>
    IEnumerator ActivateCorrect () {
        if (particalsCorrect.activeSelf)
            particalsCorrect.SetActive (false);
        yield return new WaitForEndOfFrame ();
        particalsCorrect.SetActive (true);
    }
    IEnumerator ActivateWrong () {
        if (particalsWrong.activeSelf)
            particalsWrong.SetActive (false);
        yield return new WaitForEndOfFrame ();
        particalsWrong.SetActive (true);
    }
}
