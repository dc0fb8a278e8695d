/*
 * Keeps left, right and an optional mono ring buffer in lockstep, with shared counters for
 * readable samples and free space. Each operation reserves a count from one counter with a
 * compare-and-swap loop, moves that many samples in every ring, and then adds the count to the
 * other counter. Counts are per channel, so an interleaved pair counts as one sample. Readers that
 * use the mono stream still advance left and right, and the reverse also holds, so all three stay
 * aligned.
 */
using System;
using System.Threading;

public class StereoBuffer
{
    private readonly RingBuffer left;
    private readonly RingBuffer right;
    private readonly RingBuffer mono;

    private int samplesReady;
    private int samplesCapacity;

    /// <summary>
    /// Holds the 2 or 3 write regions used by WriteMono, reused across calls.
    /// </summary>
    private readonly ArraySlice[] tempArray;

    public StereoBuffer(int size, bool includeMono = true)
    {
        left = new RingBuffer(size);
        right = new RingBuffer(size);
        if (includeMono)
        {
            mono = new RingBuffer(size);
        }

        tempArray = new ArraySlice[includeMono ? 3 : 2];

        samplesCapacity = size;
    }

    /// <summary>
    /// Holding the delegate in a static field avoids creating a new delegate from the method group
    /// on every call.
    /// </summary>
    private static readonly BufferExtensions.ArrayToArrayOperation MIXDOWN_COPY = MixdownCopy;

    /// <summary>
    /// Reserves up to maximum requested samples from the counter.
    /// </summary>
    private int ReserveSamples(ref int samplesAvailible, int maxSamplesWanted)
    {
        // Takes the smaller of the available and wanted counts and retries if another thread
        // changed the counter meanwhile. For example, 100 available and 150 wanted takes 100 and
        // leaves 0.
        int returnValue, sampleUpdate, newSampleUpdate;
        do
        {
            sampleUpdate = samplesAvailible;
            returnValue = Math.Min(sampleUpdate, maxSamplesWanted);
            newSampleUpdate = sampleUpdate - returnValue;
        } while (Interlocked.CompareExchange(ref samplesAvailible, newSampleUpdate, sampleUpdate) != sampleUpdate);
        return returnValue;
    }

    private int ReserveForWrite(int maxSamplesToWrite)
    {
        return ReserveSamples(ref samplesCapacity, maxSamplesToWrite);
    }

    /// <summary>
    /// Samples become readable only after the data is in every ring.
    /// </summary>
    private void CompleteWrite(int samplesWritten)
    {
        Interlocked.Add(ref samplesReady, samplesWritten);
    }

    private int ReserveForRead(int maxSamplesToRead)
    {
        return ReserveSamples(ref samplesReady, maxSamplesToRead);
    }

    private void CompleteRead(int samplesRead)
    {
        Interlocked.Add(ref samplesCapacity, samplesRead);
    }

    #region API

    /// <returns>How many samples of silence were written.</returns>
    public int WriteSilence(int count)
    {
        // The silence length may be less than count; it is limited by the free space.
        int samplesToWrite = ReserveForWrite(count);
        BufferExtensions.WriteSilence(left, samplesToWrite);
        BufferExtensions.WriteSilence(right, samplesToWrite);
        if (mono != null)
        {
            BufferExtensions.WriteSilence(mono, samplesToWrite);
        }
        CompleteWrite(samplesToWrite);
        return samplesToWrite;
    }

    /// <summary>
    /// Returns all channels to empty and gives the full ring size back as free space.
    /// </summary>
    public void Reset()
    {
        samplesReady = 0;
        left.Clear();
        right.Clear();
        if (mono != null)
        {
            mono.Clear();
        }
        samplesCapacity = left.Capacity;
    }

    public int ReadCapacity => samplesReady;

    public int WriteCapacity => samplesCapacity;

    /// <returns>How many samples were actually written.</returns>
    public int CopyFromReaders(IReReadableBuffer inLeft, IReReadableBuffer inRight)
    {
        // Limited by the shorter input and by the free space here.
        int sizeToRead = ReserveForWrite(Math.Min(inLeft.ReadCapacity, inRight.ReadCapacity));
        if (mono != null)
        {
            // In this branch, mono first receives the left samples and its write position is
            // rewound over them. The right input then goes through MixdownCopy into the same
            // slots, which halves each value.
            BufferExtensions.PeekInto(inLeft, left, sizeToRead);
            BufferExtensions.PeekInto(inRight, right, sizeToRead);
            BufferExtensions.TransferTo(inLeft, mono, sizeToRead);
            mono.RewindWrite(sizeToRead);
            BufferExtensions.PerformReadingArrayOperation<IReReadableBuffer, RingBuffer>(inRight, mono, MIXDOWN_COPY, sizeToRead);
        }
        else
        {
            BufferExtensions.TransferTo(inLeft, left, sizeToRead);
            BufferExtensions.TransferTo(inRight, right, sizeToRead);
        }
        CompleteWrite(sizeToRead);
        return sizeToRead;
    }

