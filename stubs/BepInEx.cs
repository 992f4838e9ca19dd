// Small working replacement for the plug-in loader's library: the plug-in attribute, the base class that opens
// the plug-in's config file, and the settings read from and written back to BepInEx/config/<GUID>.cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            // Name and Version are dropped here; the library's attribute keeps them as well.
            this.GUID = GUID;
        }

        public string GUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }

        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    public class ConfigDescription
    {
        public readonly string Description;
        public readonly object AcceptableValues;

        public ConfigDescription(string description, object acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public class AcceptableValueRange<T>
    {
        private readonly T min, max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        public T Clamp(T value) =>
            Comparer<T>.Default.Compare(value, min) < 0 ? min : Comparer<T>.Default.Compare(value, max) > 0 ? max : value;
    }

    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey)
        {
            MainKey = mainKey;
        }

        public KeyCode MainKey { get; }

        public bool IsDown() => Input.GetKeyDown(MainKey);

        public override string ToString() => MainKey.ToString();
    }

    public class ConfigFile
    {
        private readonly string path;
        // Values saved in the file, by "section\nkey".
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        private readonly List<(string Section, string Key, string Description, object Entry)> entries = new();

        public ConfigFile(string configPath)
        {
            path = configPath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Trim('[', ']');
                }
                else if (equals > 0 && !text.StartsWith("#"))
                {
                    saved[section + "\n" + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        // Binding a setting again returns its entry; a new one takes the value saved in the file, else the
        // default, held in its range, and the file is written back with every bound setting.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var known = entries.Find(e => e.Section == section && e.Key == key);
            if (known.Entry != null)
            {
                return (ConfigEntry<T>)known.Entry;
            }

            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            if (saved.TryGetValue(section + "\n" + key, out string text))
            {
                try
                {
                    entry.Value = typeof(T) == typeof(KeyboardShortcut)
                        ? (T)(object)new KeyboardShortcut(Enum.Parse<KeyCode>(text, true))
                        : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    // A value that does not parse keeps the default, so the rest of the file is still read.
                }
            }
            if (configDescription.AcceptableValues is AcceptableValueRange<T> range)
            {
                // The range is applied only here, when binding; in the library a value set later
                // through Value is held in the range too, while here it is stored as given.
                entry.Value = range.Clamp(entry.Value);
            }

            entries.Add((section, key, configDescription.Description, entry));
            File.WriteAllText(path, string.Concat(entries.GroupBy(e => e.Section).Select(group => "[" + group.Key + "]\n\n" +
                string.Concat(group.Select(e => "## " + e.Description + "\n" + e.Key + " = " + e.Entry + "\n\n")))));
            return entry;
        }
    }
}
