namespace BS2BFrontendCore
{
    /// <summary>
    /// A program that encodes the crossfed WAV into the output, and decodes a source of its own
    /// format into a WAV before crossfeeding.
    /// </summary>
    public abstract class Encoder : SettingsPart
    {
        /// <summary>
        /// The Encoding control picks its option panel by this name.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// The extension of the files it writes, and of the sources it decodes.
        /// </summary>
        public abstract string Extension { get; }

        public string EXEFilePath
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        internal abstract string GetEncodingArguments(string wavFile, string outputFile);

        internal abstract string GetDecodingArguments(string sourceFile, string wavFile);

        /// <summary>
        /// Paths may hold spaces, so each one is passed in quotes.
        /// </summary>
        internal static string Quote(string path)
        {
            return "\"" + path + "\"";
        }
    }
}
