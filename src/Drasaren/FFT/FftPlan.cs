/*
 * Wraps one native real-FFT plan. The private constructor, reached through Create, asks the native
 * library for a plan sized to inputSize. Forward and Inverse then transform the caller's array in
 * place, from offset zero over exactly that many samples. The finalizer hands the plan back to the
 * native side.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Drasaren.FFT
{
	public class FftPlan
	{
		readonly UIntPtr m_FFT;
		readonly int m_InputSize;

		[DllImport("PrivarenDSP", EntryPoint = "FFTInit")]
		[Obfuscation(Exclude = true)]
		internal static extern UIntPtr FFTInit(int inputSize);

		[DllImport("PrivarenDSP", EntryPoint = "FFTDestroy")]
		[Obfuscation(Exclude = true)]
		internal static extern void FFTDestroy(UIntPtr fft);

		[DllImport("PrivarenDSP", EntryPoint = "FFTForwardReal")]
		[Obfuscation(Exclude = true)]
		internal static extern void FFTForwardReal(
			UIntPtr fft,
			[MarshalAs(UnmanagedType.LPArray)] float[] data,
			UIntPtr offset,
			UIntPtr nSamples);

		[DllImport("PrivarenDSP", EntryPoint = "FFTInverseReal")]
		[Obfuscation(Exclude = true)]
		internal static extern void FFTInverseReal(
			UIntPtr fft,
			[MarshalAs(UnmanagedType.LPArray)] float[] data,
			UIntPtr offset,
			UIntPtr nSamples);

		FftPlan(int inputSize)
		{
			m_InputSize = inputSize;

			m_FFT = FFTInit(inputSize);
		}

		public static FftPlan Create(int inputSize)
		{
			return new FftPlan(inputSize);
		}

		public void Forward(float[] data)
		{
			// The count passed is the plan's size, not data.Length; FftPlanCache keys plans by
			// data.Length, so on that path the two agree.
			FFTForwardReal(m_FFT, data, UIntPtr.Zero, (UIntPtr)(ulong)m_InputSize);
		}

		public void Inverse(float[] data)
		{
			FFTInverseReal(m_FFT, data, UIntPtr.Zero, (UIntPtr)(ulong)m_InputSize);
		}

		~FftPlan()
		{
			FFTDestroy(m_FFT);
		}
	}
}
