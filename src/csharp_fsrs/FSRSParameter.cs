namespace csharp_fsrs
{
    /// <summary>
    /// The FSRS v4.5 default parameters.
    /// </summary>
    public class FSRSParameter
    {
        /// <summary>
        /// The recall probability that intervals are set for.
        /// </summary>
        public double RequestRetention { get; set; } = 0.9;
        /// <summary>
        /// The longest interval in days.
        /// </summary>
        public ulong MaximumInterval { get; set; } = 36500;
        /// <summary>
        /// The 17 weights w0 … w16.
        /// </summary>
        public double[] W { get; set; } =
        {
            0.4872, 1.4003, 3.7145, 13.8206, 5.1618, 1.2298, 0.8975, 0.031, 1.6474, 0.1367,
            1.0461, 2.1072, 0.0793, 0.3246, 1.587, 0.2272, 2.8755
        };
    }
}
