namespace BS2BFrontendCore
{
    /// <summary>
    /// The steps a task goes through, in their order, and the ways it ends.
    /// </summary>
    public enum TaskState
    {
        Waiting,
        /// <summary>Decoding an MP3 or FLAC source into a temporary WAV.</summary>
        Preparing,
        /// <summary>Crossfeeding.</summary>
        Processing,
        Encoding,
        Finished,
        Failed,
        Cancelled
    }
}
