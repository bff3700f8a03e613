/*
 * Runs a vocabulary practice encounter that drives two chat conversations: an opponent that
 * quizzes the player on the day's words, and a partner that comments on the player's English.
 * _Ready sets up both conversations, streams the opponent's opening into a bubble, and then passes
 * that text to the partner. One button sends the player's text to the opponent through _sendLeft,
 * and the partner replies after it. The other button sends the text to the partner alone. Both
 * buttons stay disabled while a reply streams, and Escape frees the node after notifying the
 * parent.
 */
using Godot;
using OpenAI_API;
using OpenAI_API.Chat;
using OpenAI_API.Models;
using System;
using System.Threading.Tasks;

public partial class DemoEncounter : Node
{
    private VBoxContainer _opponentVBoxContainer;
    private VBoxContainer _partnerVBoxContainer;
    private Button _leftButton;
    private Button _rightButton;
    private TextEdit _textEdit;
    private OpenAIAPI _api;
    private Conversation _opponentChat;
    private Conversation _partnerChat;
    /// <summary>
    /// Builds up the opponent's streamed reply for the current turn so it can reach the partner as
    /// one message. It starts null, which string concatenation treats as empty.
    /// </summary>
    private string _leftChat;
    private Node2D _parent;

    /// <summary>
    /// Because this is async void, Godot's call returns at the first await. The rest of the method
    /// runs as stream chunks arrive.
    /// </summary>
    public override async void _Ready()
    {
        _parent = GetParent<Node2D>();
        // The `as` casts yield null on a type mismatch, which is why _Ready reaches these nodes
        // only through null checks.
        _opponentVBoxContainer = GetNode("EncounterDialog/VSplitContainer/HSplitContainer/OpponentPanel/OpponentSubPanel/DialogBubbleRegion/DialogBubbleScrollContainer/VBoxContainer") as VBoxContainer;
        _partnerVBoxContainer = GetNode("EncounterDialog/VSplitContainer/HSplitContainer/PartnerPanel/PartnerSubPanel/DialogBubbleRegion/DialogBubbleScrollContainer/VBoxContainer") as VBoxContainer;
        _leftButton = GetNode("EncounterDialog/VSplitContainer/PlayerPanel/PlayerSubPanel/Debugger2") as Button;
        _rightButton = GetNode("EncounterDialog/VSplitContainer/PlayerPanel/PlayerSubPanel/Debugger4") as Button;
        _textEdit = GetNode("EncounterDialog/VSplitContainer/PlayerPanel/PlayerSubPanel/TextEdit") as TextEdit;
        

        _api = new OpenAIAPI("YOUR_OPENAI_API_KEY");
        // OPENAI_API_URL_FORMAT, where set, points the client at another chat service.
        _api.ApiUrlFormat = Environment.GetEnvironmentVariable("OPENAI_API_URL_FORMAT") ?? _api.ApiUrlFormat;

        _opponentChat = _api.Chat.CreateConversation();
        // Temperature 0 makes both conversations' replies as repeatable as the service allows.
        _opponentChat.Model = Model.ChatGPTTurbo;
        _opponentChat.RequestParameters.Temperature = 0;

        _partnerChat = _api.Chat.CreateConversation();
        _partnerChat.Model = Model.ChatGPTTurbo;
        _partnerChat.RequestParameters.Temperature = 0;
        // The partner gets the opponent's lines as user messages named "opponent" and the player's
        // lines as plain user input, so it can tell the two speakers apart.
        _partnerChat.AppendSystemMessage("You are a partner, and you communicate like a kitten, speaking only in English." +
            "You do not send any emoji ." +
            "You are the user's ally, while an opponent will pose questions in English to challenge the user. " +
            "Your role is to help correct any English language mistakes the user makes, including but not limited to spelling, grammar, and word usage errors, and to suggest more natural expressions. " +
            "If the user includes Chinese in their responses, you will assist in translating it into English. " +
            "If the user's answers appear nonsensical, you will convey the message that they seem to be speaking nonsense. " +
            "If the user seeks help, you will attempt to provide hints without giving away the direct answers. " +
            "If you believe the user's response is free of any English errors, you will offer praise. " +
            "Additionally, if you find the user's answer to be particularly idiomatic, you will commend them for it. " +
            "You will start your help directly without asking the user if they need it." );

        // The monster speaks first. Both buttons are blocked until its opening message has fully
        // streamed in.
        if(_leftButton != null)_leftButton.Disabled = true;
        if(_rightButton != null)_rightButton.Disabled = true;
        // The bubble is created before streaming starts so each chunk shows up as soon as it
        // arrives. The left bubble scene marks the opponent's side.
        PanelContainer subPanel = (ResourceLoader.Load("res://scenes/dialog_bubble_left.tscn") as PackedScene)?.Instantiate() as PanelContainer;
        // The conversation has only this system message and no user input, so the opening reply is
        // the monster introducing the first word.
        _opponentChat.AppendSystemMessage("You speak English only. You play a role as a monster. You will create realistic conversation scenarios based on the word of the day for the user. You will start by explaining the part of speech, meaning, and usage of the word. Then, you will introduce a topic related to the word or one that encourages the user to use the word, and simulate a conversation with the user as if you were a native English speaker. If the conversation about a word's topic goes beyond three exchanges, or if the user expresses a desire to move on to the next word in any language, you will gracefully conclude the current topic. Then, you will introduce the next word in the same manner and continue the simulated dialogue until there are no more words. Once all words have been covered, you will inform the user that all the words have been practiced. You will only speak in English. You speak first. Today's words are 'dilute,' 'dissolve,' and 'reluctant.'");
        _opponentVBoxContainer?.AddChild(subPanel);
        // The buttons come back and the collected text is reset even when the stream fails.
        try
        {
            await foreach (var res in
                   _opponentChat.StreamResponseEnumerableFromChatbotAsync())
            {
                (subPanel?.GetNode("RichTextLabel") as RichTextLabel)?.AppendText(res);
                _leftChat = _leftChat + res;
            }
            
            // This runs only after the whole stream has finished, so the partner gets the full
            // opening as a single named message.
            _partnerChat.AppendUserInputWithName("opponent",_leftChat);
        }
        finally
        {
            if(_leftButton != null)_leftButton.Disabled = false;
            if(_rightButton != null)_rightButton.Disabled = false;
            _leftChat = "";
        }
    }
    public override void _Process(double delta)
    {
        // Emits the pause-exit signal, clears the parent's menu lock, and queues this node for
        // removal, all in the same frame.
        if (Input.IsActionJustPressed("ui_cancel"))
        {
            _parent.EmitSignal("player_exit_pause");
            _parent.Set("esc_menu_lock", false);
            QueueFree();
        }
    }

