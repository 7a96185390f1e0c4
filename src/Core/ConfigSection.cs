using BepInEx.Configuration;

namespace NineSolsQoL.Core;

/// <summary>
/// One feature's section of the config file. Each key's description starts with the feature's group and
/// display name, the only place a reader of the .cfg sees them.
/// </summary>
internal sealed class ConfigSection
{
    private readonly ConfigFile config;
    private readonly string section;
    private readonly string title;

    public ConfigSection(ConfigFile config, string section, string header, string displayName)
    {
        this.config = config;
        this.section = section;
        // A header such as "--------- Loot and Jin ---------" reads "Loot and Jin" in the file.
        title = $"{header.Trim('-', ' ')} > {displayName}";
    }

    public ConfigEntry<T> Bind<T>(string key, T defaultValue, string description, AcceptableValueBase? range = null)
        => Bind(key, defaultValue, description, range, false, null);

    /// <summary>
    /// A key with a display name of its own gets it after the title; an advanced one is marked so.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string key, T defaultValue, string description, AcceptableValueBase? range,
        bool advanced, string? displayName)
    {
        var name = displayName != null ? $" > {displayName}" : "";
        return config.Bind(section, key, defaultValue,
            new ConfigDescription($"{title}{name}{(advanced ? " (advanced)" : "")}\n{description}", range));
    }
}
