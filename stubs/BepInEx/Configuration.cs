// Stand-in for the plug-in loader's settings: a .cfg file of sections and keys with bound, range-checked entries (small working replacement).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration;

/// <summary>Says which values a setting accepts.</summary>
public abstract class AcceptableValueBase
{
    public Type ValueType { get; }
    protected AcceptableValueBase(Type valueType) { ValueType = valueType; }

    /// <summary>The nearest accepted value.</summary>
    public abstract object Clamp(object value);
    public abstract bool IsValid(object value);
    /// <summary>A comment line for the file.</summary>
    public abstract string ToDescriptionString();
}

/// <summary>Accepts values from MinValue to MaxValue, both included.</summary>
public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public T MinValue { get; }
    public T MaxValue { get; }

    public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
    {
        if (maxValue != null && maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue is below minValue");
        MinValue = minValue; MaxValue = maxValue;
    }

    public override object Clamp(object value)
    {
        var v = (T)value;
        if (v.CompareTo(MinValue) < 0) return MinValue;
        if (v.CompareTo(MaxValue) > 0) return MaxValue;
        return v;
    }

    public override bool IsValid(object value) => value is T v && v.CompareTo(MinValue) >= 0 && v.CompareTo(MaxValue) <= 0;
    public override string ToDescriptionString() => "# Range: " + ConfigFile.Write(MinValue) + " to " + ConfigFile.Write(MaxValue);
}

/// <summary>What a setting is for, and optionally the values it accepts.</summary>
public class ConfigDescription
{
    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
    public object[] Tags { get; }

    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description ?? ""; AcceptableValues = acceptableValues; Tags = tags;
    }

    public static ConfigDescription Empty { get; } = new("");
}

/// <summary>Section and key of one setting.</summary>
public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
{
    public string Section { get; }
    public string Key { get; }

    public ConfigDefinition(string section, string key) { Section = section; Key = key; }

    public bool Equals(ConfigDefinition o) => o != null && o.Section == Section && o.Key == Key;
    public override bool Equals(object o) => Equals(o as ConfigDefinition);
    public override int GetHashCode() => HashCode.Combine(Section, Key);
    public override string ToString() => Section + "." + Key;
}

/// <summary>One bound setting, untyped.</summary>
public abstract class ConfigEntryBase
{
    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
    {
        ConfigFile = file; Definition = definition; SettingType = type; DefaultValue = defaultValue;
        Description = description ?? ConfigDescription.Empty;
    }

    /// <summary>The value the range allows nearest to this one.</summary>
    protected object ClampValue(object value) => Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;

    public string GetSerializedValue() => ConfigFile.Write(BoxedValue);
    public void SetSerializedValue(string text)
    {
        if (ConfigFile.TryRead(text, SettingType, out var v)) BoxedValue = v;
    }
}

/// <summary>One bound setting. Setting Value clamps it to the accepted range and writes the file.</summary>
public sealed class ConfigEntry<T> : ConfigEntryBase
{
    T value;

    public event EventHandler SettingChanged;

    internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(file, definition, typeof(T), defaultValue, description)
    {
        value = (T)ClampValue(defaultValue);
    }

    public T Value
    {
        get => value;
        set
        {
            var v = (T)ClampValue(value);
            bool changed = !EqualityComparer<T>.Default.Equals(v, this.value);
            this.value = v;
            ConfigFile.Save();
            if (changed) SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public override object BoxedValue { get => Value; set => Value = (T)value; }

    internal void Load(T v) => value = (T)ClampValue(v);
}

/// <summary>
/// A settings file: "[Section]" headers, "Key = value" lines and "# " comments. It is read when
/// made, and written back on every Bind and every set.
/// </summary>
public class ConfigFile
{
    public string ConfigFilePath { get; }
    public bool SaveOnConfigSet { get; set; } = true;

    readonly BepInPlugin owner;
    readonly List<ConfigEntryBase> entries = new();
    /// <summary>Values read from the file, by section and key, bound or not.</summary>
    readonly Dictionary<ConfigDefinition, string> read = new();
    readonly List<ConfigDefinition> readOrder = new();

    public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

    public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
    {
        ConfigFilePath = Path.GetFullPath(configPath);
        owner = ownerMetadata;
        Reload();
        if (saveOnInit && !File.Exists(ConfigFilePath)) Save();
    }

    public IEnumerable<ConfigEntryBase> Entries => entries;

    /// <summary>
    /// The setting at section/key: the one bound before, else a new one holding the file's value
    /// (clamped) when the file has it, else the default.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        var def = new ConfigDefinition(section, key);
        foreach (var e in entries)
            if (e.Definition.Equals(def))
                return e as ConfigEntry<T> ?? throw new ArgumentException("Setting " + def + " is bound as " + e.SettingType.Name);
        var entry = new ConfigEntry<T>(this, def, defaultValue, configDescription);
        if (read.TryGetValue(def, out var text) && TryRead(text, typeof(T), out var v)) entry.Load((T)v);
        entries.Add(entry);
        Save();
        return entry;
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    /// <summary>Reads the file again into the values of bound settings.</summary>
    public void Reload()
    {
        read.Clear(); readOrder.Clear();
        if (!File.Exists(ConfigFilePath)) return;
        string section = "";
        foreach (var raw in File.ReadAllLines(ConfigFilePath))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
            int eq = line.IndexOf('=');
            if (eq < 0) continue;
            var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
            if (!read.ContainsKey(def)) readOrder.Add(def);
            read[def] = line.Substring(eq + 1).Trim();
        }
        foreach (var e in entries)
            if (read.TryGetValue(e.Definition, out var text)) e.SetSerializedValue(text);
    }

    /// <summary>Writes every bound setting, and any unbound ones the file had, section by section.</summary>
    public void Save()
    {
        if (!SaveOnConfigSet) return;
        var sections = new List<string>();
        foreach (var e in entries) if (!sections.Contains(e.Definition.Section)) sections.Add(e.Definition.Section);
        foreach (var d in readOrder) if (!sections.Contains(d.Section)) sections.Add(d.Section);

        var sb = new StringBuilder();
        if (owner != null) sb.Append("# Settings of ").Append(owner.Name).Append(' ').Append(owner.Version).Append(" (").Append(owner.GUID).Append(")\n");
        foreach (var s in sections)
        {
            sb.Append('\n').Append('[').Append(s).Append("]\n");
            foreach (var e in entries)
            {
                if (e.Definition.Section != s) continue;
                sb.Append('\n');
                if (e.Description.Description.Length > 0)
                    foreach (var l in e.Description.Description.Split('\n')) sb.Append("# ").Append(l.TrimEnd('\r')).Append('\n');
                sb.Append("# Default: ").Append(Write(e.DefaultValue)).Append('\n');
                if (e.Description.AcceptableValues != null) sb.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                sb.Append(e.Definition.Key).Append(" = ").Append(e.GetSerializedValue()).Append('\n');
            }
            foreach (var d in readOrder)
            {
                if (d.Section != s || entries.Exists(e => e.Definition.Equals(d))) continue;
                sb.Append('\n').Append(d.Key).Append(" = ").Append(read[d]).Append('\n');
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        File.WriteAllText(ConfigFilePath, sb.ToString());
    }

    internal static string Write(object v) => v switch
    {
        null => "",
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString()
    };

    internal static bool TryRead(string text, Type type, out object value)
    {
        value = null;
        try
        {
            if (type == typeof(string)) value = text;
            else if (type.IsEnum) value = Enum.Parse(type, text, true);
            else if (type == typeof(bool)) value = bool.Parse(text);
            else value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception) { return false; }
    }
}
