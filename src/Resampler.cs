/*
 * Wraps a native resampler created from a source rate, a destination rate, a maximum input length
 * and the parameter w. Process passes the caller's arrays, offsets and lengths straight to it, and
 * the finalizer destroys the native object.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Reflection;

public class Resampler {
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    [DllImport("PrivarenDSP")]
    static extern System.UIntPtr ResamplerInit(int sourceRate, int destinationRate, int maxInputLength, double w);

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    [DllImport("PrivarenDSP")]
    static extern System.UIntPtr ResamplerDestroy(System.UIntPtr resampler);

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    [DllImport("PrivarenDSP")]
    static extern int ResamplerGetMaxOutLen(System.UIntPtr resampler, int sourceLength);

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    [DllImport("PrivarenDSP")]
    static extern int ResamplerProcess(System.UIntPtr resampler, float[] inputData, int inputOffset, int inputLength, float[] outputData, int outputOffset, int outputLength);

    /// <summary>
    /// Native handle owned by this instance; the class has no explicit disposal, so it is released
    /// only when the garbage collector finalizes the object.
    /// </summary>
    System.UIntPtr _resampler;

    public Resampler(int sourceRate, int destinationRate, int maxInputLength, double w = 2.0) {
        _resampler = ResamplerInit(sourceRate, destinationRate, maxInputLength, w);
        // These properties record the construction arguments; they are not read back from the
        // native side.
        SourceRate = sourceRate;
        DestinationRate = destinationRate;
        MaxInputLength = maxInputLength;
    }

    ~Resampler() {
        ResamplerDestroy(_resampler);
    }

    public int SourceRate { private set; get; }
    public int DestinationRate { private set; get; }
    public int MaxInputLength { private set; get; }

    /// <summary>
    /// Offsets and lengths are not checked here; the native call receives them unchanged, together
    /// with the handle.
    /// </summary>
    public int Process(
    float[] inputData,
    int inputOffset,
    int inputLength,
    float[] outputData,
    int outputOffset,
    int outputLength) {
        // Returns the number of samples written to output data, which can be 0
        return ResamplerProcess(_resampler, inputData, inputOffset, inputLength, outputData, outputOffset, outputLength);
    }
}
