// The engine's part of a start, for a console run: the entry point, the script classes and the main
// loop's continuations.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Godot;
using Godot.Bridge;
using Godot.NativeInterop;

public static class GameStart
{
    /// <summary>
    /// Calls the game's entry point through its unmanaged function pointer, as the engine does.
    /// </summary>
    public static unsafe bool Initialize()
    {
        var init = typeof(FSRS).Assembly.GetType("GodotPlugins.Game.Main")
            .GetMethod("InitializeFromGameProject", BindingFlags.NonPublic | BindingFlags.Static);
        var entry = (delegate* unmanaged<IntPtr, IntPtr, IntPtr, int, godot_bool>)init.MethodHandle.GetFunctionPointer();
        return entry(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0) == godot_bool.True;
    }

    /// <summary>
    /// Makes a node of a script class that the entry point recorded.
    /// </summary>
    public static T Create<T>() where T : Node => (T)Activator.CreateInstance(ScriptManagerBridge.ScriptTypes[typeof(T).Name]);

    /// <summary>
    /// Runs the continuations of the game's awaits on this thread until done answers true.
    /// </summary>
    public static void RunUntil(Func<bool> done)
    {
        var context = (GodotSynchronizationContext)SynchronizationContext.Current;
        var clock = Stopwatch.StartNew();
        while (true)
        {
            context.ExecutePendingContinuations();
            if (done()) return;
            if (clock.Elapsed > TimeSpan.FromSeconds(30)) throw new TimeoutException("the game did not finish its work");
            Thread.Sleep(1);
        }
    }
}
