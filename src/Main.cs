/*
 * Serves as the native entry point Godot calls to start the game's C# side. It routes the Godot
 * core API's native imports to the engine's library handle, wires the unmanaged and managed
 * callback tables, and registers this assembly's scripts.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Godot;
using Godot.Bridge;
using Godot.NativeInterop;

namespace GodotPlugins.Game;

internal static class Main
{
    [UnmanagedCallersOnly(EntryPoint = "godotsharp_game_main_init")]
    private static godot_bool InitializeFromGameProject(IntPtr godotDllHandle, IntPtr outManagedCallbacks, IntPtr unmanagedCallbacks, int unmanagedCallbacksSize)
    {
        try
        {
            // Native imports from the Godot core API assembly resolve through the library handle
            // the engine passed in.
            DllImportResolver resolver = new GodotDllImportResolver(godotDllHandle).OnResolveDllImport;
            Assembly coreApiAssembly = typeof(GodotObject).Assembly;
            NativeLibrary.SetDllImportResolver(coreApiAssembly, resolver);
            NativeFuncs.Initialize(unmanagedCallbacks, unmanagedCallbacksSize);
            ManagedCallbacks.Create(outManagedCallbacks);
            ScriptManagerBridge.LookupScriptsInAssembly(typeof(Main).Assembly);
            return godot_bool.True;
        }
        catch (Exception e)
        {
            // Errors go to stderr, and returning false tells the engine that initialization
            // failed.
            Console.Error.WriteLine(e);
            return false.ToGodotBool();
        }
    }
}
