/*
 * Static pass-throughs that read Unity's current DSP buffer layout and audio output sample rate
 * without changing either.
 */
using UnityEngine;

public static class AudioSettingsHelper {
    public static void GetDspBufferSize(out int bufferLength, out int numBuffers) {
        AudioSettings.GetDSPBufferSize(out bufferLength, out numBuffers);
    }
    public static int GetOutputSampleRate() {
        return AudioSettings.outputSampleRate;
    }
}
