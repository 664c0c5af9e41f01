// Stand-in for BepInEx: the plug-in base class and attribute, the config file that really saves
// and loads, and the keyboard shortcut.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>BepInEx/config/GUID.cfg under the working folder.</summary>
        public ConfigFile Config { get; }
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        protected ConfigEntryBase(string section, string key, string description) { Section = section; Key = key; Description = description; }
        public abstract string GetSerializedValue();
        public abstract void SetSerializedValue(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        T value;
        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description) : base(section, key, description)
        {
            this.file = file;
            value = defaultValue;
        }
        /// <summary>Setting a new value saves the file.</summary>
        public T Value
        {
            get => value;
            // Unlike BepInEx, whose entries raise SettingChanged when they get a new value, this
            // stub has no such event and only saves the file.
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                file.Save();
            }
        }
        public override string GetSerializedValue() =>
            value is KeyboardShortcut shortcut ? shortcut.Serialize() : Convert.ToString(value, CultureInfo.InvariantCulture);
        /// <summary>A value that does not convert leaves the entry at its default.</summary>
        public override void SetSerializedValue(string text)
        {
            // A value that does not parse is dropped silently here, while BepInEx logs a warning
            // that the value will be ignored.
            try
            {
                value = typeof(T) == typeof(KeyboardShortcut) ? (T)(object)KeyboardShortcut.Deserialize(text)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException) { }
        }
    }

    public class ConfigFile
    {
        readonly string path;
        readonly List<ConfigEntryBase> entries = new();
        /// <summary>Values read from the file whose entries are not bound yet.</summary>
        readonly Dictionary<(string, string), string> saved = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = Path.GetFullPath(configPath);
            if (File.Exists(path))
            {
                var section = "";
                foreach (var raw in File.ReadAllLines(path))
                {
                    var line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && line.IndexOf('=') is var equals and > 0)
                        saved[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        /// <summary>Reads the value saved for this section and key, if any, and saves the file.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.FirstOrDefault(e => e.Section == section && e.Key == key) is ConfigEntry<T> bound) return bound;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (saved.TryGetValue((section, key), out var text)) entry.SetSerializedValue(text);
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Writes only the sections, the descriptions and the key lines. The file BepInEx writes
        /// also has a header and, for each setting, lines giving its type and default value.
        /// </summary>
        public void Save()
        {
            foreach (var entry in entries) saved[(entry.Section, entry.Key)] = entry.GetSerializedValue();
            var lines = new List<string>();
            foreach (var section in saved.GroupBy(p => p.Key.Item1))
            {
                lines.Add($"[{section.Key}]");
                foreach (var pair in section)
                {
                    var description = entries.FirstOrDefault(e => e.Section == section.Key && e.Key == pair.Key.Item2)?.Description;
                    lines.Add("");
                    if (!string.IsNullOrEmpty(description)) lines.Add("## " + description);
                    lines.Add($"{pair.Key.Item2} = {pair.Value}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }

    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new(KeyCode.None);
        readonly KeyCode[] modifiers;
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => modifiers ?? Array.Empty<KeyCode>();

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            this.modifiers = modifiers;
        }

        /// <summary>The main key went down this frame while every modifier is held.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        /// <summary>Modifiers first, then the main key: "LeftControl + M".</summary>
        public override string ToString() => MainKey == KeyCode.None ? "Not set" : string.Join(" + ", Modifiers.Append(MainKey));
        public string Serialize() => ToString();
        public static KeyboardShortcut Deserialize(string text)
        {
            var keys = new List<KeyCode>();
            foreach (var part in text.Split('+'))
                if (Enum.TryParse(part.Trim(), true, out KeyCode key)) keys.Add(key);
                else return Empty;
            return keys.Count == 0 ? Empty : new KeyboardShortcut(keys.Last(), keys.Take(keys.Count - 1).ToArray());
        }
    }
}
