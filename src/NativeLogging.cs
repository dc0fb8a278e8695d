using System;
using UnityEngine;
using System.Runtime.InteropServices;
using System.Reflection;
using AOT;

// Unity will kill C++ binding methods in IL2CPP unless this attribute is here.
[Obfuscation(Exclude = true)]
public static class NativeLogging {
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void LoggingDelegate(string str);
    /// <summary>
    /// Held in a static field so the delegate stays reachable while native code keeps its function
    /// pointer.
    /// </summary>
    static LoggingDelegate delegate_ = Log;

    static void SetUnityLoggingFunction([MarshalAs(UnmanagedType.FunctionPtr)] IntPtr func) {
        // Native binding so no real implementation here
    }
    /// <summary>
    /// Log must run on whatever thread native code calls from. Unity's Debug.Log accepts calls from
    /// other threads.
    /// </summary>
    public static void Enable() {
        IntPtr intPtrDelegate = Marshal.GetFunctionPointerForDelegate(delegate_);
        SetUnityLoggingFunction(intPtrDelegate);
    }

    /// <summary>
    /// IL2CPP needs this attribute to allow a static method to be called back from native code.
    /// </summary>
    [MonoPInvokeCallback(typeof(LoggingDelegate))]
    public static void Log(string str) {
        Debug.Log("[Native] " + str);
    }
}
