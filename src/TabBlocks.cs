/*
 * Draws the tablature as 3D blocks that scroll with playback. Each event becomes either a pooled
 * chord block or a pooled note group, placed on x by mapping its target time. Every frame Update
 * reads the playback time, moves the camera and strings, shows or returns blocks for the visible
 * window, bounces the block just reached, and places a ball that hops between event hit points.
 * Nothing runs until Start has found the exercise track. When the exercise definition changes, the
 * time mapping, ball keyframes and chord labels are rebuilt in that order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PhoneGuitarTab.Tablature.GuitarPro;
using PhoneGuitarTab.Tablature;
using LanleTor;

public class TabBlocks : SingletonBehaviour<TabBlocks>
{
    /// <summary>
    /// Caps the hop height multiplier. Since the multiplier is 3 × hop seconds, any hop longer than
    /// about 1.67 s peaks at this height.
    /// </summary>
    const float ballMaxHeight = 5.0f;
    /// <summary>
    /// Splits a chord name into a first-character main label and the remainder. Example: "Am7"
    /// gives "A" and "m7".
    /// </summary>
    private class ChordLabel
    {
        public string mainLabel;
        public string secondaryLabel;

        public ChordLabel(string main, string secondary)
        {
            mainLabel = main;
            secondaryLabel = secondary;
        }

        /// <summary>
        /// Needs at least one character, because Substring(0, 1) throws on an empty string.
        /// PrepareChordBlockNames only calls it with non-empty names.
        /// </summary>
        public ChordLabel(string fullChordName)
        {
            mainLabel = fullChordName.Substring(0, 1);
            secondaryLabel = string.Empty;
            if (fullChordName.Length > 1)
            {
                secondaryLabel = fullChordName.Substring(1);
            }
        }
    }

    /// <summary>
    /// Overwritten in Awake from the screen aspect ratio, so a value set in the inspector does not
    /// survive.
    /// </summary>
    public float cameraPositionLookaheadPositionOffset;
    public TabColors tabColors;

    public PlaybackTimeTo3DPositionMapper TimeToPositionMapper;
    public GtrStringObjects gtrStringsRef;
    public BeatGridObjects beatGridRef;

    public Transform main3DCameraTransform;
    public Transform tabBlocksParent;

    ExerciseAudioTrack exerciseAudioTrack;
    ExerciseSong exerciseSong;

    public GameObjectPool chordPool;
    public GameObjectPool noteGroupPool;

    /// <summary>
    /// Holds the strings "0" to "31", built once in Awake so fret labels reuse them instead of
    /// formatting a number for every block.
    /// </summary>
    string[] fretTextCache;
    /// <summary>
    /// Maps an event id to the pooled object showing it. An id is present only while its block is
    /// on screen, and coloring, bouncing and removal all check here first.
    /// </summary>
    private Dictionary<int, GameObject> currentlyShowingEvents = new Dictionary<int, GameObject>();
    float ballRadius = 0.5f;

    /// <summary>
    /// One entry per event index: null for events with empty text, an empty label for suppressed
    /// repeats, and a real label otherwise.
    /// </summary>
    List<ChordLabel> chordBlockLabels = new List<ChordLabel>();

    /// <summary>
    /// The first and last ids shown last frame, with -1 meaning nothing has been shown yet. A
    /// change in either triggers ShowEventsOnRange.
    /// </summary>
    int previousFirstEventId = -1;
    int previousLastEventId = -1;
    /// <summary>
    /// Keeps each event from bouncing more than once.
    /// </summary>
    int lastBouncedEventId = -1;

    public Transform ballTransform;
    public Transform ballTrajectoryParticles;

    BallPositionInterpolator ballPositionInterpolator;
    ParticleSystem ballParticleSystem;

    public float trajectoryAheadSeconds;
    /// <summary>
    /// Grows by 0.02 per frame up to trajectoryAheadSeconds and drops to 0 on a seek, so the
    /// particles start at the ball and slide ahead.
    /// </summary>
    float currentTrajectoryAheadSeconds;
    /// <summary>
    /// The particle x from the previous frame, used to measure how far the trail moved.
    /// </summary>
    float previousParticlesX = 0;

    /// <summary>
    /// Set at the start of each frame by UpdateCameraPosition and read afterwards by
    /// UpdateBallPosition.
    /// </summary>
    public float BlocksPlaybackPositionTime { get; private set; }

    void Awake()
    {
        RegisterSingleton();

        OnScreenSizeChanged();

        // Half the ball's x scale. It sets the hit height for events and how far the pre-roll hits
        // sit above the blocks.
        ballRadius = 0.5f * ballTransform.localScale.x;
        ballParticleSystem = ballTrajectoryParticles.gameObject.GetComponent<ParticleSystem>();

        SetCameraPositionX(0);

        ballPositionInterpolator = new BallPositionInterpolator();
        // The two zero-position keyframes at -100 s and 10000 s bracket any normal playback time,
        // so lookups have a segment to use before an exercise is loaded.
        ballPositionInterpolator.Add(new BallPositionInterpolator.TimeAndPosition(-100.0f, Vector3.zero));
        ballPositionInterpolator.Add(new BallPositionInterpolator.TimeAndPosition(10000.0f, Vector3.zero));

        // Gives label strings for frets 0 to 31.
        sbyte maxFret = 32;
        fretTextCache = new string[maxFret];
        for (int i = 0; i < maxFret; i++)
        {
            fretTextCache[i] = i.ToString();
        }
    }

    /// <summary>
    /// Runs as a coroutine that checks once per frame until the audio host is ready. Until it
    /// finishes, exerciseAudioTrack stays null and Update returns at once.
    /// </summary>
    IEnumerator Start()
    {
        if (tabColors == null)
        {
            tabColors = FindObjectOfType<TabColors>();
        }

        // Wait for exercise system to load... not the best solution, but works for now
        while (!ExerciseAudioHost.IsInitialized())
        {
            yield return null;
        }

        exerciseAudioTrack = ExerciseAudioHost.GetExerciseAudioTrack();
        exerciseSong = ExerciseAudioHost.GetExerciseSong();

        exerciseAudioTrack.OnSongPositionInSecondsSet += HandleOnSongPositionInSecondsSet;

        MessageBus.Subscribe(MessageBus.MessageType.ExerciseDefinitionChanged, HandleExerciseDefinitionChanged);
        MessageBus.Subscribe(MessageBus.MessageType.ExerciseEventEvaluationsChanged, HandleExerciseEventEvaluationsChanged);
    }

    /// <summary>
    /// A seek makes the trail jump, so the particles are cleared and the look-ahead fades in again
    /// from zero.
    /// </summary>
    void HandleOnSongPositionInSecondsSet(float newSecond)
    {
        ResetBallTrajectory();
    }

    void OnDestroy()
    {
        UnregisterSingleton();

        // The track is null if the object is destroyed before Start finished waiting, in which
        // case there is nothing to unsubscribe from.
        if (exerciseAudioTrack != null)
        {
            exerciseAudioTrack.OnSongPositionInSecondsSet -= HandleOnSongPositionInSecondsSet;
        }

        MessageBus.Unsubscribe(MessageBus.MessageType.ExerciseDefinitionChanged, HandleExerciseDefinitionChanged);
        MessageBus.Unsubscribe(MessageBus.MessageType.ExerciseEventEvaluationsChanged, HandleExerciseEventEvaluationsChanged);
    }

    /// <summary>
    /// Old blocks are cleared first because they were placed with the old mapping. The mapping must
    /// then be rebuilt before the ball keyframes and labels, since both turn times into x positions
    /// through it.
    /// </summary>
    void HandleExerciseDefinitionChanged(object sender, string message)
    {
        ClearAllCurrentlyShownEvents();
        TimeToPositionMapper.CreateMappingFromExerciseSong(exerciseSong);
        PrepareBallPositionInterpolator();
        PrepareChordBlockNames();
        beatGridRef.ReloadSparseBlocks();
    }

    /// <summary>
    /// Gives an event a label when it is the first named event, when its name differs from the last
    /// labelled event, or when it repeats that name but lies more than 8 units further right and on
    /// a different beat. prevProperlyNamedEventId moves only when a label is given, so gaps are
    /// measured from the last label shown. Example: C labelled at x=0, a repeated C at x=5 gets an
    /// empty label, and a repeated C at x=9 on another beat gets a label.
    /// </summary>
    void PrepareChordBlockNames()
    {
        chordBlockLabels.Clear();

        int eventCount = exerciseSong.GetTotalNotes();
        int prevProperlyNamedEventId = -1;

        BeatTracker tempoTrack = ExerciseAudioHost.GetTempoTrack();

        for (int i = 0; i < eventCount; i++)
        {
            string chordName = exerciseSong.GetNoteText(i);

            bool isEmpty = string.IsNullOrEmpty(chordName);

            // Empty (rest) events get no label
            if(isEmpty)
            {
                // ShouldUseChord requires non-empty text, so these null entries belong to events
                // that never become chord blocks and are never read by SetChordNameToBlock.
                chordBlockLabels.Add(null);
                continue;
            }

            // First chord name always gets shown
            if (prevProperlyNamedEventId == -1)
            {
                chordBlockLabels.Add(new ChordLabel(chordName));
                prevProperlyNamedEventId = i;
                continue;
            }

            string prevChordName = exerciseSong.GetNoteText(prevProperlyNamedEventId);

            // Previous had different name, show our name
            if (prevChordName != chordName)
            {
                chordBlockLabels.Add(new ChordLabel(chordName));
                prevProperlyNamedEventId = i;
                continue;
            }

            float prevBlockStartTime = exerciseSong.GetTargetTime(prevProperlyNamedEventId);
            float prevBlockXPos = TimeToPositionMapper.GetPositionForPlaybackTime(prevBlockStartTime);

            float ourBlockStartTime = exerciseSong.GetTargetTime(i);
            float ourBlockXPos = TimeToPositionMapper.GetPositionForPlaybackTime(ourBlockStartTime);

            // Check that the blocks are not on the same beat
            int ourBlockQuarterIndex = tempoTrack.FindBeatIndexAt(ourBlockStartTime);
            int prevBlockQuarterIndex = tempoTrack.FindBeatIndexAt(prevBlockStartTime);
            bool blocksOnDifferentQuarterNote = ourBlockQuarterIndex != prevBlockQuarterIndex;

            float distanceFromPrev = ourBlockXPos - prevBlockXPos;

            // Note: 8.0 is a magic number that would probably be better to be a screen dependent static value... 
            bool isBigEnoughGap = distanceFromPrev > 8f;

            // Repeated name, show the name if our block is far enough from previous block
            if (isBigEnoughGap && blocksOnDifferentQuarterNote)
            {
                chordBlockLabels.Add(new ChordLabel(chordName));
                prevProperlyNamedEventId = i;
                continue;
            }
            else
            {
                // The repeat stays unlabelled, and prevProperlyNamedEventId keeps pointing at the
                // last labelled event.
                chordBlockLabels.Add(new ChordLabel(string.Empty, string.Empty));
            }
        }
    }

    /// <summary>
    /// Rebuilds the ball keyframes: a sentinel at -100 s, a hit on each beat before the first event
    /// at the height of the block tops, a hit for every event, and a sentinel at 10000 s. Add sorts
    /// the keyframes by time, so insertion order does not matter.
    /// </summary>
    void PrepareBallPositionInterpolator()
    {
        ballPositionInterpolator.Clear(); 
        
        BallPositionInterpolator.TimeAndPosition ballStartPosition = new BallPositionInterpolator.TimeAndPosition(-100f, Vector3.zero);
        ballPositionInterpolator.Add(ballStartPosition);

        int eventCount = exerciseSong.GetTotalNotes();
        float ballYPos = beatGridRef.GetBlocksTopYPosition() + ballRadius;

        // Add ball positions before the first event (just in case)
        if (eventCount > 0)
        {
            // Beats within 0.1 s of the first event are left out, so the ball does not make a tiny
            // hop right before it. Example: first event at 2.0 s with beats every 0.5 s gives
            // pre-roll hits at 0, 0.5, 1.0 and 1.5, and the loop stops at 2.0 because it is not
            // below 1.9.
            float firstEventStartTime = exerciseSong.GetTargetTime(0) - 0.1f;

            var quarterNoteTimes = ExerciseAudioHost.GetTempoTrack().GetBeatTimes();

            foreach (float qTime in quarterNoteTimes)
            {
                if (qTime < firstEventStartTime)
                {
                    float xPos = TimeToPositionMapper.GetPositionForPlaybackTime(qTime);
                    BallPositionInterpolator.TimeAndPosition hitpos = new BallPositionInterpolator.TimeAndPosition(qTime, new Vector3(xPos, ballYPos, 0));
                    ballPositionInterpolator.Add(hitpos);
                }
                else
                {
                    // Stopping at the first late beat relies on the beat times being in ascending
                    // order.
                    break;
                }
            }
        }

        // Add ball positions for events
        for (int i = 0; i < eventCount; i++)
        {
            Vector3 ballHitPos = GetBallHitPositionForEvent(i);
            float eventStartTime = exerciseSong.GetTargetTime(i);
            BallPositionInterpolator.TimeAndPosition hitpos = new BallPositionInterpolator.TimeAndPosition(eventStartTime, ballHitPos);
            ballPositionInterpolator.Add(hitpos);
        }

        BallPositionInterpolator.TimeAndPosition ballEndPosition = new BallPositionInterpolator.TimeAndPosition(10000.0f, Vector3.zero);
        ballPositionInterpolator.Add(ballEndPosition);
    }

    /// <summary>
    /// Both range values come back from GetNoteRange as out parameters, so the starting values are
    /// always replaced. A chord hit sits at the centre of its string span, and a single note sits
    /// on the string object indexed by the second range value. The ball rests at height ballRadius
    /// above the event's x.
    /// </summary>
    public Vector3 GetBallHitPositionForEvent(int eventId)
    {
        int stringNumber = 0;
        int fretNumber = 5;

        sbyte[] chord = exerciseSong.GetCurrentFrets(eventId);
        exerciseSong.GetNoteRange(chord, out stringNumber, out fretNumber);

        bool isChord = ShouldUseChord(eventId);

        float zPosition = 0;

        if (isChord)
        {
            // Only the z position is needed here, so the width is discarded.
            float notUsed = 1;
            GetBlockPositionOnStrings(stringNumber, fretNumber, out notUsed, out zPosition);
        }
        else
        {
            zPosition = gtrStringsRef.GetGuitarStringObjects()[fretNumber].transform.localPosition.z;
        }


        float eventStartTime = exerciseSong.GetTargetTime(eventId);
        float ballXPos = TimeToPositionMapper.GetPositionForPlaybackTime(eventStartTime);

        return new Vector3(ballXPos, ballRadius, zPosition);
    }

    /// <summary>
    /// For each event whose evaluation changed, a resolved event gets the success or failure color
    /// and an unresolved one goes back to its original colors. Events not on screen are ignored
    /// inside the color setters.
    /// </summary>
    void HandleExerciseEventEvaluationsChanged(object sender, string message)
    {
        if (MainGameplayController.Instance.NoFeedbackToUser == true)
        {
            return;
        }
        
        List<int> finishedEvents = exerciseSong.GetEvaluationChanges();
        for (int i = 0; i < finishedEvents.Count; i++)
        {
            int eventId = finishedEvents[i];
            // Events that are not resolved go back to their original finger or chord-root
            // colour rather than keeping the verdict colour.
            bool actuallyVerified = exerciseSong.IsResolved(eventId);
            if (actuallyVerified)
            {
                bool isCorrect = exerciseSong.IsCorrect(eventId, true);
                Color finalColor = isCorrect ? tabColors.successfullChordBlockColor : tabColors.failedChordBlockColor;
                SetEventColor(eventId, finalColor);
            }
            else
            {
                SetOriginalBlockColorsForEvent(eventId);
            }
        }
    }

    /// <summary>
    /// The order matters. The camera step sets BlocksPlaybackPositionTime for the ball, and blocks
    /// are shown before bouncing so that a block entering view this frame can already be found.
    /// </summary>
    void Update()
    {
        if (exerciseAudioTrack == null)
        {
            return;
        }

        UpdateCameraPosition();
        UpdateBlocksThatShouldBeShown();
        UpdateBlockBouncing();
        UpdateBallPosition();
    }

    void UpdateBallPosition()
    {
        ballTransform.localPosition = GetBallTrajectoryPositionAtTime(BlocksPlaybackPositionTime);

        // Particles should have some kind of smooth fade-in
        currentTrajectoryAheadSeconds += 0.02f;
        if(currentTrajectoryAheadSeconds > trajectoryAheadSeconds)
        {
            currentTrajectoryAheadSeconds = trajectoryAheadSeconds;
        }

        Vector3 particlePos = GetBallTrajectoryPositionAtTime(BlocksPlaybackPositionTime + currentTrajectoryAheadSeconds);
        ballTrajectoryParticles.localPosition = particlePos;

        float particlesMovementSinceLastUpdate = particlePos.x - previousParticlesX;
        previousParticlesX = particlePos.x;

        var psEmission = ballParticleSystem.emission;
        // Particles are emitted only while the trail moves forward less than 1 unit per frame.
        // Example: 0.3 emits; 0, a backward move, or a jump of 2 after a seek does not.
        psEmission.enabled = particlesMovementSinceLastUpdate > 0 && particlesMovementSinceLastUpdate < 1f;

        // Pause trailParticles when exercises are paused
        bool ballParticlesAreOn = ballParticleSystem.isPlaying;
        bool exerciseIsPlaying = exerciseAudioTrack.GetPlaybackStatus() == ExerciseAudioTrack.PlaybackStatus.Playing;

        if (ballParticlesAreOn && !exerciseIsPlaying)
        {
            ballParticleSystem.Pause();
        }
        else if (!ballParticlesAreOn && exerciseIsPlaying)
        {
            ballParticleSystem.Play();
        }
    }

    /// <summary>
    /// Called on seeks through the song-position event.
    /// </summary>
    public void ResetBallTrajectory()
    {
        ballParticleSystem.Clear();
        currentTrajectoryAheadSeconds = 0;
    }

    /// <summary>
    /// The search returns the hit point at or before the time and gives the one after it, so
    /// InverseLerp gives t from 0 to 1 across the hop.
    /// </summary>
    Vector3 GetBallTrajectoryPositionAtTime(float time)
    {
        int rightHitpointIndex = 0;
        int leftHitpointIndex = ballPositionInterpolator.FindSegment(time, out rightHitpointIndex);
        int pointCount = ballPositionInterpolator.Keyframes.Count;

        // A right index beyond the list means no later keyframe exists, and the ball is placed at
        // the origin.
        if(rightHitpointIndex >= pointCount || leftHitpointIndex >= pointCount)
        {
            return Vector3.zero;
        }

        List<BallPositionInterpolator.TimeAndPosition> pointList = ballPositionInterpolator.Keyframes;

        float timeBetweenLeftAndRight = BallPositionInterpolator.InverseLerp(time, 
            pointList[leftHitpointIndex].time, 
            pointList[rightHitpointIndex].time);

        Vector3 basePosition = BallPositionInterpolator.Interpolate(pointList[leftHitpointIndex].position, 
            pointList[rightHitpointIndex].position, 
            timeBetweenLeftAndRight);

        // Adjustment position for the ball trajectory
        float trajectoryHeight = GetTrajectoryHeight(timeBetweenLeftAndRight);

        // Right minus left is the positive duration of the hop.
        float trajectoryTime = pointList[rightHitpointIndex].time - pointList[leftHitpointIndex].time;

        // Example: a 0.5 s hop gives a multiplier of 1.5, so at the midpoint (height 1) the ball
        // is raised 1.5 units above the straight line.
        float heightMultiplier = GetBallHeightMultiplier(trajectoryTime);
        float ballYAdjusment = trajectoryHeight * heightMultiplier;
        basePosition.y += ballYAdjusment;

        return basePosition;
    }

    /// <summary>
    /// Computes 4t(1 − t): 0 at both hit points and 1 at t = 0.5. Example: t = 0.25 gives (4 − 1) ×
    /// 0.25 = 0.75.
    /// </summary>
    static float GetTrajectoryHeight(float timeBetweenLeftAndRight)
    {
        return (4.0f - (4.0f * timeBetweenLeftAndRight)) * timeBetweenLeftAndRight;
    }

    /// <summary>
    /// The derivative of GetTrajectoryHeight, which is zero at the peak t = 0.5 and ±4 at the ends.
    /// </summary>
    static float GetTrajectoryHeightDerivate(float timeBetweenLeftAndRight)
    {
        return 4.0f - (8.0f * timeBetweenLeftAndRight);
    }

    static float GetBallHeightMultiplier(float trajectoryTime)
    {
        // Longer hops arc higher. Example: a 2 s hop gives 6, which is capped to 5.
        float heightMult = 3.0f * trajectoryTime;

        if (heightMult > ballMaxHeight)
        {
            heightMult = ballMaxHeight;
        }

        return heightMult;
    }

    /// <summary>
    /// Rebuilds blocks only when the visible id window differs from last frame's.
    /// </summary>
    void UpdateBlocksThatShouldBeShown()
    {
        int eventCount = exerciseSong.GetTotalNotes();
        if (eventCount == 0)
        {
            return;
        }

        int firstEventIdToShow = GetFirstEventIdToShow();
        int lastEventId = GetLastEventIdToShow();

        if (firstEventIdToShow != previousFirstEventId || lastEventId != previousLastEventId)
        {
            ShowEventsOnRange(firstEventIdToShow, lastEventId, previousFirstEventId, previousLastEventId);
            previousFirstEventId = firstEventIdToShow;
            previousLastEventId = lastEventId;
        }
    }

    /// <summary>
    /// The caller must make sure the id is not already shown, because Dictionary.Add throws on a
    /// duplicate key. Colors are set after the object is registered, because the color setter
    /// returns early for events not in the dictionary.
    /// </summary>
    void ShowEvent(int eventId)
    {
        bool useChord = ShouldUseChord(eventId);

        GameObject addedThing = null;

        if (useChord)
        {
            addedThing = ShowChord(eventId);
        }
        else
        {
            addedThing = ShowNoteGroup(eventId);
        }

        SetEventXPosition(addedThing.transform, eventId);

        currentlyShowingEvents.Add(eventId, addedThing);

        SetOriginalBlockColorsForEvent(eventId);
    }

    /// <summary>
    /// A negative fret marks an unplayed string, and both loops skip those. The first loop collects
    /// string z positions for the played strings in order, so slot k is the k-th played string, not
    /// string k. The second loop uses the same order for each note's width, label and expression.
    /// The GuitarPro beat at the same index as the event, and its neighbours, provide tie, bend and
    /// effect data when the loaded file has that many beats; otherwise all three stay null.
    /// </summary>
    GameObject ShowNoteGroup(int id)
    {
        GameObject newtone = noteGroupPool.GetFromPool();

        SingleNoteGroup singleTone = newtone.GetComponent<SingleNoteGroup>();
        Transform newtoneTrans = newtone.transform;

        newtoneTrans.parent = tabBlocksParent;
        newtoneTrans.localScale = Vector3.one;

        ComponentUtility.SetLocalPositionY(0f, newtoneTrans);
        ComponentUtility.SetLocalPositionZ(0f, newtoneTrans);

        sbyte[] frets = exerciseSong.GetCurrentFrets(id);
        int notesInChord = exerciseSong.CountFretted(frets);

        int arrivalIndex = 0;
        GameObject[] guitarStrings = gtrStringsRef.GetGuitarStringObjects();
        for (int i = 0; i < frets.Length; i++)
        {
            int noteFret = frets[i];

            if (noteFret < 0)
            {
                continue;
            }
            
            noteZPositions[arrivalIndex] = guitarStrings[i].transform.localPosition.z;
            arrivalIndex++;
        }

        // The group is sized to the played-note count before z positions and per-note settings are
        // applied.
        singleTone.ReserveNotes(notesInChord);
        singleTone.SetNoteZPositions(noteZPositions);

        float widthForNotes = GetBlockWidth(id);

        BeatStore fullGpFile = MainGameplayController.Instance.LoadedGuitarProNotes;
        GuitarProBeat thisBeatGroup = null;
        GuitarProBeat prevBeatGroup = null;
        GuitarProBeat nextBeatGroup = null;

        if (fullGpFile != null && id < fullGpFile.LoadedGuitarProBeats.Count)
        {
            thisBeatGroup = fullGpFile.LoadedGuitarProBeats[id];

            if (id > 0)
            {
                prevBeatGroup = fullGpFile.LoadedGuitarProBeats[id - 1];
            }

            if (id < fullGpFile.LoadedGuitarProBeats.Count - 1)
            {
                nextBeatGroup = fullGpFile.LoadedGuitarProBeats[id + 1];
            }
        }

        arrivalIndex = 0;
        for (int i = 0; i < frets.Length; ++i)
        {
            int noteFret = frets[i];

            if (noteFret < 0)
            {
                continue;
            }

            GuitarProNote2 prevNote = BeatStore.FindNoteOnString(prevBeatGroup, i);
            GuitarProNote2 thisNote = BeatStore.FindNoteOnString(thisBeatGroup, i);
            GuitarProNote2 nextNote = BeatStore.FindNoteOnString(nextBeatGroup, i);

            bool hasPrevTiedNote = !BeatStore.IsHammerOrLegato(prevNote);
            bool hasNextTiedNote = !BeatStore.IsHammerOrLegato(thisNote);

            int bendDeltaSemitones = 0;
            if (thisNote != null && nextNote != null)
            {
                // Example: fret 5 here and fret 7 on the same string in the next beat gives 2.
                bendDeltaSemitones = nextNote.FretNumber - thisNote.FretNumber;
            }

            SingleNote3DBlock tone = singleTone.SingleNote3DBlocks[arrivalIndex];

            tone.SetNoteWidth(widthForNotes, hasPrevTiedNote, hasNextTiedNote);

            var fretLength = noteFret;
            
            // Only frets 0 to 31 have a cached label to set.
            if (fretLength < fretTextCache.Length)
            {
                tone.SetFretLabelText(fretTextCache[fretLength]);
            }

            GuitarProNote noteEffects = null;
            if (thisNote != null)
            {
                noteEffects = thisNote.Effects;
            }
            tone.expression.ShowExpression(noteEffects, bendDeltaSemitones);
            arrivalIndex ++;
        }

        return newtone;
    }

    public void SetEventColor(int eventId, Color newColor)
    {
        if (currentlyShowingEvents.ContainsKey(eventId) == false)
        {
            return; // Not showing this event
        }

        // Uses the same test as ShowEvent, so the component looked up matches the kind of object
        // that was created.
        bool useChord = ShouldUseChord(eventId);

        if (useChord)
        {
            TabChordBlock showingItem = currentlyShowingEvents[eventId].GetComponent<TabChordBlock>();
            showingItem.SetColor((Color32)newColor);
        }
        else
        {
            SingleNoteGroup showingItem = currentlyShowingEvents[eventId].GetComponent<SingleNoteGroup>();
            showingItem.SetOneColorForAllNotes((Color32)newColor);
        }
    }

    /// <summary>
    /// Shared scratch buffers of six entries, filled in played-string order to match the note order
    /// ShowNoteGroup set up.
    /// </summary>
    static Color32[] noteColors = new Color32[6];
    static float[] noteZPositions = new float[6];

    /// <summary>
    /// A chord block takes one color from its chord name. Each note of a group takes the color of
    /// the finger id from GetTargetFrets at the same string index.
    /// </summary>
    public void SetOriginalBlockColorsForEvent(int eventId)
    {
        if (currentlyShowingEvents.ContainsKey(eventId) == false)
        {
            return; // Not showing this event
        }

        bool useChord = ShouldUseChord(eventId);

        if (useChord)
        {
            string chordName = exerciseSong.GetNoteText(eventId);
            Color chordColor = tabColors.GetColorForChordName(chordName);

            TabChordBlock showingItem = currentlyShowingEvents[eventId].GetComponent<TabChordBlock>();
            showingItem.SetColor((Color32)chordColor);
        }
        else
        {
            int arrivalIndex = 0;
            sbyte[] frets = exerciseSong.GetCurrentFrets(eventId);
            sbyte[] fingers = exerciseSong.GetTargetFrets(eventId);
            for (int i = 0; i < frets.Length; ++i)
            {
                int noteFret = frets[i];

                if (noteFret < 0)
                {
                    continue;
                }

                sbyte fingerId = fingers[i];
                noteColors[arrivalIndex] = (Color32)tabColors.GetColorForFingerId(fingerId);
                arrivalIndex++;
            }

            SingleNoteGroup showingItem = currentlyShowingEvents[eventId].GetComponent<SingleNoteGroup>();
            showingItem.SetNoteColors(noteColors);
        }
    }

    /// <summary>
    /// Places the block at the centre of the strings it spans. Its x length is the event's mapped
    /// width minus 0.1, which leaves a gap between blocks that follow each other.
    /// </summary>
    GameObject ShowChord(int id)
    {
        GameObject newTone = chordPool.GetFromPool();
        Transform newtoneTrans = newTone.transform;

        newtoneTrans.parent = tabBlocksParent;
        newtoneTrans.localScale = Vector3.one;

        int stringLow = 0;
        int stringHigh = 5;

        sbyte[] frets = exerciseSong.GetCurrentFrets(id);

        exerciseSong.GetNoteRange(frets, out stringLow, out stringHigh);

        float blockWidth = 1;
        float zPosition = 0;
        GetBlockPositionOnStrings(stringLow, stringHigh, out blockWidth, out zPosition);

        ComponentUtility.SetLocalPositionY(0f, newtoneTrans);
        ComponentUtility.SetLocalPositionZ(zPosition, newtoneTrans);

        float actualWidth = GetBlockWidth(id) - 0.1f;

        TabChordBlock chordBlock = newTone.GetComponent<TabChordBlock>();
        chordBlock.SetBlockWidth(actualWidth);
        chordBlock.SetChordBlockStringSpan(blockWidth);
        SetChordNameToBlock(id, chordBlock);

        return newTone;
    }

    void SetChordNameToBlock(int eventId, TabChordBlock block)
    {
        // Skipped when the labels are shorter than the event list, for example before
        // PrepareChordBlockNames has run.
        if (chordBlockLabels.Count > eventId)
        {
            ChordLabel labels = chordBlockLabels[eventId];
            block.SetChordTextLabels(labels.mainLabel, labels.secondaryLabel);
        }
    }

    void SetEventXPosition(Transform eventTransform, int eventId)
    {
        float xPos = GetEventXPosition(eventId);
        ComponentUtility.SetLocalPositionX(xPos, eventTransform);
    }

    public float GetEventXPosition(int eventId)
    {
        return TimeToPositionMapper.GetPositionForPlaybackTime(exerciseSong.GetTargetTime(eventId));
    }

    /// <summary>
    /// The width is the distance from the first to the last string plus one string spacing, so even
    /// a single-string block has a thickness. The z position is the span's mean string index,
    /// measured from the middle string and scaled by the spacing. Example: 6 strings, spacing 1,
    /// strings 0 to 2 gives a centre of 2.5 and z = 2.5 − 1 = 1.5.
    /// </summary>
    public void GetBlockPositionOnStrings(int firstString, int lastString, out float blockWidth, out float zPosition)
    {
        float distanceBetweenStrings = gtrStringsRef.DistanceBetweenStrings;
        blockWidth = gtrStringsRef.GetDistanceBetweenStrings(firstString, lastString);
        blockWidth += distanceBetweenStrings;
        float center = (gtrStringsRef.StringCount - 1) * 0.5f;
        zPosition = ((firstString + lastString) * -0.5f + center);
        zPosition *= distanceBetweenStrings;
    }

    /// <summary>
    /// The start and end times are mapped separately and subtracted, so the width follows the
    /// time-to-x mapping rather than scaling the duration directly.
    /// </summary>
    public float GetBlockWidth(int eventId)
    {
        float eventStart = exerciseSong.GetTargetTime(eventId);
        float eventLength = exerciseSong.GetNoteDuration(eventId);
        
        float xBlockPosStart = TimeToPositionMapper.GetPositionForPlaybackTime(eventStart);
        float xBlockPosEnd = TimeToPositionMapper.GetPositionForPlaybackTime(eventStart + eventLength);

        float width = xBlockPosEnd - xBlockPosStart;

        return width;
    }

    /// <summary>
    /// A chord block needs more than one note and non-empty text; every other event becomes a note
    /// group.
    /// </summary>
    public bool ShouldUseChord(int eventId)
    {
        string chordName = exerciseSong.GetNoteText(eventId);
        int notesInChord = exerciseSong.GetNoteCount(eventId);

        return notesInChord > 1 && chordName.Length > 0;
    }

    void ClearAllCurrentlyShownEvents()
    {
        int total = currentlyShowingEvents.Count;
        if (total == 0)
        {
            return;
        }

        int[] allEventIdsShown = new int[total];
        // The ids are copied first because RemoveCurrentlyShownEvent removes entries, and a
        // dictionary cannot be changed while its keys are being enumerated.
        currentlyShowingEvents.Keys.CopyTo(allEventIdsShown, 0);

        for (int i = 0; i < total; i++)
        {
            RemoveCurrentlyShownEvent(allEventIdsShown[i]);
        }

        // Resetting the window makes the next Update show the whole current range again.
        previousFirstEventId = -1;
        previousLastEventId = -1;
    }

    void RemoveCurrentlyShownEvent(int eventId)
    {
        if (currentlyShowingEvents.ContainsKey(eventId) == false)
        {
            return;
        }

        GameObject eventGameObject = currentlyShowingEvents[eventId];
        currentlyShowingEvents.Remove(eventId);

        // The kind of pool is identified by the SingleNoteGroup component. A note group is emptied
        // before it goes back to its pool.
        SingleNoteGroup singleGroup = eventGameObject.GetComponent<SingleNoteGroup>();
        bool isNoteGroup = singleGroup != null;
        if(isNoteGroup)
        {
            singleGroup.ReserveNotes(0);
        }

        GameObjectPool wantedPool = isNoteGroup ? noteGroupPool : chordPool;
        wantedPool.ReturnToPool(eventGameObject);
        eventGameObject.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Only ids leaving the window are removed and only ids entering it are added; ids in the
    /// overlap keep their objects. Example: old 3–10 and new 5–12 removes 3 and 4 and shows 11 and
    /// 12. On the first call the old bounds are -1, so the first loop only meets ids that are not
    /// shown, and the second loop does not run.
    /// </summary>
    void ShowEventsOnRange(int minEventIdToShow, int maxEventIdToShow, int minPrevEventIdToShow, int maxPrevEventIdToShow)
    {
        // Remove gameobjects before the first event
        for (int i = minPrevEventIdToShow; i < minEventIdToShow; i++)
        {
            RemoveCurrentlyShownEvent(i);
        }

        // Remove gameobjects after the last event
        for (int i = maxPrevEventIdToShow; i > maxEventIdToShow; i--)
        {
            RemoveCurrentlyShownEvent(i);
        }

        // Show new objects
        for (int i = minEventIdToShow; i <= maxEventIdToShow; i++)
        {
            if (currentlyShowingEvents.ContainsKey(i))
            {
                continue; // Already showing this one
            }

            ShowEvent(i);
        }
    }

    /// <summary>
    /// Walks back from the last started event until an event ends more than 18 units left of the
    /// camera. That first off-screen event is still included, and the walk stops at 0. With no
    /// started event, the window starts at 0.
    /// </summary>
    int GetFirstEventIdToShow()
    {
        int eventId = exerciseSong.GetLastStartedIndex();
        if (eventId == -1)
        {
            return 0;
        }

        float minCameraPos = main3DCameraTransform.localPosition.x - 18.0f;

        // Decrement event until block is not visible (to extend behind camera)
        for (; eventId > 0; eventId--)
        {
            float eventEndX = TimeToPositionMapper.GetPositionForPlaybackTime(exerciseSong.GetNoteEndTime(eventId));
            if (eventEndX < minCameraPos)
            {
                break;
            }
        }

        return eventId;
    }

    /// <summary>
    /// Walks forward from the current event until one starts more than 18 units right of the
    /// camera, includes that one, and clamps to the last id. With no current event, the window runs
    /// to the last event.
    /// </summary>
    int GetLastEventIdToShow()
    {
        int eventId = exerciseSong.GetCurrentNoteIndex();
        int totalEvents = exerciseSong.GetTotalNotes();
        if (eventId == -1)
        {
            return totalEvents - 1;
        }

        float maxCameraPos = main3DCameraTransform.localPosition.x + 18.0f;

        // Increment event until block is not visible (to extend in front of camera)
        for (; eventId < totalEvents; eventId++)
        {
            float eventStartX = TimeToPositionMapper.GetPositionForPlaybackTime(exerciseSong.GetTargetTime(eventId));
            if (eventStartX > maxCameraPos)
            {
                break;
            }
        }

        if (eventId >= totalEvents)
        {
            return totalEvents - 1;
        }

        return eventId;
    }

    void UpdateBlockBouncing()
    {
        if (exerciseAudioTrack.GetPlaybackStatus() != ExerciseAudioTrack.PlaybackStatus.Playing)
        {
            return;
        }

        int nextEventId = exerciseSong.GetLastStartedIndex();
        if (nextEventId == lastBouncedEventId)
        {
            return; // No new block to bounce
        }

        GameObject bounceBlockGameObject;

        if (currentlyShowingEvents.TryGetValue(nextEventId, out bounceBlockGameObject))
        {
            // lastBouncedEventId is updated only when the block is found, so an event whose block
            // is not shown yet is retried on later frames.
            lastBouncedEventId = nextEventId;

            // Found gameobject with the event id, begin bounce animation
            TabBlockBouncer blockBouncer = bounceBlockGameObject.GetComponent<TabBlockBouncer>();
            blockBouncer.DoVerticalBounce(-0.2f);
        }
    }

    void UpdateCameraPosition()
    {
        BlocksPlaybackPositionTime = exerciseAudioTrack.GetEstimatedPositionSeconds();

        float cameraPositionX = TimeToPositionMapper.GetPositionForPlaybackTime(BlocksPlaybackPositionTime);
        // The camera leads playback by the aspect-based offset, while the strings stay at the
        // playback x.
        SetCameraPositionX(cameraPositionX + cameraPositionLookaheadPositionOffset);

        // Move also the strings with the camera
        ComponentUtility.SetLocalPositionX(cameraPositionX, gtrStringsRef.transform);
    }

    void SetCameraPositionX(float posX)
    {
        ComponentUtility.SetLocalPositionX(posX, main3DCameraTransform);
    }

    void OnScreenSizeChanged()
    {
        float aspectRatio = (float)Screen.width / (float)Screen.height;
        // Example: a 16:9 screen gives 1.78 × 2 ≈ 3.56 units of look-ahead.
        cameraPositionLookaheadPositionOffset = aspectRatio * 2.0f;
    }
}
