/*
 * Turns a single English word into a dictionary-card reply from a chat model. _Ready builds one
 * conversation holding a system prompt that describes the JSON card format and refusal rules,
 * followed by thirteen sample exchanges: three words answered with full cards and ten inputs
 * answered with an "error" object. GenerateCard sends the word on top of that fixed history,
 * stores the raw reply text in Result, strips the exchange back out and raises Generated. _Ready
 * must run before any GenerateCard call, and callers read Result from a Generated handler rather
 * than from a return value.
 */
using Godot;
using System;
using OpenAI_API;
using OpenAI_API.Chat;
using OpenAI_API.Models;

public partial class CardGenerator : Node
{
	/// <summary>
	/// Client holding the key and endpoint; it is used only in _Ready to open the conversation, and
	/// every request after that goes through _chat.
	/// </summary>
	private OpenAIAPI _api;
	/// <summary>
	/// One conversation holds the system prompt and the few-shot examples; each word asked and its
	/// reply are taken out again once answered, so every request carries the same context.
	/// </summary>
	private Conversation _chat;
	/// <summary>
	/// Raised once per GenerateCard call, after Result has been set, and only when the request
	/// completed without throwing; it carries no arguments, so handlers read Result themselves.
	/// </summary>
	[Signal]
	public delegate void GeneratedEventHandler();
	/// <summary>
	/// Raw reply text of the latest GenerateCard call, left unparsed. Going by the prompt it should
	/// be a JSON object with either an "error" key or "word", "phonetic" and "definitions", but
	/// nothing here checks that. Each call overwrites it, and it stays null until the first reply
	/// arrives.
	/// </summary>
	public string Result;
	/// <summary>
	/// Builds the fixed context in order: model settings, system message, then pairs of user input
	/// and example reply. A new example means appending both halves here together, because anything
	/// GenerateCard appends is taken out again after each request.
	/// </summary>
	public override void _Ready()
	{
		// Built from a literal key string; the URL format is adjusted on the next line, before
		// CreateConversation, so the conversation is opened on the already configured client.
		_api = new OpenAIAPI("YOUR_OPENAI_API_KEY");
		// OPENAI_API_URL_FORMAT, where set, points the client at another chat service.
		_api.ApiUrlFormat = Environment.GetEnvironmentVariable("OPENAI_API_URL_FORMAT") ?? _api.ApiUrlFormat;
		_chat = _api.Chat.CreateConversation();
		// Set on the conversation rather than on a single request, so every GenerateCard call uses
		// this model.
		_chat.Model = Model.ChatGPTTurbo;
		// With temperature 1 the wording, the definitions chosen and the error jokes can differ
		// each time the same word is asked.
		_chat.RequestParameters.Temperature = 1;
		// System instructions: JSON only, under 2048 characters, part-of-speech codes u, c, adj,
		// adv, vt, vi and vit, and an "error" object for proper nouns, non-English text, numbers,
		// symbols, phrases and other non-content words. Whatever consumes Result relies on these
		// keys, so changing the wording here changes what callers must parse.
		_chat.AppendSystemMessage(
"""
You need to generate the DJ phonetic transcription and definitions for the given English words.
You are required to provide the most commonly used definitions for the word, along with its part of speech. Generate 1 to 3 example sentences for each definition. If a phrase containing the word is used in the example sentence, indicate the phrase.
Only generate DJ phonetic transcriptions and definitions for words with parts of speech including verbs, nouns, adjectives, and adverbs.
Use:
"u" to indicate uncountable noun definitions;
"c" to indicate countable noun definitions;
"adj" to indicate adjective definitions;
"adv" to indicate adverb definitions;
"vt" to indicate transitive verb definitions;
"vi" to indicate intransitive verb definitions;
If a definition can be both transitive and intransitive, use "vit".
You will not generate DJ phonetic transcriptions and definitions for pronouns, prepositions, conjunctions, articles, prefixes, suffixes, phrases, sentences, or abbreviations such as "e.g." or "aka".
You will not generate DJ phonetic transcriptions and definitions for proper nouns such as countries, cities, names of people, organizations, etc.
You will not generate DJ phonetic transcriptions and definitions for non-English input.
You will not generate DJ phonetic transcriptions and definitions for input containing numbers or symbols.
You will not generate DJ phonetic transcriptions and definitions for any other unreasonable input.
If the input does not meet the requirements, you must generate a JSON containing an "error" key, and its value is the reason why you think the input does not meet the requirements. You can use humorous language to explain why the input does not meet the requirements, or mock the user. For extremely unreasonable or absurd inputs, you can even ridicule the user.
If the input request is reasonable, you must ensure that the generated JSON contains:
- "word" key, with the value being the given English word
- "phonetic" key, with the value being the DJ phonetic transcription of the given English word
- "definitions" key, with the value being an array of definition objects.
Each definition object must ensure that there is:
- "pos" key, with the value being the part of speech of the given English word definition
- "definition" key, with the value being the definition of the given English word.
- "examples" key, with the value being an array of example objects. If there are no suitable examples, it can be an empty array.
In each example object, if a phrase containing the given word is used in the example sentence, there should be a "phrase" key with the value being the phrase. Additionally, there must be a "sentence" key with the value being the example sentence.
You will first generate the most commonly used definition of the given word.
You must keep the character count below 2048.
The generated result must be in JSON format. You will only generate JSON.
""");


		/* Example 1 */
		// in
		_chat.AppendUserInput("report");
		// out
		_chat.AppendExampleChatbotOutput("""
		{"word":"report","phonetic":"/rɪ'pɔːt/","definitions":[{"pos":"c","definition":"a written or spoken description of a situation or event, giving people the information they need","examples":[{"phrase":"report of/on/about","sentence":"Colleges have to provide a written report on the progress of each student during the year."}]},{"pos":"c","definition":"a piece of writing in a newspaper about something that is happening, or part of a news programme","examples":[{"sentence":"According to recent news reports, two of the victims are Americans."},{"phrase":"report on/of","sentence":"media reports of the food shortages"}]},{"pos":"c","definition":"an official document that carefully considers a particular subject","examples":[{"phrase":"report on","sentence":"a recent report on child abuse"}]},{"pos":"vit","definition":"to give people information about recent events, especially in newspapers and on television and radio","examples":[{"sentence":"This is Gavin Williams, reporting from the United Nations in New York."},{"sentence":"We aim to report the news as fairly as possible."},{"sentence":"The incident was widely reported in the national press."},{"phrase":"report on","sentence":"The Times sent her to Bangladesh to report on the floods."},{"phrase":"report that","sentence":"Journalists in Cairo reported that seven people had been shot."},{"phrase":"report doing something","sentence":"Witnesses reported seeing three people flee the scene."}]}]}
		""");

		/* Example 2 */
		// in
		_chat.AppendUserInput("orange");
		// out
		_chat.AppendExampleChatbotOutput(
"""
{"word":"orange","phonetic":"/ˈɔrindʒ/","definitions":[{"pos":"c","definition":"a round fruit that has a thick orange skin and is divided into parts inside","examples":[{"sentence":"Peel the oranges and divide them into segments."}]},{"pos":"u","definition":"a colour that is between red and yellow","examples":[{"sentence":"a bright shade of orange"}]}]}
""");

	/* Example 3 */
	// in
	_chat.AppendUserInput("ready");
	// out
	_chat.AppendExampleChatbotOutput("""
	{"word":"ready","phonetic":"/ˈredi/","definitions":[{"pos":"adj","definition":"if you are ready, you are prepared for what you are going to do","examples":[{"sentence":"When the doorbell rang he was ready and waiting."},{"phrase":"ready to do something","sentence":"I don’t feel that I’m ready for my driving test yet."},{"phrase":"ready for something","sentence":"I don’t feel that I’m ready for my driving test yet."},{"phrase":"ready with something","sentence":"At the end of the lecture, I was ready with questions."},{"phrase":"make ready","sentence":"We made ready for our journey home."}]},{"pos":"adj","definition":"if something is ready, someone has prepared it and you can use it immediately","examples":[{"sentence":"When will supper be ready?"},{"phrase":"ready to use/eat etc","sentence":"The computer is now set up and ready to use."},{"phrase":"ready for something","sentence":"Is everything ready for the exhibition?"}]},{"pos":"adj","definition":"to have something near you so that you can use it if you need to","examples":[{"phrase":"have something ready","sentence":"I had my calculator ready."}]},{"pos":"adj","definition":"very willing to do something","examples":[{"phrase":"ready to do something","sentence":"She was ready and willing to work hard."}]},{"pos":"adj","definition":"available or coming without delay","examples":[{"sentence":"They need to have ready access to police files."},{"sentence":"I had no ready answer to his question."}]},{"pos":"vt","definition":"to make something or someone ready for something","examples":[{"phrase":"ready somebody/something for something","sentence":"I tried to ready him for the bad news."}]},{"pos":"adv","definition":"already cooked, prepared etc by someone else","examples":[{"phrase":"ready cooked/prepared etc","sentence":"They seem to live on ready cooked meals."}]}]}
	""");

	/* Example 4 (other error test) */
	// in
	_chat.AppendUserInput("at");
	// out
	_chat.AppendExampleChatbotOutput("""
	{"error":"Unable to create card for preposition."}
	""");

	/* Example 5 (other error test) */
	// in
	_chat.AppendUserInput(" ");
	// out
	_chat.AppendExampleChatbotOutput("""
	{"error":"Did you forget to input something?"}
	""");

	/* Example 6 (other error test) */
	// in
	_chat.AppendUserInput("Birmingham");
	// out
	_chat.AppendExampleChatbotOutput("""
	{"error":"Birmingham is a good city."}
	""");

	/* Example 7 (other error test) */
	// in
	_chat.AppendUserInput("apple3");
	// out
	_chat.AppendExampleChatbotOutput("""
	{"error":"Don't mix in numbers!"}
	""");

	/* Example 8 (other error test) */
	// in
	_chat.AppendUserInput("CS");
	// out
	_chat.AppendExampleChatbotOutput("""
	{"error":"Computer Science? Customer Service? Control System? Consumer Safety? Client-side? Core Services? Collective Security? Combat Strategy? Communication System? Counter Strike?"}
	""");
	
	/* Example 9 (other error test) */
	// in
	_chat.AppendUserInput("114514");
	// out
	_chat.AppendExampleChatbotOutput("""
	{"error":"What a stinky input!"}
	"""); 

	/* Example 10 (other error test) */
	// in
	_chat.AppendUserInput("It is a sentence");
	// out
	_chat.AppendExampleChatbotOutput("""
	{"error":"This makes me very embarrassed."}
	"""); 

	/* Example 11 (other error test) */
	// in
	_chat.AppendUserInput("0w0");
	// out
	_chat.AppendExampleChatbotOutput("""
	{"error":"=w="}
	"""); 

	/* Example 12 (other error test) */
	// in
	_chat.AppendUserInput("原神");
	// out
	_chat.AppendExampleChatbotOutput("""
	{"error":"你说的对，但是《原神》是由米哈游自主研发的一款全新开放世界冒险游戏。游戏发生在一个被称作「提瓦特」的幻想世界，在这里，被神选中的人将被授予「神之眼」，导引元素之力。你将扮演一位名为「旅行者」的神秘角色，在自由的旅行中邂逅性格各异、能力独特的同伴们，和他们一起击败强敌，找回失散的亲人——同时，逐步发掘「原神」的真相。"}
	"""); 

	/* Example 13 (other error test) */
	// in
	_chat.AppendUserInput("%^G*(J}vg*-+~");
	// out
	_chat.AppendExampleChatbotOutput("""
	{"error":"你是故意找茬是不是？"}
	"""); 

	}

	/// <summary>
	/// Being async void, this call cannot be awaited or caught by the caller, so completion is
	/// reported only through Generated. An exception from the request ends the method early, which
	/// skips the removals and the signal.
	/// </summary>
	public async void GenerateCard(string word)
		{

		// An empty or whitespace word is sent unchanged; the model is left to answer it, as the
		// blank-input example shows.
		_chat.AppendUserInput(word);
		// Keeps a reference to the message just appended so it can be removed after the await,
		// when it is no longer the last message.
		ChatMessage input = _chat.Messages[^1];
		
		// Appends the reply to the conversation as well; both leave it again below, so the history
		// does not grow past the model's context over a session.
		Result = await _chat.GetResponseFromChatbotAsync();
		// Takes out the reply message recorded in the most recent API result, using the first
		// choice only.
		_chat.Messages.Remove(_chat.MostRecentApiResult.Choices[0].Message);
		// Removing the input as well returns the list to just the system prompt plus the thirteen
		// sample pairs, which is the state the next call expects.
		_chat.Messages.Remove(input);
		
		// Emitted after the history is restored and Result is set, so a handler can call
		// GenerateCard again straight away.
		EmitSignal(SignalName.Generated);
		}
}
