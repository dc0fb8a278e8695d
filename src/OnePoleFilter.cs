/// <summary>
/// Coefficients and state of a one-pole filter y[n] = b0 * x[n] - a1 * y[n-1]; the caller computes it.
/// </summary>
public class OnePoleFilter
{
	public float b0 = 1f;
	public float a1;
	public float previousOutputSample;
}
