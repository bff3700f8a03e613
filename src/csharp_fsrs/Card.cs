using System;

namespace csharp_fsrs
{
    /// <summary>
    /// A card's memory state and schedule. Repeat hands back new cards and leaves this one as it is.
    /// </summary>
    public class Card
    {
        public DateTime Due { get; set; }
        public double Stability { get; set; }
        public double Difficulty { get; set; }
        public ulong ElapsedDays { get; set; }
        public ulong ScheduledDays { get; set; }
        public ulong Reps { get; set; }
        public ulong Lapses { get; set; }
        public State State { get; set; }
        /// <summary>
        /// Stays default until the first review.
        /// </summary>
        public DateTime LastReview { get; set; }

        /// <summary>
        /// A new card, due at now, or at the current time when now is null.
        /// </summary>
        public Card(DateTime? now = null)
        {
            Due = now ?? DateTime.Now;
            State = State.New;
        }

        internal Card Copy() => (Card)MemberwiseClone();
    }
}
