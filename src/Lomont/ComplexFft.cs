using System;
using UnityEngine;

namespace Lomont
{
	/// <summary>
	/// Radix-2 floating point FFT working in place on interleaved complex data
	/// (real, imaginary, real, imaginary, ...).
	/// </summary>
	public partial class ComplexFft
	{
		public ComplexFft()
		{
			normalize = 0; //1/N
			convention = 1; // forward is e^-j
		}

		public ComplexFft(int length) : this()
		{
			InitTables(length);
		}

		/// <summary>
		/// Forward/backwards iterative FFT
		/// </summary>
		/// <param name="c"></param>
		/// <param name="isForward"></param>
		public void Butterfly(float[] c, bool isForward)
		{
			int size = c.Length;
			// Subtraction binds tighter than &, so this is size & (size - 1), which is zero only
			// for powers of two and for zero.
			if (((size & size - 1) != 0))
			{
				throw new ArgumentException("data length " + size + " in FFT is not a power of 2");
			}

			//number of complex values
			size /= 2;

			//Decimate in time FFT requires bit-swap permutation at start
			BitSwapPermutation(c, size);

			float w = isForward ? convention : -convention;

			//decimate in time creation
			for (int m = 1; m < size; m <<= 1)
			{
				int mm = 2 * m;

				// The twiddle step per stage is pi/m: pi for m = 1, pi/2 for m = 2, pi/4 for m =
				// 4.
				float ea = w * 3.1415927f / m; //angle of e^jea factor to rotate by

				float wr = 1; //current w factor, just real
				float wi = 0;

				float ca = Mathf.Cos(ea); //factor for iterative computation
				float sa = Mathf.Sin(ea);

				for (int b = 0; b < mm; b += 2)
				{
					for (int y = b; y < 2 * size; y += 2 * mm) //y is index into the data to process
					{
						int j = y + mm; //index into second set of data to process

						//multiply by w factor
						float tr = wr * c[j] - wi * c[j + 1];
						float ti = wi * c[j] + wr * c[j + 1];
						//(tr,ti) are the real and imaginary parts of w*data[j]

						//next, combine this pair
						c[j] = c[y] - tr;
						c[j + 1] = c[y + 1] - ti;
						c[y] = c[y] + tr;
						c[y + 1] = c[y + 1] + ti;
					}
					float wtemp = wr;
					//iterate w around the unit circle by factors ca and sa.
					wr = wr * ca - wi * sa;
					wi = wi * ca + wtemp * sa;
				}
			}

			//normalize if appropriate
			Normalize(c, size, isForward);
		}

		/// <summary>
		/// Forward/backwards FFT using precomputed sin/cos tables
		/// </summary>
		/// <param name="c"></param>
		/// <param name="isForward"></param>
		public void ButterflyWithTables(float[] c, bool isForward)
		{
			int n = c.Length;
			if (((n & n - 1) != 0))
			{
				throw new ArgumentException("data length " + n + " in FFT is not a power of 2");
			}

			int fullN = n; //full number of reals to process
			n >>= 1;

			BitSwapPermutation(c, n);

			//init the sine and cos arrays
			if (m_cos == null || m_cos.Length < n)
			{
				InitTables(n);
			}

			float w = isForward ? convention : -convention;

			int m = 1;
			int index = 0;
			while (n > m)
			{
				// Unlike Butterfly, m counts floats here, so m = 2 is the first stage, with pairs
				// one complex value apart.
				m <<= 1;
				int mm = m << 1;

				//do parts of the FFT with these factors
				for (int last = 0; last < m; last += 2)
				{
					float wr = m_cos[index];
					// The same tables serve both directions; only the sign of the sine flips with
					// w.
					float wi = w * m_sin[index];
					index++;
					for (int j = last; j < fullN; j += mm)
					{
						int fjm = j + m;
						float tr = wr * c[fjm] - wi * c[fjm + 1];
						float ti = wi * c[fjm] + wr * c[fjm + 1];
						c[fjm] = c[j] - tr;
						c[fjm + 1] = c[j + 1] - ti;
						c[j] += tr;
						c[j + 1] += ti;
					}
				}
			}

			Normalize(c, n, isForward);
		}

