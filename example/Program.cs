// Starts the game without the engine: enters it through its entry point, makes its nodes, and hands
// each action read from standard input, one a line, to the node whose job it is.
using System;
using System.Linq;
using System.Threading;
using ChatService;
using Godot;

if (!GameStart.Initialize())
{
    Console.Error.WriteLine("The game's entry point did not initialize.");
    return 1;
}
// An OPENAI_API_URL_FORMAT already in the environment is kept; only when none is set does the
// local echoing ChatServer start and supply it.
if (Environment.GetEnvironmentVariable("OPENAI_API_URL_FORMAT") == null)
    Environment.SetEnvironmentVariable("OPENAI_API_URL_FORMAT", ChatServer.Start());
// RunUntil casts SynchronizationContext.Current to GodotSynchronizationContext, so without this
// line every "generate" or "encounter" would end in a NullReferenceException.
SynchronizationContext.SetSynchronizationContext(new GodotSynchronizationContext());

// No engine calls _Ready here, so each node is made through its recorded script class and readied
// by hand.
var fsrs = GameStart.Create<FSRS>();
fsrs._Ready();
var generator = GameStart.Create<CardGenerator>();
generator._Ready();
// The Generated signal sets this flag, and each "generate" clears it first.
bool generated = false;
generator.Connect(CardGenerator.SignalName.Generated, Callable.From(() => generated = true));
// Both stay null until an "encounter" line, so "say", "ask" and "esc" need one earlier in the
// input.
DemoEncounter encounter = null;
Node2D parent = null;

string line;
while ((line = Console.ReadLine()) != null)
{
    // Splits into the action and the rest of the line: "review apple 3" gives action "review" and
    // text "apple 3", and an empty line gives action "", which counts as unknown.
    var words = line.Trim().Split(' ', 2);
    string action = words[0], text = words.Length > 1 ? words[1] : "";
    switch (action)
    {
        case "word": fsrs.NewWord(text); break;
        case "card": fsrs.NewCard(text); break;
        case "daily": fsrs.AssignDailyTask(); break;
        case "due": fsrs.LoadDueCards(); break;
        case "next": Console.WriteLine($"next: {fsrs.NextCard() ?? "(none)"}"); break;
        case "review":
            var review = text.Split(' ');
            // "apple 3" reviews apple with grade 3; a missing or non-numeric grade makes int.Parse
            // throw.
            fsrs.Review(review[0], int.Parse(review[1]));
            break;
        case "clear": fsrs.Clear(); break;
        case "generate":
            generated = false;
            generator.GenerateCard(text);
            GameStart.RunUntil(() => generated);
            Console.WriteLine($"card: {generator.Result}");
            // Continue skips the queue line that only follows the FSRS actions.
            continue;
        case "encounter":
            encounter = GameStart.Create<DemoEncounter>();
            parent = EncounterScene.Build(encounter);
            parent.Connect("player_exit_pause", Callable.From(() => Console.WriteLine("player_exit_pause")));
            encounter._Ready();
            ShowEncounter();
            continue;
        case "say":
        case "ask":
            ((TextEdit)encounter.GetNode(EncounterScene.PlayerPath + "TextEdit")).Text = text;
            encounter.GetNode(EncounterScene.PlayerPath + (action == "say" ? "Debugger2" : "Debugger4")).EmitSignal("pressed");
            ShowEncounter();
            continue;
        case "esc":
            Input.ActionPress("ui_cancel");
            encounter._Process(0);
            Console.WriteLine($"esc_menu_lock: {parent.Get("esc_menu_lock")}; encounter in the tree: {encounter.GetParent() != null}");
            continue;
        default:
            Console.WriteLine($"unknown action: {action}");
            continue;
    }
    Console.WriteLine($"queue: [{string.Join(", ", fsrs.DailyWords)}] total {fsrs.TotalDailyWords}, finished {fsrs.FinishedDailyWords}");
}
return 0;

// Waits up to 30 seconds for both buttons to be enabled again, then prints each column's bubbles.
void ShowEncounter()
{
    // Select is lazy, so the buttons are looked up again each time the condition is checked.
    var buttons = new[] { "Debugger2", "Debugger4" }.Select(name => (Button)encounter.GetNode(EncounterScene.PlayerPath + name));
    GameStart.RunUntil(() => buttons.All(button => !button.Disabled));
    foreach (var side in new[] { "Opponent", "Partner" })
    {
        Console.WriteLine($"{side}:");
        foreach (var bubble in encounter.GetNode(EncounterScene.ColumnPath(side)).GetChildren())
            Console.WriteLine($"  [{bubble.Name}] {((RichTextLabel)bubble.GetNode("RichTextLabel")).Text}");
    }
}
