/*
 * Defines array-backed buffers of float samples, each with a moving cursor, and extension methods
 * that move data between them. A reader exposes its pending data as an ArraySlice region, and a
 * writer exposes its free space the same way. Commit moves the cursor forward and shrinks the
 * remaining count, while Rewind moves it back and restores the count. Every transfer loops over
 * regions until the requested amount has moved, because a region may be shorter than the amount
 * asked for. Plain arrays take part through the private ArrayWrapper struct.
 */
using System;

// Single-precision, floating-point audio buffer source.

public struct ArraySlice
{
    public readonly float[] Data;
    public readonly int Offset;
    public readonly int Count;

    /// <summary>
    /// Count is clamped to the elements left in the array after offset, so int.MaxValue means "up
    /// to the end".
    /// </summary>
    public ArraySlice(float[] data, int offset = 0, int count = int.MaxValue)
    {
        Data = data;
        Offset = offset;
        Count = Math.Min(count, data.Length - offset);
    }

    /// <summary>
    /// The new count is clamped against the array's end, not against this slice's current Count.
    /// </summary>
    public ArraySlice Take(int count) => new ArraySlice(Data, Offset, count);
}

public class ArrayReadBuffer : IReadableBuffer, IReReadableBuffer
{
    private float[] _data;
    private int _offset;
    private int _count;

    public ArrayReadBuffer(float[] data = null, int offset = 0, int count = int.MaxValue) => 
        SetBuffer(data, offset, count);
    public ArrayReadBuffer(ArraySlice slice) : this(slice.Data, slice.Offset, slice.Count) {}

    public ArrayReadBuffer SetBuffer(float[] data, int offset = 0, int count = int.MaxValue)
    {
        _data = data;
        _offset = offset;
        // A null array gives a capacity of 0, so any transfer from this buffer moves nothing.
        _count = data != null ? Math.Min(count, data.Length - offset) : 0;
        return this;
    }

    public int ReadCapacity => _count;
    /// <summary>
    /// The region runs from the cursor and is limited only by the array's end. Callers pass at most
    /// ReadCapacity.
    /// </summary>
    public ArraySlice GetReadRegion(int count) => new ArraySlice(_data, _offset, count);
    public void CommitRead(int count) 
    {
        _offset += count;
        _count -= count;
    }
    /// <summary>
    /// RewindRead exactly undoes CommitRead for the same count, which is what PeekInto relies on.
    /// </summary>
    public void RewindRead(int count) 
    {
        _offset -= count;
        _count += count;
    }
}

public class ArrayWriteBuffer : IWritableBuffer, IReWritableBuffer
{
    private float[] _data;
    private int _offset;
    private int _count;

    public ArrayWriteBuffer(float[] data = null, int offset = 0, int count = int.MaxValue) => 
        SetBuffer(data, offset, count);
    public ArrayWriteBuffer(ArraySlice slice) : this(slice.Data, slice.Offset, slice.Count) {}

    public ArrayWriteBuffer SetBuffer(float[] data, int offset = 0, int count = int.MaxValue)
    {
        _data = data;
        _offset = offset;
        // A null array gives a write capacity of 0.
        _count = data != null ? Math.Min(count, data.Length - offset) : 0;
        return this;
    }

    public int WriteCapacity => _count;
    public ArraySlice GetWriteRegion(int count) => new ArraySlice(_data, _offset, count);
    public void CommitWrite(int count) 
    {
        _offset += count;
        _count -= count;
    }
    public void RewindWrite(int count) 
    {
        _offset -= count;
        _count += count;
    }
}

// Extend buffers with some array-specific routines.

public static class BufferExtensions
{
    private static ArrayToArrayOperation copier = Array.Copy;

    public static int TransferTo(this IReadableBuffer source, IWritableBuffer destination, int count = int.MaxValue) =>
        source.PerformReadingArrayOperation(destination, copier, count);

    public static int ReadInto(this IReadableBuffer source, float[] destination, 
        int offset = 0, int count = int.MaxValue) =>
        source.PerformReadingArrayOperation(
            new ArrayWrapper(destination, offset, count), copier, count);

    /// <summary>
    /// The data is copied into the destination and then the source cursor is rewound, so the source
    /// still holds the same data afterwards.
    /// </summary>
    public static int PeekInto(this IReReadableBuffer source, IWritableBuffer destination, 
        int count = int.MaxValue)
    {
        var read = source.TransferTo(destination, count);
        source.RewindRead(read);
        return read;
    }

    // Write

    public static int TransferFrom(this IWritableBuffer destination, 
        IReadableBuffer source, int count = int.MaxValue) =>
        source.TransferTo(destination, count);

    /// <summary>
    /// Wraps the array as a readable source, so the shared transfer loop does the copying.
    /// </summary>
    public static int WriteFromArray(this IWritableBuffer destination, 
        float[] source, int offset = 0, int count = int.MaxValue) =>
        new ArrayWrapper(source, offset, count).PerformReadingArrayOperation(destination, copier, count);

