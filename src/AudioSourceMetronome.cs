/*
 * Plays a metronome click ahead of each beat by reading a shared beat timer every frame. Update
 * keeps the timer's tempo and loop length in step with the inspector fields. It then works out
 * which beat comes next and how many seconds away it is. Once that beat is within the notification
 * window, it schedules the click on the DSP clock through a pool of audio sources and raises
 * OnNextBeatWillPlay. The field playedBeatId makes sure each beat is scheduled only once.
 * SetTimeSignature must have run before beat ids are computed, because it sets the two multipliers
 * they depend on.
 */
using UnityEngine;

public class AudioSourceMetronome : MonoBehaviour
{
    /// <summary>
    /// Receives the id of the beat about to sound, and how many seconds remain until it plays.
    /// </summary>
    public delegate void NextBeatNotifierCallback(int beatId, double secondsToEvent);
    public event NextBeatNotifierCallback OnNextBeatWillPlay;
    
    // tempo in BPM (beats per minute)
    public float tempoBPM = 120f;

    // How many seconds ahead of a beat it gets scheduled and announced.
    public double nextBeatNotificationTime = 0.05;

    public AudioClip clickAudio;
    public AudioClip firstBeatClick;

    public AudioBeatTimer beatTimer;

    /// <summary>
    /// These start at -1 so that the first Update always sees a change and applies the inspector
    /// time signature.
    /// </summary>
    private int previousTimeSignatureNumerator = -1;
    private int previousTimeSignatureDenominator = -1;
    [Range(1, 32)]
    public int timeSignatureNumerator = 4;
    public int timeSignatureDenominator = 4;

    private AudioSourcePool audioSourcePool;

    void Start()
    {
        audioSourcePool = this.gameObject.AddComponent<AudioSourcePool>();
        audioSourcePool.SetMaxPolyphony(4);
    }

    /// <summary>
    /// Holds the id of the last scheduled beat, or -1 when none has been scheduled yet.
    /// </summary>
    int playedBeatId = -1;
    void Update()
    {
        if (beatTimer.GetTempoBPM() != tempoBPM)
            beatTimer.SetTempoBPM (tempoBPM);

        // This must run before the beat id is computed, because beatsToBeatIdMultiplier and
        // denominatorInBeats stay 0 until SetTimeSignature has succeeded.
        if (previousTimeSignatureNumerator != timeSignatureNumerator
            || previousTimeSignatureDenominator != timeSignatureDenominator)
            SetTimeSignature (timeSignatureNumerator, timeSignatureDenominator);
        
        // Converts the timer's beat position into note-value units and adds 1 to get the next
        // beat. In 6/8 the multiplier is 2, so beat 1.3 gives 2.6, truncated to 2, plus 1, which
        // is id 3.
        int beatId = (int)((beatTimer.GetCurrentBeat() * beatsToBeatIdMultiplier)) + 1;
        // With a numerator of 1 the loop holds two note values. Ids 0 and 1 both occur, and every
        // click counts as a downbeat.
        bool shouldPlayFirstBeatClick = previousTimeSignatureNumerator == 1;
        
        if (shouldPlayFirstBeatClick)
        {
            if (beatId >= 2)
                beatId = 0;
        }
        else if (beatId >= previousTimeSignatureNumerator)
            beatId = 0;

        // Converts the id back to a position in beats. In 6/8, id 3 is at 3 × 0.5 = 1.5 beats.
        double beatTimePosition = beatId * denominatorInBeats;
        double secondsUntilNextBeat = beatTimer.BeatsToSeconds(beatTimer.GetBeatsUntilPosition(beatTimePosition));
        // Scheduling happens only once the beat is within nextBeatNotificationTime. The id check
        // stops the same beat from being scheduled again on later frames.
        if (beatId != playedBeatId && secondsUntilNextBeat <= nextBeatNotificationTime)
        {
            double absoluteTimeStart = beatTimer.GetLatestDSPTime() + secondsUntilNextBeat;
            AudioClip audio = (beatId == 0 || shouldPlayFirstBeatClick) ? firstBeatClick : clickAudio;
            // The clip is stopped after exactly its own length, measured on the DSP clock.
            this.audioSourcePool.ScheduleAudioClipPlaybackDSP(audio, absoluteTimeStart, absoluteTimeStart + audio.length); 

            if (OnNextBeatWillPlay != null)
            {
                OnNextBeatWillPlay(shouldPlayFirstBeatClick ? 0 : beatId, secondsUntilNextBeat);
            }

            playedBeatId = beatId;
        } 
    }

    /// <summary>
    /// Clearing the id lets the current next beat be scheduled again, for example after the timer
    /// has been moved.
    /// </summary>
    public void ResetBeats()
    {
        playedBeatId = -1;
    }

    double beatsToBeatIdMultiplier;
    double denominatorInBeats;

    /// <summary>
    /// Rejects a numerator below 1, and any denominator other than 2, 4, 8, 16 or 32. In both cases
    /// it returns and leaves every field and the timer unchanged.
    /// </summary>
    public void SetTimeSignature(int A, int B)
    {
        if (A < 1)
            return;

        // The -1 value here marks an unsupported denominator.
        double denominatorInBeats = -1;
        switch (B)
        {
            case 2:  denominatorInBeats = 2.0;   break;
            case 4:  denominatorInBeats = 1.0;   break;
            case 8:  denominatorInBeats = 0.5;   break;
            case 16: denominatorInBeats = 0.25;  break;
            case 32: denominatorInBeats = 0.125; break;
        }

        if (denominatorInBeats < 0)
            return;
            
        this.denominatorInBeats = denominatorInBeats;
        timeSignatureNumerator =   A;
        timeSignatureDenominator = B;

        // Loop length is the numerator times the note value in beats, doubled when the numerator
        // is 1. So 3/8 gives 1.5 beats and 1/4 gives 2 beats.
        double denominator = A;
        if (A == 1)
            denominator *= 2.0;
        
        denominator *= denominatorInBeats;
        beatTimer.LoopLengthInBeats = denominator;
        
        previousTimeSignatureNumerator =   timeSignatureNumerator;
        previousTimeSignatureDenominator = timeSignatureDenominator;
        // This is the reciprocal of the note value in beats. For eighth notes it is 1 / 0.5 = 2
        // ids per beat.
        beatsToBeatIdMultiplier = 1.0 / denominatorInBeats;
    }

}
