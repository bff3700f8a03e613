namespace csharp_fsrs
{
    /// <summary>
    /// Repeat's output, one per grade
    /// <p>
    /// Stores the Card after an answer has been selected and sets the log of what the previous card was and its next answer time.</p>
    /// 
    /// Property: Card, Log
    /// </summary>
    public struct RecordLogItem
    {
        /// <summary>
        /// The card after the answer; Log holds its prior state.
        /// </summary>
        public Card Card;
        public ReviewLog Log;
    }
}
