/*
 * Timestamped wrappers over Unity's Debug logging: each method passes the message through
 * FormatMessage, which prefixes the seconds since startup, and then forwards it at info, warning
 * or error level, optionally with a context object.
 */
using UnityEngine;

public static class DebugLog {
    /// <summary>
    /// Without the DRASAREN_DEBUG_LOGGING symbol, calls to these methods and their argument
    /// evaluation are removed at compile time.
    /// </summary>
    [System.Diagnostics.Conditional("DRASAREN_DEBUG_LOGGING")]
    public static void LogInfo(string message) {
        // The chained assignment stores the formatted text in both the parameter and the local,
        // and the local is what gets logged.
        string info = message = DebugLog.FormatMessage(message);
        Debug.Log(info);
    }
    [System.Diagnostics.Conditional("DRASAREN_DEBUG_LOGGING")]
    public static void LogInfo(string message, Object context) {
        message = DebugLog.FormatMessage(message);
        Debug.Log(message, context);
    }
    [System.Diagnostics.Conditional("DRASAREN_DEBUG_LOGGING")]
    public static void LogWarning(string message) {
        string info = message = DebugLog.FormatMessage(message);
        Debug.LogWarning(info);
    }
    [System.Diagnostics.Conditional("DRASAREN_DEBUG_LOGGING")]
    public static void LogWarning(string message, Object context) {
        message = DebugLog.FormatMessage(message);
        Debug.LogWarning(message, context);
    }

    [System.Diagnostics.Conditional("DRASAREN_DEBUG_LOGGING")]
    public static void LogError(string message) {
        string info = message = DebugLog.FormatMessage(message);
        Debug.LogError(info);
    }
    [System.Diagnostics.Conditional("DRASAREN_DEBUG_LOGGING")]
    public static void LogError(string message, Object context) {
        message = DebugLog.FormatMessage(message);
        Debug.LogError(message, context);
    }

    /// <summary>
    /// Uses Time.realtimeSinceStartup at three decimals, so 12.3456 seconds and "Loaded" give
    /// "[12.346] Loaded".
    /// </summary>
    private static string FormatMessage(string message) {
        return string.Format("[{0:F3}] {1}", Time.realtimeSinceStartup, message);
    }
}
