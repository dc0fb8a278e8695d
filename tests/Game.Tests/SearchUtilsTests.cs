/*
 * Checks the index search over the sorted times 1 to 4: an exact match counts as prior, next is
 * the first larger time, and -1 marks past either end.
 */
using Xunit;

public class SearchUtilsTests
{
    [Theory]
    [InlineData(2.5f, 1, 2)]
    [InlineData(3f, 2, 3)]
    [InlineData(0f, -1, 0)]
    [InlineData(9f, 3, -1)]
    public void PriorAndNextBracketTheValue(float value, int prior, int next)
    {
        var times = new[] { 1f, 2f, 3f, 4f };

        SearchUtils.FindPriorAndNextElementsInIncreasingArray(times, value, out int priorIndex, out int nextIndex);

        Assert.Equal(prior, priorIndex);
        Assert.Equal(next, nextIndex);
    }
}
