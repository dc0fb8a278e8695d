using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Drasaren.VectorToolsAPI
{
	/// <summary>
	/// Indexes and sizes are cast through ulong to UIntPtr, where a negative int does not stay
	/// negative, so all of them must be zero or more.
	/// </summary>
	public static class SampleCopier
	{
		[DllImport("PrivarenDSP", EntryPoint = "VectorElementWiseMultiply")]
		[Obfuscation(Exclude = true)]
		private static extern void VectorElementWiseMultiply(
			[MarshalAs(UnmanagedType.LPArray)] float[] aVector1,
			UIntPtr aIndex1,
			UIntPtr aSize1,
			[MarshalAs(UnmanagedType.LPArray)] float[] aVector2,
			UIntPtr aIndex2,
			UIntPtr aSize2,
			[MarshalAs(UnmanagedType.LPArray)] float[] aDestination,
			UIntPtr aDestinationIndex,
			UIntPtr aDestinationSize);

		[DllImport("PrivarenDSP", EntryPoint = "VectorElementWiseAdd")]
		[Obfuscation(Exclude = true)]
		private static extern void VectorElementWiseAdd(
			[MarshalAs(UnmanagedType.LPArray)] float[] aVector1,
			UIntPtr aIndex1,
			UIntPtr aSize1,
			[MarshalAs(UnmanagedType.LPArray)] float[] aVector2,
			UIntPtr aIndex2,
			UIntPtr aSize2,
			[MarshalAs(UnmanagedType.LPArray)] float[] aDestination,
			UIntPtr aDestinationIndex,
			UIntPtr aDestinationSize);

		[DllImport("PrivarenDSP", EntryPoint = "VectorElementWiseSquare")]
		[Obfuscation(Exclude = true)]
		private static extern void VectorElementWiseSquare(
			[MarshalAs(UnmanagedType.LPArray)] float[] aVector1,
			UIntPtr aIndex1,
			UIntPtr aSize1,
			[MarshalAs(UnmanagedType.LPArray)] float[] aDestination,
			UIntPtr aDestinationIndex,
			UIntPtr aDestinationSize);

		[DllImport("PrivarenDSP", EntryPoint = "VectorFill")]
		[Obfuscation(Exclude = true)]
		private static extern void VectorFill(
			[MarshalAs(UnmanagedType.LPArray)] float[] aVector,
			UIntPtr aDestinationIndex,
			UIntPtr aDestinationSize,
			float aFillValue,
			int aFillCount);

		[DllImport("PrivarenDSP", EntryPoint = "VectorScalarMultiply")]
		[Obfuscation(Exclude = true)]
		private static extern void VectorScalarMultiply(
			[MarshalAs(UnmanagedType.LPArray)] float[] aVector1,
			UIntPtr aIndex1,
			UIntPtr aSize1,
			float aScalar2,
			[MarshalAs(UnmanagedType.LPArray)] float[] aDestination,
			UIntPtr aDestinationIndex,
			UIntPtr aDestinationSize);

		[DllImport("PrivarenDSP", EntryPoint = "VectorScalarAdd")]
		[Obfuscation(Exclude = true)]
		private static extern void VectorScalarAdd(
			[MarshalAs(UnmanagedType.LPArray)] float[] aVector1,
			UIntPtr aIndex1,
			UIntPtr aSize1,
			float aScalar2,
			[MarshalAs(UnmanagedType.LPArray)] float[] aDestination,
			UIntPtr aDestinationIndex,
			UIntPtr aDestinationSize);

		[DllImport("PrivarenDSP", EntryPoint = "VectorSumOfSquares")]
		[Obfuscation(Exclude = true)]
		private static extern float VectorSumOfSquares(
			[MarshalAs(UnmanagedType.LPArray)] float[] aVector1,
			UIntPtr aIndex1,
			UIntPtr aSize1);

		[DllImport("PrivarenDSP", EntryPoint = "VectorMaxValueIndex")]
		[Obfuscation(Exclude = true)]
		private static extern UIntPtr VectorMaxValueIndex(
			[MarshalAs(UnmanagedType.LPArray)] float[] aVector,
			UIntPtr aIndex,
			UIntPtr aSize);

		[DllImport("PrivarenDSP", EntryPoint = "VectorPolarToCartesian")]
		[Obfuscation(Exclude = true)]
		private static extern void VectorPolarToCartesian(
			[MarshalAs(UnmanagedType.LPArray)] float[] aVector1,
			UIntPtr aIndex1,
			UIntPtr aSize1,
			[MarshalAs(UnmanagedType.LPArray)] float[] aDestination,
			UIntPtr aDestinationIndex,
			UIntPtr aDestinationSize);

		[DllImport("PrivarenDSP", EntryPoint = "VectorCartesianToPolar")]
		[Obfuscation(Exclude = true)]
		private static extern void VectorCartesianToPolar(
			[MarshalAs(UnmanagedType.LPArray)] float[] aVector1,
			UIntPtr aIndex1,
			UIntPtr aSize1,
			[MarshalAs(UnmanagedType.LPArray)] float[] aDestination,
			UIntPtr aDestinationIndex,
			UIntPtr aDestinationSize);

		public static void Fill(float[] aVector, int aFillCount, float aFillValue, int aIndex, int aSize)
		{
			// The public order (count, value, index, size) differs from the native order (index,
			// size, value, count).
			VectorFill(aVector, (UIntPtr)(ulong)aIndex, (UIntPtr)(ulong)aSize, aFillValue, aFillCount);
		}

		/// <summary>
		/// Multiply point wise a and b and store in c
		/// c[i] = a[i] * b[i]
		/// The sizes of a, b and c are given by n
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <param name="c"></param>
		/// <param name="n"></param>
		public static void ElementWiseMultiply(float[] a, float[] b, float[] c, int n)
		{
			// All three spans start at 0 with length n, so every array needs at least n floats.
			VectorElementWiseMultiply(a, UIntPtr.Zero, (UIntPtr)(ulong)n, b, UIntPtr.Zero, (UIntPtr)(ulong)n, c, UIntPtr.Zero, (UIntPtr)(ulong)n);
		}

		/// <summary>
		/// Point-wise square
		/// aDestination[i] = aVector1[i] * aVector1[i]
		/// </summary>
		/// <param name="aVector1"></param>
		/// <param name="aDestination"></param>
		/// <param name="n"></param>
		public static void ElementWiseSquare(float[] aVector1, float[] aDestination, int n)
		{
			VectorElementWiseSquare(aVector1, UIntPtr.Zero, (UIntPtr)(ulong)n, aDestination, UIntPtr.Zero, (UIntPtr)(ulong)n);
		}

		/// <summary>
		/// Adds each element of aVector to the matching element of aVector2, storing into aVector2
		/// aVector2[aIndex2 + i] += aVector[aIndex + i]
		/// for aSize elements
		/// </summary>
		/// <param name="aVector"></param>
		/// <param name="aIndex"></param>
		/// <param name="aVector2"></param>
		/// <param name="aIndex2"></param>
		/// <param name="aSize"></param>
		public static void AddRingBuffer(float[] aVector, int aIndex, float[] aVector2, int aIndex2, int aSize)
		{
			// aVector2 is both the second input and the destination, so the sum accumulates in
			// place.
			VectorElementWiseAdd(aVector, (UIntPtr)(ulong)aIndex, (UIntPtr)(ulong)aSize, aVector2, (UIntPtr)(ulong)aIndex2, (UIntPtr)(ulong)aSize, aVector2, (UIntPtr)(ulong)aIndex2, (UIntPtr)(ulong)aSize);
		}

		/// <summary>
		/// Adds a scalar to every value
		/// c[i] += s
		/// </summary>
		/// <param name="c"></param>
		/// <param name="s"></param>
		/// <param name="n"></param>
		public static void AddScalar(float[] c, float s, int n)
		{
			// Source and destination are the same array, so c is changed in place.
			VectorScalarAdd(c, UIntPtr.Zero, (UIntPtr)(ulong)n, s, c, UIntPtr.Zero, (UIntPtr)(ulong)n);
		}

		/// <summary>
		/// Multiplies vector by scalar
		/// c[i] *= s
		/// </summary>
		/// <param name="c"></param>
		/// <param name="s"></param>
		/// <param name="n"></param>
		public static void MultiplyScalar(float[] c, float s, int n)
		{
			VectorScalarMultiply(c, UIntPtr.Zero, (UIntPtr)(ulong)n, s, c, UIntPtr.Zero, (UIntPtr)(ulong)n);
		}

		public static float SumOfSquares(float[] aVector, int aIndex, int aSize)
		{
			// aSize is an end index, not a length: aIndex 3 with aSize 10 covers the 7 values at 3
			// to 9.
			return VectorSumOfSquares(aVector, (UIntPtr)(ulong)aIndex, (UIntPtr)(ulong)(aSize - aIndex));
		}

		public static int MaxValueIndex(float[] aVector, int aIndex, int aSize)
		{
			// Same end-index convention as SumOfSquares.
			return (int)(uint)VectorMaxValueIndex(aVector, (UIntPtr)(ulong)aIndex, (UIntPtr)(ulong)(aSize - aIndex));
		}

		/// <summary>
		/// Sum of squares over aCount values starting at aIndex, ringbuffer style wrapping around at aSize
		/// </summary>
		/// <param name="aVector"></param>
		/// <param name="aSize"></param>
		/// <param name="aIndex"></param>
		/// <param name="aCount"></param>
		/// <returns></returns>
		public static float WrappedSumOfSquares(float[] aVector, int aSize, int aIndex, int aCount)
		{
			// number of contiguous values before the wrap
			int c1 = Math.Min(aSize - aIndex, aCount);

			int end = aCount - c1;

			// The third argument is an end index. Example: aSize 8, aIndex 6, aCount 5 sums
			// indexes 6 and 7 here (c1 = 2), then 0 to 2 below (end = 3).
			float s1 = SumOfSquares(aVector, aIndex, aIndex + c1);

			// No second call when the span does not reach the wrap point.
			float s2 = end > 0 ? SumOfSquares(aVector, 0, end) : 0;

			float s = s1 + s2;
			return s;
		}

		/// <summary>
		/// x + yi -> mag + phase, destructive, (N/2) range = (size * 2, size * 2 + range) (can be cropped by default)
		/// </summary>
		/// <param name="input"></param>
		/// <param name="start"></param>
		/// <param name="range"></param>
		public static void ToPolar(float[] input, int start = 0, int range = 0x7fffffff)
		{
			// crop by actual size
			range = Math.Min(input.Length / 2 - start, range);
			// start and range count complex pairs, so the native side gets float offsets 2 * start
			// and 2 * range; with the default range, 1024 floats and start 10 give 502 pairs.
			VectorCartesianToPolar(input, (UIntPtr)(ulong)(2 * start), (UIntPtr)(ulong)(2 * range), input, (UIntPtr)(ulong)(2 * start), (UIntPtr)(ulong)(2 * range));
		}

		/// <summary>
		/// mag + phase -> x + yi, destructive, (size range) (can be cropped by default)
		/// </summary>
		/// <param name="input"></param>
		/// <param name="start"></param>
		/// <param name="range"></param>
		public static void ToCartesian(float[] input, int start = 0, int range = 0x7fffffff)
		{
			// crop by actual size
			range = Math.Min(input.Length / 2 - start, range);
			// Same pair-based cropping as ToPolar.
			VectorPolarToCartesian(input, (UIntPtr)(ulong)(2 * start), (UIntPtr)(ulong)(2 * range), input, (UIntPtr)(ulong)(2 * start), (UIntPtr)(ulong)(2 * range));
		}

		/// <summary>
		/// Smallest of the read span, the write span and the count
		/// </summary>
		/// <param name="aReadStart"></param>
		/// <param name="aReadEnd"></param>
		/// <param name="aWriteStart"></param>
		/// <param name="aWriteEnd"></param>
		/// <param name="aCount"></param>
		/// <returns></returns>
		public static int MinimumSpan(int aReadStart, int aReadEnd, int aWriteStart, int aWriteEnd, int aCount)
		{
			int readSpan = aReadEnd - aReadStart;
			int writeSpan = aWriteEnd - aWriteStart;
			int span = readSpan < writeSpan ? readSpan : writeSpan;
			return aCount < span ? aCount : span;
		}

		/// <summary>
		/// Distance from index to target in a ring buffer of the given size
		/// </summary>
		/// <param name="index"></param>
		/// <param name="target"></param>
		/// <param name="max"></param>
		public static int RingDistance(int index, int target, int max)
		{
			int r = target - index;
			if (r < 0)
			{
				// Wraps once only, so index and target must already lie in [0, max); equal indexes
				// give 0, never max. Index 6, target 2, max 8 gives 4.
				r += max;
			}
			
			return r;
		}

		/// <summary>
		/// Copy aCount values from the ring buffer aSrc, starting at aStart and wrapping at aEnd,
		/// into the ring buffer aDst, starting at aWriteIndex and wrapping at aWriteEnd
		/// 
		/// Note index limits are not checked
		/// </summary>
		/// <param name="aSrc"></param>
		/// <param name="aStart"></param>
		/// <param name="aEnd"></param>
		/// <param name="aDst"></param>
		/// <param name="aWriteIndex"></param>
		/// <param name="aWriteEnd"></param>
		/// <param name="aCount"></param>
		public static void CopyRingBuffer(float[] aSrc, int aStart, int aEnd, float[] aDst, int aWriteIndex, int aWriteEnd, int aCount)
		{
			// Each pass copies up to the nearer wrap point of the two buffers. Source end 8 from
			// 6, destination end 5 from 4, count 4: copies 1, then 1, then 2.
			while (aCount > 0)
			{
				// how many to write at most into dst
				int dstWritable = Math.Min(aWriteEnd - aWriteIndex, aCount);

				// how many to read at most from src
				int srcReadable = Math.Min(aEnd - aStart, aCount);

				int copyCount = Math.Min(dstWritable, srcReadable);

				int availableSrcDstactedIndex = aStart + copyCount;

				for (; aStart != availableSrcDstactedIndex; aStart++, aWriteIndex++)
				{
					aDst[aWriteIndex] = aSrc[aStart];
				}

				aCount -= copyCount;

				// Both rings wrap to 0, so each buffer spans 0 to its end; aStart must not exceed
				// aEnd, nor aWriteIndex aWriteEnd, or copyCount goes negative.
				if (aStart == aEnd)
				{
					aStart = 0;
				}

				if (aWriteIndex == aWriteEnd)
				{
					aWriteIndex = 0;
				}
			}
		}

		public static int WriteRingBuffer(float[] src, int count, float [] aDst, int aWriteSize, int aWriteIndex)
		{
			for (int i = 0; i != count; ++i)
			{
				aDst[aWriteIndex] = src[i];

				aWriteIndex++;

				// Wraps only on an exact hit, so aWriteIndex must start below aWriteSize.
				if (aWriteIndex == aWriteSize)
				{
					aWriteIndex = 0;
				}
			}
			
			// Returns the next write position so calls can be chained; count 0 returns aWriteIndex
			// unchanged.
			return aWriteIndex;
		}

		public static int ReadRingBuffer(float[] dst, int count, float[] aSrc, int aReadSize, int aReadIndex)
		{
			for (int i = 0; i != count; ++i)
			{
				dst[i] = aSrc[aReadIndex];

				++aReadIndex;

				// Wraps only on an exact hit, so aReadIndex must start below aReadSize.
				if (aReadIndex == aReadSize)
				{
					aReadIndex = 0;
				}
			}

			// Returns the next read position for the following call.
			return aReadIndex;
		}

		public static bool AreEqualWithinTolerance(float[] a, float[] b, float epsilon)
		{
			if (a.Length != b.Length)
			{
				return false;
			}

			for (int i = 0; i != a.Length; ++i)
			{
				float diff = a[i] - b[i];
				diff = diff >= 0 ? diff : -diff;
				if (diff > epsilon)
				{
					return false;
				}
			}

			return true;
		}

		public static bool IsWithinRelativeTolerance(float[] a, float[] b, float epsilon)
		{
			if (a.Length != b.Length)
			{
				return false;
			}

			// a[0] is read before the loop, so two empty arrays throw instead of comparing equal.
			float amin = a[0];
			float amax = a[0];
			float maxDiff = 0;

			for (int i = 0; i != a.Length; ++i)
			{
				if (amin > a[i])
				{
					amin = a[i];
				}
				if (amin > b[i])
				{
					amin = b[i];
				}
				if (amax < a[i])
				{
					amax = a[i];
				}
				if (amax < b[i])
				{
					amax = b[i];
				}

				float diff = a[i] - b[i];
				diff = diff >= 0 ? diff : -diff;
				if (maxDiff < diff)
				{
					maxDiff = diff;
				}
			}

			// && binds tighter than ||. The largest difference is taken relative to the value
			// range of both arrays: range 0 to 10 with a largest difference of 0.5 gives 0.05.
			// Constant, identical arrays give 0/0 = NaN, which passes.
			if (amin == amax && maxDiff > 0 || maxDiff / (amax - amin) > epsilon)
			{
				return false;
			}

			return true;
		}
	}
}
