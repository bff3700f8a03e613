using System;

namespace csharp_fsrs
{
    /// <summary>
    /// One review: the grade given, the card as it was before it, and when it was made.
    /// </summary>
    public class ReviewLog
    {
        public Rating Rating { get; set; }
        public DateTime PrevDue { get; set; }
        public double PrevStability { get; set; }
        public double PrevDifficulty { get; set; }
        public ulong PrevElapsedDays { get; set; }
        public ulong PrevScheduledDays { get; set; }
        public State PrevState { get; set; }
        public DateTime PrevLastReview { get; set; }
        public ulong ElapsedDays { get; set; }
        public DateTime Review { get; set; }
    }
}