    /// <summary>
    /// Writes the samples from an interleaved stereo source. If this StereoBuffer has a mono buffer,
    /// the mixdown is written there too.
    /// </summary>
    /// <returns>How many samples were actually written.</returns>
    public int WriteInterleaved(IReadableBuffer source)
    {
        // Reserves whole frames. For example, 7 readable values allow 3 frames, which is 6 values.
        int maxSizeToProcess = 2 * ReserveForWrite(source.ReadCapacity / 2);
        int samplesProcessed = 0;
        while (samplesProcessed < maxSizeToProcess)
        {
            int samplesLeft = maxSizeToProcess - samplesProcessed;

            ArraySlice readRegion = source.GetReadRegion(samplesLeft);
            ArraySlice leftRegion = left.GetWriteRegion(samplesLeft / 2);
            ArraySlice rightRegion = right.GetWriteRegion(samplesLeft / 2);

            // Masking to an even count keeps only complete left/right pairs. For example, 5 values
            // before the source wraps and room for 20 gives 4 values, which is 2 frames. A single
            // value at the source end gives 0.
            int minSizeToCopy = Math.Min(readRegion.Count, leftRegion.Count + rightRegion.Count) & ~1;

            if (minSizeToCopy == 0)
            {
                // A frame split across the end of the source ring is copied one value at a time.
                float leftValue = readRegion.Data[readRegion.Offset];
                source.CommitRead(1);
                ArraySlice nextRegion = source.GetReadRegion(1);
                float rightValue = nextRegion.Data[nextRegion.Offset];
                source.CommitRead(1);
                leftRegion.Data[leftRegion.Offset] = leftValue;
                rightRegion.Data[rightRegion.Offset] = rightValue;
                left.CommitWrite(1);
                right.CommitWrite(1);
                if (mono != null)
                {
                    ArraySlice monoSlot = mono.GetWriteRegion(1);
                    monoSlot.Data[monoSlot.Offset] = 0.5f * (leftValue + rightValue);
                    mono.CommitWrite(1);
                }
                samplesProcessed += 2;
                continue;
            }

            if (this.mono != null)
            {
                ArraySlice monoRegion = this.mono.GetWriteRegion(samplesLeft / 2);
                for (int srcIndex = readRegion.Offset, destIndex = leftRegion.Offset;
                     srcIndex < readRegion.Offset + minSizeToCopy;
                     srcIndex += 2, ++destIndex)
                {
                    leftRegion.Data[destIndex] = readRegion.Data[srcIndex];
                    rightRegion.Data[destIndex] = readRegion.Data[srcIndex + 1];
                    monoRegion.Data[destIndex] = 0.5f * (readRegion.Data[srcIndex] + readRegion.Data[srcIndex + 1]);
                }
            }
            else
            {
                for (int srcIndex = readRegion.Offset, destIndex = leftRegion.Offset;
                     srcIndex < readRegion.Offset + minSizeToCopy;
                     srcIndex += 2, ++destIndex)
                {
                    leftRegion.Data[destIndex] = readRegion.Data[srcIndex];
                    rightRegion.Data[destIndex] = readRegion.Data[srcIndex + 1];
                }
            }

            samplesProcessed += minSizeToCopy;

            // The source advances by interleaved values, and the channel rings advance by frames.
            source.CommitRead(minSizeToCopy);
            left.CommitWrite(minSizeToCopy / 2);
            right.CommitWrite(minSizeToCopy / 2);
            if (mono != null) mono.CommitWrite(minSizeToCopy / 2);
        }

        int sampleCountProcessed = maxSizeToProcess / 2;
        // The published count is in frames, matching the reservation.
        CompleteWrite(sampleCountProcessed);

        return sampleCountProcessed;
    }

