using UnityEngine;
using Xunit;

/// <summary>Tests that run the frame loop share the engine's static state, so they run one at a time.</summary>
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }

public static class Engine
{
    /// <summary>A fresh scene, clock and PlayerPrefs; exceptions in scripts fail the test.</summary>
    public static void Reset()
    {
        EngineLoop.Reset();
        PlayerPrefs.File = null;
        PlayerPrefs.Clear();
        EngineSettings.ThrowExceptions = true;
        Debug.quiet = true;
    }
}
