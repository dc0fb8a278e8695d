/*
 * Builds and holds, in static fields, the objects an exercise needs. These are a
 * microphone-processing GameObject and a song GameObject carrying ExerciseSong, its
 * ExerciseAudioTrack and its BeatTracker. Initialize runs once until Teardown clears the flag and
 * picks which microphone feeder to try first from AppInstallChecker.A(). If adding those
 * components throws, it removes what was added and tries the other feeder, showing a warning popup
 * only when both fail. Other classes reach the song, tempo track and audio track through the
 * getters, which return null before Initialize.
 */
namespace LanleTor {
public static class ExerciseAudioHost {
private static Drasaren.Microphone.MicSignalFeeder micSignalFeeder;
private static Drasaren.MicrophoneOld.MicSignalFeederOld micSignalFeederOld;
private static UnityEngine.GameObject exerciseSongObject;
private static ExerciseSong exerciseSong;
private static ExerciseAudioTrack exerciseAudioTrack;
private static BeatTracker tempoTrack;
private static bool initialized;
private static UnityEngine.GameObject micSignalProcessorObject = null;
        
        public static void Initialize() {
            // Repeated calls do nothing until Teardown resets the flag.
            if (initialized) {
                return;
            }
            micSignalProcessorObject = new UnityEngine.GameObject();
            micSignalProcessorObject.name = "MicSignalProcessor";
            // A true result tries the newer feeder first, a false one the older.
            if (AppInstallChecker.A()) {
                try {
                    micSignalFeeder = micSignalProcessorObject.AddComponent<Drasaren.Microphone.MicSignalFeeder>();
                    micSignalProcessorObject.AddComponent<MicrophoneHandler>();
                    micSignalProcessorObject.AddComponent<MicrophoneRecordingKicker>();
                } catch (System.Exception newMicError) {
                    try {
                        // Components added before the throw are destroyed so the fallback does not
                        // sit beside a partial set; Object.Destroy takes effect at the end of the
                        // frame.
                        MicrophoneRecordingKicker kicker = micSignalProcessorObject.GetComponent<MicrophoneRecordingKicker>();
                        if (kicker != null) {
                            UnityEngine.Object.Destroy(kicker);
                        }
                        Drasaren.Microphone.MicSignalFeeder feeder = micSignalProcessorObject.GetComponent<Drasaren.Microphone.MicSignalFeeder>();
                        if (feeder != null) {
                            UnityEngine.Object.Destroy(feeder);
                        }
                        MicrophoneHandler handler = micSignalProcessorObject.GetComponent<MicrophoneHandler>();
                        if (handler != null) {
                            UnityEngine.Object.Destroy(handler);
                        }
                        micSignalFeeder = null;
                        micSignalFeederOld = micSignalProcessorObject.AddComponent<Drasaren.MicrophoneOld.MicSignalFeederOld>();
                        // The old feeder is initialised and starts recording only if it is not
                        // already recording.
                        micSignalFeederOld.Initialize();
                        if (!micSignalFeederOld.IsRecording()) {
                            micSignalFeederOld.StartRecording();
                        }
                        micSignalProcessorObject.AddComponent<MicrophoneHandler>();
                        micSignalProcessorObject.AddComponent<MicrophoneRecordingKickerOld>();
                        UnityEngine.Debug.LogWarning("Android : New mic fail, Old mic start, New one error " + newMicError);
                    } catch (System.Exception oldMicError) {
                        UnityEngine.Debug.LogWarning("Android : New mic fail and Old mic fail " + oldMicError);
                        // Both attempts threw: the object is left without a working feeder and the
                        // user is warned.
                        WarningPopUp.ShowWarningWindow(true, "Error - 0N", "Mic can not start recording.", 0);
                    }
                }
            } else {
                try {
                    micSignalFeederOld = micSignalProcessorObject.AddComponent<Drasaren.MicrophoneOld.MicSignalFeederOld>();
                    micSignalFeederOld.Initialize();
                    micSignalProcessorObject.AddComponent<MicrophoneHandler>();
                    micSignalProcessorObject.AddComponent<MicrophoneRecordingKickerOld>();
                } catch (System.Exception oldMicError) {
                    try {
                        // Same fallback with the order swapped: partial old-mic components are
                        // removed and the newer feeder is tried.
                        MicrophoneRecordingKickerOld kicker = micSignalProcessorObject.GetComponent<MicrophoneRecordingKickerOld>();
                        if (kicker != null) {
                            UnityEngine.Object.Destroy(kicker);
                        }
                        Drasaren.MicrophoneOld.MicSignalFeederOld feeder = micSignalProcessorObject.GetComponent<Drasaren.MicrophoneOld.MicSignalFeederOld>();
                        if (feeder != null) {
                            UnityEngine.Object.Destroy(feeder);
                        }
                        micSignalFeederOld = null;
                        micSignalFeeder = micSignalProcessorObject.AddComponent<Drasaren.Microphone.MicSignalFeeder>();
                        micSignalProcessorObject.AddComponent<MicrophoneHandler>();
                        micSignalProcessorObject.AddComponent<MicrophoneRecordingKicker>();
                        UnityEngine.Debug.LogWarning("Android : Old mic fail, New mic start, Old one error " + oldMicError);
                    } catch (System.Exception newMicError) {
                        UnityEngine.Debug.LogWarning("Android : Old mic fail and New mic fail " + newMicError);
                        WarningPopUp.ShowWarningWindow(true, "Error - 0O", "Mic can not start recording.", 0);
                    }
                }
            }
            exerciseSongObject = new UnityEngine.GameObject();
            exerciseSongObject.name = "ExerciseSongObject";
            exerciseSong = exerciseSongObject.AddComponent<ExerciseSong>();
            // The track is looked up, not added, so it is found only if adding ExerciseSong put
            // one on the object. A missing track or tempo track is just logged, and initialized is
            // still set.
            exerciseAudioTrack = exerciseSongObject.GetComponent<ExerciseAudioTrack>();
            tempoTrack = exerciseSong.GetPlaybackTracker();
            if (exerciseAudioTrack == null) {
                UnityEngine.Debug.LogError("Could not initialize ExerciseAudioTrack reference");
            }
            if (tempoTrack == null) {
                UnityEngine.Debug.LogError("Could not initialize TempoTrack reference");
            }
            initialized = true;
        }
        public static void Teardown() {
            // Destroying the two objects destroys their components. The other static references
            // are left as they are until a later Initialize replaces them.
            UnityEngine.Object.Destroy(exerciseSongObject);
            exerciseSongObject = null;
            UnityEngine.Object.Destroy(micSignalProcessorObject);
            micSignalProcessorObject = null;
            initialized = false;
        }
        public static bool IsInitialized() {
            return initialized;
        }
        public static ExerciseSong GetExerciseSong() {
            return exerciseSong;
        }
        public static BeatTracker GetTempoTrack() {
            return tempoTrack;
        }
        public static ExerciseAudioTrack GetExerciseAudioTrack() {
            return exerciseAudioTrack;
        }
        public static Drasaren.Microphone.MicSignalFeeder GetMicSignalFeeder() {
            return micSignalFeeder;
        }
        public static Drasaren.MicrophoneOld.MicSignalFeederOld GetMicSignalFeederOld() {
            return micSignalFeederOld;
        }
        public static bool IsPlaying() {
            // ReferenceEquals tests only the managed reference, not Unity's destroyed-object
            // check.
            if (object.ReferenceEquals(exerciseAudioTrack, null)) {
                return false;
            }
            return exerciseAudioTrack.GetPlaybackStatus() == ExerciseAudioTrack.PlaybackStatus.Playing;
        }
    }
}
