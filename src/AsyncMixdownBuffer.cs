/*
 * Mixes several independent producers into one ring buffer. Each writer from GetWriter adds its
 * samples into the shared Samples array at its own write position. The reader may take only as
 * many samples as the slowest writer has supplied. Reads zero the consumed samples so later writes
 * mix into silence, and any write or read drops the cached ready count.
 */
using System;
using System.Collections.Generic;
using Drasaren.VectorToolsAPI;

public class AsyncMixdownBuffer : RingBufferBase, IReadableBuffer
{
	private int readIndex;

	private int? _samplesReady;

	private readonly List<AsyncMixdownBuffer.Writer> writers = new List<AsyncMixdownBuffer.Writer>();

	/// <summary>
	/// The minimum AvailableSamples over all writers is computed lazily and cached until a write,
	/// read or Clear resets it; with no writers it is int.MaxValue.
	/// </summary>
	private int SamplesReady
	{
		get
		{
			if (this._samplesReady == null)
			{
				int num = int.MaxValue;
				for (int i = 0; i < this.writers.Count; i++)
				{
					if (this.writers[i].AvailableSamples < num)
					{
						num = this.writers[i].AvailableSamples;
					}
				}
				this._samplesReady = new int?(num);
			}
			return this._samplesReady.Value;
		}
	}

	public AsyncMixdownBuffer(int capacity) : base(capacity)
	{
	}

	public IProcessor GetWriter()
	{
		AsyncMixdownBuffer.Writer writer = new AsyncMixdownBuffer.Writer(this);
		this.writers.Add(writer);
		return writer;
	}

	public void Clear()
	{
		this.readIndex = 0;
		this._samplesReady = null;
		foreach (AsyncMixdownBuffer.Writer writer in this.writers)
		{
			writer.Reset();
		}
	}

	public ArraySlice GetReadRegion(int count)
	{
		// The region never wraps because it is clamped to the end of the array: BufferSize 1024,
		// readIndex 1000 and count 100 give a slice of 24 samples.
		int num = Math.Min(count, this.BufferSize - this.readIndex);
		return new ArraySlice(this.Samples, this.readIndex, num);
	}

	public void CommitRead(int count)
	{
		Array.Clear(this.Samples, this.readIndex, count);
		this.AdvanceIndex(ref this.readIndex, count);
		for (int i = 0; i < this.writers.Count; i++)
		{
			this.writers[i].AvailableSamples -= count;
		}
		this._samplesReady = null;
	}

	public int ReadCapacity
	{
		get
		{
			return this.SamplesReady;
		}
	}

	private class Writer : IProcessor, IProcessor<EmptyParameters>
	{
		public int AvailableSamples;

		private AsyncMixdownBuffer parent;

		private int writeIndex;

		public Writer(AsyncMixdownBuffer parent)
		{
			this.parent = parent;
			this.writeIndex = parent.readIndex;
		}

		public void Reset()
		{
			this.writeIndex = this.parent.readIndex;
			this.AvailableSamples = 0;
		}

		public int Process(ArraySlice data, EmptyParameters p)
		{
			int num = this.parent.BufferSize - this.AvailableSamples;
			int num2 = this.parent.BufferSize - this.writeIndex;
			// This is limited by the writer's free space and by the distance to the array end;
			// with 1024 slots, 1000 available and writeIndex 1010, at most 14 samples are added.
			int num3 = Math.Min(data.Count, Math.Min(num, num2));
			SampleCopier.AddRingBuffer(data.Data, data.Offset, this.parent.Samples, this.writeIndex, num3);
			this.parent._samplesReady = null;
			this.AvailableSamples += num3;
			this.parent.AdvanceIndex(ref this.writeIndex, num3);
			return num3;
		}
	}
}
