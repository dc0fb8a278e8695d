/*
 * Starts and stops microphone recording to match the current screen, and restarts recording when
 * it stalls. Screens other than Tuner, Games, Songs and Gameplay stop the mic. On those four
 * screens, a change of screen with an idle mic starts it, and a frame counter restarts it when it
 * is not recording, has no clip, or has gone more than 60 frames recording without data. Pausing
 * the app stops recording and resets the counter.
 */
using UnityEngine;
using Drasaren.Microphone;

public class MicrophoneRecordingKicker : MonoBehaviour {
    public Drasaren.Microphone.MicSignalFeeder mic; 
	
    private int framesToKickRecording = 0;
	private bool shouldBeRecording = true;

    private AppConstants.MainScreens prevTool = AppConstants.MainScreens.None;
	private AppConstants.MainScreens currTool = AppConstants.MainScreens.None;

	void Start () {
		mic = LanleTor.ExerciseAudioHost.GetMicSignalFeeder();
	}

	void Update () {
        currTool = GUIStarterAndLoader.currentMenu;

		if(currTool != AppConstants.MainScreens.Tuner && currTool != AppConstants.MainScreens.Games && 
			currTool != AppConstants.MainScreens.Songs && currTool != AppConstants.MainScreens.Gameplay) {
            if (mic.IsRecording() || mic.HasClip()) {
				// prevTool changes here only when something was actually stopped. Coming back from
				// a non-mic screen after a stop therefore counts as a screen change.
				prevTool = GUIStarterAndLoader.currentMenu;
				mic.StopRecording();
			}

			return;
		}

        if (currTool != prevTool && !mic.IsRecording() && !mic.HasClip()) { 
            prevTool = currTool;
            if(currTool == AppConstants.MainScreens.Tuner ) {
                LanleTor.ExerciseAudioHost.GetExerciseSong().SetTunerObjectIfPresent(true);
            } else {
                LanleTor.ExerciseAudioHost.GetExerciseSong().SetTunerObjectIfPresent(false);
            }

			mic.StartRecording();
		}

        if (shouldBeRecording) {
            framesToKickRecording++;
        } else {
            framesToKickRecording = 0;
        }

        // This check runs about every 61 unpaused frames on a mic screen. After a resume, prevTool
        // already equals the current screen, so this check is what restarts recording.
        if (framesToKickRecording > 60 && shouldBeRecording && mic != null) {
            if (!mic.IsRecording() || !mic.HasClip() || mic.numFramesRecordingButNoData > 60) {
                mic.StartRecording();
			}
            framesToKickRecording = 0;
        }
	}
	
	void OnApplicationPause(bool pauseStatus) {
		HandleApplicationFocusAndPause(!pauseStatus);
    }

	private void HandleApplicationFocusAndPause(bool hasFocusOrIsPausedFalse) {
        shouldBeRecording = hasFocusOrIsPausedFalse;
        framesToKickRecording = 0;
        if (!shouldBeRecording && mic != null) {
			mic.StopRecording();
		}
    }
}
