using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BS2BFrontendCore
{
    /// <summary>
    /// Base of every part of the settings. The values are kept by property name, so the config
    /// file is written and read back without a line of code for each property, and every change
    /// is reported through Changed, so the scheduler can write it at once.
    /// </summary>
    public abstract class SettingsPart
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal event Action Changed;

        /// <summary>
        /// The values by property name. The config reader writes here directly, so reading a
        /// config raises no Changed.
        /// </summary>
        internal Dictionary<string, object> Values
        {
            get { return this.values; }
        }

        protected T Get<T>([CallerMemberName] string name = null)
        {
            return (T)this.values[name];
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            this.values[name] = value;
            this.RaiseChanged();
        }

        protected void RaiseChanged()
        {
            this.Changed?.Invoke();
        }
    }
}
