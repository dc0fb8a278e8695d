/*
 * Recording watchdog for MicSignalFeederOld. About every 61 frames while the app is not paused, it
 * restarts the feeder if it is not recording; it stops recording on pause and on destroy.
 */
using UnityEngine;
using Drasaren.MicrophoneOld;

public class MicrophoneRecordingKickerOld : MonoBehaviour {	

	public Drasaren.MicrophoneOld.MicSignalFeederOld mic;

	private int framesToKickRecording = 0;
	private bool shouldBeRecording = true;		
	
	void Start () {		
		mic = LanleTor.ExerciseAudioHost.GetMicSignalFeederOld();
	}

	void Update () {
		// The counter only advances while unpaused, and it goes back to zero whenever a pause or
		// resume arrives.
		if (shouldBeRecording){
			framesToKickRecording++;
		}else{
			framesToKickRecording = 0;
		}

		if (framesToKickRecording > 60 && shouldBeRecording && mic != null) {			
			if (!mic.IsRecording()){							
				mic.StartRecording();
			}	
			framesToKickRecording = 0;
		}		
	}	
	
	void OnApplicationPause(bool pauseStatus) {
		HandleApplicationFocusAndPause(!pauseStatus);
    }

    void OnDestroy() {
        if (mic != null) {
            shouldBeRecording = false;
            mic.StopRecording();
        }
    }

	private void HandleApplicationFocusAndPause(bool hasFocusOrIsPausedFalse) {
		shouldBeRecording = hasFocusOrIsPausedFalse;
		framesToKickRecording = 0;
		if(!shouldBeRecording && mic != null ) {
			mic.StopRecording();
		}		
	}
}
