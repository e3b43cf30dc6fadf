namespace BS2BFrontendCore
{
    /// <summary>
    /// The presets of bs2bconvert's "-l" option.
    /// </summary>
    public enum CrossfeedOptions
    {
        D,
        C,
        M
    }

    /// <summary>
    /// The crossfeeding step: bs2bconvert turns a stereo WAV into a crossfed one.
    /// </summary>
    public class BS2BProcessor : SettingsPart
    {
        public BS2BProcessor()
        {
            this.PerformCrossfeeding = true;
            // A bare name is found through PATH.
            this.EXEFilePath = "bs2bconvert";
            this.Options = CrossfeedOptions.D;
        }

        public bool PerformCrossfeeding
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        public string EXEFilePath
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        public CrossfeedOptions Options
        {
            get { return this.Get<CrossfeedOptions>(); }
            set { this.Set(value); }
        }

        internal string GetArguments(string inputFile, string outputFile)
        {
            return "-l " + this.Options.ToString().ToLowerInvariant() + " " + Encoder.Quote(inputFile) + " " + Encoder.Quote(outputFile);
        }
    }
}
