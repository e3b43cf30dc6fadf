namespace BS2BFrontendCore
{
    /// <summary>
    /// FLAC through the FLAC program.
    /// </summary>
    public class FLACEncoder : Encoder
    {
        public FLACEncoder()
        {
            this.EXEFilePath = "flac";
        }

        public override string Name
        {
            get { return "FLAC Free Lossless Audio Codec"; }
        }

        public override string Extension
        {
            get { return ".flac"; }
        }

        /// <summary>
        /// -f overwrites an output left by an earlier run.
        /// </summary>
        internal override string GetEncodingArguments(string wavFile, string outputFile)
        {
            return "-f -o " + Quote(outputFile) + " " + Quote(wavFile);
        }

        internal override string GetDecodingArguments(string sourceFile, string wavFile)
        {
            return "-d -f -o " + Quote(wavFile) + " " + Quote(sourceFile);
        }
    }
}
