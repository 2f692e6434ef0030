/*
 * Stand-in for BepInEx 5, the plug-in loader, which doesn't run here. It holds only what the
 * plug-in calls: the plug-in attribute and base class, the config folder, a config file of
 * [Section] / Key = value lines, and a log that writes to the console.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    /// <summary>
    /// The loader sets the config folder; the start and the tests point it at a folder of theirs.
    /// </summary>
    public static class Paths
    {
        public static string ConfigPath { get; set; }
    }

    /// <summary>
    /// Logger and Config come from the class's BepInPlugin attribute, as the loader makes them.
    /// </summary>
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Reads the file when it is there. Values that are not bound yet are kept, so writing the
    /// file back after each Bind or change loses none of them.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly SortedDictionary<string, SortedDictionary<string, string>> _values =
            new SortedDictionary<string, SortedDictionary<string, string>>();
        private readonly Dictionary<string, string> _descriptions = new Dictionary<string, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            _path = configPath;
            string section = "";
            if (File.Exists(configPath))
                foreach (string line in File.ReadAllLines(configPath).Select(l => l.Trim()))
                {
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && eq > 0)
                        Section(section)[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            if (saveOnInit)
                Save();
        }

        private SortedDictionary<string, string> Section(string name)
        {
            if (!_values.TryGetValue(name, out SortedDictionary<string, string> keys))
                _values[name] = keys = new SortedDictionary<string, string>();
            return keys;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// Takes the file's value when it reads as a T, else the default; then writes the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            _descriptions[section + "." + key] = configDescription?.Description;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            T value = defaultValue;
            try
            {
                if (Section(section).TryGetValue(key, out string text))
                    value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
            }
            entry.Value = value;
            return entry;
        }

        internal void Set(string section, string key, object value)
        {
            Section(section)[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
            Save();
        }

        public void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, SortedDictionary<string, string>> section in _values)
            {
                lines.Add("[" + section.Key + "]");
                foreach (KeyValuePair<string, string> kv in section.Value)
                {
                    if (_descriptions.TryGetValue(section.Key + "." + kv.Key, out string description))
                        lines.Add("## " + description);
                    lines.Add(kv.Key + " = " + kv.Value);
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, lines);
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private readonly string _section, _key;
        private T _value;

        public T DefaultValue { get; }
        public ConfigDescription Description { get; }

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            _file = file;
            _section = section;
            _key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        /// <summary>
        /// A new value is kept within the acceptable values, then written to the file.
        /// </summary>
        public T Value
        {
            get => _value;
            set
            {
                AcceptableValueBase acceptable = Description?.AcceptableValues;
                _value = acceptable == null ? value : (T)(acceptable.Clamp(value) ?? DefaultValue);
                _file.Set(_section, _key, _value);
            }
        }
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        /// <summary>
        /// The value brought within bounds, or null when it has none and the default applies.
        /// </summary>
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min, _max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _min = minValue;
            _max = maxValue;
        }

        public override object Clamp(object value)
        {
            return _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;
        }
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        private readonly T[] _values;

        public AcceptableValueList(params T[] acceptableValues)
        {
            _values = acceptableValues;
        }

        public override object Clamp(object value)
        {
            return _values.Contains((T)value) ? value : null;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string sourceName)
        {
            _source = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine("[Info   :" + _source + "] " + data);
        public void LogWarning(object data) => Console.WriteLine("[Warning:" + _source + "] " + data);
        public void LogError(object data) => Console.WriteLine("[Error  :" + _source + "] " + data);
    }
}
