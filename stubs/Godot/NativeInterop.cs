// Stand-in for GodotSharp's native interop. There is no native engine to bind, so these do nothing.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Godot.NativeInterop;

public enum godot_bool : byte
{
    False = 0,
    True = 1
}

public static class Marshaling
{
    public static godot_bool ToGodotBool(this bool @bool) => @bool ? godot_bool.True : godot_bool.False;
}

public class GodotDllImportResolver
{
    public GodotDllImportResolver(IntPtr godotDllHandle)
    {
    }

    public IntPtr OnResolveDllImport(string libraryName, Assembly assembly, DllImportSearchPath? searchPath) => IntPtr.Zero;
}

public static class NativeFuncs
{
    public static void Initialize(IntPtr unmanagedCallbacks, int unmanagedCallbacksSize)
    {
    }
}
