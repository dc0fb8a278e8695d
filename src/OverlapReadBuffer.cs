/*
 * Turns a stream of full-length frames into overlapping output: ProcessInput windows each frame,
 * passes it to the ring buffer through CopyRange, then moves the write position back so the next
 * frame starts only hopSize samples later. Readers take samples with GetReadRegion and CommitRead,
 * which applies ClearRange to the consumed samples.
 */
using System;
using Drasaren;
using Drasaren.VectorToolsAPI;

/// <summary>
/// Applies a window to incoming frames and writes them to a ring buffer, advancing by the hop size.
/// </summary>
public class OverlapReadBuffer : IReadableBuffer {

    readonly RingBuffer _ringBuffer;

    readonly float[] _window;
    readonly int _windowLength;
    readonly int _hopSize;

    public OverlapReadBuffer(
        int capacity,
        float[] window,
        int? hopSize = null) {

        this._ringBuffer = new RingBuffer(capacity);

        this._window = window;
        this._windowLength = window.Length;
        // Without a hop size the frames overlap by half, e.g. a 1024-sample window advances 512
        // samples per frame.
        this._hopSize = hopSize == null ? window.Length / 2 : hopSize.Value;
    }

    static readonly BufferExtensions.ArrayOperation _clearOperation = ClearRange;
    static readonly BufferExtensions.ArrayToArrayOperation _copyOperation = CopyRange;


    public void Clear() {
        _ringBuffer.Clear();
    }

    readonly ArrayReadBuffer _readBuffer = new ArrayReadBuffer(null, 0, int.MaxValue);

    public int ProcessInput(float[] input) {
        // The window is applied in place, so the caller's input array is changed; it must hold at
        // least the window length.
        SampleCopier.ElementWiseMultiply(input, _window, input, _windowLength);

        BufferExtensions.PerformReadingArrayOperation(_readBuffer.SetBuffer(input, 0, int.MaxValue), _ringBuffer, _copyOperation, _windowLength);

        // Moving back by window length minus hop makes the next frame overlap this one's tail, so
        // the net advance per call is the hop size that is returned.
        _ringBuffer.RewindWrite(_windowLength - _hopSize);

        return _hopSize;
    }

    public ArraySlice GetReadRegion(int maxCount) => _ringBuffer.GetReadRegion(maxCount);

    public void CommitRead(int count) => BufferExtensions.ReadEach(_ringBuffer, _clearOperation, count);

    public int ReadCapacity => _ringBuffer.ReadCapacity;

    static void ClearRange(float[] data, int offset, int count) {
        Array.Clear(data, offset, count);
    }

    static void CopyRange(float[] source, int sourceOffset, float[] destination, int destinationOffset, int count) {
        SampleCopier.AddRingBuffer(source, sourceOffset, destination, destinationOffset, count);
    }
}
