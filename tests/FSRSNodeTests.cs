/*
 * Tests the FSRS node against its real store file. The field initializers make a new temporary
 * folder, and the constructor makes it the current directory, so the node's relative path
 * data/memory_data.json points inside it. xUnit creates a new instance for each test, so every
 * test starts with no store, and Dispose restores the directory and deletes the folder.
 */
using System;
using System.IO;
using csharp_fsrs;
using Xunit;

public class FSRSNodeTests : IDisposable
{
    private readonly string _previousFolder = Directory.GetCurrentDirectory();
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly FSRS _node = new();

    public FSRSNodeTests() => Directory.SetCurrentDirectory(_folder);

    public void Dispose()
    {
        Directory.SetCurrentDirectory(_previousFolder);
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Reads the file again on every call, so an assertion sees what the node last saved.
    /// </summary>
    private static FSRSStorageFile Store() => FSRSStorageFile.Load("data/memory_data.json");

    [Fact]
    public void DailyWordsAreReviewedUntilFinished()
    {
        _node.NewWord("apple");
        _node.NewWord("river");
        _node.AssignDailyTask();
        Assert.Equal(new[] { "apple", "river" }, _node.DailyWords);
        Assert.Equal(State.New, Store()["river"].Card.State);
        Assert.Equal("apple", _node.NextCard());

        // The first Good moves apple to the end of the queue, and the second removes it and counts
        // it as finished: 2 total, 1 finished.
        _node.Review("apple", 3);
        Assert.Equal(new[] { "river", "apple" }, _node.DailyWords);
        _node.Review("apple", 3);

        Assert.Equal(new[] { "river" }, _node.DailyWords);
        Assert.Equal((2, 1), (_node.TotalDailyWords, _node.FinishedDailyWords));
        var entry = Store()["apple"];
        Assert.Equal((State.Review, Rating.Good), (entry.Card.State, entry.Log.Rating));
    }

    [Fact]
    public void LoadDueCardsQueuesCardsDueByTheEndOfToday()
    {
        // Due now, three days ago and tomorrow at noon; only the first two are due by the end of
        // today, and they stay in insertion order.
        var store = new FSRSStorageFile
        {
            ["today"] = new FSRSStorageElement { Card = new Card() },
            ["overdue"] = new FSRSStorageElement { Card = new Card(DateTime.Today.AddDays(-3)) },
            ["tomorrow"] = new FSRSStorageElement { Card = new Card(DateTime.Today.AddDays(1).AddHours(12)) }
        };
        // Here the test writes the store itself, so it makes the data folder.
        Directory.CreateDirectory("data");
        store.SaveTo("data/memory_data.json");

        _node.LoadDueCards();

        Assert.Equal(new[] { "today", "overdue" }, _node.DailyWords);
    }

    [Fact]
    public void ReviewIgnoresWordsNotQueued()
    {
        _node.NewWord("apple");
        _node.NewCard("apple");
        // Apple is stored but never queued, since AssignDailyTask was not called; the file must
        // stay byte for byte the same after Review.
        var before = File.ReadAllText("data/memory_data.json");

        _node.Review("apple", 3);

        Assert.Equal(before, File.ReadAllText("data/memory_data.json"));
        Assert.Equal(0, _node.FinishedDailyWords);
    }

    [Fact]
    public void ReviewOfAQueuedWordWithoutEntryStoresANewCard()
    {
        // Queued straight into DailyWords with no store entry; Again (1) must still store a
        // Learning card and keep the word queued.
        _node.DailyWords.Add("ghost");

        _node.Review("ghost", 1);

        var entry = Store()["ghost"];
        Assert.Equal((State.Learning, Rating.Again), (entry.Card.State, entry.Log.Rating));
        Assert.Equal(new[] { "ghost" }, _node.DailyWords);
    }
}
