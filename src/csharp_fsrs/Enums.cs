namespace csharp_fsrs
{
    /// <summary>
    /// Uses the same numbers as Rating without Manual, so casting between them keeps the meaning.
    /// </summary>
    public enum Grade
    {
        /// <summary>
        /// Complete blackout, wrong answer or no answer.
        /// Should get this as well if you got the correct answer but after too long a period of time.
        /// </summary>
        Again = 1,

        /// <summary>
        /// Correct answer but required significant effort
        /// </summary>
        Hard = 2,

        /// <summary>
        /// Correct answer after a reasonable amount of thought
        /// </summary>
        Good = 3,

        /// <summary>
        /// Correct answer with no hesitation (make it a habit to move your previous grade to this if you're getting it right)
        /// </summary>
        Easy = 4
    }

    public enum Rating
    {
        /// <summary>
        /// Not a grade; it has no Grade counterpart.
        /// </summary>
        Manual = 0,

        /// <summary>
        /// Complete blackout, wrong answer or no answer.
        /// Should get this as well if you got the correct answer but after too long a period of time.
        /// </summary>
        Again = 1,

        /// <summary>
        /// Correct answer but required significant effort
        /// </summary>
        Hard = 2,

        /// <summary>
        /// Correct answer after a reasonable amount of thought
        /// </summary>
        Good = 3,

        /// <summary>
        /// Correct answer with no hesitation (make it a habit to move your previous grade to this if you're getting it right)
        /// </summary>
        Easy = 4
    }

    /// <summary>
    /// Saved files store these numbers, so renumbering would change the meaning of existing cards
    /// and logs.
    /// </summary>
    public enum State
    {
        New = 0,
        Learning = 1,
        Review = 2,
        Relearning = 3
    }
}
