/// <summary>
/// Coefficients and state of a one-zero filter y[n] = b0 * x[n] + b1 * x[n-1]; the caller computes it.
/// </summary>
public class OneZeroFilter
{
	public float b0 = 1f;
	public float b1;
	public float previousInputSample;
}
