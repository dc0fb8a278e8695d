/*
 * Hands the native library two C-callable function pointers, one for the start of a named
 * profiling section and one for its end, so native code can call back into managed code once
 * Enable has run. Begin and End have empty bodies, so those calls do nothing on the managed side.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using AOT;

[Obfuscation(Exclude = true)]
public class NativeProfiling {
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void BeginDelegate(string str);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void EndDelegate();

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    [DllImport("PrivarenDSP")]
    static extern void ProfilerSetFunctions([MarshalAs(UnmanagedType.FunctionPtr)] IntPtr beginPtr, [MarshalAs(UnmanagedType.FunctionPtr)] IntPtr endPtr);

    /// <summary>
    /// Held in static fields so the delegates stay reachable as long as native code may call
    /// through the pointers taken from them.
    /// </summary>
    static BeginDelegate _begin = Begin;
    static EndDelegate _end = End;

    public static void Enable() {
        IntPtr beginPtr = Marshal.GetFunctionPointerForDelegate(_begin);
        IntPtr endPtr = Marshal.GetFunctionPointerForDelegate(_end);
        ProfilerSetFunctions(beginPtr, endPtr);
    }

    [MonoPInvokeCallback(typeof(BeginDelegate))]
    public static void Begin(string str) {
    }
    [MonoPInvokeCallback(typeof(EndDelegate))]
    public static void End() {
    }
}
