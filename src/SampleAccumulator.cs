/// <summary>
/// Turns factor * samples into whole counts and carries the rounding error into the next call. For
/// example, 100 * 1.005 rounds to 100 and then 101.
/// </summary>
public class SampleAccumulator
{
    private double counter;

    public int Accumulate(int samplesToAdd, double factor)
    {
        double totalTimePassed = factor * samplesToAdd - counter;
        double roundedTime = System.Math.Round(totalTimePassed);
        counter = roundedTime - totalTimePassed;
        return (int)roundedTime;
    }

    public void Reset()
    {
        counter = 0.0;
    }
} // class SampleAccumulator
