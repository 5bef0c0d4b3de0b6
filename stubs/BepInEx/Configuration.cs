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
    /// <summary>The nearest accepted value.</summary>
    public abstract object Clamp(object value);
    /// <summary>A comment line for the file.</summary>
    public abstract string ToDescriptionString();
}

/// <summary>Accepts values from MinValue to MaxValue, both included.</summary>
public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public T MinValue { get; }
    public T MaxValue { get; }

    public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

    public override object Clamp(object value)
    {
        var v = (T)value;
        return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
    }

    public override string ToDescriptionString() => "# Range: " + ConfigFile.Write(MinValue) + " to " + ConfigFile.Write(MaxValue);
}

/// <summary>What a setting is for, and optionally the values it accepts.</summary>
public class ConfigDescription
{
    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }

    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        Description = description ?? ""; AcceptableValues = acceptableValues;
    }
}

/// <summary>One bound setting, untyped, as the file writes it.</summary>
public abstract class ConfigEntryBase
{
    public string Section { get; }
    public string Key { get; }
    public ConfigDescription Description { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; }

    protected ConfigEntryBase(string section, string key, object defaultValue, ConfigDescription description)
    {
        Section = section; Key = key; DefaultValue = defaultValue; Description = description ?? new ConfigDescription("");
    }

    /// <summary>The value the range allows nearest to this one.</summary>
    protected object ClampValue(object value) => Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;
}

/// <summary>One bound setting. Reading or setting Value keeps it in the accepted range; a set writes the file.</summary>
public sealed class ConfigEntry<T> : ConfigEntryBase
{
    readonly ConfigFile file;
    T value;

    internal ConfigEntry(ConfigFile file, string section, string key, T value, T defaultValue, ConfigDescription description)
        : base(section, key, defaultValue, description)
    {
        this.file = file;
        this.value = (T)ClampValue(value);
    }

    public T Value
    {
        get => value;
        set { this.value = (T)ClampValue(value); file.Save(); }
    }

    public override object BoxedValue => Value;
}

/// <summary>
/// A settings file: "[Section]" headers, "Key = value" lines and "# " comments. It is read when
/// made, and written back on every Bind and every set.
/// </summary>
public class ConfigFile
{
    readonly string path;
    readonly BepInPlugin owner;
    readonly List<ConfigEntryBase> entries = new();
    /// <summary>Values read from the file, by "section/key".</summary>
    readonly Dictionary<string, string> read = new();

    public ConfigFile(string configPath, BepInPlugin ownerMetadata)
    {
        path = Path.GetFullPath(configPath);
        owner = ownerMetadata;
        if (!File.Exists(path)) return;
        string section = "";
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Trim();
            if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
            else if (!line.StartsWith("#") && line.IndexOf('=') is var eq and > 0)
                read[section + "/" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
        }
    }

    /// <summary>The setting at section/key, holding the file's value (clamped) when the file has one, else the default.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        var value = defaultValue;
        if (read.TryGetValue(section + "/" + key, out var text))
            try { value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
            catch (Exception) { }
        var entry = new ConfigEntry<T>(this, section, key, value, defaultValue, configDescription);
        entries.Add(entry);
        Save();
        return entry;
    }

    /// <summary>Writes every bound setting, section by section, with its description, default and range.</summary>
    internal void Save()
    {
        var sections = new List<string>();
        foreach (var e in entries) if (!sections.Contains(e.Section)) sections.Add(e.Section);
        var sb = new StringBuilder();
        if (owner != null) sb.Append("# Settings of ").Append(owner.Name).Append(' ').Append(owner.Version).Append(" (").Append(owner.GUID).Append(")\n");
        foreach (var s in sections)
        {
            sb.Append("\n[").Append(s).Append("]\n");
            foreach (var e in entries)
            {
                if (e.Section != s) continue;
                sb.Append("\n# ").Append(e.Description.Description).Append('\n');
                sb.Append("# Default: ").Append(Write(e.DefaultValue)).Append('\n');
                if (e.Description.AcceptableValues != null) sb.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                sb.Append(e.Key).Append(" = ").Append(Write(e.BoxedValue)).Append('\n');
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, sb.ToString());
    }

    internal static string Write(object v) => v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString() ?? "";
}
