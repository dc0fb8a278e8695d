/// <summary>
/// A source of samples read in regions: GetReadRegion may give fewer than asked (a ring stops at its
/// end), so callers loop, committing what they consumed.
/// </summary>
public interface IReadableBuffer
{
    int ReadCapacity { get; }
    ArraySlice GetReadRegion(int count);
    void CommitRead(int count);
}
