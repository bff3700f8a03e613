/*
 * Computes, for one card and a review time, the next card and review log for every grade, with no
 * random spread of intervals. Repeat first derives difficulty and stability per grade, using
 * initial formulas for new cards and retrievability-weighted recall or forget formulas otherwise.
 * It then sets state and due time by the card's prior state, through Learn for minute steps or
 * Schedule for day intervals from Interval. Finally it pairs each card with a log of the prior
 * values. Weights and retention come from the parameter object given at construction.
 */
using System;
using System.Collections.Generic;

namespace csharp_fsrs
{
    /// <summary>
    /// The FSRS v4.5 scheduler, without fuzz.
    /// </summary>
    public class FSRS
    {
        /// <summary>
        /// Retrievability after t days is (1 + Factor·t/S)^Decay, so a card fades along a power
        /// curve rather than an exponential one.
        /// </summary>
        private const double Decay = -0.5;
        /// <summary>
        /// 19/81, so that retrievability is 0.9 when the elapsed days equal the stability.
        /// </summary>
        private static readonly double Factor = Math.Pow(0.9, 1 / Decay) - 1;

        private readonly FSRSParameter _p;

        public FSRS(FSRSParameter p)
        {
            _p = p;
        }

        /// <summary>
        /// The outcome of each grade for a review at now. The card handed in is not changed.
        /// </summary>
        public Dictionary<Grade, RecordLogItem> Repeat(Card card, DateTime now)
        {
            // Days is the whole-day part of the span, so 36 hours count as 1; new cards always
            // count 0.
            ulong elapsedDays = card.State == State.New ? 0 : (ulong)(now - card.LastReview).Days;
            var cards = new Dictionary<Grade, Card>();
            foreach (Grade grade in Enum.GetValues<Grade>())
            {
                var next = card.Copy();
                next.LastReview = now;
                next.Reps = card.Reps + 1;
                next.ElapsedDays = elapsedDays;
                if (card.State == State.New)
                {
                    next.Difficulty = InitDifficulty(grade);
                    // (int)grade - 1 selects the grade's initial-stability weight, floored at 0.1
                    // days.
                    next.Stability = Math.Max(_p.W[(int)grade - 1], 0.1);
                }
                else
                {
                    // At zero elapsed days r is 1, so the recall formula's exp(W[10]·0) - 1 term
                    // is 0 and stability stays unchanged.
                    double r = Math.Pow(1 + Factor * elapsedDays / card.Stability, Decay);
                    // Both formulas take the card's old difficulty and stability, not the values
                    // just set on next.
                    next.Difficulty = NextDifficulty(card.Difficulty, grade);
                    next.Stability = grade == Grade.Again
                        ? NextForgetStability(card.Difficulty, card.Stability, r)
                        : NextRecallStability(card.Difficulty, card.Stability, r, grade);
                }
                cards[grade] = next;
            }

            Card again = cards[Grade.Again], hard = cards[Grade.Hard], good = cards[Grade.Good], easy = cards[Grade.Easy];
            // Computed once before the switch; the Review branch may raise it before Easy uses it.
            ulong goodInterval = Interval(good.Stability);
            switch (card.State)
            {
                case State.New:
                    Learn(again, State.Learning, now, 1);
                    Learn(hard, State.Learning, now, 5);
                    Learn(good, State.Learning, now, 10);
                    Schedule(easy, now, Interval(easy.Stability));
                    break;
                case State.Learning:
                case State.Relearning:
                    Learn(again, card.State, now, 5);
                    Learn(hard, card.State, now, 10);
                    Schedule(good, now, goodInterval);
                    // Easy is kept at least one day beyond Good even if its own stability gives
                    // less.
                    Schedule(easy, now, Math.Max(Interval(easy.Stability), goodInterval + 1));
                    break;
                case State.Review:
                    Learn(again, State.Relearning, now, 5);
                    // Lapses grow only when a card in Review is forgotten, not during learning
                    // steps.
                    again.Lapses = card.Lapses + 1;
                    // Hard is capped at Good, then Good is pushed past Hard: hard 5 and good 5
                    // give good 6 and easy at least 7.
                    ulong hardInterval = Math.Min(Interval(hard.Stability), goodInterval);
                    goodInterval = Math.Max(goodInterval, hardInterval + 1);
                    Schedule(hard, now, hardInterval);
                    Schedule(good, now, goodInterval);
                    Schedule(easy, now, Math.Max(Interval(easy.Stability), goodInterval + 1));
                    break;
            }

            var result = new Dictionary<Grade, RecordLogItem>();
            foreach (var (grade, next) in cards)
            {
                result[grade] = new RecordLogItem
                {
                    Card = next,
                    Log = new ReviewLog
                    {
                        Rating = (Rating)grade,
                        PrevDue = card.Due,
                        PrevStability = card.Stability,
                        PrevDifficulty = card.Difficulty,
                        PrevElapsedDays = card.ElapsedDays,
                        PrevScheduledDays = card.ScheduledDays,
                        PrevState = card.State,
                        PrevLastReview = card.LastReview,
                        ElapsedDays = elapsedDays,
                        Review = now
                    }
                };
            }
            return result;
        }

