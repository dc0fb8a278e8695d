/*
 * Runs a second-order IIR filter stored as numerator and denominator coefficient arrays plus a
 * delay-state array, one sample at a time in transposed direct form II. SetLowPass fills the
 * coefficients and sizes the state, and ResetState zeroes the state. ProcessSample and
 * ProcessBlock need the coefficients and State set before their first call.
 */
using UnityEngine;

public class BiquadFilter
{
    // Filter coefficients
    public float[] NumeratorCoefficients;
    public float[] DenominatorCoefficients;

    // Internal States
    public float[] State;

    public BiquadFilter()
    {
    }

    /// <summary>
    /// Generates a resonant low-pass filter with cut-off normalized to PI.
    /// </summary>
    /// <param name="freqFactor">cutoff normalized frequency [0.0...1.0] (normalized to PI)</param>
    /// <param name="resonanceDB">Resonance in dB.</param>
    public void SetLowPass(float freqFactor, float resonanceDB)
    {
        // Maps the normalized cutoff onto radians, so 1.0 becomes PI and 0.5 becomes PI/2.
        freqFactor *= Mathf.PI;

        // Calculate required values for coeffs calculation

        float R = Mathf.Pow(10, -0.05f * resonanceDB);
        // R is 10^(-dB/20). Worked case: freqFactor 0.5 and 0 dB give a = 0.5, b = 1/6, c = 0 and
        // g = 1/6, so the numerator is {1/6, 1/3, 1/6} and the denominator is {1, 0, 1/3}. The DC
        // gain 4g / (1 - 2c + 2b) reduces to 0.5 for any cutoff and resonance.
        float a = 0.5f * R * Mathf.Sin(freqFactor);
        float b = 0.5f * (1.0f - a) / (1.0f + a);
        float c = (0.5f + b) * Mathf.Cos(freqFactor);

        float g = (0.5f + b - c) * 0.5f;

        // coefficients

        NumeratorCoefficients = new float[3] { g, 2.0f * g, g };

        DenominatorCoefficients = new float[3] { 1.0f, -2.0f * c, 2.0f * b };

        // A state array that already has length 2 is kept, so retuning the cutoff does not clear
        // the filter's memory.
        if (State == null || State.Length != 2) State = new float[2];
    }

    public void ResetState()
    {
        // The state length is the longer coefficient count minus one, which is 2 for the
        // three-term arrays.
        int length = NumeratorCoefficients.Length > DenominatorCoefficients.Length ? NumeratorCoefficients.Length : DenominatorCoefficients.Length;
        length -= 1;
        if (State == null || State.Length != length) State = new float[length];

        for (int i = 0; i < length; i++)
            State[i] = 0.0f;
    }

    public float ProcessSample(float x0)
    {
        // The output is the stored state plus the direct term. Each state slot is then shifted
        // down and receives b[i]*x - a[i]*y.
        float y0 = State[0] + NumeratorCoefficients[0] * x0;
        y0 *= DenominatorCoefficients[0];

        int N = State.Length - 1;

        for (int i = 0; i < N; i++)
            State[i] = State[i + 1];
        State[N] = 0.0f;

        for (int i = 1; i < NumeratorCoefficients.Length; i++)
            State[i - 1] += NumeratorCoefficients[i] * x0;
        for (int i = 1; i < DenominatorCoefficients.Length; i++)
            State[i - 1] -= DenominatorCoefficients[i] * y0;

        return y0;
    }

    /// <summary>
    /// Each y[i] depends only on x[i] and the state, so x and y may be the same array; both need at
    /// least length elements.
    /// </summary>
    public void ProcessBlock(float[] x, float[] y, int length)
    {
        for (int i = 0; i != length; i++)
        {
            y[i] = ProcessSample(x[i]);
        }
    }
} // end class BiquadFilter