    /// <summary>
    /// Writes min(WriteCapacity, count) zeros, clearing each region that the destination hands out
    /// until that amount is done.
    /// </summary>
    public static int WriteSilence(this IWritableBuffer destination, int count)
    {
        int written = Math.Min(destination.WriteCapacity, count);
        for (int sink = 0; sink < written;)
        {
            int chunk = written - sink;
            ArraySlice writeRegion = destination.GetWriteRegion(chunk);
            Array.Clear(writeRegion.Data, writeRegion.Offset, writeRegion.Count);
            sink += writeRegion.Count;
            destination.CommitWrite(writeRegion.Count);
        }

        return written;
    }

    /// <summary>
    /// Averages interleaved stereo pairs into mono. count is the number of source floats and must
    /// be even. For example, the source values 0.2, 0.4, 1, 0 write 0.3 and 0.5.
    /// </summary>
    public static int WriteDownmixedFrom(this IWritableBuffer destination, 
        float[] source, int offset, int count)
    {
        if (offset + count > source.Length || count % 2 != 0)
            throw new ArgumentException("offset + count > source.Length || count % 2 != 0");

        int pairCount = count / 2;
        // The return value counts mono samples written. It is limited by both the number of pairs
        // and the destination's capacity.
        int written = Math.Min(pairCount, destination.WriteCapacity);

        for (int pairLeft = written; pairLeft > 0; )
        {
            ArraySlice writeRegion = destination.GetWriteRegion(pairLeft);
            int destinationCount = writeRegion.Count;
            for (int end = writeRegion.Offset + destinationCount, i = writeRegion.Offset; i < end; ++i)
            {
                writeRegion.Data[i] = 0.5f * (source[offset] + source[offset + 1]);
                offset += 2;
            }

            destination.CommitWrite(destinationCount);
            pairLeft -= destinationCount;
        }

        return written;
    }

    public static int SkipRead(this IReadableBuffer source, int count)
    {
        var read = Math.Min(count, source.ReadCapacity);
        source.CommitRead(read);
        return read;
    }

    // Conveniency

    public delegate void ArrayOperation(float[] data, int offset, int count);
    public delegate void ArrayToArrayOperation(float[] source, 
        int sourceOffset, float[] destination, int destinationOffset, int count);

    // Common read-write transfer.

    public static int PerformReadingArrayOperation<TReadBuffer, TWriteBuffer>(this TReadBuffer source, 
        TWriteBuffer destination, ArrayToArrayOperation operation, 
        int count) 
        where TReadBuffer : IReadableBuffer
        where TWriteBuffer : IWritableBuffer
    {
        // The total moved is the smallest of the count, the readable data and the writable space.
        // For example, 100 readable against 60 writable moves 60.
        int transferred = Math.Min(count, Math.Min(source.ReadCapacity, destination.WriteCapacity));
        for (int left = transferred; left > 0;)
        {
            ArraySlice readRegion = source.GetReadRegion(left);
            ArraySlice writeRegion = destination.GetWriteRegion(left);
            // Each step copies as much as both regions allow, then commits that same amount on
            // both sides so the two cursors stay in step.
            int commitSize = Math.Min(readRegion.Count, writeRegion.Count);
            operation(readRegion.Data, readRegion.Offset, 
                      writeRegion.Data, writeRegion.Offset, commitSize);
            source.CommitRead(commitSize);
            destination.CommitWrite(commitSize);
            left -= commitSize;
        }

        return transferred;
    }

    // A simple utility to read data in-place without copying.

    public static void ReadEach(this IReadableBuffer source, 
        ArrayOperation operation, int count)
    {
        // No capacity check is made here, so count must not exceed source.ReadCapacity.
        for (int left = count; left > 0;)
        {
            ArraySlice readRegion = source.GetReadRegion(left);
            operation(readRegion.Data, readRegion.Offset, readRegion.Count);
            source.CommitRead(readRegion.Count);
            left -= readRegion.Count;
        }
    }

    /// <summary>
    /// Being a struct, each wrapper is a short-lived cursor over a caller's array. The generic
    /// transfer method takes it without boxing.
    /// </summary>
    private struct ArrayWrapper : IReadableBuffer, IReReadableBuffer, IWritableBuffer, IReWritableBuffer
    {
        private float[] _data;
        private int _offset;
        private int _count;

        public ArrayWrapper(float[] data = null, int offset = 0, int count = int.MaxValue)
        {
            _data = data;
            _offset = offset;
            _count = data != null ? Math.Min(count, data.Length - offset) : 0;
        }
        public ArrayWrapper(ArraySlice slice) : this(slice.Data, slice.Offset, slice.Count) {}

        public int WriteCapacity => _count;
        public ArraySlice GetWriteRegion(int count) => new ArraySlice(_data, _offset, count);
        public void CommitWrite(int count) 
        {
            _offset += count;
            _count -= count;
        }
        public void RewindWrite(int count) 
        {
            _offset -= count;
            _count += count;
        }

        public int ReadCapacity => _count;
        public ArraySlice GetReadRegion(int count) => new ArraySlice(_data, _offset, count);
        public void CommitRead(int count) 
        {
            _offset += count;
            _count -= count;
        }
        public void RewindRead(int count) 
        {
            _offset -= count;
            _count += count;
        }
    }
}
