/*
 * Converts musical intervals to frequency ratios. 1200 cents or 12 semitones double the frequency,
 * so 7 semitones gives about 1.498.
 */
using System;

public static class PitchMath
{
    public static double CentsToRatio(double cents)
    {
        return Math.Pow(2.0, cents / 1200.0);
    }

    public static double SemitonesToRatio(double semitones)
    {
        return Math.Pow(2.0, semitones / 12.0);
    }
} // class PitchMath
