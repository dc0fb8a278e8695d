using System;
using Drasaren;
using Drasaren.VectorToolsAPI;
using Drasaren.FFT;

public class PhaseVocoder {
    readonly int _frameSize;
    readonly int _hopSize;
    readonly int _binCount;

    readonly float[] _window;
    readonly float[] _rotationCache;
    readonly FftPlan _fft;

    OverlapReadBuffer _output;
    readonly float[] _spectrum;
    readonly float[] _previousSpectrum;
    readonly float[] _outputSpectrum;
    readonly float[] _phases;

    const float _pi = (float)Math.PI;
    const float _2pi = 2.0f * (float)Math.PI;

    public PhaseVocoder(int frameSize, int hopSize, int capacity) {
        this._frameSize = frameSize;
        this._hopSize = hopSize;
        // The spectrum stores interleaved pairs per bin, so frameSize floats hold frameSize/2
        // bins.
        this._binCount = frameSize / 2;

        _window = new float[frameSize];
        _rotationCache = new float[_binCount];
        _fft = FftPlan.Create(frameSize);

        _output = new OverlapReadBuffer(capacity, _window, hopSize);
        _spectrum = new float[frameSize];
        _previousSpectrum = new float[frameSize];
        _outputSpectrum = new float[frameSize];
        _phases = new float[_binCount];

        // This is a square-root Hann window applied both before analysis and after synthesis, so
        // their product is a Hann window. The sqrt(2*hop/frame) factor scales the overlap-added
        // sum to unity gain. For example, frame 1024 with hop 256 gives a factor of about 0.707.
        var sqrt2hopoverframe = Math.Sqrt(2.0 * hopSize / frameSize);
        for (int k = 0; k < frameSize; k++) {
            // Multiplied by sqrt(hop/frame) in order to get right amplitudes
            _window[k] = (float)(sqrt2hopoverframe * Math.Sqrt(0.5 - 0.5 * Math.Cos(2.0 * Math.PI * k / (frameSize - 1))));
        }

        // Initialize rotation cache.
        for (int k = 0; k < _binCount; ++k)
            _rotationCache[k] = (float)(2.0 * Math.PI * hopSize * k / frameSize);
    }

    public int FrameSize => _frameSize;
    public int HopSize => _hopSize;

    public IReadableBuffer Output => _output;

    public void Process(ArraySlice input, int hopIndex) => ProcessRange(input, hopIndex, 0, _binCount);

    // Processes a window of the input array, and writes output to internal buffer.
    public void ProcessRange(ArraySlice input, int hopIndex, int startBin, int endBin) {
        int length = endBin - startBin;
        // A negative hopIndex skips loading, so the stored spectrum is resynthesised again.
        if (hopIndex >= 0) {
            // Copy the input array to the internal storage.
            LoadInput(input, startBin, length);
        }

        // Unwrap phases of the internal storage into the output array.
        UnwrapPhases(_outputSpectrum, hopIndex, startBin, endBin);

        SampleCopier.ToCartesian(_outputSpectrum, startBin, length);

        // Just for safety, shouldn't really be necessary.
        _spectrum[0] = _spectrum[1] = 0f;

        // Do the FFT.
        _fft.Inverse(_outputSpectrum);

        // Move the centre of the frame back to the middle.
        SwapHalves(_outputSpectrum);

        // Copy the result to the output buffer.
        _output.ProcessInput(_outputSpectrum);
    }

    public void Reset() {
        _output.Clear();

        Array.Clear(_previousSpectrum, 0, _previousSpectrum.Length);
        Array.Clear(_spectrum, 0, _spectrum.Length);
        Array.Clear(_phases, 0, _phases.Length);
    }

    /// <summary>
    /// Windows the given frame and stores its spectrum, keeping the previous values of the given bins.
    /// </summary>
    void LoadInput(ArraySlice input, int startBin, int binCount) {
        // Keep the old values -- they are needed for phase differences.
        Array.Copy(_spectrum, 2 * startBin, _previousSpectrum, 2 * startBin, 2 * binCount);

        // Copy new values to the buffer
        Array.Copy(input.Data, input.Offset, _spectrum, 0, _frameSize);

        // Apply windowing to the data.
        SampleCopier.ElementWiseMultiply(_spectrum, _window, _spectrum, _frameSize);

        // Move phases around before FFT so the centre is at the origin.
        SwapHalves(_spectrum);

        // Do the FFT.
        _fft.Forward(_spectrum);

        // Clears the first interleaved pair, bin 0, so it adds no DC energy.
        _spectrum[0] = _spectrum[1] = 0f;

        SampleCopier.ToPolar(_spectrum, startBin, binCount);
    }

    // Swaps the left and right halves of the given array.
    void SwapHalves(float[] data) {
        // moving the right half to the left half and the left half to the right
        for (int k = data.Length / 2, i = 0; i < k; i++) {
            float aux = data[i];
            data[i] = data[i + k];
            data[i + k] = aux;
        }
    }

    /// <summary>
    /// Calculates the rotation that has been added to the consequential buffer and removes that from the phases.
    /// </summary>
    /// <param name="startBin">start index</param>
    /// <param name="endBin">end index (exclusive)</param>
    void UnwrapPhases(float[] output, int hopIndex, int startBin, int endBin) {
        // When hopIndex is above 0, the expected rotation is scaled by hopIndex+1 hops, and the
        // measured difference is divided back down to one hop.
        float hopMultiplier = hopIndex > 0 ? hopIndex + 1.0f : 1.0f;
        float invHopMultiplier = 1.0f / hopMultiplier;

        // 1. Remove consecutive rotation from the phase difference.
        const float _2pi_offset = 3144.7341f; // Trick ensuring that the value passed to the modulo is always positive

        for (int index = startBin, idx = startBin * 2, idxp1 = idx + 1; index < endBin; index++) {
            float phaseDifference;

            if (hopIndex > 0) {
                float rotationAngleForOffset = hopMultiplier * _rotationCache[index];
                float value = _spectrum[idxp1] - _previousSpectrum[idxp1] - rotationAngleForOffset;

                phaseDifference = rotationAngleForOffset + (value + _2pi_offset) % _2pi - _pi;
                phaseDifference *= invHopMultiplier;
            } else {
                phaseDifference = _spectrum[idxp1] - _previousSpectrum[idxp1];
            }

            // 2. Write unwrapped phase differences and original FFT magnitudes to the given array.
            float newPhaseInRadians = _phases[index] + phaseDifference;
            // Wraps the accumulated phase into [-pi, pi) so it does not lose precision over long
            // runs. This holds only while the sum plus pi stays positive.
            _phases[index] = (newPhaseInRadians + _pi) % _2pi - _pi;
            output[idx] = _spectrum[idx];
            output[idxp1] = _phases[index];

            idx += 2;
            idxp1 += 2;
        }

        // Reset the unused bins.
        Array.Clear(output, 0, 2 * startBin);
        Array.Clear(output, 2 * endBin, _frameSize - 2 * endBin);
    }
}
