// Stand-in for BepInEx's configuration: ConfigFile binds entries, reads a user's .cfg when created
// and writes BepInEx's plain format; entries clamp to an AcceptableValueRange.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly SortedDictionary<(string, string), ConfigEntryBase> entries = new(); // sorted: Save writes in name order
    private readonly Dictionary<(string, string), string> read = new(); // the file's values as text
    private readonly BepInPlugin owner;

    public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
    {
        (ConfigFilePath, owner) = (configPath, ownerMetadata);
        if (File.Exists(configPath)) Read();
        else if (saveOnInit) Save();
    }

    public string ConfigFilePath { get; }
    public bool SaveOnConfigSet { get; set; } = true;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        if (entries.TryGetValue((section, key), out var bound)) return (ConfigEntry<T>)bound;
        var entry = new ConfigEntry<T>(this, defaultValue, configDescription);
        if (read.TryGetValue((section, key), out var text))
            try { entry.Load(ConfigText.Read(text, typeof(T))); }
            catch (Exception) { } // an unparsable value keeps the default
        entries[(section, key)] = entry;
        if (SaveOnConfigSet) Save();
        return entry;
    }

    /// <summary>
    /// Only bound entries are written here, so a key read from the file but never bound is lost on
    /// the next save, whereas BepInEx keeps such orphaned values and writes them back.
    /// </summary>
    public void Save()
    {
        var cfg = new StringBuilder();
        if (owner != null)
            cfg.Append($"## Settings file was created by plugin {owner.Name} v{owner.Version}\n## Plugin GUID: {owner.GUID}\n\n");
        string section = null;
        foreach (var ((name, key), entry) in entries)
        {
            if (name != section) cfg.Append($"[{section = name}]\n\n");
            var about = entry.Description;
            if (!string.IsNullOrEmpty(about.Description)) cfg.Append($"## {about.Description.Replace("\n", "\n## ")}\n");
            cfg.Append($"# Setting type: {entry.SettingType.Name}\n# Default value: {ConfigText.Write(entry.BoxedDefault)}\n");
            if (about.AcceptableValues != null) cfg.Append(about.AcceptableValues.ToDescriptionString() + "\n");
            cfg.Append($"{key} = {ConfigText.Write(entry.BoxedValue)}\n\n");
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
        File.WriteAllText(ConfigFilePath, cfg.ToString());
    }

    // Keeps each `Key = value` under its [Section].
    private void Read()
    {
        var section = "";
        foreach (var raw in File.ReadAllLines(ConfigFilePath))
        {
            var line = raw.Trim();
            if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
            else if (!line.StartsWith('#') && line.IndexOf('=') is > 0 and var at)
                read[(section, line[..at].Trim())] = line[(at + 1)..].Trim();
        }
    }
}

public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
{
    public string Description { get; } = description;
    public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
    public abstract string ToDescriptionString(); // the range line in the file
}

/// <summary>
/// There is no check that the minimum lies below the maximum, unlike BepInEx's
/// AcceptableValueRange, which throws an ArgumentException when it does not.
/// </summary>
public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
{
    public T MinValue { get; } = minValue;
    public T MaxValue { get; } = maxValue;

    public override object Clamp(object value)
        => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

    public override string ToDescriptionString()
        => $"# Acceptable value range: From {ConfigText.Write(MinValue)} to {ConfigText.Write(MaxValue)}";
}

// The untyped side of an entry, which the file is written from.
public abstract class ConfigEntryBase
{
    private readonly ConfigFile file;
    private object value;

    internal ConfigEntryBase(ConfigFile file, Type type, object defaultValue, ConfigDescription description)
    {
        (this.file, SettingType, BoxedDefault) = (file, type, defaultValue);
        Description = description ?? new ConfigDescription("");
        value = Clamp(defaultValue);
    }

    public ConfigDescription Description { get; }
    internal Type SettingType { get; }
    internal object BoxedDefault { get; }

    public object BoxedValue
    {
        get => value;
        // No SettingChanged event is raised here, unlike BepInEx's entries, which raise it on each
        // change.
        set
        {
            var clamped = Clamp(value);
            if (Equals(this.value, clamped)) return;
            this.value = clamped;
            if (file.SaveOnConfigSet) file.Save();
        }
    }

    // A value read from the file is clamped but not written back.
    internal void Load(object read) => value = Clamp(read);

    private object Clamp(object v) => Description.AcceptableValues?.Clamp(v) ?? v;
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    internal ConfigEntry(ConfigFile file, T defaultValue, ConfigDescription description)
        : base(file, typeof(T), defaultValue, description)
    {
    }

    public T Value { get => (T)BoxedValue; set => BoxedValue = value; }
}

// The text forms of the setting types, as BepInEx writes them.
internal static class ConfigText
{
    public static string Write(object value) => value switch
    {
        bool b => b ? "true" : "false",
        Vector2 v => $"{{\"x\":{Json(v.x)},\"y\":{Json(v.y)}}}",
        Color c => Hex(c.r) + Hex(c.g) + Hex(c.b) + Hex(c.a),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture),
    };

    /// <summary>
    /// Enum settings go through Convert.ChangeType, which throws on an enum name, so Bind keeps the
    /// default for them, whereas BepInEx parses enum names.
    /// </summary>
    public static object Read(string text, Type type) => type switch
    {
        _ when type == typeof(Vector2) => Vector(JsonSerializer.Deserialize<Dictionary<string, float>>(text)),
        _ when type == typeof(Color) => new Color(Byte(text, 0), Byte(text, 2), Byte(text, 4), Byte(text, 6)),
        _ => Convert.ChangeType(text, type, CultureInfo.InvariantCulture),
    };

    private static string Json(float f) => Write(f) + (f % 1 == 0 ? ".0" : ""); // Unity's JSON writes 950.0

    private static Vector2 Vector(Dictionary<string, float> json) => new(json["x"], json["y"]);

    private static string Hex(float channel) => ((byte)Math.Round(Math.Clamp(channel, 0f, 1f) * 255f)).ToString("X2");

    private static float Byte(string text, int at) => Convert.ToByte(text.Substring(at, 2), 16) / 255f;
}