    /// <summary>
    /// Writes the same mono signal to every channel.
    /// </summary>
    /// <returns>How many samples were actually written.</returns>
    public int WriteMono(IReadableBuffer source)
    {
        // Loops because read and write regions stop at their ring ends. The right and mono rings
        // share left's index, so left's region length bounds all of them.
        int maxSizeToProcess = ReserveForWrite(source.ReadCapacity);
        int samplesLeft = maxSizeToProcess;
        while (samplesLeft > 0)
        {
            ArraySlice readRegion = source.GetReadRegion(samplesLeft);
            tempArray[0] = left.GetWriteRegion(samplesLeft);
            tempArray[1] = right.GetWriteRegion(samplesLeft);
            if (mono != null) tempArray[2] = mono.GetWriteRegion(samplesLeft);
            int minSizeToCopy = Math.Min(readRegion.Count, tempArray[0].Count);
            for (int i = 0; i < tempArray.Length; ++i)
            {
                ArraySlice writeRegion = tempArray[i];
                Array.Copy(
                    readRegion.Data, readRegion.Offset,
                    writeRegion.Data, writeRegion.Offset, minSizeToCopy);
            }
            source.CommitRead(minSizeToCopy);

            left.CommitWrite(minSizeToCopy);
            right.CommitWrite(minSizeToCopy);
            if (mono != null) mono.CommitWrite(minSizeToCopy);

            samplesLeft -= minSizeToCopy;
        }
        CompleteWrite(maxSizeToProcess);
        return maxSizeToProcess;
    }

    /// <summary>
    /// Consuming through the returned reader also advances left and right, so the stereo data stays
    /// aligned with mono.
    /// </summary>
    public IReadableBuffer GetMonoReader()
    {
        if (mono != null)
        {
            return new MonoReader(this);
        }
        throw new Exception("GetMonoReader called on StereoBuffer with mono read disabled");
    }

    /// <summary>
    /// Reads from the mono stream, reading that many samples from the other streams too.
    /// </summary>
    public int ReadMono(IWritableBuffer dest)
    {
        if (mono == null)
        {
            throw new Exception("ReadMono called on StereoBuffer with mono read disabled");
        }

        // Limited by free space in dest. The left and right rings are then skipped by the same
        // amount.
        int maxSamplesRead = ReserveForRead(dest.WriteCapacity);

        BufferExtensions.TransferFrom(dest, mono, maxSamplesRead);
        BufferExtensions.SkipRead(left, maxSamplesRead);
        BufferExtensions.SkipRead(right, maxSamplesRead);
        CompleteRead(maxSamplesRead);

        return maxSamplesRead;
    }

    public int ReadStereo(IWritableBuffer left, IWritableBuffer right)
    {
        // Limited by the fuller of the two destinations, since both must take the same count.
        int maxSamplesToRead = ReserveForRead(Math.Min(left.WriteCapacity, right.WriteCapacity));

        BufferExtensions.TransferFrom(left, this.left, maxSamplesToRead);
        BufferExtensions.TransferFrom(right, this.right, maxSamplesToRead);
        if (mono != null)
        {
            BufferExtensions.SkipRead(mono, maxSamplesToRead);
        }

        CompleteRead(maxSamplesToRead);
        return maxSamplesToRead;
    }

