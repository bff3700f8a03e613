/*
 * Keeps the spaced-repetition schedule for saved words and the queue of words to study today. Each
 * storage method loads data/memory_data.json afresh, changes entries and writes the file back, so
 * nothing stored is cached between calls. AssignDailyTask and LoadDueCards append to DailyWords,
 * NextCard peeks at its front, and Review grades a queued word.
 */
using Godot;
using System;
using System.Collections.Generic;
using OpenAI_API;
using OpenAI_API.Chat;
using OpenAI_API.Models;

using System.Linq;
using System.IO;
using csharp_fsrs;

public partial class FSRS : Node
{
	/// <summary>
	/// Study queue in order. Clear empties it but leaves both counters as they are.
	/// </summary>
	public List<string> DailyWords = new List<string>();
	public int TotalDailyWords = 0;
	public int FinishedDailyWords = 0;
	public void Clear() { 
		DailyWords.Clear();
	}
	public void NewWord(string word) // new word stored without a card yet
	{
		FSRSStorageFile FSRSStorageFile = FSRSStorageFile.Load("data/memory_data.json");
		
		FSRSStorageElement newWord = new FSRSStorageElement();
		FSRSStorageFile[word] = newWord;
		
		Directory.CreateDirectory("data/");
		FSRSStorageFile.SaveTo("data/memory_data.json");
	}
	public void NewCard(string word) // old word no card
	{
		FSRSStorageFile FSRSStorageFile = FSRSStorageFile.Load("data/memory_data.json");
		
		FSRSStorageElement oldWord = FSRSStorageFile.GetValueOrDefault(word) ?? new FSRSStorageElement();
		oldWord.Card = new Card();
		FSRSStorageFile[word] = oldWord;
		
		Directory.CreateDirectory("data/");
		FSRSStorageFile.SaveTo("data/memory_data.json");
	}
	
	public void LoadDueCards()
	{
		FSRSStorageFile FSRSStorageFile = FSRSStorageFile.Load("data/memory_data.json");
		// The bound is whole Unix seconds; a card is due today when its Due falls before the end of
		// today's local calendar day, so cards left overdue on earlier days are queued too.
		var endOfDay = DateTime.Today.AddDays(1).AddMilliseconds(-1).UnixTimestamp();

        var dueWords = FSRSStorageFile
			.Where(kvp => kvp.Value._c?.Due != null && kvp.Value._c.Due <= endOfDay)
            .Select(kvp => kvp.Key)
            .ToList();
		
		DailyWords = DailyWords.Concat(dueWords).ToList();
		TotalDailyWords = DailyWords.Count;
	}
	
	public void AssignDailyTask()
	{
		FSRSStorageFile FSRSStorageFile = FSRSStorageFile.Load("data/memory_data.json");

        // Up to ten entries that have no card yet. NewCard gives each one a fresh card and saves
        // it before the word is queued, so Review later finds a card.
        var firstTenWords = FSRSStorageFile
            .Where(kvp => kvp.Value._c == null)
            .Select(kvp => kvp.Key)
            .Take(10)
            .ToList();

        foreach (var word in firstTenWords)
        {
            NewCard(word);
        }
		
		DailyWords = DailyWords.Concat(firstTenWords).ToList();
		TotalDailyWords = DailyWords.Count;
	}
	
	/// <summary>
	/// Returns the front word without removing it; only Review moves or drops it, so two calls in a
	/// row return the same word.
	/// </summary>
	public string NextCard() 
	{
		if (DailyWords.Count == 0) {
			return null;
		} else {
			return DailyWords[0];
		}
	}
	
	public void Review(string word, int grade)
	{
		if (!DailyWords.Exists(w => w == word)) {
			return;
		}
		
		FSRSStorageFile FSRSStorageFile = FSRSStorageFile.Load("data/memory_data.json");

        var cards = FSRSStorageFile
            .Where(kvp => kvp.Key == word)
            .Select(kvp => kvp.Value._c)
            .ToList();

		// A missing entry gets a card through NewCard, which saves it, so the file is loaded again
		// before the second query.
		if (cards.Count == 0) {
			NewCard(word);
			FSRSStorageFile = FSRSStorageFile.Load("data/memory_data.json");
			
			cards = FSRSStorageFile
				.Where(kvp => kvp.Key == word)
				.Select(kvp => kvp.Value._c)
				.ToList();
		}
		
		csharp_fsrs.FSRS fsrs = new csharp_fsrs.FSRS(new FSRSParameter());
		// Repeat returns one scheduled outcome per grade for the current time. The int grade is
		// cast to Grade to pick which outcome is kept, and a grade with no entry in log throws at
		// the lookup.
		Dictionary<Grade, RecordLogItem> log = fsrs.Repeat(cards[0].To(), DateTime.Now);
		
		var card = log[(Grade)grade].Card;

		FSRSStorageFile[word].Card = card;
		FSRSStorageFile[word].Log = log[(Grade)grade].Log;

		Directory.CreateDirectory("data/");
		FSRSStorageFile.SaveTo("data/memory_data.json");
		
		// A card not yet in the Review state goes to the back of the queue to be seen again today;
		// a card in Review leaves the queue and counts as finished.
		if (card.State != State.Review) {
			DailyWords.Remove(word);
			DailyWords.Add(word);
		} else {
			DailyWords.Remove(word);
			FinishedDailyWords++;
		}
	}
}
