/*
 * Exported to the engine as godotsharp_game_main_init, this sets up the managed side of the engine
 * bridge. It first routes native imports of the core API assembly through the engine's library
 * handle. Then it loads the native function table and fills in the managed callbacks. Last, it
 * registers the scripts in this assembly.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Godot.Bridge;
using Godot.NativeInterop;

namespace GodotPlugins.Game
{
    internal static class Main
    {
        // ReSharper disable once UnusedMember.Local
        [UnmanagedCallersOnly(EntryPoint = "godotsharp_game_main_init")]
        private static godot_bool InitializeFromGameProject(IntPtr godotDllHandle, IntPtr outManagedCallbacks,
            IntPtr unmanagedCallbacks, int unmanagedCallbacksSize)
        {
            // Exceptions must not escape an UnmanagedCallersOnly method. So any failure is printed
            // to stderr and reported as False.
            try
            {
                DllImportResolver dllImportResolver = new GodotDllImportResolver(godotDllHandle).OnResolveDllImport;

                var coreApiAssembly = typeof(global::Godot.GodotObject).Assembly;

                // This is installed before NativeFuncs.Initialize, so that the core assembly's
                // native calls resolve through godotDllHandle.
                NativeLibrary.SetDllImportResolver(coreApiAssembly, dllImportResolver);

                NativeFuncs.Initialize(unmanagedCallbacks, unmanagedCallbacksSize);

                ManagedCallbacks.Create(outManagedCallbacks);

                ScriptManagerBridge.LookupScriptsInAssembly(typeof(Main).Assembly);

                return godot_bool.True;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return godot_bool.False;
            }
        }
    }
}
