using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Front chord diagram. The flip animation calls ChangeDiagram, which shows the stored chord.
/// </summary>
public class Diagram1st : MonoBehaviour {

    #region Callback Infrastructure
    public delegate void Diagram1st_Callback();
    public static event Diagram1st_Callback OnExplodeChord;

    public delegate void Diagram1st_Callback<T>(T parameter);
    public static event Diagram1st_Callback<AppConstants.Chords> OnPresentNewChord;
    #endregion

    public Animation rootAnimation;
    
    #region Chord animations
    AppConstants.Chords presentChord;
    #endregion

    #region Gameobject callbacks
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
    #endregion

    /// <summary>
    /// Diagram returns no chord and thus dots fly back.
    /// This animation is played especially in end level screen.
    /// </summary>
    public void Reset() {
        // An empty chord of type None leaves the diagram without dots.
        Present(new AppConstants.Chords(0, ChordTools.ChordType.None, string.Empty, 0, 0, 0, 0, 0, 0, 0, 0), 0);
    }

    #region Animations
    /// <summary>
    /// Notify animation dots, that they have to explode.
    /// </summary>
    public void ExplodeDots() {
        if(OnExplodeChord != null) OnExplodeChord();
    }

    /// <summary>
    /// Set a new chord, which should be presented.
    /// </summary>
    public void Present(AppConstants.Chords A, int B = 0) {
        // Only the chord is stored here; it is shown later, when the flip animation calls
        // ChangeDiagram.
        presentChord = A;
        rootAnimation.Play("FlipDiagram");
    }

    /// <summary>
    /// Shake does not present any new chord, chord remains the same. Shake animation is
    /// played especially in game screen.
    /// </summary>
    public void Shake() {
        rootAnimation.Play("ShakeDiagram");
    }

    /// <summary>
    /// After the haft of flip animation was played, new chord can be presented.
    /// </summary>
    public void ChangeDiagram() {
        // Raised from the flip animation, so listeners get the chord set by the last Present call.
        if (OnPresentNewChord != null) OnPresentNewChord(presentChord);
    }
    #endregion
}
