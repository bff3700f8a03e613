using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using ChatService;
using Godot;
using Godot.Bridge;
using OpenAI_API.Chat;
using Xunit;

public class GameTests
{
    static GameTests() => Environment.SetEnvironmentVariable("OPENAI_API_URL_FORMAT", ChatServer.Start());

    [Fact]
    public void EntryPointRecordsTheScriptClasses()
    {
        Assert.True(GameStart.Initialize());
        // Assert.Subset takes the larger set first, so all three names must be among the recorded
        // keys.
        Assert.Subset(ScriptManagerBridge.ScriptTypes.Keys.ToHashSet(), new[] { "FSRS", "CardGenerator", "DemoEncounter" }.ToHashSet());
    }

    [Fact]
    public void CardGeneratorSetsResultAndEmitsGeneratedWithoutGrowingItsConversation()
    {
        SynchronizationContext.SetSynchronizationContext(new GodotSynchronizationContext());
        var generator = new CardGenerator();
        generator._Ready();
        int generated = 0;
        generator.Connect(CardGenerator.SignalName.Generated, Callable.From(() => generated++));
        // The private _chat field is read by reflection, so the message count can be compared
        // before and after each generation.
        var chat = (Conversation)typeof(CardGenerator).GetField("_chat", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(generator);
        int promptAndExamples = chat.Messages.Count;

        foreach (var (word, count) in new[] { ("orange", 1), ("reluctant", 2) })
        {
            generator.GenerateCard(word);
            // The counter keeps growing across the loop, so the second word waits for the second
            // emission (count 2).
            GameStart.RunUntil(() => generated == count);
            Assert.Equal(word, generator.Result);
            // The count returns to the prompt and examples after each card.
            Assert.Equal(promptAndExamples, chat.Messages.Count);
        }
    }

    private static DemoEncounter Encounter(out Node2D parent)
    {
        SynchronizationContext.SetSynchronizationContext(new GodotSynchronizationContext());
        var encounter = new DemoEncounter();
        parent = EncounterScene.Build(encounter);
        encounter._Ready();
        // Checked right after _Ready, before any continuation has run.
        Assert.True(Button(encounter, "Debugger4").Disabled, "the partner waits for the opening too");
        GameStart.RunUntil(() => !Button(encounter, "Debugger2").Disabled);
        return encounter;
    }

    private static Button Button(DemoEncounter encounter, string name) => (Button)encounter.GetNode(EncounterScene.PlayerPath + name);

    private static void Press(DemoEncounter encounter, string button, string text)
    {
        ((TextEdit)encounter.GetNode(EncounterScene.PlayerPath + "TextEdit")).Text = text;
        Button(encounter, button).EmitSignal("pressed");
        // Both buttons must be enabled again, which shows every reply has been handled.
        GameStart.RunUntil(() => !Button(encounter, "Debugger2").Disabled && !Button(encounter, "Debugger4").Disabled);
    }

    private static string[] Bubbles(DemoEncounter encounter, string side)
        => encounter.GetNode(EncounterScene.ColumnPath(side)).GetChildren()
            .Select(bubble => $"{bubble.Name}: {((RichTextLabel)bubble.GetNode("RichTextLabel")).Text}").ToArray();

    [Fact]
    public void EncounterOpensAndAnswersThePlayer()
    {
        var encounter = Encounter(out _);
        var opening = Assert.Single(Bubbles(encounter, "Opponent"));
        // The opening bubble repeats the last message sent to the service, which starts with the
        // role prompt.
        Assert.StartsWith("DialogBubbleLeft: You speak English only. You play a role as a monster.", opening);

        Press(encounter, "Debugger2", "I want to dilute my juice");

        // Saying puts the player's line as a right bubble in both columns and the opponent's
        // echoed answer as a left one, then clears the TextEdit.
        Assert.Equal(new[] { opening, "DialogBubbleRight: I want to dilute my juice", "DialogBubbleLeft: I want to dilute my juice" }, Bubbles(encounter, "Opponent"));
        Assert.Equal(new[] { "DialogBubbleRight: I want to dilute my juice" }, Bubbles(encounter, "Partner"));
        Assert.Equal("", ((TextEdit)encounter.GetNode(EncounterScene.PlayerPath + "TextEdit")).Text);
    }

    [Fact]
    public void PartnerAloneAnswersAQuestionAndEmptyTextDoesNothing()
    {
        var encounter = Encounter(out _);

        // Empty text adds no bubble to either column.
        Press(encounter, "Debugger2", "");
        Press(encounter, "Debugger4", "");
        Assert.Single(Bubbles(encounter, "Opponent"));
        Assert.Empty(Bubbles(encounter, "Partner"));

        // Asking touches only the Partner column.
        Press(encounter, "Debugger4", "what does reluctant mean");
        Assert.Single(Bubbles(encounter, "Opponent"));
        Assert.Equal(new[] { "DialogBubbleLeft: what does reluctant mean", "DialogBubbleRight: what does reluctant mean" }, Bubbles(encounter, "Partner"));
    }

    [Fact]
    public void CancelLeavesTheEncounter()
    {
        var encounter = Encounter(out var parent);
        bool exited = false;
        parent.Connect("player_exit_pause", Callable.From(() => exited = true));

        // One cancel press and one frame must fire player_exit_pause on the parent, set
        // esc_menu_lock to false and take the encounter out of the parent.
        Input.ActionPress("ui_cancel");
        encounter._Process(0);

        Assert.True(exited);
        Assert.Equal(false, parent.Get("esc_menu_lock"));
        Assert.Empty(parent.GetChildren());
    }
}