		/// <summary>
		/// FFT of a real vector of power of two length, computed in place
		/// with a complex FFT of half the length. Forward output is packed.
		/// </summary>
		/// <param name="c"></param>
		/// <param name="isForward"></param>
		public void RealTransform(float[] c, bool isForward)
		{
			int n = c.Length;
			if (((n & n - 1) != 0))
			{
				throw new ArgumentException("data length " + n + " in FFT is not a power of 2");
			}

			// normal is +1 forward and -1 inverse; it flips the sign of the twiddle terms in the
			// loop below.
			float normal = -1;
			if (isForward)
			{
				// Forward runs the half-length complex transform first and unpacks after; inverse
				// repacks first and transforms last.
				ButterflyWithTables(c, true);
				normal = 1;

				if (this.normalize != 1)
				{
					float normf = Mathf.Pow(2, (this.normalize - 1) / 2);
					for (int i = 0; i < c.Length; i++)
					{
						c[i] = c[i] * normf;
					}
				}
			}

			//step 2: multiply by exp()
			float h = this.convention * normal * 2 * 3.1415927f / n;
			float cosh = Mathf.Cos(h);
			float sinh = Mathf.Sin(h);
			float chi = cosh;
			float shi = sinh;

			int mid = n / 2;
			int y1 = n - 2;
			// Bin i pairs with its mirror n - i (both float indexes): for n = 8, i = 2 pairs with
			// 6, then i = 4 meets itself.
			for (int i = 2; i <= mid; i += 2)
			{
				float c1 = c[y1];
				float c2 = c[y1 + 1];
				float c3 = c[i];
				float c4 = c[i + 1];

				float cc1 = (c3 - c1) * shi;
				float cc2 = (c4 + c2) * chi;
				float cc3 = (c3 - c1) * chi;
				float cc4 = (c4 + c2) * shi;
				float cc5 = c3 + c1;
				float cc6 = c4 - c2;

				c[i] = 0.5f * (cc5 + normal * (cc1 + cc2));
				c[i + 1] = 0.5f * (cc6 + normal * (cc4 - cc3));
				c[y1] = 0.5f * (cc5 - normal * (cc2 + cc1));
				c[y1 + 1] = 0.5f * (normal * (cc4 - cc3) - cc6);

				float chit = chi;
				chi = chi * cosh - shi * sinh;
				shi = chit * sinh + shi * cosh;
				y1 -= 2;
			}

			//step 3: reflect and finalize
			if (isForward)
			{
				// Bins 0 and n/2 are both real, so they share the first slot: c[0] gets the sum,
				// c[1] the difference.
				float old = c[0];
				c[0] = c[0] + c[1];
				c[1] = old - c[1];
			}
			else
			{
				float old = c[0];
				c[0] = 0.5f * (old + c[1]);
				c[1] = 0.5f * (old - c[1]);

				ButterflyWithTables(c, false);

				float normf = Mathf.Pow(2, -(this.normalize + 1) / 2) * 2;
				int len = c.Length;
				for (int i = 0; i != len; i++)
				{
					c[i] *= normf;
				}
			}
		}

		/// <summary>
		/// take a packed fft array and write the frequency magnitudes
		/// in place, from index 2 up to half the array length
		/// </summary>
		/// <param name="a"></param>
		public void ComputeMagnitudes(float[] a)
		{
			int n = a.Length;
			int n2 = n / 2;

			// Bin k sits at a[2k], a[2k+1]; reads run twice as far as writes, so no input is
			// overwritten before it is read. a[0] and a[1] are left unchanged.
			int s = 4;
			for (int i = 2; i != n2; i++)
			{
				int j = s + 1;
				a[i] = Mathf.Sqrt(a[s] * a[s] + a[j] * a[j]);
				s = s + 2;
			}
		}

