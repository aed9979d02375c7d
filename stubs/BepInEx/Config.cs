// Stand-in for BepInEx.Configuration: a file of bound entries, saved as TOML-like text and read back
// by Reload, with value ranges and keyboard shortcuts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        Dictionary<ConfigDefinition, string> _read;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            _read = Read();
            if (saveOnInit && !File.Exists(configPath)) Save();
        }

        public string ConfigFilePath { get; }
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        // A value already in the file is the entry's starting value.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var definition = new ConfigDefinition(section, key);
            if (Find(definition) is ConfigEntryBase old) return (ConfigEntry<T>)old;
            _read.TryGetValue(definition, out var text);
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription, text);
            _entries.Add(entry);
            Save();
            return entry;
        }

        // Sets each entry whose text in the file differs; a changed value raises SettingChanged.
        public void Reload()
        {
            _read = Read();
            foreach (var e in _entries.ToArray())
                if (_read.TryGetValue(e.Definition, out var text) && text != e.GetSerializedValue())
                    e.SetSerializedValue(text);
        }

        // Values in the file that nothing has bound are kept.
        public void Save()
        {
            var sb = new StringBuilder();
            var lines = _entries.Select(e => (e.Definition, e.GetSerializedValue(), e.Description.Description))
                .Concat(_read.Where(kv => Find(kv.Key) == null).Select(kv => (kv.Key, kv.Value, (string)null)));
            foreach (var section in lines.GroupBy(l => l.Item1.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(section.Key).Append("]\n");
                foreach (var (definition, value, description) in section)
                {
                    sb.Append('\n');
                    if (!string.IsNullOrEmpty(description))
                        sb.Append("## ").Append(description.Replace("\n", "\n## ")).Append('\n');
                    sb.Append(definition.Key).Append(" = ").Append(value).Append('\n');
                }
                sb.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        ConfigEntryBase Find(ConfigDefinition definition) => _entries.Find(e => e.Definition.Equals(definition));

        Dictionary<ConfigDefinition, string> Read()
        {
            var values = new Dictionary<ConfigDefinition, string>();
            var section = "";
            foreach (var raw in File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath) : new string[0])
            {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && eq > 0)
                    values[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
            return values;
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            // Every change saves at once; BepInEx saves here only while SaveOnConfigSet is true,
            // its default.
            Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs { ChangedSetting = entry });
        }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; internal set; }
    }

    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// Section and key are not checked; BepInEx throws ArgumentException for ones holding
        /// characters such as '=' or '[' or with whitespace at either end.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
    }

    public class ConfigDescription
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

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// There is no check that the minimum is below the maximum; BepInEx's range throws
        /// ArgumentException for that.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
            => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; protected set; }
        public ConfigDefinition Definition { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        public Type SettingType { get; protected set; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => TomlValue.Write(BoxedValue);

        // Text that does not parse keeps the current value.
        public void SetSerializedValue(string value)
        {
            // Text that does not parse is dropped silently, where BepInEx logs a warning.
            if (TomlValue.TryRead(value, SettingType, out var parsed)) BoxedValue = parsed;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue,
            ConfigDescription description, string savedText)
        {
            ConfigFile = file;
            Definition = definition;
            Description = description ?? new ConfigDescription("");
            SettingType = typeof(T);
            _value = Clamp(TomlValue.TryRead(savedText, typeof(T), out var saved) ? (T)saved : defaultValue);
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }

        // Clamped to the range if any; a change saves the file and raises its SettingChanged.
        public T Value
        {
            get => _value;
            set
            {
                value = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                ConfigFile.OnSettingChanged(this);
            }
        }

        T Clamp(T value) => Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
    }

    public struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);
        readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            // Modifiers are kept as given, whereas BepInEx drops None, repeats and the main key
            // from them and sorts them. So two shortcuts with the same modifiers in another order
            // are unequal here but equal in BepInEx.
            _modifiers = modifiers;
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? Enumerable.Empty<KeyCode>();

        // Modifiers are not checked: the stand-in's Input knows only the keys pressed this frame.
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey);

        public override string ToString() => string.Join(" + ", Modifiers.Prepend(MainKey));

        // "F8" or "F8 + LeftControl"; empty text gives Empty, and an unknown key name throws.
        public static KeyboardShortcut Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return Empty;
            // An unknown key name throws here, whereas BepInEx's shortcut reading logs an error
            // and gives Empty.
            var keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }

        public bool Equals(KeyboardShortcut other)
            => MainKey == other.MainKey && Modifiers.SequenceEqual(other.Modifiers);
        public override bool Equals(object obj) => obj is KeyboardShortcut k && Equals(k);
        public override int GetHashCode() => (int)MainKey;
    }

    // Value text, culture-invariant; Vector2 as {"x":0.0,"y":0.0}.
    static class TomlValue
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string Write(object value) => value switch
        {
            bool b => b ? "true" : "false",
            float f => f.ToString("R", Inv),
            Vector2 v => "{\"x\":" + Json(v.x) + ",\"y\":" + Json(v.y) + "}",
            IFormattable x => x.ToString(null, Inv),
            _ => value?.ToString() ?? "",
        };

        static string Json(float f)
            => f.ToString("R", Inv) is var s && s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? s + ".0" : s;

        public static bool TryRead(string text, Type type, out object value)
        {
            value = null;
            try
            {
                text = text.Trim();
                // Strings are written and read without escaping, so one with a line break splits
                // across lines of the file; BepInEx escapes such characters.
                if (type == typeof(string)) value = text;
                else if (type.IsEnum) value = Enum.Parse(type, text, true);
                else if (type == typeof(KeyboardShortcut)) value = KeyboardShortcut.Parse(text);
                else if (type == typeof(Vector2))
                {
                    var xy = text.Trim('{', '}', ' ').Split(',').Select(p => p.Split(':')).ToDictionary(
                        p => p[0].Trim().Trim('"'), p => float.Parse(p[1], NumberStyles.Float, Inv));
                    value = new Vector2(xy["x"], xy["y"]);
                }
                else value = Convert.ChangeType(text, type, Inv);
                return true;
            }
            catch (Exception)
            {
                return false; // also for a null text
            }
        }
    }
}
