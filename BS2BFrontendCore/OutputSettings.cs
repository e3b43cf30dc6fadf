namespace BS2BFrontendCore
{
    /// <summary>
    /// Where a task writes its output.
    /// </summary>
    public class OutputSettings : SettingsPart
    {
        public OutputSettings()
        {
            this.OutputDirectory = "";
        }

        /// <summary>
        /// Empty: the folder of each source file.
        /// </summary>
        public string OutputDirectory
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }
    }
}