		/// <summary>
		/// Fill freqRange with the frequencies of the FFT bins
		/// </summary>
		/// <param name="n"></param>
		/// <param name="sampleHertz"></param>
		/// <param name="freqRange"></param>
		public void FillFrequencies(int n, int sampleHertz, float[] freqRange)
		{
			freqRange[0] = 0;
			freqRange[1] = 0;

			// freqRange[i] ends up as (i - 1) * da: n = 1024 at 44100 Hz gives da of about 43.07
			// Hz.
			float da = sampleHertz / (float)n;
			for (int i = 2; i != freqRange.Length; i++)
			{
				freqRange[i] = freqRange[i - 1] + da;
			}
		}

		private void Normalize(float[] data, int n, bool isForward)
		{
			int ll = data.Length;
			if ((isForward && this.normalize != 1))
			{
				//normalize if forward and forward normalized
				float normf = Mathf.Pow(n, (this.normalize - 1) / 2);
				for (int i = 0; i != ll; i++)
				{
					data[i] *= normf;
				}
			}

			if ((!isForward && this.normalize != -1))
			{
				//normalize if inverse and inverse normalized
				float normf = Mathf.Pow(n, (-(this.normalize + 1) / 2));
				for (int i = 0; i != ll; i++)
				{
					data[i] *= normf;
				}
			}
		}

		//Cos and sin arrays used in computing FFTs
		private float[] m_cos = null;
		private float[] m_sin = null;

		void InitTables(int n)
		{
			m_cos = new float[n];
			m_sin = new float[n];
			int N = n;
			int ii = 1;
			int ll = 0;
			for (; N > ii; ii = 2 * ii)
			{
				int mm = 2 * ii;
				float ea = 3.1415927f / ii; //angle of rotation
				float wr = 1; //current complex value
				float wi = 0;

				//discretization of differential equation representing e^jwt
				float sn = Mathf.Sin(ea);
				float cs = Mathf.Sin(ea / 2);
				// cos(ea) - 1 written as -2 sin²(ea/2); adding wr and wi back below rotates by
				// e^(j·ea) through a small increment.
				cs = -2 * cs * cs;

				for (int y = 0; y < mm; y += 2)
				{
					m_cos[ll] = wr;
					m_sin[ll++] = wi;

					//iterate w around the unit circle by complex multiplication
					float wtemp = wr;
					wr = wr * cs - wi * sn + wr;
					wi = wi * cs + wtemp * sn + wi;
				}
			}
		}

		/// <summary>
		/// Reorders the data into bit-reversed order
		/// </summary>
		/// <param name="data"></param>
		/// <param name="n"></param>
		private static void BitSwapPermutation(float[] data, int n)
		{
			//do Bit  swap
			//Consider x[0] ...... x[n-1]
			//new positions are x[0] x[n/2] x[n/4] ....

			int i = 0;
			int j = 0;
			int m = n >> 1; // n/2

			while (true)
			{
				// i and j are float indexes. The value after i is always swapped with the one at j
				// + n; the pairs below only when i > j, so a pair is not swapped back from its
				// other end.
				float temp = data[2 + i];
				data[2 + i] = data[j + n];
				data[j + n] = temp;
				temp = data[3 + i];
				data[3 + i] = data[j + n + 1];
				data[j + n + 1] = temp;

				if (i > j)
				{
					temp = data[i];
					data[i] = data[j];
					data[j] = temp;
					temp = data[1 + i];
					data[1 + i] = data[1 + j];
					data[1 + j] = temp;
					temp = data[2 + i + n];
					data[2 + i + n] = data[2 + j + n];
					data[2 + j + n] = temp;
					temp = data[3 + i + n];
					data[3 + i + n] = data[3 + j + n];
					data[3 + j + n] = temp;
				}

				j += 4;
				if (j >= n)
					break;

				int s2 = m;

				//bit1 followed by k zeros becomes 1 followed by k zeros
				//do for n, halving our way down
				for (; i >= s2; i -= s2, s2 >>= 1)
				{
				}

				i += s2;
			}
		}
	}
}
