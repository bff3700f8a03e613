/*
 * Checks the csharp_fsrs scheduler against figures worked from the default weights, at a fixed Now
 * so that due times compare exactly. Repeat gives one outcome for each Grade, a new Card with its
 * ReviewLog, and leaves the card passed in as it was. The assembly attribute turns off parallel
 * runs for the whole test assembly, since the node tests change the current directory.
 */
using System;
using System.IO;
using csharp_fsrs;
using Xunit;

// The FSRS node's store and Input are shared, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SchedulerTests
{
    private static readonly DateTime Now = new(2026, 3, 1, 9, 0, 0);
    private readonly csharp_fsrs.FSRS _fsrs = new(new FSRSParameter());

    [Fact]
    public void NewCardOutcomesFollowTheWorkedFigures()
    {
        var card = new Card(Now);
        var outcomes = _fsrs.Repeat(card, Now);

        Assert.Equal(Now.AddMinutes(1), outcomes[Grade.Again].Card.Due);
        Assert.Equal(Now.AddMinutes(5), outcomes[Grade.Hard].Card.Due);
        var good = outcomes[Grade.Good].Card;
        // Good on a new card sets difficulty to w4 = 5.1618 and stability to w2 = 3.7145, and
        // stays Learning for 10 minutes.
        Assert.Equal((State.Learning, 5.1618, 3.7145, Now.AddMinutes(10), 1UL), (good.State, good.Difficulty, good.Stability, good.Due, good.Reps));
        var easy = outcomes[Grade.Easy].Card;
        // Easy sets difficulty to w4 − w5 = 5.1618 − 1.2298 = 3.932 and stability to w3 = 13.8206.
        // With a requested retention of 0.9, the FSRS interval equals the stability, so it rounds
        // to 14 days.
        Assert.Equal((State.Review, 3.932, 13.8206, 14UL), (easy.State, Math.Round(easy.Difficulty, 4), easy.Stability, easy.ScheduledDays));
        Assert.Equal(Now.AddDays(14), easy.Due);
        // The card passed in keeps its New state, zero reps and default LastReview.
        Assert.Equal((State.New, 0UL, default(DateTime)), (card.State, card.Reps, card.LastReview));
        Assert.Equal((Rating.Easy, State.New, Now), (outcomes[Grade.Easy].Log.Rating, outcomes[Grade.Easy].Log.PrevState, outcomes[Grade.Easy].Log.Review));
    }

    [Fact]
    public void LearningCardGradedGoodReachesReview()
    {
        var learning = _fsrs.Repeat(new Card(Now), Now)[Grade.Good].Card;
        var good = _fsrs.Repeat(learning, Now)[Grade.Good].Card;

        // Good on a Learning card keeps stability 3.7145 and difficulty 5.1618, and moves the card
        // to Review; the interval rounds 3.7145 to 4 days.
        Assert.Equal((State.Review, 3.7145, 5.1618, 4UL), (good.State, good.Stability, Math.Round(good.Difficulty, 4), good.ScheduledDays));
    }

    [Fact]
    public void ReviewCardLapsesOnAgainAndOrdersItsIntervals()
    {
        var review = _fsrs.Repeat(new Card(Now), Now)[Grade.Easy].Card;
        var later = Now.AddDays(14);
        // The Easy card is reviewed on its 14-day due date, so the log records 14 elapsed days.
        var outcomes = _fsrs.Repeat(review, later);

        var again = outcomes[Grade.Again].Card;
        // Again on a Review card counts one lapse, moves the card to Relearning and makes it due 5
        // minutes later.
        Assert.Equal((State.Relearning, 1UL, later.AddMinutes(5)), (again.State, again.Lapses, again.Due));
        Assert.Equal(14UL, outcomes[Grade.Again].Log.ElapsedDays);
        ulong hard = outcomes[Grade.Hard].Card.ScheduledDays, good = outcomes[Grade.Good].Card.ScheduledDays;
        Assert.True(hard <= good && good < outcomes[Grade.Easy].Card.ScheduledDays);
    }

    [Fact]
    public void CardAndLogRoundTripThroughTheStore()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        var newCard = new Card(Now);
        var outcome = _fsrs.Repeat(newCard, Now)[Grade.Good];
        var store = new FSRSStorageFile { ["new"] = new FSRSStorageElement { Card = newCard }, ["seen"] = new FSRSStorageElement { Card = outcome.Card, Log = outcome.Log } };
        store.SaveTo(path);

        var text = File.ReadAllText(path);
        // A default LastReview, on the new card and as the seen card's log PrevLastReview, is
        // written as null.
        Assert.Contains("\"last_review\": null", text);
        Assert.Contains("\"prev_last_review\": null", text);
        var loaded = FSRSStorageFile.Load(path);
        // Null reads back as default(DateTime).
        Assert.Equal(default, loaded["new"].Card.LastReview);
        var card = loaded["seen"].Card;
        // The reviewed card keeps Now as its LastReview after the round trip.
        Assert.Equal((State.Learning, 3.7145, Now.AddMinutes(10), Now), (card.State, card.Stability, card.Due, card.LastReview));
        var log = loaded["seen"].Log;
        Assert.Equal((Rating.Good, State.New, Now, default(DateTime)), (log.Rating, log.PrevState, log.PrevDue, log.PrevLastReview));
        File.Delete(path);
    }
}