    private async void _on_debugger_2_pressed()
    {
        // Empty input is ignored, so no bubble or request is created.
        if (_textEdit.Text != "")
        {
            PanelContainer subPanel = (ResourceLoader.Load("res://scenes/dialog_bubble_right.tscn") as PackedScene)?.Instantiate() as PanelContainer;
            (subPanel?.GetNode("RichTextLabel") as RichTextLabel)?.AppendText(_textEdit.Text);
            _opponentVBoxContainer.AddChild(subPanel);
            // The text box is not cleared here because _sendLeft still has to read it and append
            // it to both conversations.
            await _sendLeft();
        }
    }
    /// <summary>
    /// Sends the player's text to the partner only. The opponent never sees these side questions.
    /// </summary>
    private async void _on_debugger_4_pressed()
    {
        if (_textEdit.Text != "")
        {
            PanelContainer subPanel = (ResourceLoader.Load("res://scenes/dialog_bubble_left.tscn") as PackedScene)?.Instantiate() as PanelContainer;
            (subPanel?.GetNode("RichTextLabel") as RichTextLabel)?.AppendText(_textEdit.Text);
            _partnerVBoxContainer.AddChild(subPanel);

            _leftButton.Disabled = true;
            _rightButton.Disabled = true;
            PanelContainer subPanel2 = (ResourceLoader.Load("res://scenes/dialog_bubble_right.tscn") as PackedScene)?.Instantiate() as PanelContainer;
            // The text is appended before the box is cleared, because Clear would otherwise leave
            // an empty message.
            _partnerChat.AppendUserInput(_textEdit.Text);
            _textEdit.Clear();
            _partnerVBoxContainer.AddChild(subPanel2);
            try
            {
                await foreach (var res in
                       _partnerChat.StreamResponseEnumerableFromChatbotAsync())
                {
                    (subPanel2?.GetNode("RichTextLabel") as RichTextLabel)?.AppendText(res);
                }
            }
            finally
            {
                _leftButton.Disabled = false;
                _rightButton.Disabled = false;
            }
        }
    }

    /// <summary>
    /// Handles one turn of the exchange. The opponent's reply streams in first, then the partner's,
    /// and each bubble fills as its stream arrives.
    /// </summary>
    private async Task _sendLeft()
    {
        _leftButton.Disabled = true;
        _rightButton.Disabled = true;
        PanelContainer subPanel = (ResourceLoader.Load("res://scenes/dialog_bubble_left.tscn") as PackedScene)?.Instantiate() as PanelContainer;
        
        // Both conversations record the player's answer: the opponent to continue the dialogue,
        // and the partner to check the English.
        _opponentChat.AppendUserInput(_textEdit.Text);
        _partnerChat.AppendUserInput(_textEdit.Text);
        _textEdit.Clear();
        _opponentVBoxContainer.AddChild(subPanel);
        try
        {
            await foreach (var res in
                   _opponentChat.StreamResponseEnumerableFromChatbotAsync())
            {
                (subPanel?.GetNode("RichTextLabel") as RichTextLabel)?.AppendText(res);
                _leftChat = _leftChat + res;
            }

            // The partner runs only after the opponent has finished. At this point it has not yet
            // seen the new opponent reply, so its comments are about the player's text.
            PanelContainer subPanel2 = (ResourceLoader.Load("res://scenes/dialog_bubble_right.tscn") as PackedScene)?.Instantiate() as PanelContainer;
            _partnerVBoxContainer.AddChild(subPanel2);
            await foreach (var res in
                   _partnerChat.StreamResponseEnumerableFromChatbotAsync())
            {
                (subPanel2?.GetNode("RichTextLabel") as RichTextLabel)?.AppendText(res);
            }
            // Appending the opponent's reply after the partner has answered gives the partner, on
            // the next turn, the question the player is responding to. If either stream throws,
            // this line is skipped and the finally block discards the collected text.
            _partnerChat.AppendUserInputWithName("opponent",_leftChat);
        }
        finally
        {
            // Reset so the next turn forwards only the new opponent reply, not the whole history
            // again, nor a reply cut off by a failed stream.
            _leftChat = "";
            _leftButton.Disabled = false;
            _rightButton.Disabled = false;
        }
    } 
}
