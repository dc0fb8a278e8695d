/*
 * Lets audio processors consume samples from buffers or arrays. FrameProcessor gathers input into
 * fixed-size frames and calls ProcessFrame once per full frame. The Process extension keeps
 * handing the source's remaining region to a processor until it consumes nothing more. It commits
 * what was taken and returns the total consumed. Samples that do not fill a frame stay inside the
 * processor until later input completes the frame.
 */
using System;

/// <summary>
/// Acts as the parameter type for processors that need no parameters. The extensions pass its
/// default, which is null.
/// </summary>
public class EmptyParameters
{
}

// Signal processor working on fixed-size frames.
// Ingests data from the given slice, returns the actual ingested length.

public abstract class FrameProcessor : 
    IProcessor,
    IProcessor<EmptyParameters>
{
    protected readonly int frameSize;
    private readonly float[] frame;
    /// <summary>
    /// Counts how many samples of the internal frame are filled so far. It is 0 when no partial
    /// frame is pending.
    /// </summary>
    private int frameOffset;

    protected abstract void ProcessFrame(ArraySlice x);

    protected FrameProcessor(int frameSize) 
    {
        this.frameSize = frameSize;
        frame = new float[frameSize];
    }

    public int Process(ArraySlice x, EmptyParameters parameters)
    {
        // Short-cut.
        if (frameOffset == 0 && x.Count >= frameSize)
        {
            ProcessFrame(x.Take(frameSize));
            return frameSize;
        }

        // Otherwise it copies only enough to fill the pending frame. For example, with a frame
        // size of 4, 2 samples pending and 10 offered, it consumes 2. An empty input consumes 0.
        int inputToFrameSize = Math.Min(frameSize - frameOffset, x.Count);
        Array.Copy(x.Data, x.Offset, frame, frameOffset, inputToFrameSize);
        frameOffset += inputToFrameSize;

        if (frameOffset == frameSize)
        {
            ProcessFrame(new ArraySlice(frame));
            frameOffset = 0;
        }

        return inputToFrameSize;
    }
}

public static class ProcessorExtensions
{
    // Generic routine to processes (1)<->(1) mono/mono audio data.

    public static int Process<TParameters>(this IProcessor<TParameters> processor, 
        TParameters parameters, IReadableBuffer source,
        int count = int.MaxValue)
    {
        // The loop ends when a call consumes 0 samples. That happens once the source is exhausted,
        // because an empty region is consumed as 0.
        int toInput = Math.Min(count, source.ReadCapacity);
        int input = 0;

        int read;
        do
        {
            ArraySlice readRegion = source.GetReadRegion(toInput);
            read = processor.Process(readRegion, parameters);
            // Each step commits only what the processor actually took, so anything it did not take
            // stays readable for the next step.
            source.CommitRead(read);
            toInput -= read;
            input += read;
        } 
        while (read > 0);

        return input;
    }

    /// <summary>
    /// int.MaxValue is passed on because the ArrayReadBuffer already limits the read to offset and
    /// count.
    /// </summary>
    public static int Process<TParameters>(this IProcessor<TParameters> processor, 
        TParameters parameters, float[] source,
        int offset = 0, int count = int.MaxValue) =>
        Process(processor, parameters,
                new ArrayReadBuffer(source, offset, count),
                int.MaxValue);

    // Supressing parameters argument for simple cases.

    public static int ProcessBuffer(this IProcessor processor, 
        IReadableBuffer source,
        int count = int.MaxValue) =>
        Process((IProcessor<EmptyParameters>)processor, default(EmptyParameters), source, count);

    public static int ProcessArray(this IProcessor processor, 
        float[] source,
        int offset = 0, int count = int.MaxValue) =>
        Process((IProcessor<EmptyParameters>)processor, default(EmptyParameters), 
                new ArrayReadBuffer(source, offset, count),
                int.MaxValue);
}
