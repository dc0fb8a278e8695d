/*
 * Reacts to ExerciseEventEvaluationsChanged by reading the changed event ids from the sending
 * ExerciseSong. For each event that is resolved, passes IsCorrect(eventId, true), and for which
 * EvaluateOnset returns true, it picks a timing label. The label is shown just above that event's
 * ball hit position. Nothing is shown when the gameplay controller reports NoFeedbackToUser.
 */
using System.Collections.Generic;
using UnityEngine;

// Checks if events were updated in the song data structure, and plays text animation for them.
// The text animation is handled by the NoteTimingTexts class.
public class NoteTimingTextsRunner : MonoBehaviour
{
	public TabBlocks tabBlocks;
    public NoteTimingTexts timingTexts;

    void Start()
    {
        MessageBus.Subscribe(MessageBus.MessageType.ExerciseEventEvaluationsChanged, HandleExerciseEventEvaluationsChanged);
    }

    void OnDestroy()
    {
        MessageBus.Unsubscribe(MessageBus.MessageType.ExerciseEventEvaluationsChanged, HandleExerciseEventEvaluationsChanged);
    }

    private void HandleExerciseEventEvaluationsChanged(Object sender, string param)
    {
        if (MainGameplayController.Instance.NoFeedbackToUser)
        {
            return;
        }
        // The sender must be an ExerciseSong; any other sender gives null here and the next call
        // throws.
        ExerciseSong data = sender as ExerciseSong;

        List<int> currentButtonPressedStateIds = data.GetEvaluationChanges();
        int currentButtonPressedStateCount = currentButtonPressedStateIds.Count;
        for (int i = 0; i < currentButtonPressedStateCount; i++)
        {
            int eventId = currentButtonPressedStateIds[i];
            bool isEvalFinished = data.IsResolved(eventId);
            // if the note have not been tested yet
            if (!isEvalFinished)
            {
                continue;
            }

            bool displayTimingAnimation = data.IsCorrect(eventId, true);

            bool isEventCorrect = false;
            bool isWithinABit = false;
            bool isFarOff = false;
            float timingOffsetSeconds = 0.0f;
            bool isEventStrumming = data.EvaluateOnset(eventId, out isEventCorrect, out isWithinABit, out isFarOff, out timingOffsetSeconds);
            if (displayTimingAnimation && isEventStrumming)
            {
                // A correct event keeps "Perfect!". Otherwise, with timing texts enabled, a
                // negative offset reads early and a positive one late, prefixed "A bit" when
                // within a bit. With timing texts disabled, it shows "Good" when far off and
                // "Great" otherwise.
                string displayText = "Perfect!";

                if (!isEventCorrect)
                {
                    if (MainGameplayController.GetInstance().IsTimingTextsEnabled())
                    {
                        bool isEarly = timingOffsetSeconds < 0.0f;
                        if (isWithinABit)
                        {
                            displayText = isEarly ? "A bit early" : "A bit late";
                        }
                        else
                        {
                            displayText = isEarly ? "Early" : "Late";
                        }
                    }
                    else
                    {
                        displayText = isFarOff ? "Good" : "Great";
                    }
                }

                if(GameSettings.TimingTextsInMilliseconds)
                {
                    // Overrides every label: an offset of -0.0234 s becomes "-23 ms".
                    displayText = Mathf.RoundToInt(timingOffsetSeconds * 1000).ToString() + " ms";
                }

                PlayTimingTextAnimation(eventId, displayText);
            }
        }
	}

    public void PlayTimingTextAnimation(int eventId, string displayText)
    {
        Vector3 position = tabBlocks.GetBallHitPositionForEvent(eventId);
        // Raised 0.5 above the hit point; NoteTimingTexts then adds its own offset along the
        // tilted up axis.
        position.y += 0.5f;
        timingTexts.PlayTimingTextAnimation(position, displayText);
    }
}
