/*
 * Ring buffer with one writer and any number of independent readers. Each reader keeps its own
 * index and ReadCapacity. Write space is limited by the reader furthest behind, and that limit is
 * cached and recomputed only after any index changes.
 */
using System;
using System.Collections.Generic;

public class SharedReaderBuffer : RingBufferBase, IWritableBuffer
{
    int writeIndex;

    private readonly List<Reader> readers = new List<Reader>();
    /// <summary>
    /// Null means stale. Writes, reads, rewinds and Clear set it back to null.
    /// </summary>
    private int? _samplesReserved;

    public SharedReaderBuffer(int aSize) : base(aSize)
    {
    }

    public IReReadableBuffer GetReader()
    {
        var reader = new Reader(this);
        readers.Add(reader);
        return reader;
    }

    public void Clear()
    {
        _samplesReserved = null;
        writeIndex = 0;

        foreach (var reader in readers)
        {
            reader.Reset();
        }
    }

    public ArraySlice GetWriteRegion(int maxSamplesToWrite)
    {
        // The region stops at the array end, so a wrapping write needs two regions and two
        // commits.
        int samplesToWrite = Math.Min(maxSamplesToWrite, BufferSize - writeIndex);
        return new ArraySlice(Samples, writeIndex, samplesToWrite);
    }

    public void CommitWrite(int samplesWritten)
    {
        AdvanceIndex(ref writeIndex, samplesWritten);
        // Every reader sees each committed sample, and each must consume it before that space can
        // be written again.
        for (int i = 0; i < readers.Count; ++i)
        {
            readers[i].ReadCapacity += samplesWritten;
        }
        _samplesReserved = null;
    }

    /// <summary>
    /// The largest ReadCapacity is the oldest unread data, so it decides how much space is still
    /// taken.
    /// </summary>
    private int SamplesReserved
    {
        get
        {
            if (_samplesReserved == null)
            {
                int maxReadCapacity = 0;

                for (int i = 0; i < readers.Count; ++i)
                {
                    if (readers[i].ReadCapacity > maxReadCapacity)
                    {
                        maxReadCapacity = readers[i].ReadCapacity;
                    }
                }

                _samplesReserved = maxReadCapacity;
            }

            return _samplesReserved.Value;
        }
    }

    public int WriteCapacity => BufferSize - SamplesReserved;

    class Reader : IReadableBuffer, IReReadableBuffer
    {
        private readonly SharedReaderBuffer parent;
        int readIndex;

        public Reader(SharedReaderBuffer parent)
        {
            this.parent = parent;
            // A new reader starts at the current write position, so it sees only samples written
            // after it was created.
            readIndex = parent.writeIndex;
        }

        public void Reset()
        {
            readIndex = parent.writeIndex;
            ReadCapacity = 0;
        }

        // IReadableBuffer
        public ArraySlice GetReadRegion(int count)
        {
            int samplesToRead = Math.Min(count, parent.BufferSize - readIndex);
            return new ArraySlice(parent.Samples, readIndex, samplesToRead);
        }
        public void CommitRead(int count)
        {
            parent.AdvanceIndex(ref readIndex, count);
            ReadCapacity -= count;
            // Reading frees space only if this reader was the furthest behind, so the cache is
            // recomputed on next use.
            parent._samplesReserved = null;
        }
        public int ReadCapacity { get; set; }

        // IReReadableBuffer
        public void RewindRead(int count)
        {
            // Rewinding makes samples readable again, which can raise the reserved space and lower
            // WriteCapacity.
            ReadCapacity += count;
            parent.AdvanceIndex(ref readIndex, -count);
            parent._samplesReserved = null;
        }
    } // class Reader
} // class SharedReaderBuffer
