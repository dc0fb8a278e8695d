/*
 * Declares native vector routines and routes real FFT calls through one shared FftPlan per array
 * length. ForwardReal and InverseReal look up the plan keyed by the array's length and create it
 * on first use, so the first call for a new length pays for native plan setup. WarmPlan lets
 * callers pay that cost ahead of time. Plans sit in a static dictionary that nothing in this class
 * removes from, so each plan lives for the rest of the process.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Drasaren.FFT
{
	/// <summary>
	/// Native vector routines and a cache of native FFT plans keyed by input size.
	/// </summary>
	[Obsolete("Use FFTHandle instead")]
	public static class FftPlanCache
	{
		/// <summary>
		/// These imports are public, so callers bind straight to the native entry points. Arrays
		/// cross as raw pointers, so the counts and strides given are the only bound on what the
		/// native code reads or writes.
		/// </summary>
		[DllImport("PrivarenDSP", EntryPoint = "vDSP_vmul_Drasaren")]
		[Obfuscation(Exclude = true)]
		[Obsolete("Use VectorAPI instead")]
		public static extern void vDSP_vmul_Drasaren(
			[MarshalAs(UnmanagedType.LPArray)] float[] source1,
			int stride1,
			[MarshalAs(UnmanagedType.LPArray)] float[] source2,
			int stride2,
			[MarshalAs(UnmanagedType.LPArray)] float[] result,
			int resultStride,
			int count);

		[DllImport("PrivarenDSP", EntryPoint = "vDSP_vsadd_Drasaren")]
		[Obfuscation(Exclude = true)]
		[Obsolete("Use VectorAPI instead")]
		public static extern void vDSP_vsadd_Drasaren(
			[MarshalAs(UnmanagedType.LPArray)] float[] source,
			int sourceStride,
			float scalar,
			[MarshalAs(UnmanagedType.LPArray)] float[] result,
			int resultStride,
			int count);

		[DllImport("PrivarenDSP", EntryPoint = "vDSP_sve_Drasaren")]
		[Obfuscation(Exclude = true)]
		[Obsolete("Use VectorAPI instead")]
		public static extern float vDSP_sve_Drasaren(
			[MarshalAs(UnmanagedType.LPArray)] float[] source,
			int stride,
			int count);

		[DllImport("PrivarenDSP", EntryPoint = "vDSP_svesq_Drasaren")]
		[Obfuscation(Exclude = true)]
		[Obsolete("Use VectorAPI instead")]
		public static extern float vDSP_svesq_Drasaren(
			[MarshalAs(UnmanagedType.LPArray)] float[] source, 
			int stride, 
			int count);

		[DllImport("PrivarenDSP", EntryPoint = "vDSP_vsmul_Drasaren")]
		[Obfuscation(Exclude = true)]
		[Obsolete("Use VectorAPI instead")]
		public static extern void vDSP_vsmul_Drasaren(
			[MarshalAs(UnmanagedType.LPArray)] float[] source, 
			int sourceStride, 
			float scalar, 
			[MarshalAs(UnmanagedType.LPArray)] float[] result, 
			int resultStride, 
			int count);

		[DllImport("PrivarenDSP", EntryPoint = "vDSP_vsq_Drasaren")]
		[Obfuscation(Exclude = true)]
		[Obsolete("Use VectorAPI instead")]
		public static extern void vDSP_vsq_Drasaren(
			[MarshalAs(UnmanagedType.LPArray)] float[] source, 
			int sourceStride, 
			[MarshalAs(UnmanagedType.LPArray)] float[] result, 
			int resultStride, 
			int count);

		[DllImport("PrivarenDSP", EntryPoint = "vvcosf_Drasaren")]
		[Obfuscation(Exclude = true)]
		[Obsolete("Use VectorAPI instead")]
		public static extern void vvcosf_Drasaren(
			[MarshalAs(UnmanagedType.LPArray)] float[] result,
			[MarshalAs(UnmanagedType.LPArray)] float[] source,
			int count);

		[DllImport("PrivarenDSP", EntryPoint = "vvsinf_Drasaren")]
		[Obfuscation(Exclude = true)]
		[Obsolete("Use VectorAPI instead")]
		public static extern void vvsinf_Drasaren(
			[MarshalAs(UnmanagedType.LPArray)] float[] result,
			[MarshalAs(UnmanagedType.LPArray)] float[] source,
			int count);

		[DllImport("PrivarenDSP", EntryPoint = "vvatan2f_Drasaren")]
		[Obfuscation(Exclude = true)]
		[Obsolete("Use VectorAPI instead")]
		public static extern void vvatan2f_Drasaren(
			[MarshalAs(UnmanagedType.LPArray)] float[] result, 
			[MarshalAs(UnmanagedType.LPArray)] float[] y, 
			[MarshalAs(UnmanagedType.LPArray)] float[] x, 
			int count);

		[DllImport("PrivarenDSP", EntryPoint = "vvsqrtf_Drasaren")]
		[Obfuscation(Exclude = true)]
		[Obsolete("Use VectorAPI instead")]
		public static extern void vvsqrtf_Drasaren(
			[MarshalAs(UnmanagedType.LPArray)] float[] result, 
			[MarshalAs(UnmanagedType.LPArray)] float[] source, 
			int count);

		[DllImport("PrivarenDSP", EntryPoint = "vDSP_rmsqv_Drasaren")]
		[Obfuscation(Exclude = true)]
		[Obsolete("Use VectorAPI instead")]
		public static extern float vDSP_rmsqv_Drasaren(
			[MarshalAs(UnmanagedType.LPArray)] float[] source,
			int stride,
			int count);

		[DllImport("PrivarenDSP", EntryPoint = "vDSP_vfill_Drasaren")]
		[Obfuscation(Exclude = true)]
		[Obsolete("Use VectorAPI instead")]
		public static extern void vDSP_vfill_Drasaren(
			[MarshalAs(UnmanagedType.LPArray)] float[] destination,
			int offset,
			float value,
			int stride,
			int count);

		[DllImport("PrivarenDSP", EntryPoint = "calcLambdaWithIndexTables_C")]
		[Obfuscation(Exclude = true)]
		public static extern void calcLambdaWithIndexTables_C(
			[MarshalAs(UnmanagedType.LPArray)] float[] data,
			int offset,
			int size,
			[MarshalAs(UnmanagedType.LPArray)] int[] swapTable,
			[MarshalAs(UnmanagedType.LPArray)] float[] realTable,
			[MarshalAs(UnmanagedType.LPArray)] float[] imagTable,
			[MarshalAs(UnmanagedType.LPArray)] int[] indexTable1,
			[MarshalAs(UnmanagedType.LPArray)] int[] indexTable2);

		/// <summary>
		/// Maps a transform length to its plan. Because entries are never removed, cached plans
		/// stay reachable and their finalizers do not run.
		/// </summary>
		static Dictionary<int, FftPlan> s_FFTs = new Dictionary<int, FftPlan>();

		static FftPlan GetFFT(int n)
		{
			FftPlan fft;
			// On a miss a plan is built and stored under n. Two calls with n = 512 share one plan,
			// while 512 and 1024 get separate plans.
			if (!s_FFTs.TryGetValue(n, out fft))
			{
				fft = FftPlan.Create(n);
				s_FFTs[n] = fft;
			}

			return fft;
		}

		/// <summary>
		/// Creates and caches the plan for the given size if there is none yet
		/// </summary>
		/// <param name="n"></param>
		public static void WarmPlan(int n)
		{
			// The returned plan is discarded; only the caching side effect matters.
			FftPlanCache.GetFFT(n);
		}

		/// <summary>
		/// In place forward real FFT, overwrites data
		/// </summary>
		/// <param name="data">real input, overwritten with the result</param>
		public static void ForwardReal(float[] data)
		{
			// The plan is chosen by data.Length, so an array of 1024 floats uses the 1024-size
			// plan, and that plan's fixed sample count then matches the array.
			FftPlanCache.GetFFT(data.Length).Forward(data);
		}

		public static void InverseReal(float[] data)
		{
			// Uses the same lookup as ForwardReal, so a forward and inverse pair on arrays of
			// equal length reuse one plan.
			FftPlanCache.GetFFT(data.Length).Inverse(data);
		}

		public static void ReservePlan(int i)
		{
			
		}
	}
}
