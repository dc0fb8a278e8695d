using UnityEngine;

/// <summary>
/// Second diagram that plays the chord sound. Reset and ChangeDiagram exist only for the IDiagram
/// interface.
/// </summary>
public class Diagram2nd : MonoBehaviour, Diagrams.IDiagram {

    #region Animations
    public Animation ampWave;
    #endregion

    GuitarSynthesizer synth;
    AppConstants.Chords currentChord;

    #region GameObject Callbacks
    void Awake() {
        Diagrams.OnResetChord += Reset;
        Diagrams.OnShareChord += Shake;

        Diagrams.OnPresentNewChord += Present;
    }

    void OnDestroy() {
        Diagrams.OnResetChord -= Reset;
        Diagrams.OnShareChord -= Shake;

        Diagrams.OnPresentNewChord -= Present;
    }

    void Start() {
        // Needs an object tagged Synthesizer with a GuitarSynthesizer in the scene.
        synth = GameObject.FindWithTag("Synthesizer").GetComponent<GuitarSynthesizer>();
    }
    #endregion

    public void Reset() { }
    public void ChangeDiagram() { }

    /// <summary>
    /// Do nothing, if second diagram is not visible.
    /// Else present the chord and play animation.
    /// </summary>
    public void Present(AppConstants.Chords A, int B = 0) {
        // Inactive diagrams neither store the chord nor play it, so PlayAgain then repeats the
        // last chord played.
        if(!gameObject.activeInHierarchy) return;

        currentChord = A;
        synth.PlayChord(currentChord);
        transform.GetComponent<Animation>().Play("SimpleShake");
        ampWave.Play("WaveExplode");
    }

    /// <summary>
    /// Queues the shake animation and plays the default animation.
    /// 
    /// Is calledfrom animation event.
    /// </summary>
    public void ShowWave() {
        // The queued shake runs only after the current animations end.
        GetComponent<Animation>().PlayQueued("SimpleShake", QueueMode.CompleteOthers);
        transform.GetComponent<Animation>().Play();
    }

    /// <summary>
    /// User wants to play chord again.
    /// </summary>
    public void PlayAgain() {
        synth.PlayChord(currentChord);
        transform.GetComponent<Animation>().Play("SimpleShake");
        ampWave.Play("WaveExplode");
    }

    /// <summary>
    /// Shake second diagram
    /// </summary>
    public void Shake() {
        GetComponent<Animation>().Play("ShakeDiagram");
    }
}
