/// <summary>
/// A sink of samples written in regions: GetWriteRegion may give fewer than asked, so callers loop,
/// committing what they wrote.
/// </summary>
public interface IWritableBuffer
{
    int WriteCapacity { get; }
    ArraySlice GetWriteRegion(int count);
    void CommitWrite(int count);
}
