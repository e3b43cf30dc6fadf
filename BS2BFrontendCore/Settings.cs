using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BS2BFrontendCore
{
    /// <summary>
    /// The settings of the scheduler, and a task's own settings when it is given them. The
    /// config file keeps them as plain "Part.Property=value" lines.
    /// </summary>
    public class Settings : SettingsPart
    {
        private Encoder prefferedEncoder;

        public Settings()
        {
            this.MaxTasksAtOnce = Environment.ProcessorCount;
            this.PriorityOfProcessing = ProcessPriorityClass.Normal;
            this.TempDirectory = Path.GetTempPath();
            this.DeleteFilesOfUnfinishedTasks = true;

            this.Crossfeeder = new BS2BProcessor();
            this.Encoders = new ReadOnlyCollection<Encoder>(new Encoder[] { new LameMP3Encoder(), new FLACEncoder() });
            this.OutputSettings = new OutputSettings();
            this.prefferedEncoder = this.Encoders[0];

            // A change in any part is a change of the settings.
            foreach (var part in this.Parts().Values)
                if (part != this)
                    part.Changed += this.RaiseChanged;
        }

        #region Properties

        public int MaxTasksAtOnce
        {
            get { return this.Get<int>(); }
            set { this.Set(value); }
        }

        public ProcessPriorityClass PriorityOfProcessing
        {
            get { return this.Get<ProcessPriorityClass>(); }
            set { this.Set(value); }
        }

        public string TempDirectory
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        public bool DeleteFilesOfUnfinishedTasks
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        public BS2BProcessor Crossfeeder { get; private set; }

        /// <summary>
        /// One LAME and one FLAC encoder. The preferred encoder is always one of these very
        /// instances, because the Encoding control compares references.
        /// </summary>
        public ReadOnlyCollection<Encoder> Encoders { get; private set; }

        /// <summary>
        /// The encoder of the output; null writes the crossfed WAV itself.
        /// </summary>
        public Encoder PrefferedEncoder
        {
            get { return this.prefferedEncoder; }
            set
            {
                this.prefferedEncoder = value;
                this.RaiseChanged();
            }
        }

        public OutputSettings OutputSettings { get; private set; }

        #endregion

        #region Config

        /// <summary>
        /// A copy that shares nothing with these settings, with its preferred encoder taken from
        /// its own Encoders.
        /// </summary>
        public Settings Clone()
        {
            var copy = new Settings();
            copy.Read(this.ToConfigLines());
            return copy;
        }

        internal IEnumerable<string> ToConfigLines()
        {
            foreach (var part in this.Parts())
                foreach (var value in part.Value.Values)
                    yield return part.Key + "." + value.Key + "=" + Convert.ToString(value.Value, CultureInfo.InvariantCulture);

            yield return "Settings.PrefferedEncoder=" + (this.PrefferedEncoder == null ? "" : this.PrefferedEncoder.Name);
        }

        /// <summary>
        /// Lines of an unknown part or property are skipped, so a config of another version
        /// keeps what both versions know.
        /// </summary>
        internal void Read(IEnumerable<string> lines)
        {
            var parts = this.Parts();

            foreach (var line in lines)
            {
                int equals = line.IndexOf('=');
                int dot = line.IndexOf('.');
                if (equals < 0 || dot < 0 || dot > equals)
                    continue;

                string partName = line.Substring(0, dot);
                string name = line.Substring(dot + 1, equals - dot - 1);
                string text = line.Substring(equals + 1);

                SettingsPart part;
                object current;

                if (partName == "Settings" && name == "PrefferedEncoder")
                    this.prefferedEncoder = this.Encoders.FirstOrDefault(encoder => encoder.Name == text);
                else if (parts.TryGetValue(partName, out part) && part.Values.TryGetValue(name, out current))
                    part.Values[name] = current is Enum
                        ? Enum.Parse(current.GetType(), text)
                        : Convert.ChangeType(text, current.GetType(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Every part by the name that prefixes its lines in the config.
        /// </summary>
        private Dictionary<string, SettingsPart> Parts()
        {
            var parts = new Dictionary<string, SettingsPart>();
            parts.Add("Settings", this);
            parts.Add("Crossfeeder", this.Crossfeeder);
            parts.Add("OutputSettings", this.OutputSettings);

            foreach (var encoder in this.Encoders)
                parts.Add(encoder.GetType().Name, encoder);

            return parts;
        }

        #endregion
    }
}
