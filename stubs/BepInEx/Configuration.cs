// Stand-in for the BepInEx mod loader's configuration: a real .cfg file, bound entries, keyboard shortcuts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }
        /// <summary>
        /// Section and key are not checked here, unlike BepInEx, which throws for characters such
        /// as '=', '[' or a line break in them.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? ""; AcceptableValues = acceptableValues; Tags = tags ?? Array.Empty<object>();
        }
    }

    public abstract class AcceptableValueBase
    {
        public Type ValueType { get; }
        protected AcceptableValueBase(Type valueType) => ValueType = valueType;
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue must be at least minValue");
            MinValue = minValue; MaxValue = maxValue;
        }
        public override object Clamp(object value)
            => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
        public override string ToDescriptionString() => $"# Acceptable value range: From {TypeConv.ToText(MinValue, typeof(T))} to {TypeConv.ToText(MaxValue, typeof(T))}";
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }
        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            if (acceptableValues == null || acceptableValues.Length == 0) throw new ArgumentException("At least one value is needed");
            AcceptableValues = acceptableValues;
        }
        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];
        public override bool IsValid(object value) => value is T v && AcceptableValues.Any(x => x.Equals(v));
        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(x => TypeConv.ToText(x, typeof(T))));
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected internal ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            if (!TypeConv.CanConvert(settingType)) throw new ArgumentException($"Type {settingType} is not supported by the config system");
            ConfigFile = file; Definition = definition; SettingType = settingType; DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public string GetSerializedValue() => TypeConv.ToText(BoxedValue, SettingType);

        public void SetSerializedValue(string value)
        {
            try { BoxedValue = TypeConv.FromText(value, SettingType); }
            catch (Exception e) { Console.Out.WriteLine($"[Warning:BepInEx] Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}"); }
        }

        protected object ClampValue(object value) => Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;

        protected void OnSettingChanged() => ConfigFile.EntryChanged();

        internal void Write(StringBuilder sb)
        {
            foreach (var line in Description.Description.Split('\n')) sb.AppendLine("## " + line.TrimEnd('\r'));
            sb.AppendLine("# Setting type: " + SettingType.Name);
            sb.AppendLine("# Default value: " + TypeConv.ToText(DefaultValue, SettingType));
            if (Description.AcceptableValues != null) sb.AppendLine(Description.AcceptableValues.ToDescriptionString());
            else if (SettingType.IsEnum) sb.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
            sb.AppendLine(Definition.Key + " = " + GetSerializedValue());
            sb.AppendLine();
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public event EventHandler SettingChanged;
        T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) => _value = (T)ClampValue(defaultValue);

        public T Value
        {
            get => _value;
            set
            {
                value = (T)ClampValue(value);
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                OnSettingChanged();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>
    /// This ConfigFile has no SettingChanged or ConfigReloaded event, unlike BepInEx's ConfigFile,
    /// which raises both.
    /// </summary>
    public class ConfigFile
    {
        readonly Dictionary<(string, string), ConfigEntryBase> _entries = new Dictionary<(string, string), ConfigEntryBase>();
        readonly Dictionary<(string, string), string> _orphans = new Dictionary<(string, string), string>();
        readonly BepInPlugin _owner;
        bool _loading;

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public IEnumerable<ConfigEntryBase> Entries => _entries.Values;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var k = (section, key);
            if (_entries.TryGetValue(k, out var old))
                return old as ConfigEntry<T> ?? throw new ArgumentException($"Setting {section}.{key} is already bound with type {old.SettingType}");
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
            _entries[k] = entry;
            if (_orphans.Remove(k, out var text))
            {
                _loading = true;
                try { entry.SetSerializedValue(text); } finally { _loading = false; }
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        internal void EntryChanged() { if (SaveOnConfigSet && !_loading) Save(); }

        public void Reload()
        {
            _loading = true;
            try
            {
                string section = "";
                foreach (var raw in File.ReadAllLines(ConfigFilePath))
                {
                    var line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                    int eq = line.IndexOf('=');
                    if (eq < 0) continue;
                    var k = (section, line.Substring(0, eq).Trim());
                    var value = line.Substring(eq + 1).Trim();
                    if (_entries.TryGetValue(k, out var e)) e.SetSerializedValue(value);
                    else _orphans[k] = value;
                }
            }
            finally { _loading = false; }
        }

        public void Save()
        {
            var sb = new StringBuilder();
            if (_owner != null) sb.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}").AppendLine($"## Plugin GUID: {_owner.GUID}");
            else sb.AppendLine("## Settings file");
            sb.AppendLine();
            var sections = _entries.Keys.Concat(_orphans.Keys).Select(k => k.Item1).Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (var s in sections)
            {
                sb.AppendLine("[" + s + "]").AppendLine();
                foreach (var e in _entries.Values.Where(e => e.Definition.Section == s)) e.Write(sb);
                foreach (var o in _orphans.Where(o => o.Key.Item1 == s)) sb.AppendLine(o.Key.Item2 + " = " + o.Value).AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    static class TypeConv
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Only these types are accepted, and any other type makes the entry's constructor throw.
        /// BepInEx also accepts any type that has a converter registered through
        /// TomlTypeConverter.AddConverter.
        /// </summary>
        public static bool CanConvert(Type t) => t == typeof(string) || t.IsEnum || t == typeof(Color) || t == typeof(KeyboardShortcut)
                                                 || (t.IsPrimitive && typeof(IConvertible).IsAssignableFrom(t)) || t == typeof(decimal);

        public static string ToText(object v, Type t)
        {
            if (v == null) return "";
            if (t == typeof(string)) return ((string)v).Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
            if (t == typeof(bool)) return (bool)v ? "true" : "false";
            if (t == typeof(Color)) return ColorUtility.ToHtmlStringRGBA((Color)v);
            if (t == typeof(KeyboardShortcut)) return ((KeyboardShortcut)v).Serialize();
            if (t.IsEnum) return v.ToString();
            return Convert.ToString(v, Inv);
        }

        public static object FromText(string s, Type t)
        {
            if (t == typeof(string)) return s.Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\\\", "\\");
            if (t == typeof(bool)) return bool.Parse(s);
            if (t == typeof(Color))
                return ColorUtility.TryParseHtmlString("#" + s.Trim().TrimStart('#'), out var c) ? c : throw new FormatException("Not a colour: " + s);
            if (t == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(s);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            return Convert.ChangeType(s, t, Inv);
        }
    }

    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();
        readonly KeyCode[] _keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
            => _keys = new[] { mainKey }.Concat((modifiers ?? Array.Empty<KeyCode>()).Where(m => m != KeyCode.None && m != mainKey).Distinct()).ToArray();

        public KeyCode MainKey => _keys != null && _keys.Length > 0 ? _keys[0] : KeyCode.None;
        public IEnumerable<KeyCode> Modifiers => _keys?.Skip(1) ?? Enumerable.Empty<KeyCode>();

        /// <summary>
        /// Only checks that the listed modifiers are held, unlike BepInEx, which also refuses the
        /// shortcut while another key outside it is held.
        /// </summary>
        bool ModifiersHeld() => Modifiers.All(Input.GetKey);
        public bool IsKeyDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && ModifiersHeld();
        public bool IsDown() => IsKeyDown();
        public bool IsPressed() => MainKey != KeyCode.None && Input.GetKey(MainKey) && ModifiersHeld();
        public bool IsUp() => MainKey != KeyCode.None && Input.GetKeyUp(MainKey) && ModifiersHeld();

        public string Serialize() => MainKey == KeyCode.None ? "None" : string.Join(" + ", _keys);
        public override string ToString() => Serialize();

        public static KeyboardShortcut Deserialize(string str)
        {
            try
            {
                var keys = (str ?? "").Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray();
                return keys.Length == 0 || keys[0] == KeyCode.None ? Empty : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
            }
            catch (Exception e)
            {
                Console.Out.WriteLine($"[Error:BepInEx] Failed to read keybind from settings: {e.Message}");
                return Empty;
            }
        }

        public override bool Equals(object obj) => obj is KeyboardShortcut o && MainKey == o.MainKey && Modifiers.SequenceEqual(o.Modifiers);
        public override int GetHashCode() => MainKey == KeyCode.None ? 0 : _keys.Aggregate(17, (h, k) => h * 31 + (int)k);
    }
}
