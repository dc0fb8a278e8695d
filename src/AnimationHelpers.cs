using UnityEngine;

/// <summary>
/// This class is intended to make animation playback more responsive.
/// </summary>
public static class AnimationHelpers {
    /// <summary>
    /// Completely plays from the desired animation.
    /// </summary>
    /// <param name="anim">
    /// Animation component on the gameobject.
    /// </param> 
    /// <param name="mode">
    /// The wrap mode applied to every clip.
    /// </param>
    public static void RestartWithWrapMode(Animation anim, WrapMode mode) {
        // Only states sitting exactly at their end are rewound. Others carry on from where they
        // are.
        foreach (AnimationState state in anim) {
            if (state.normalizedTime == 1f) {
                state.normalizedTime = 0f;
            }

            state.wrapMode = mode;
            // Setting speed to 1 undoes a pause from PauseAll or a reversed run from
            // PlayClipReversed.
            state.speed = 1f;
        }

        anim.Play();
    }

    /// <summary>
    /// Completely plays from the desired animation.
    /// It starts from the current frame.
    /// </summary>
    /// <param name="anim">
    /// Animation component on the gameobject.
    /// </param>    
    public static void Restart(Animation anim) {
        foreach (AnimationState state in anim) {
            if (state.normalizedTime == 1f) {
                state.normalizedTime = 0f;
            }

            state.speed = 1f;
        }

        anim.Play();
    }

    /// <summary>
    /// Completely plays from the first frame from the desired animation.
    /// </summary>
    /// <param name="anim">
    /// Animation component on the gameobject.
    /// </param>
    public static void ResetAndPlay(Animation anim) {
        foreach (AnimationState state in anim) {
            // Unlike Restart, every state is rewound, whether or not it had finished.
            state.time = 0f;
            state.speed = 1f;
        }

        anim.Play();
    }

    /// <summary>
    /// Plays the desired clip, rewinding clips that have finished.
    /// </summary>
    /// <param name="anim">
    /// Animation component on the gameobject.
    /// </param>
    /// <param name="name">
    /// Name of the animation clip.
    /// </param>
    public static void PlayClip(Animation anim, string name) {
        foreach (AnimationState state in anim) {
            if (state.normalizedTime == 1f) {
                state.time = 0f;
            }

            state.speed = 1f;
        }

        anim.Play(name);
    }

    /// <summary>
    /// Plays from end to beginning from the desired clip.
    /// </summary>
    /// <param name="anim">
    /// Animation component on the gameobject.
    /// </param>
    /// <param name="name">
    /// Name of the animation clip.
    /// </param>
    public static void PlayClipReversed(Animation anim, string name) {
        // The clip must exist, since anim[name] is not checked here. Starting at length with speed
        // -1 runs the clip from its last frame back to 0.
        anim[name].speed = -1f;
        anim[name].time = anim[name].length;
        anim.Play(name);
    }

    /// <summary>
    /// It stops all the clips from an animation component.
    /// </summary>
    /// <param name="anim">
    /// Animation component on the gameobject.
    /// </param>
    public static void PauseAll(Animation anim) {
        foreach (AnimationState state in anim) {
            // States keep playing at speed 0, so Restart or PlayClip resume them from the same
            // point by setting speed back to 1.
            state.speed = 0f;
        }
    }

    /// <summary>
    /// It stops all clips from an animation component at their first frame.
    /// </summary>
    /// <param name="anim">
    /// Animation component on the gameobject.
    /// </param>
    public static void RewindToStart(Animation anim) {
        // State times are set after Play so that Stop is the last call. Enabling each state lets
        // Sample apply its first-frame pose before Stop.
        anim.Play();
        foreach (AnimationState state in anim) {
            state.enabled = true;
            state.normalizedTime = 0f;
        }

        anim.Sample();
        anim.Stop();
    }

    /// <summary>
    /// Holds a clip at its first frame.
    /// </summary>
    /// <param name="anim">
    /// Animation component on the gameobject.
    /// </param>    
    /// <param name="name">
    /// Animation clip name.
    /// </param>
    public static void ShowClipFirstFrame(Animation anim, string name) {
        if (anim[name] != null) {
            anim[name].time = 0f;
            // Speed 0 keeps the clip playing but frozen at frame 0.
            anim[name].speed = 0f;
            anim.Play(name);
        } else
            Debug.LogWarning("Wrong animation clip name. Clip not found: '" + name + "'");
    }

    /// <summary>
    /// Stops all clips on the last frame.
    /// </summary>
    /// <param name="anim">
    /// Animation component on the gameobject.
    /// </param>    
    public static void ShowLastFrame(Animation anim) {
        foreach (AnimationState state in anim) {
            state.enabled = true;
            // States are enabled so that Sample writes the end pose. Stop then leaves the object
            // held there.
            state.normalizedTime = 1f;
        }

        anim.Sample();
        anim.Play();
        anim.Stop();
    }

    /// <summary>
    /// Stops all clips on a certain point.
    /// </summary>
    /// <param name="anim">
    /// Animation component on the gameobject.
    /// </param>    
    /// <param name="percent">
    /// Normalized time of the point.
    /// </param>
    public static void SampleAtNormalizedTime(Animation anim, float percent) {
        foreach (AnimationState state in anim) {
            // percent is a fraction of each clip's own length. For example, 0.5 poses every clip
            // at its midpoint.
            state.normalizedTime = percent;
        }

        anim.Sample();
        anim.Play();
        anim.Stop();
    }
}
