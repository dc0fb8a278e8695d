/*
 * Wraps a stereo reader delegate and scales each read by Volume, or to silence when Mute is set.
 * It also records the position the reader reports as a TimeSpan. ReadSamples is the only entry
 * point, and Position reflects the last call.
 */
using UnityEngine;
using Drasaren.VectorToolsAPI;

public class VolumeAdjustedReader {

    public delegate int AudioReader(float[] left, float[] right, int count, out long position);
    readonly AudioReader reader;
    readonly double sampleToSeconds;

    public VolumeAdjustedReader(AudioReader reader, int sampleRate) {
        this.reader = reader;
        // Holds the sample rate, and Position divides by it, e.g. 96000 samples at 48000 Hz is 2
        // seconds.
        this.sampleToSeconds = sampleRate;
    }

    public System.TimeSpan Position { get; private set; }
    public bool Mute { get; set; }
    /// <summary>
    /// Volume starts at 0 until it is assigned, so reads come out silent before then.
    /// </summary>
    public float Volume { get; set; }

    public int ReadSamples(float[] left, float[] right, int count) {
	    long position;
	    int read = reader(left, right, count, out position);

        // Only the first read samples of each array are scaled, and the rest are left as they
        // were.
        UpdateSamples(left, read);
        UpdateSamples(right, read);

        Position = System.TimeSpan.FromSeconds(position / sampleToSeconds);
        return read;
    }

    void UpdateSamples(float[] array, int read) {
        float volume = Mute? 0.0f : this.Volume;
        SampleCopier.MultiplyScalar(array, volume, read);
    }
}
