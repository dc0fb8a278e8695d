namespace Lomont
{
	/// <summary>
	/// The transform's settings, read by the other part of this class.
	/// </summary>
	public partial class ComplexFft
	{
		/// <summary>
		/// Scaling: 0 scales both directions by 1/sqrt(N), 1 scales only the inverse by 1/N, -1 only
		/// the forward. Float, so the exponents (normalize - 1) / 2 keep their halves.
		/// </summary>
		public float normalize;

		/// <summary>
		/// Sign of the forward transform's exponent: 1 for e^-j, -1 for e^+j.
		/// </summary>
		public float convention;
	}
}
