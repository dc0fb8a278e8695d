/// <summary>
/// Marks a processor of mono samples; every implementor is also an IProcessor&lt;EmptyParameters&gt;,
/// which ProcessorExtensions casts it to.
/// </summary>
public interface IProcessor
{
}

/// <summary>
/// Processes the given samples with the parameters and returns how many input samples it consumed
/// (0 stops the caller's loop).
/// </summary>
public interface IProcessor<T>
{
    int Process(ArraySlice data, T parameters);
}
