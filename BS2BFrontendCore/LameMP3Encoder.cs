namespace BS2BFrontendCore
{
    /// <summary>
    /// MP3 through the LAME program.
    /// </summary>
    public class LameMP3Encoder : Encoder
    {
        /// <summary>
        /// In the order of the LAME panel's combo box, whose index is cast to this type.
        /// </summary>
        public enum MP3EncodingType
        {
            CBR,
            VBR,
            ABR
        }

        public LameMP3Encoder()
        {
            this.EXEFilePath = "lame";
            this.EncType = MP3EncodingType.VBR;
            this.VBRQuality = 2;
            this.CBRRate = 192;
        }

        public override string Name
        {
            get { return "LAME MP3 Encoder"; }
        }

        public override string Extension
        {
            get { return ".mp3"; }
        }

        public MP3EncodingType EncType
        {
            get { return this.Get<MP3EncodingType>(); }
            set { this.Set(value); }
        }

        /// <summary>
        /// The index in the LAME panel's list: Medium, Standard and Extreme, each high and low.
        /// </summary>
        public int VBRQuality
        {
            get { return this.Get<int>(); }
            set { this.Set(value); }
        }

        /// <summary>
        /// The bit rate in kbps, for the constant and the average bit rate.
        /// </summary>
        public int CBRRate
        {
            get { return this.Get<int>(); }
            set { this.Set(value); }
        }

        internal override string GetEncodingArguments(string wavFile, string outputFile)
        {
            string rate;
            switch (this.EncType)
            {
                case MP3EncodingType.VBR:
                    // LAME's medium, standard and extreme presets are -V 4, -V 2 and -V 0; the
                    // low variant of each is one step below it.
                    rate = "-V " + (4 - 2 * (this.VBRQuality / 2) + this.VBRQuality % 2);
                    break;
                case MP3EncodingType.ABR:
                    rate = "--abr " + this.CBRRate;
                    break;
                default:
                    rate = "-b " + this.CBRRate;
                    break;
            }

            return rate + " " + Quote(wavFile) + " " + Quote(outputFile);
        }

        internal override string GetDecodingArguments(string sourceFile, string wavFile)
        {
            return "--decode " + Quote(sourceFile) + " " + Quote(wavFile);
        }
    }
}
