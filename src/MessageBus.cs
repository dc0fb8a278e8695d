using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static global event table: handlers stay registered until they are unsubscribed and are called
/// on whatever thread broadcasts.
/// </summary>
public static class MessageBus {
    public enum MessageType {

        /// <summary>
        /// Subscribe, Unsubscribe and Broadcast all ignore this value, so a default message type
        /// never reaches handlers.
        /// </summary>
        Dummy, // Zero is reserved as the default value of the enum

        // Asset bundle loading
        AssetMetadataLoaded = 1,
        AssetLoadANY,
        AssetLoadOK,
        AssetLoadFAIL,
        AssetUnload,

        // Data archive
        SceneDataLoaded = 10,
        SongMetadataLoaded,
        SongAssetReady,
        TransitionReady,
        ABConfigChanged,
        SongMetadataLoadingFailed,

        // Exercise
        ExerciseDefinitionChanged = 20,
        ExerciseEvaluationReset, // Making it retry the track
        ExerciseEventsListChanged, // Player selected different part
        ExerciseEventEvaluationsChanged, // We have new evaluations for notes, work on rendering them
        ExercisePartChanged, // Player selected different part, as older parts become unselectable..
        ExerciseAudioTrackChanged, // Player changed audio track
        TutorialCompleted, // Player completed tutorial, continue to gameplay.

        // Game state events
        SongPartLocked = 30,
        SongScoresUpdated,
        SongStarsUpdate,
        BadgeUnlocked,

        // Player health light status updates
        PlayerHitNote = 40,
        PlayerMissedNote,
        PlayerFailingHard,
        PlayerDoingOk,
        PlayerOnFire,
        PlayerFailedSong,
        PlayerCompletedSong,

        // User interface events
        FretboardSpacingChanged = 50,
        InGameTunerActivated,
        InGameTunerDeactivated,
        ActiveGameComponentChanged,
        ScreenAspectRatioChanged,
        PracticeModeChanged,
        TutorialModeChanged,
        FocusBass = 60,
        FocusKeyboard,
        FocusDrums,
        FocusGuitar,
        PlayingBig,
        PlayingSmall,
        /// <summary>
        /// Set explicitly to 67, so the values after it are 68 to 70 rather than following on from
        /// PlayingSmall.
        /// </summary>
        PlayingRealSmall = 67,
        SongStarted,
        SongPaused,
        SongResumed,

        // Settings changes
        VolumeChanged = 80,
        MenuChanged,

        TutorialForceStatus = 82,


        // Testing
        Testing = 1337
    }

    public delegate void EventSignature(UnityEngine.Object sender, string info);

    static Dictionary<MessageType, EventSignature> _eventTable = new Dictionary<MessageType, EventSignature>();

    public static void Subscribe(MessageType messageType, EventSignature handler) {
        if (messageType == MessageType.Dummy) {
            return;
        }

        try {
            if (!_eventTable.ContainsKey(messageType)) {
                _eventTable[messageType] = handler;
            } else {
                // Handlers are added to one multicast delegate; subscribing twice means the
                // handler is called twice.
                _eventTable[messageType] += handler;
            }
        } catch (System.Exception e) {
            Debug.LogError(e.StackTrace);
        }
    }
    public static void Unsubscribe(MessageType messageType, EventSignature handler) {
        if (messageType == MessageType.Dummy) {
            return;
        }

        if (_eventTable.ContainsKey(messageType)) {
            try {
                // Removing the last handler leaves a null entry, which Broadcast skips.
                _eventTable[messageType] -= handler;
            } catch (System.Exception e) {
                Debug.LogError(e.StackTrace);
            }
        }
    }
    public static void Broadcast(MessageType messageType, UnityEngine.Object sender, string info) {
        if (messageType == MessageType.Dummy) {
            return;
        }

        EventSignature evtHandler;
        bool found = _eventTable.TryGetValue(messageType, out evtHandler);

        if (found && evtHandler != null) {
            // An exception in one handler stops the handlers after it and reaches the caller.
            evtHandler(sender, info);
        }
    }
}
