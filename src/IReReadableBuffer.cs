/// <summary>
/// A readable buffer that can step back over data already read, so PeekInto can read it again.
/// </summary>
public interface IReReadableBuffer : IReadableBuffer
{
    void RewindRead(int count);
}
