/*
 * Exposes static getters for audio session figures such as hardware latency, IO buffer duration,
 * output volume and input gain, each paired with a native entry point declared through DllImport.
 * Each public getter returns a fixed value: -1 for the hardware volume, latency and
 * buffer-duration getters, and 1 for session output volume and input gain.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;
using Drasaren.Microphone;

public static class NativeAudioSession {
    
    /// <summary>
    /// The "__Internal" library name binds to native functions linked statically into the player,
    /// as Unity requires on iOS.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "RerouteAudioToSpeaker_impl")]
    private static extern void RerouteAudioToSpeaker_impl();

    /// <summary>
    /// Marked obsolete with a message that points callers to iosAudioManager; calling it has no
    /// effect.
    /// </summary>
    [ObsoleteAttribute("Use iosAudioManager instead")]
    public static void DeprecatedNoOp()
    {
    }

    [DllImport("__Internal", EntryPoint = "GetCurrentHardwareVolume_impl")]    
    private static extern float GetCurrentHardwareVolume_impl();
    
    public static float GetCurrentHardwareVolume()
    {
        return -1;
    }

    [DllImport("__Internal", EntryPoint = "GetCurrentHardwareInputLatency_impl")]    
    private static extern float GetCurrentHardwareInputLatency_impl();
    
    public static float GetCurrentHardwareInputLatency()
    {
        return -1;
    }

    [DllImport("__Internal", EntryPoint = "GetCurrentHardwareOutputLatency_impl")]    
    private static extern float GetCurrentHardwareOutputLatency_impl();
    
    public static float GetCurrentHardwareOutputLatency()
    {
        return -1;
    }


    /// <summary>
    /// The AVAudioSession getters use double, matching the return type of their native entry
    /// points, while the hardware getters use float.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "GetAVAudioSessionOutputLatency_impl")]
    private static extern double GetAVAudioSessionOutputLatency_impl();

    public static double GetAVAudioSessionOutputLatency()
    {
        return -1;
    }

    [DllImport("__Internal", EntryPoint = "GetAVAudioSessionInputLatency_impl")]
    private static extern double GetAVAudioSessionInputLatency_impl();

    public static double GetAVAudioSessionInputLatency()
    {
        return -1;
    }

    [DllImport("__Internal", EntryPoint = "GetAVAudioSessionIOBufferDuration_impl")]
    private static extern double GetAVAudioSessionIOBufferDuration_impl();

    public static double GetAVAudioSessionIOBufferDuration()
    {
        return -1;
    }

    [DllImport("__Internal", EntryPoint = "GetAVAudioSessionPreferredIOBufferDuration_impl")]
    private static extern double GetAVAudioSessionPreferredIOBufferDuration_impl();

    public static double GetAVAudioSessionPreferredIOBufferDuration()
    {
        return -1;
    }
   
    [DllImport("__Internal", EntryPoint = "GetAVAudioSessionOutputVolume_impl")]    
    private static extern float GetAVAudioSessionOutputVolume_impl();
    
    /// <summary>
    /// Returns 1 where the latency getters return -1; used as a factor, 1 leaves a level unchanged.
    /// </summary>
    public static float GetAVAudioSessionOutputVolume()
    {
        return 1;
    }

    [DllImport("__Internal", EntryPoint = "GetAVAudioSessionInputGain_impl")]
    private static extern float GetAVAudioSessionInputGain_impl();

    public static float GetAVAudioSessionInputGain()
    {
        return 1;
    }
}
