// Stand-in for the BepInEx mod loader: the plug-in base class and attributes, the .cfg config file with bound entries, keyboard shortcuts, and the loader's own step of adding a plug-in to a GameObject.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { DependencyGUID = guid; Flags = flags; }
    }

    public static class Paths
    {
        /// <summary>The folder of the .cfg files; the host sets it.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        ConfigFile _config;
        public ConfigFile Config
        {
            get
            {
                if (_config == null)
                {
                    BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>();
                    _config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
                }
                return _config;
            }
        }
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>The loader's part: a plug-in is a component added to a GameObject of its own, so its Awake runs.</summary>
    public static class Chainloader
    {
        /// <summary>
        /// Values here are the plug-in instances themselves, unlike BepInEx, where PluginInfos
        /// holds PluginInfo records that carry the instance.
        /// </summary>
        public static readonly Dictionary<string, BaseUnityPlugin> PluginInfos = new Dictionary<string, BaseUnityPlugin>();
        /// <summary>Finds the plug-in classes of the assemblies and loads each after the plug-ins it depends on.</summary>
        public static void LoadAll(params Assembly[] assemblies)
        {
            var types = assemblies.SelectMany(a => a.GetTypes()).Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null).ToList();
            var byGuid = types.ToDictionary(t => t.GetCustomAttribute<BepInPlugin>().GUID);
            void Visit(Type t)
            {
                string guid = t.GetCustomAttribute<BepInPlugin>().GUID;
                if (PluginInfos.ContainsKey(guid)) return;
                foreach (BepInDependency dep in t.GetCustomAttributes<BepInDependency>())
                {
                    if (byGuid.TryGetValue(dep.DependencyGUID, out Type d)) Visit(d);
                    else if (dep.Flags == BepInDependency.DependencyFlags.HardDependency) { Debug.LogError($"{guid} is missing its dependency {dep.DependencyGUID}"); return; }
                }
                Load(t);
            }
            foreach (Type t in types) Visit(t);
        }

        static BaseUnityPlugin Load(Type type)
        {
            BepInPlugin meta = type.GetCustomAttribute<BepInPlugin>();
            // Each plug-in gets a GameObject of its own here, whereas BepInEx adds every plug-in
            // to one shared manager object.
            GameObject holder = new GameObject("BepInEx_Manager_" + meta.GUID);
            PluginInfos[meta.GUID] = null;
            Debug.Log($"Loading [{meta.Name} {meta.Version}]");
            BaseUnityPlugin plugin = (BaseUnityPlugin)holder.AddComponent(type);
            PluginInfos[meta.GUID] = plugin;
            return plugin;
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        /// <summary>
        /// There is no check that min is below max here, unlike BepInEx, which throws an
        /// ArgumentException for such a range.
        /// </summary>
        public AcceptableValueRange(T min, T max) { MinValue = min; MaxValue = max; }
        public override object Clamp(object value)
        {
            T v = (T)value;
            return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
        }
        public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description; AcceptableValues = acceptableValues; Tags = tags;
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public ConfigFile ConfigFile { get; internal set; }
        public abstract object BoxedValue { get; set; }
        public abstract object DefaultValue { get; }
        public Type SettingType { get; internal set; }
        public event EventHandler SettingChanged;
        internal void RaiseChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
        /// <summary>Sets the value from its .cfg text; text the setting's type can't read throws and changes nothing.</summary>
        public void SetSerializedValue(string value) => BoxedValue = TomlConvert.FromString(value, SettingType);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;
        readonly T _default;
        internal ConfigEntry(T defaultValue) { _default = defaultValue; _value = defaultValue; SettingType = typeof(T); }
        public T Value
        {
            get => _value;
            set
            {
                if (Description?.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
                if (Equals(_value, value)) return;
                _value = value;
                RaiseChanged();
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }
        internal void SetSilently(T v) { _value = Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(v) : v; }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
        public override object DefaultValue => _default;
    }

    /// <summary>A .cfg file: [Section] headers and "Key = Value" lines, read when the file holds them, written whenever an entry is bound or saved.</summary>
    public class ConfigFile
    {
        readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        readonly Dictionary<(string, string), string> _stored = new Dictionary<(string, string), string>();
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string path, bool saveOnInit)
        {
            ConfigFilePath = path;
            // saveOnInit is ignored here, so nothing is written even when the file is missing;
            // BepInEx saves a new file at this point when saveOnInit is true. Here the file first
            // appears on the first Bind or Save.
            Reload();
        }

        public void Reload()
        {
            _stored.Clear();
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) _stored[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntryBase this[string section, string key] => _entries.FirstOrDefault(e => e.Section == section && e.Key == key) ?? throw new KeyNotFoundException($"no setting {section}.{key}");

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description = null)
        {
            ConfigEntry<T> existing = _entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key);
            if (existing != null) return existing;
            var entry = new ConfigEntry<T>(defaultValue) { Section = section, Key = key, Description = description ?? new ConfigDescription(""), ConfigFile = this };
            if (_stored.TryGetValue((section, key), out string text))
            {
                try { entry.SetSilently((T)TomlConvert.FromString(text, typeof(T))); }
                catch (Exception) { Debug.LogWarning($"Config value of {section}.{key} could not be read, using the default"); }
            }
            _entries.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            StringBuilder sb = new StringBuilder();
            var bound = new HashSet<(string, string)>(_entries.Select(e => (e.Section, e.Key)));
            foreach (var group in _entries.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.AppendLine("[" + group.Key + "]").AppendLine();
                foreach (ConfigEntryBase e in group)
                {
                    if (!string.IsNullOrEmpty(e.Description.Description)) sb.AppendLine("## " + e.Description.Description.Replace("\n", "\n## "));
                    sb.AppendLine("# Setting type: " + e.SettingType.Name);
                    sb.AppendLine("# Default value: " + TomlConvert.ToString(e.DefaultValue, e.SettingType));
                    if (e.Description.AcceptableValues != null) sb.AppendLine(e.Description.AcceptableValues.ToDescriptionString());
                    else if (e.SettingType.IsEnum) sb.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(e.SettingType)));
                    sb.AppendLine(e.Key + " = " + TomlConvert.ToString(e.BoxedValue, e.SettingType)).AppendLine();
                }
            }
            // Values of keys nobody bound this run are kept, as the loader keeps orphaned entries.
            foreach (var group in _stored.Where(kv => !bound.Contains(kv.Key)).GroupBy(kv => kv.Key.Item1))
            {
                sb.AppendLine("[" + group.Key + "]").AppendLine();
                foreach (var kv in group) sb.AppendLine(kv.Key.Item2 + " = " + kv.Value).AppendLine();
            }
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    static class TomlConvert
    {
        public static string ToString(object v, Type t)
        {
            if (v is KeyboardShortcut k) return k.Serialize();
            if (v is float f) return f.ToString(CultureInfo.InvariantCulture);
            if (v is double d) return d.ToString(CultureInfo.InvariantCulture);
            if (v is bool b) return b ? "true" : "false";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
        public static object FromString(string s, Type t)
        {
            if (t == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(s);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(string)) return s;
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
    }

    public struct KeyboardShortcut
    {
        readonly KeyCode[] _modifiers;
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? new KeyCode[0];
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; _modifiers = modifiers ?? new KeyCode[0]; }
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);
        /// <summary>The main key went down this frame while every modifier is held.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);
        public bool IsPressed() => MainKey != KeyCode.None && Input.GetKey(MainKey) && Modifiers.All(Input.GetKey);
        public string Serialize() => string.Join(" + ", new[] { MainKey }.Concat(Modifiers).Select(k => k.ToString()));
        public static KeyboardShortcut Deserialize(string s)
        {
            // An unknown key name throws here, unlike BepInEx, which logs an error and returns
            // Empty.
            KeyCode[] keys = s.Split('+').Select(p => p.Trim()).Where(p => p.Length > 0).Select(p => (KeyCode)Enum.Parse(typeof(KeyCode), p, true)).ToArray();
            return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
        public override string ToString() => Serialize();
    }
}
