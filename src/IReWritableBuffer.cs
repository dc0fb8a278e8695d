/// <summary>
/// A writable buffer that can take back samples already written.
/// </summary>
public interface IReWritableBuffer : IWritableBuffer
{
    void RewindWrite(int count);
}
