// Stand-in for the Godot 4 engine's C# API (GodotSharp), which cannot run here without the native
// engine. It keeps Godot's names and shapes for the members that the game's files call, plus what the
// start in example/ needs to do the engine's part: a node tree, signals, properties, input actions,
// saved scenes and the main thread's continuations. It computes nothing of the game's own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Godot
{
    [AttributeUsage(AttributeTargets.Delegate)]
    public sealed class SignalAttribute : Attribute { }

    public class GodotObject
    {
        private Dictionary<string, List<Callable>> _connections = new();
        private Dictionary<string, object> _properties = new();

        public void Connect(string signal, Callable callable)
        {
            if (!_connections.TryGetValue(signal, out var callables)) _connections[signal] = callables = new();
            callables.Add(callable);
        }

        public void EmitSignal(string signal)
        {
            if (_connections.TryGetValue(signal, out var callables))
                foreach (var callable in callables.ToArray()) callable.Call();
        }

        public void Set(string property, object value) => _properties[property] = value;

        public object Get(string property) => _properties.GetValueOrDefault(property);

        // A copy keeps the properties but none of the connections, as a scene's instance starts.
        internal GodotObject CopyObject()
        {
            var copy = (GodotObject)MemberwiseClone();
            copy._connections = new();
            copy._properties = new(_properties);
            return copy;
        }
    }

    public readonly struct Callable
    {
        private readonly Action _action;

        // Calls the target's method by name, public or not, as a scene's signal connection does.
        public Callable(GodotObject target, string method)
        {
            var info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            _action = () => info.Invoke(target, null);
        }

        private Callable(Action action) => _action = action;

        public static Callable From(Action action) => new(action);

        public void Call() => _action();
    }

    public class Node : GodotObject
    {
        private Node _parent;
        private List<Node> _children = new();

        public string Name { get; set; }

        public virtual void _Ready() { }

        public virtual void _Process(double delta) { }

        // A path of child names separated by '/'; null where no such node is found.
        public Node GetNode(string path)
        {
            Node node = this;
            foreach (var name in path.Split('/'))
            {
                node = node._children.Find(child => child.Name == name);
                if (node == null) return null;
            }
            return node;
        }

        public Node GetParent() => _parent;

        public T GetParent<T>() where T : Node => (T)_parent;

        public void AddChild(Node node)
        {
            node._parent = this;
            _children.Add(node);
        }

        public Collections.Array<Node> GetChildren() => new(_children);

        public void QueueFree()
        {
            _parent?._children.Remove(this);
            _parent = null;
        }

        public Node Duplicate()
        {
            var copy = (Node)CopyObject();
            copy._parent = null;
            copy._children = new();
            foreach (var child in _children) copy.AddChild(child.Duplicate());
            return copy;
        }
    }

    public class Node2D : Node { }

    public class VBoxContainer : Node { }

    public class PanelContainer : Node { }

    public class Button : Node
    {
        public bool Disabled { get; set; }
    }

    public class TextEdit : Node
    {
        public string Text { get; set; } = "";

        public void Clear() => Text = "";
    }

    public class RichTextLabel : Node
    {
        public string Text { get; set; } = "";

        public void AppendText(string bbcode) => Text += bbcode;
    }

    public static class Input
    {
        private static readonly HashSet<string> JustPressed = new();

        public static void ActionPress(string action) => JustPressed.Add(action);

        // The stand-in has no frames of its own: a press is just pressed for the first frame that
        // asks for it.
        public static bool IsActionJustPressed(string action) => JustPressed.Remove(action);
    }

    public class Resource : GodotObject { }

    public class PackedScene : Resource
    {
        private Node _root;

        public void Pack(Node path) => _root = path.Duplicate();

        public Node Instantiate() => _root.Duplicate();
    }

    public static class ResourceLoader
    {
        internal static readonly Dictionary<string, Resource> Saved = new();

        public static Resource Load(string path) => Saved.GetValueOrDefault(path);
    }

    public static class ResourceSaver
    {
        public static void Save(Resource resource, string path) => ResourceLoader.Saved[path] = resource;
    }

    // Runs the continuations of the game's awaits on the main thread, each time the main loop asks.
    public sealed class GodotSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new();

        public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

        public void ExecutePendingContinuations()
        {
            while (_queue.TryDequeue(out var continuation)) continuation.Item1(continuation.Item2);
        }
    }
}

namespace Godot.Collections
{
    public class Array<T> : List<T>
    {
        public Array(IEnumerable<T> items) : base(items) { }
    }
}

namespace Godot.Bridge
{
    public class GodotDllImportResolver
    {
        private readonly IntPtr _godotDllHandle;

        public GodotDllImportResolver(IntPtr godotDllHandle) => _godotDllHandle = godotDllHandle;

        // Every native import of the core assembly resolves to the engine's own library.
        public IntPtr OnResolveDllImport(string libraryName, Assembly assembly, System.Runtime.InteropServices.DllImportSearchPath? searchPath)
            => _godotDllHandle;
    }

    public static class ManagedCallbacks
    {
        // No native engine calls back into this stand-in, so there are no callbacks to hand out.
        public static void Create(IntPtr outManagedCallbacks) { }
    }

    public static class ScriptManagerBridge
    {
        public static readonly Dictionary<string, Type> ScriptTypes = new();

        public static void LookupScriptsInAssembly(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
                if (type.IsSubclassOf(typeof(GodotObject)) && !type.IsAbstract) ScriptTypes[type.Name] = type;
        }
    }
}

namespace Godot.NativeInterop
{
    public enum godot_bool : byte
    {
        False = 0,
        True = 1
    }

    public static class NativeFuncs
    {
        // The stand-in makes no native calls, so the engine's table of functions is not read.
        public static void Initialize(IntPtr unmanagedCallbacks, int unmanagedCallbacksSize) { }
    }
}
