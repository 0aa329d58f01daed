// A plain stand-in for the mod loader (BepInEx), which can't be had here: only what the plug-in,
// the example and the tests call. A plug-in gets its logger and its config file,
// BepInEx/config/<GUID>.cfg in the folder the game runs in: Bind takes the value a user wrote
// there and writes the file back with every setting; the log goes to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The Version argument is dropped here; the BepInEx attribute keeps it as a Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; private set; }
        public string Name { get; private set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ManualLogSource Logger { get; private set; }
        public ConfigFile Config { get; private set; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<string, string> m_written = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

        // Reads what is in the file now: "[section]" lines, then "key = value" lines; "#" lines are
        // comments.
        public ConfigFile(string path)
        {
            m_path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    m_written[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// In this stub, binding the same section and key twice adds a second entry and writes the
        /// key twice. BepInEx instead returns the entry that is already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            string text;
            if (m_written.TryGetValue(section + "\n" + key, out text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            m_entries.Add(entry);
            Save();
            return entry;
        }

        // Every setting, section by section, with its description, default and range.
        private void Save()
        {
            var sections = new List<string>();
            foreach (ConfigEntryBase e in m_entries)
                if (!sections.Contains(e.Section)) sections.Add(e.Section);

            var lines = new List<string>();
            foreach (string section in sections)
            {
                lines.Add("[" + section + "]");
                lines.Add("");
                foreach (ConfigEntryBase e in m_entries)
                {
                    if (e.Section != section) continue;
                    lines.Add("## " + e.Description.Description);
                    lines.Add("# Default value: " + ConfigEntryBase.Text(e.DefaultValue));
                    if (e.Description.AcceptableValues != null)
                        lines.Add("# Acceptable values: " + e.Description.AcceptableValues.ToDescriptionString());
                    lines.Add(e.Key + " = " + ConfigEntryBase.Text(e.BoxedValue));
                    lines.Add("");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllLines(m_path, lines.ToArray());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, object defaultValue, ConfigDescription description)
        {
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public string Section { get; private set; }
        public string Key { get; private set; }
        public object DefaultValue { get; private set; }
        public ConfigDescription Description { get; private set; }
        public abstract object BoxedValue { get; }

        // A value as the file holds it: invariant culture, true and false in lower case.
        internal static string Text(object value)
        {
            string s = Convert.ToString(value, CultureInfo.InvariantCulture);
            return value is bool ? s.ToLowerInvariant() : s;
        }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, defaultValue, description)
        {
            Value = defaultValue;
        }

        // A value outside the acceptable ones is brought inside them.
        public T Value
        {
            get { return m_value; }
            // Setting Value in this stub neither saves the file nor raises SettingChanged, unlike
            // BepInEx, which does both.
            set { m_value = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value; }
        }

        public override object BoxedValue
        {
            get { return Value; }
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; private set; }
        public AcceptableValueBase AcceptableValues { get; private set; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// There is no check that minValue lies below maxValue; the BepInEx constructor throws an
        /// ArgumentException in that case.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; private set; }
        public T MaxValue { get; private set; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString()
        {
            return "From " + ConfigEntryBase.Text(MinValue) + " to " + ConfigEntryBase.Text(MaxValue);
        }
    }
}

namespace BepInEx.Logging
{
    // Info and warning lines, written to the console.
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; private set; }

        public void LogInfo(object data)
        {
            Console.Out.WriteLine("[Info   :" + SourceName + "] " + data);
        }

        public void LogWarning(object data)
        {
            Console.Out.WriteLine("[Warning:" + SourceName + "] " + data);
        }
    }
}
