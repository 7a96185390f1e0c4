// Stand-in for BepInEx's plug-in types: the [BepInPlugin] attribute, PluginInfo, Paths and BaseUnityPlugin.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin(string GUID, string Name, string Version) : Attribute
{
    public string GUID { get; } = GUID;
    public string Name { get; } = Name;
    public string Version { get; } = Version; // a string: plug-in code only interpolates it
}

public class PluginInfo
{
    public BepInPlugin Metadata { get; internal set; }
    public BaseUnityPlugin Instance { get; internal set; }
}

// The game's folders; Chainloader.Initialize sets them.
public static class Paths
{
    public static string ConfigPath { get; internal set; }
    public static string PluginPath { get; internal set; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    // As in BepInEx, a plug-in has its Info, Logger and Config before Awake.
    protected BaseUnityPlugin()
    {
        var metadata = GetType().GetCustomAttribute<BepInPlugin>();
        Info = Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info)
            ? info : new PluginInfo { Metadata = metadata };
        Logger = new ManualLogSource(metadata.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
    }

    public PluginInfo Info { get; }
    protected ManualLogSource Logger { get; }
    public ConfigFile Config { get; }
}
