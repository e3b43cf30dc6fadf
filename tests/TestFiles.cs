using System;
using System.IO;

namespace BS2BFrontendCore.Tests
{
    /// <summary>
    /// A folder of its own for each test, and short WAV files made in it.
    /// </summary>
    public sealed class TestFiles : IDisposable
    {
        public TestFiles()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "bs2b-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(this.Folder);
        }

        public string Folder { get; }

        /// <summary>
        /// A scheduler with its config file and temporary files in this folder.
        /// </summary>
        public Scheduler NewScheduler()
        {
            var scheduler = new Scheduler(Path.Combine(this.Folder, "settings.cfg"));
            scheduler.Settings.TempDirectory = Directory.CreateDirectory(Path.Combine(this.Folder, "temp")).FullName;
            return scheduler;
        }

        /// <summary>
        /// A 16-bit PCM WAV of a 440 Hz tone.
        /// </summary>
        public string Wav(string name, int channels = 2, double seconds = 0.5)
        {
            const int rate = 44100;
            int samples = (int)(rate * seconds);
            string path = Path.Combine(this.Folder, name);

            using (var writer = new BinaryWriter(File.Create(path)))
            {
                int dataSize = samples * channels * 2;
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + dataSize);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(rate);
                writer.Write(rate * channels * 2);
                writer.Write((short)(channels * 2));
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(dataSize);

                for (int i = 0; i < samples; i++)
                    for (int channel = 0; channel < channels; channel++)
                        writer.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
            }

            return path;
        }

        public void Dispose()
        {
            Directory.Delete(this.Folder, true);
        }
    }
}
