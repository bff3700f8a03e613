// Builds in code what the encounter's scene holds: its node tree under a Node2D parent, the two
// dialog bubble scenes it loads, and its buttons' pressed connections.
using Godot;

public static class EncounterScene
{
    public static Node2D Build(DemoEncounter encounter)
    {
        SaveBubble("res://scenes/dialog_bubble_left.tscn", "DialogBubbleLeft");
        SaveBubble("res://scenes/dialog_bubble_right.tscn", "DialogBubbleRight");
        var parent = new Node2D { Name = "Main" };
        parent.Set("esc_menu_lock", true);
        encounter.Name = "DemoEncounter";
        parent.AddChild(encounter);
        foreach (var side in new[] { "Opponent", "Partner" })
            Add(encounter, ColumnPath(side), new VBoxContainer());
        Add(encounter, PlayerPath + "Debugger2", new Button()).Connect("pressed", new Callable(encounter, "_on_debugger_2_pressed"));
        Add(encounter, PlayerPath + "Debugger4", new Button()).Connect("pressed", new Callable(encounter, "_on_debugger_4_pressed"));
        Add(encounter, PlayerPath + "TextEdit", new TextEdit());
        return parent;
    }

    public const string PlayerPath = "EncounterDialog/VSplitContainer/PlayerPanel/PlayerSubPanel/";

    public static string ColumnPath(string side)
        => $"EncounterDialog/VSplitContainer/HSplitContainer/{side}Panel/{side}SubPanel/DialogBubbleRegion/DialogBubbleScrollContainer/VBoxContainer";

    private static void SaveBubble(string path, string name)
    {
        var bubble = new PanelContainer { Name = name };
        bubble.AddChild(new RichTextLabel { Name = "RichTextLabel" });
        var scene = new PackedScene();
        scene.Pack(bubble);
        ResourceSaver.Save(scene, path);
    }

    // Adds node at path, making the plain nodes on the way that are not there yet.
    private static T Add<T>(Node root, string path, T node) where T : Node
    {
        var names = path.Split('/');
        foreach (var name in names[..^1])
        {
            var next = root.GetNode(name);
            if (next == null) root.AddChild(next = new Node { Name = name });
            root = next;
        }
        node.Name = names[^1];
        root.AddChild(node);
        return node;
    }
}
