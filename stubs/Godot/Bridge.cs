// Stand-in for GodotSharp's script bridge. There is no native engine to register scripts with, so these do nothing.
using System;
using System.Reflection;

namespace Godot.Bridge;

public static class ManagedCallbacks
{
    public static void Create(IntPtr outManagedCallbacks)
    {
    }
}

public static class ScriptManagerBridge
{
    public static void LookupScriptsInAssembly(Assembly assembly)
    {
    }
}
