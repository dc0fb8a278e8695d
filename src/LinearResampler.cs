using System;

/// <summary>
/// Linear-interpolating resampler. Its phase and last sample carry over between calls, so chunk
/// boundaries are seamless.
/// </summary>
public class LinearResampler : IProcessor<float>
{
    private readonly IWritableBuffer destination;

    private float timeUntilInputSample;
    private float previousSample;

    public LinearResampler(IWritableBuffer destination)
    {
        this.destination = destination;
    }

    public void Reset()
    {
        timeUntilInputSample = 0;
        previousSample = 0;
    }

    /// <param name="stretchRatio">
    /// How far the input advances, in samples, for each output sample. Can be fractional.
    /// </param>
    /// <returns>How many samples from the input buffer were processed.</returns>
    public int Process(ArraySlice samples, float stretchRatio)
    {
        // The early return matters because the end of Process reads the last sample of the slice,
        // which would be out of range when empty.
        if (samples.Count == 0)
        {
            return 0;
        }

        var writeRegion = destination.GetWriteRegion(destination.WriteCapacity);
        int writeIndex = writeRegion.Offset;
        int writeMax = writeRegion.Offset + writeRegion.Count;

        int readIndex = samples.Offset;
        int readMax = samples.Offset + samples.Count;

        while (readIndex < readMax && writeIndex < writeMax)
        {
            if (readIndex - 1 >= samples.Offset)
            {
                previousSample = samples.Data[readIndex - 1];
            }

            // A non-positive phase means an output sample falls between the previous and current
            // input. -phase is the weight on the previous sample.
            for (; timeUntilInputSample <= 0.0f && writeIndex < writeMax; ++writeIndex)
            {
                // Linear interpolate
                var currentSample = samples.Data[readIndex];
                var ratio = -timeUntilInputSample;
                writeRegion.Data[writeIndex] = ratio * previousSample + (1 - ratio) * currentSample;
                timeUntilInputSample += stretchRatio;
            }

            // Moves the read position past every input sample that the phase has crossed, and
            // leaves the phase in (-1, 0].
            int samplesAdvanced = (int)Math.Ceiling(timeUntilInputSample);
            timeUntilInputSample -= samplesAdvanced;
            readIndex += samplesAdvanced;
        }

        // If the read overshot the end of the chunk, the overshoot is added back to the phase so
        // the next chunk starts at the right point.
        int readAhead = readIndex - samples.Offset - samples.Count;
        if (readAhead > 0)
        {
            // For next chunk, we'll need to continue this ratio
            timeUntilInputSample += readAhead;
        }

        // For next chunk, we'll need the last sample read, which is not the slice's last when the
        // destination filled up first (and none when it had no room)
        if (readIndex > samples.Offset)
            this.previousSample = samples.Data[Math.Min(readIndex, readMax) - 1];

        this.destination.CommitWrite(writeIndex - writeRegion.Offset);

        // Clamped because readIndex can move past the end of the slice.
        return Math.Min(readIndex - samples.Offset, samples.Count);
    }
} // class LinearResampler