        /// <summary>
        /// A short step within the day: due in the given minutes, no days scheduled.
        /// </summary>
        private static void Learn(Card card, State state, DateTime now, int minutes)
        {
            card.State = state;
            card.ScheduledDays = 0;
            card.Due = now.AddMinutes(minutes);
        }

        private static void Schedule(Card card, DateTime now, ulong days)
        {
            card.State = State.Review;
            card.ScheduledDays = days;
            card.Due = now.AddDays(days);
        }

        /// <summary>
        /// Whole days until retrievability falls to the requested retention, within [1, MaximumInterval].
        /// </summary>
        private ulong Interval(double stability)
        {
            // With retention 0.9 the bracket equals Factor, so days is stability rounded: 2.5
            // gives 3; a stability of 0.2 is raised to 1 by the clamp.
            double days = Math.Round(stability / Factor * (Math.Pow(_p.RequestRetention, 1 / Decay) - 1), MidpointRounding.AwayFromZero);
            return (ulong)Math.Clamp(days, 1, _p.MaximumInterval);
        }

        /// <summary>
        /// Subtracting the enums gives a step count from Good: Good yields W[4], and each step
        /// above it lowers difficulty by W[5].
        /// </summary>
        private double InitDifficulty(Grade grade) => Math.Clamp(_p.W[4] - (grade - Grade.Good) * _p.W[5], 1, 10);

        private double NextDifficulty(double d, Grade grade)
        {
            // Mixes in W[7] of Good's initial difficulty, pulling the value back toward it; each
            // grade step above Good lowers difficulty by W[6].
            double next = _p.W[7] * InitDifficulty(Grade.Good) + (1 - _p.W[7]) * (d - _p.W[6] * (grade - Grade.Good));
            return Math.Clamp(next, 1, 10);
        }

        private double NextRecallStability(double d, double s, double r, Grade grade)
        {
            double hardPenalty = grade == Grade.Hard ? _p.W[15] : 1;
            double easyBonus = grade == Grade.Easy ? _p.W[16] : 1;
            // Since d is at most 10, 11 - d stays positive; a lower r before review gives a larger
            // gain.
            return s * (1 + Math.Exp(_p.W[8]) * (11 - d) * Math.Pow(s, -_p.W[9]) * (Math.Exp(_p.W[10] * (1 - r)) - 1) * hardPenalty * easyBonus);
        }

        /// <summary>
        /// Stability after a lapse grows with old stability and shrinks with difficulty and with
        /// lower retrievability.
        /// </summary>
        private double NextForgetStability(double d, double s, double r)
            => _p.W[11] * Math.Pow(d, -_p.W[12]) * (Math.Pow(s + 1, _p.W[13]) - 1) * Math.Exp(_p.W[14] * (1 - r));
    }
}