    /// <summary>
    /// Read this buffer as interleaved stereo. If this StereoBuffer has a mono buffer, the same
    /// amount is skipped there.
    /// </summary>
    /// <returns>How many samples were actually read.</returns>
    public int ReadInterleaved(IWritableBuffer dest)
    {
        int maxSizeToProcess = 2 * ReserveForRead(dest.WriteCapacity / 2);
        int samplesProcessed = 0;
        while (samplesProcessed < maxSizeToProcess)
        {
            int samplesLeft = maxSizeToProcess - samplesProcessed;

            ArraySlice writeRegion = dest.GetWriteRegion(samplesLeft);
            ArraySlice leftRegion = left.GetReadRegion(samplesLeft / 2);
            ArraySlice rightRegion = right.GetReadRegion(samplesLeft / 2);

            // Pairs are written only while dest has room for both values of a pair. For example, 3
            // free slots before dest wraps gives 2.
            int minSizeToCopy = Math.Min(writeRegion.Count, leftRegion.Count + rightRegion.Count) & ~1;

            if (minSizeToCopy == 0)
            {
                // A frame split across the end of the destination ring is written one value at a time.
                writeRegion.Data[writeRegion.Offset] = leftRegion.Data[leftRegion.Offset];
                dest.CommitWrite(1);
                ArraySlice nextRegion = dest.GetWriteRegion(1);
                nextRegion.Data[nextRegion.Offset] = rightRegion.Data[rightRegion.Offset];
                dest.CommitWrite(1);
                left.CommitRead(1);
                right.CommitRead(1);
                samplesProcessed += 2;
                continue;
            }

            int destIndex = writeRegion.Offset;
            for (int srcIndex = leftRegion.Offset;
                 destIndex < writeRegion.Offset + minSizeToCopy;
                 destIndex += 2, ++srcIndex)
            {
                writeRegion.Data[destIndex] = leftRegion.Data[srcIndex];
                writeRegion.Data[destIndex + 1] = rightRegion.Data[srcIndex];
            }

            samplesProcessed += minSizeToCopy;

            dest.CommitWrite(minSizeToCopy);
            left.CommitRead(minSizeToCopy / 2);
            right.CommitRead(minSizeToCopy / 2);
        }

        int sampleCountProcessed = maxSizeToProcess / 2;
        // The mono ring is skipped by the frames read so it keeps pace with the stereo rings.
        if (this.mono != null)
        {
            BufferExtensions.SkipRead(this.mono, sampleCountProcessed);
        }
        CompleteRead(sampleCountProcessed);

        return sampleCountProcessed;
    }

    public int CopyTo(StereoBuffer destination)
    {
        // Reserves for reading first and then for writing in the destination, which may get less
        // if its space shrank in between.
        int maxSamplesToRead = ReserveForRead(destination.WriteCapacity);
        int samplesReserved = maxSamplesToRead;
        // The read reservation is cut down to what the destination can take. The shortfall is
        // handed back to samplesReady.
        maxSamplesToRead = destination.ReserveForWrite(maxSamplesToRead);
        // Gives the unused reservation back. For example, 200 reserved but 150 writable returns 50
        // to the readable count.
        Interlocked.Add(ref samplesReady, samplesReserved - maxSamplesToRead);

        // These transfers move exactly the reserved count.
        BufferExtensions.TransferTo(left, destination.left, maxSamplesToRead);
        BufferExtensions.TransferTo(right, destination.right, maxSamplesToRead);
        if (mono != null)
        {
            if (destination.mono != null)
            {
                // When the destination has no mono ring, this buffer's mono ring is still skipped
                // to stay aligned with left and right.
                BufferExtensions.TransferTo(mono, destination.mono, maxSamplesToRead);
            }
            else
            {
                BufferExtensions.SkipRead(this.mono, maxSamplesToRead);
            }
        }
        else if (destination.mono != null)
        {
            throw new InvalidOperationException(
                "Trying to copy from StereoBuffer with mono disabled to a buffer with mono enabled!");
        }

        // The source frees its space and the destination publishes its samples only after all
        // transfers.
        CompleteRead(maxSamplesToRead);
        destination.CompleteWrite(maxSamplesToRead);
        return maxSamplesToRead;
    }

    /// <summary>
    /// Adds the incoming channel onto the values already in the destination, then halves them,
    /// giving (L+R)/2 after the left samples are written first.
    /// </summary>
    private static void MixdownCopy(float[] source, int sourceOffset, float[] destination, int destOffset, int sizeToCopy)
    {
        Drasaren.VectorToolsAPI.SampleCopier.AddRingBuffer(source, sourceOffset, destination, destOffset, sizeToCopy);
        for (int destEnd = destOffset + sizeToCopy, dest = destOffset; dest < destEnd; ++dest)
        {
            destination[dest] *= 0.5f;
        }
    }

    /// <summary>
    /// Reads the mono ring directly. Commits also advance left and right and update the parent's
    /// counters.
    /// </summary>
    struct MonoReader : IReadableBuffer
    {
        private readonly StereoBuffer parent;

        public MonoReader(StereoBuffer parent)
        {
            this.parent = parent;
        }

        public ArraySlice GetReadRegion(int count)
        {
            return parent.mono.GetReadRegion(count);
        }

        public void CommitRead(int count)
        {
            parent.ReserveForRead(count);

            parent.mono.CommitRead(count);
            parent.left.CommitRead(count);
            parent.right.CommitRead(count);

            parent.CompleteRead(count);
        }

        /// <summary>
        /// Mono readability matches the parent's shared readable count.
        /// </summary>
        public int ReadCapacity => parent.ReadCapacity;
    }
    #endregion API
} // class StereoBuffer
