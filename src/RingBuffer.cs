using System.Threading;

public abstract class RingBufferBase
{
    protected int BufferSize;
    protected float[] Samples;

    protected RingBufferBase(int size)
    {
        this.BufferSize = size;
        Samples = new float[size];
    }

    // Exposed so that wrapper classes can avoid data copying as part of constructor calls.
    protected RingBufferBase()
    {
    }

    protected void AdvanceIndex(ref int index, int delta)
    {
        // Adding BufferSize before the modulo keeps the result non-negative when delta is
        // negative, as long as |delta| <= BufferSize.
        index = (index + delta + BufferSize) % BufferSize;
    }
} // class RingBufferBase

public class RingBuffer : RingBufferBase, IReadableBuffer, IReReadableBuffer, IWritableBuffer, IReWritableBuffer
{
    protected int readIndex;
    protected int writeIndex;
    protected int samplesReady;
    private readonly object readLock = new object();

    public RingBuffer(int size) : base(size)
    {
    }

    // Exposed so that wrapper classes can avoid data copying as part of constructor calls.
    protected RingBuffer()
    {
    }

    /// <summary>
    /// Readiness is tracked in samplesReady, so a full buffer (read index equal to write index) is
    /// not mistaken for an empty one.
    /// </summary>
    public int Capacity => BufferSize;

    public int ReadCapacity => samplesReady;

    public int WriteCapacity => BufferSize - samplesReady;

    public void Clear()
    {
        readIndex = 0;
        writeIndex = 0;
        samplesReady = 0;
    }

    /// <summary>
    /// Mixes down to mono then writes.
    /// </summary>
    public int WriteMonoFromInterleavedStereo(
        float[] inSamples,
        int inOffset,
        int inSampleCount,
        bool overlapToAssureReadThrough)
    {
        int outSamples = inSampleCount / 2;

        // When overlapping is requested, the oldest unread samples are dropped so the new block
        // fits, and the newest audio wins.
        lock (readLock)
        {
            if (overlapToAssureReadThrough && outSamples > WriteCapacity)
            {
                BufferExtensions.SkipRead(this, outSamples - WriteCapacity);
            }
        }

        return BufferExtensions.WriteDownmixedFrom(this, inSamples, inOffset, inSampleCount);
    }


    #region Implement Writable and Readable

    public ArraySlice GetWriteRegion(int maxSamplesToWrite)
    {
        // A region never wraps. A caller that needs more must commit and ask again.
        int samplesToWrite = System.Math.Min(maxSamplesToWrite, BufferSize - writeIndex);
        return new ArraySlice(Samples, writeIndex, samplesToWrite);
    }

    public void CommitWrite(int samplesWritten)
    {
        AdvanceIndex(ref writeIndex, samplesWritten);
        // The counter is interlocked. The write index is advanced only by the writer; read index
        // updates are taken under a lock, since an overlapping write may also skip reads.
        Interlocked.Add(ref samplesReady, samplesWritten);
    }

    public void RewindWrite(int samplesRewinded)
    {
        AdvanceIndex(ref writeIndex, -samplesRewinded);
        Interlocked.Add(ref samplesReady, -samplesRewinded);
    }

    public ArraySlice GetReadRegion(int maxSamplesToRead)
    {
        int samplesToRead = System.Math.Min(maxSamplesToRead, BufferSize - readIndex);
        return new ArraySlice(Samples, readIndex, samplesToRead);
    }

    public void CommitRead(int samplesRead)
    {
        lock (readLock)
        {
            AdvanceIndex(ref readIndex, samplesRead);
            Interlocked.Add(ref samplesReady, -samplesRead);
        }
    }

    public void RewindRead(int samplesRewinded)
    {
        lock (readLock)
        {
            AdvanceIndex(ref readIndex, -samplesRewinded);
            Interlocked.Add(ref samplesReady, samplesRewinded);
        }
    }

    #endregion Implement Writable and Readable
} // class RingBuffer


/// <summary>
/// Wraps an array that already exists, without copying, using read and write positions supplied by
/// the caller.
/// </summary>
public class RawRingBufferWrapper : RingBuffer
{
    public RawRingBufferWrapper()
    {
    }

    /// <summary>
    /// Set the memory of the wrapped buffer.
    /// </summary>
    public void SetData(
        float[] data,
        int readPosition,
        int writePosition)
    {
        this.Samples = data;
        BufferSize = data.Length;
        readIndex = readPosition;
        writeIndex = writePosition;
        // Equal positions give 0, so a full buffer cannot be told apart from an empty one here.
        samplesReady = writePosition - readPosition;
        if (samplesReady < 0)
        {
            samplesReady += BufferSize;
        }
    }

    public int ReadIndex => readIndex;
    public int WriteIndex => writeIndex;
}
