using System.Collections.Generic;

/// <summary>
/// Contains musical sounding utilities that are not audio effects or processors.
/// </summary>
public class ScaleUtility {
    public static int[] MajorScale = { 0, 2, 4, 5, 7, 9, 11 };

    public static int[] NaturalMinorScale = { 0, 2, 3, 5, 7, 8, 10 };

    public static int[] HarmonicMinorScale = { 0, 2, 3, 5, 7, 8, 11 };


    // WARNING: returns tone span of N-1 (since first can be transposed to zero always!)
    public static int[] ComputeIntervals(int[] scale) {
        // Turns [0,2,4,5,7,9,11] into half-step patterns
        // [2,2,1,2,2,2,1]

        int patternCount = scale.Length;

        var gaps = new int[patternCount];

        for (var i = 0; i < patternCount - 1; ++i) {
            var firstTone = scale[i];
            var secondTone = scale[i + 1];

            var gap = secondTone - firstTone;
            gaps[i] = gap;
        }

        gaps[patternCount - 1] = 12 - scale[patternCount - 1];

        return gaps;
    }

    public static int[] ComputeCumulativeSums(int[] steps) {
        // Turns [2,2,1,2,2,2,1] into [0,2,4,5,7,9,11]
        var patternCount = steps.Length;

        var pattern = new int[patternCount];
        pattern[0] = 0;

        // The last step is never used, since it leads back to the octave.
        for (var stepIndex = 0; stepIndex < patternCount - 1; ++stepIndex) {
            pattern[stepIndex + 1] = pattern[stepIndex] + steps[stepIndex];
        }

        return pattern;
    }

    /// <summary>
    /// Rotates in place so that values[i] = old[i - offset], wrapping; offsets must lie within
    /// -length to length. The shared static buffer makes this unsafe to call from several threads.
    /// </summary>
    public static void RotateArray(int[] values, int offset) {
        temporaryChunk.Clear();
        temporaryChunk.InsertRange(0, values);

        var chunkCount = values.Length;

        // rotate by offset positions
        int startIndex = offset;

        for (var chunkIndex = 0; chunkIndex < chunkCount; ++chunkIndex) {
            var targetIndex = chunkIndex - startIndex;
            if (targetIndex >= chunkCount) {
                targetIndex -= chunkCount;
            } else if (targetIndex < 0) {
                targetIndex += chunkCount;
            }
            values[chunkIndex] = temporaryChunk[targetIndex];
        }
    }

    /// <summary>
    /// Rotates the scale's gaps and adds them up again; for example, the major scale with offset -5
    /// gives [0,2,3,5,7,8,10].
    /// </summary>
    public static int[] ComputeRotatedOffsets(int[] scale, int offset) {
        // Calculate rotating the scale

        int[] gaps = ComputeIntervals(scale);
        RotateArray(gaps, offset);

        // And add them up

        // Turns [2,2,1,2,2,2,1] into [0,2,4,5,7,9,11]
        int[] pattern = new int[scale.Length];

        // First will always be zero
        int sum = 0;

        int first = 0;

        for (; first < scale.Length; ++first) {
            pattern[first] = sum;
            sum += gaps[first];
        }

        return pattern;
    }

    static List<int> temporaryChunk = new List<int>();
}
