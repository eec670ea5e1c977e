/*
 * Stand-in for BepInEx's config file (BepInEx.Configuration). The file is read once when the
 * ConfigFile is made: "[Section]" headers, "Key = Value" lines and "#" comments. Bind returns an
 * entry holding the file's value for that key, or the default when the file has none, in which
 * case the file is written again with every bound entry and its description. A range given in the
 * description clamps the value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> fileValues = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
            {
                return;
            }

            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    fileValues[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            // Binding a section and key that are already bound adds a second entry here, and Save
            // then writes that key twice; BepInEx returns the entry that is already bound.
            entries.Add(entry);
            if (fileValues.TryGetValue((section, key), out string text))
            {
                // Convert.ChangeType cannot turn text into an enum and throws on a malformed
                // value, so either case makes Bind throw here; BepInEx reads enums and only logs a
                // warning for a value it cannot parse.
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                Save();
            }

            return entry;
        }

        /// <summary>
        /// Only bound entries are written, so a key read from the file that nothing has bound yet
        /// is lost on the next save; BepInEx writes such keys back.
        /// </summary>
        private void Save()
        {
            var lines = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(entry => entry.Section))
            {
                lines.Add("[" + section.Key + "]");
                lines.Add(string.Empty);
                foreach (ConfigEntryBase entry in section)
                {
                    lines.Add("## " + entry.Description.Description);
                    lines.Add(entry.Key + " = " + Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture));
                    lines.Add(string.Empty);
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        public string Section { get; }

        public string Key { get; }

        public ConfigDescription Description { get; }

        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, description)
        {
            Value = defaultValue;
        }

        public T Value
        {
            get { return value; }
            set { this.value = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value; }
        }

        public override object BoxedValue => Value;
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }

            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }
    }
}
