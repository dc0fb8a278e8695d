/*
 * Captures a fixed-length mono recording from a MicSignalFeeder and plays it back through an
 * AudioSource on the same GameObject. StartCapture registers OnAudioSignal as a feeder sink, and
 * OnAudioSignal copies each delivered chunk into a preallocated buffer. When the buffer fills,
 * StopCapture unregisters the sink and copies the buffer into an AudioClip assigned to the
 * AudioSource. MicSignalFeederReference must be set before StartCapture or StopCapture is called,
 * and playback calls do nothing until Start has found or added the AudioSource.
 */
using UnityEngine;

namespace Drasaren.Microphone {
public class MicSignalRecorder : MonoBehaviour {
    public MicSignalFeeder MicSignalFeederReference
    {
        get {
            return MicSignalFeederRef;
        }
        set {
            MicSignalFeederRef = value;;
        }
    }

    void Start () {
        audioSrc = gameObject.GetComponent<AudioSource>();
        if (audioSrc == null) {
            audioSrc = gameObject.AddComponent<AudioSource>();
        }
        audioSrc.playOnAwake = false;
    }

    public void ClearRecording() {
        recordedData = null;
        if (audioSrc != null) {
            audioSrc.clip = null;
        }
        recordedAudioClip = null;
    }

    /// <summary>
    /// Zeroing means any part of the buffer not reached before StopCapture plays back as silence.
    /// </summary>
    private void ClearBuffer() {
        if (recordedData != null) {
            for (int i = 0 ; i < recordedData.Length ; i++) {
                recordedData[i] = 0f;
            }
        }
        writePos = 0;
    }

    /// <summary>
    /// Copies every element of signal, whatever numSamples and numChannels say. At 44100 Hz the
    /// buffer holds 176400 samples, so with 882-sample chunks it fills after 200 calls; writePos
    /// then wraps to 0 and StopCapture runs.
    /// </summary>
    public void OnAudioSignal(float[] signal, int numSamples, int numChannels, double timeStamp) {
        if (!IsRecording) {
            return;
        }
        if (signal == null || recordedData == null) {
            return;
        }
        int buffSize = recordedData.Length;
        for (int i = 0 ; i < signal.Length ; i++) {
            recordedData[writePos] = signal[i];
            writePos++;
            if (writePos == buffSize) {
                writePos = 0;
                if (!recordingStopRequested) {
                    StopCapture();
                }
            }
        }
        return;
    }


    public void StartCapture() {
        int samplingRate = MicSignalFeederRef.GetSamplingRate();
        // Reallocates only when there is no buffer yet or the feeder's rate has changed, e.g.
        // 44100 × 4 = 176400 floats.
        if (recordedData == null || samplingRate != recordedSamplingRate) {
            recordedSamplingRate = samplingRate;
            recordedData = new float[recordedSamplingRate * RECORDING_BUF_LENGTH_SEC];
        }
        MicSignalFeederRef.AddSink(OnAudioSignal);
        ClearBuffer();
        IsRecording = true;
    }

    /// <summary>
    /// RemoveSink only queues the removal until the feeder's next Update, so IsRecording is cleared
    /// first to make OnAudioSignal ignore any chunks delivered in the meantime.
    /// </summary>
    public void StopCapture() {
        IsRecording = false;
        MicSignalFeederRef.RemoveSink(OnAudioSignal);
        if (audioSrc != null && recordedData != null) {
            // An existing clip is reused unless it is missing, shorter than the buffer or at
            // another frequency; the new clip has one channel.
            if (recordedAudioClip == null || (recordedAudioClip.samples < recordedData.Length) || (recordedAudioClip.frequency != recordedSamplingRate)) {
                recordedAudioClip = AudioClip.Create("MicSignalFeederRecording", recordedData.Length, 1, recordedSamplingRate, false);
            }
            recordedAudioClip.SetData(recordedData, 0);
            audioSrc.clip = recordedAudioClip;
        }
    }

    public bool IsCapturing() {
        return IsRecording;
    }

    public void StopPlayback() {
        if (audioSrc != null) {
            audioSrc.Stop();
        }
    }

    public void PlayRecording() {
        if (audioSrc != null) {
            audioSrc.Play();
        }
    }

    public bool HasRecording() {
        return ((audioSrc != null) && (recordedAudioClip != null));
    }


    public bool IsPlaying() {
        if (audioSrc == null) {
            return false;
        }
        return audioSrc.isPlaying;
    }

		
    private float[] recordedData = null;
    private AudioClip recordedAudioClip = null;
    private int recordedSamplingRate = -1;
    private const int RECORDING_BUF_LENGTH_SEC = 4;
    private int writePos = 0;

    private bool IsRecording = false;
    private bool recordingStopRequested = false;

    private MicSignalFeeder MicSignalFeederRef = null;
    private AudioSource audioSrc = null;
}

}
