/*
 * Wraps the Drasaren.WelEvaluator.Tuner2 evaluator that LanleTor.ExerciseAudioHost provides,
 * exposing its tuning, pitch-history and detection queries as thin forwarding methods. Update
 * keeps asking the host for the evaluator until it gets one, and every forwarding method needs
 * that lookup to have succeeded. After start-up, a coroutine waits until the loading screens are
 * left, then reports once if the evaluator or its detector is still missing.
 */
using UnityEngine;
using System.Collections;

// Use this class to safely access the rest of the mic functionality mainly.

public class MicrophoneHandler : SingletonBehaviour<MicrophoneHandler> {
    /// <summary>
    /// Set on the first check after loading, so the microphone warning is shown at most once.
    /// </summary>
    private bool once = false;
    private Drasaren.WelEvaluator.Tuner2 tunerObject;

    private void Awake() {
        RegisterSingleton();
    }

    private void OnDestroy() {
        UnregisterSingleton();
    }

    private void Start() {
        StartCoroutine(AllowMicCoroutine());
    }

    #region public fields and functions

    private void Update() {
        // The evaluator may not exist yet when this component starts. The lookup repeats each
        // frame until it returns non-null, then stops.
        if (tunerObject == null) {
            tunerObject = LanleTor.ExerciseAudioHost.GetExerciseSong().GetEvaluatorHost();
        }
    }

    public bool isTunerObjectNull() {
        return tunerObject == null;
    }

    public bool isWelObjectNull() {
        // Reads tunerObject.Detector, so call this only after isTunerObjectNull returns false.
        return tunerObject.Detector == null;
    }

    public void SetMode(int Mode_) {
        tunerObject.SetTargetString(Mode_);
    }

    public string GetTuningNoteName(int index, bool convert) {
        // Static lookup that does not touch tunerObject, so it works before the evaluator has been
        // found.
        return Drasaren.WelEvaluator.Tuner2.GetLocalizedNoteName(index, SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, convert);
    }

    public int GetTuningNoteOctave(int index) {
        return tunerObject.GetStringOctave(index);
    }

    public int CurrentNote() {
        return tunerObject.GetLockedString();
    }

    public int GetNumberOfTuningNotes() {
        return tunerObject.GetStringCount();
    }

    public int GetPossibleWrongStringId() {
        return tunerObject.GetCandidateString();
    }

    public bool CanTunerHearANote() {
        return tunerObject.HasSignal();
    }

    public bool NotePresent() {
        return tunerObject.IsLocked();
    }

    public void ResetNotePresenceAndCounters() {
        tunerObject.ResetDetection();
    }

    public int CurrentTuningOutputId() {
        return tunerObject.PitchHistoryIndex;
    }

    public int TuningOutputsLength() {
        return tunerObject.PitchHistory.Length;
    }

    public float GetInTuneRatio() {
        return tunerObject.GetStabilityRatio();
    }

    public float TuningOutputs(int index) {
        // index must lie between 0 and TuningOutputsLength() - 1.
        return tunerObject.PitchHistory[index];
    }

    public float FrequencyDifference() {
        return tunerObject.GetCentsOffset();
    }

    public float HzToMidiNote(float fq) {
        return tunerObject.FrequencyToMidi(fq);
    }

    public float MidiNoteToHz(int x) {
        return tunerObject.MidiToFrequency(x);
    }

    public void SetTuningNotes(float[] tuningFqs, string[] namesFromStringToHighFq, int[] oct) {
        tunerObject.SetTuningWithOctaves(tuningFqs, namesFromStringToHighFq, oct);
    }

    public float GetTuningNoteReferenceFrequency(int index) {
        return tunerObject.GetStringFrequency(index);
    }

    public void SetTuningMinAndMaxNote(int low, int high) {
        tunerObject.Detector.SetDisplayRange(low, high);
    }

    public Drasaren.WelEvaluator.ExerciseEvaluator WelObject() {
        return tunerObject.Detector;
    }

    #endregion

    private IEnumerator AllowMicCoroutine() {
        yield return new WaitForSeconds(1f);
        AllowMic();
    }

    /// <summary>
    /// While the current menu is None or Loading, this schedules itself again one second later. On
    /// the first other menu it checks once, showing a warning window and logging an error if the
    /// evaluator or its detector is absent.
    /// </summary>
    private void AllowMic() {
        if (GUIStarterAndLoader.currentMenu == AppConstants.MainScreens.None || GUIStarterAndLoader.currentMenu == AppConstants.MainScreens.Loading) {
            StartCoroutine(AllowMicCoroutine());
        } else if (!once) {
            once = true;
            if (tunerObject == null || tunerObject.Detector == null) {
                WarningPopUp.ShowWarningWindow(true, "Error", "Mic can not start recording.", 0);
                Debug.LogError("Error: Mic can not start recording.");
            }
        }
    }
}
