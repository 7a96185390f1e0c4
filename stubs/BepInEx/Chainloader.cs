// Stand-in for BepInEx's loader: finds the plug-ins in BepInEx/plugins and adds them to its manager object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    private static readonly ManualLogSource log = new("BepInEx");

    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
    public static GameObject ManagerObject { get; private set; }

    public static void Initialize(string gameRootPath)
    {
        Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(gameRootPath, "BepInEx", "config")).FullName;
        Paths.PluginPath = Directory.CreateDirectory(Path.Combine(gameRootPath, "BepInEx", "plugins")).FullName;
        PluginInfos.Clear();
        ManagerObject = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
    }

    public static void Start()
    {
        // Plug-ins load in file-name order and only from the top of the plugins folder here,
        // whereas BepInEx also searches subfolders, orders plug-ins by their declared dependencies
        // and skips any whose dependencies are missing.
        var plugins = (from path in Directory.GetFiles(Paths.PluginPath, "*.dll").Order()
                       from type in Load(path).GetTypes()
                       let metadata = type.GetCustomAttribute<BepInPlugin>()
                       where metadata != null && !type.IsAbstract && type.IsSubclassOf(typeof(BaseUnityPlugin))
                       select (type, metadata)).ToList();
        log.LogInfo($"{plugins.Count} plugins to load");

        foreach (var (type, metadata) in plugins)
        {
            var name = $"[{metadata.Name} {metadata.Version}]";
            if (!PluginInfos.TryAdd(metadata.GUID, new PluginInfo { Metadata = metadata }))
            {
                log.LogWarning($"Skipping {name}: {metadata.GUID} is already loaded");
                continue;
            }
            // The Info is added before the component exists: its constructor takes it from there.
            try
            {
                log.LogInfo($"Loading {name}");
                PluginInfos[metadata.GUID].Instance = (BaseUnityPlugin)ManagerObject.AddComponent(type);
            }
            catch (Exception e)
            {
                PluginInfos.Remove(metadata.GUID);
                log.LogError($"Error loading {name}: {e.InnerException ?? e}");
            }
        }
    }

    // The game may start several times in one process, so an assembly already loaded is reused.
    private static Assembly Load(string path)
    {
        var name = AssemblyName.GetAssemblyName(path).Name;
        return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
            ?? Assembly.LoadFrom(path);
    }
}
