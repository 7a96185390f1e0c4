using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace NineSolsQoL.Core;

/// <summary>
/// The DebugLogging key, the F9 dump of every feature's state, and [hitch] lines for the slow frames after
/// an event that loads a lot (a quick revive, a boss reload).
/// </summary>
internal static class DebugTools
{
    /// <summary>A frame longer than this is a hitch.</summary>
    private const float HitchSeconds = 0.1f;
    private const float DefaultWatchSeconds = 5f;

    private static readonly List<Func<GameCore, IEnumerable<string>>> sections = new();
    private static string watched = "";
    private static float watchedFor;
    private static float watchLeft;

    public static ConfigEntry<bool>? DebugLogging;

    public static void Init(ConfigFile config)
    {
        // Every load of the plug-in adds the features' sections again, and watches nothing yet.
        sections.Clear();
        watchLeft = 0f;
        var section = new ConfigSection(config, "Debug", "--------- Debug ---------", "Debug tools");
        DebugLogging = section.Bind("DebugLogging", false,
            "Write what the features do to the log: deaths and respawns, patched methods, Jin multiplied, teleports." +
            " F9 writes every feature's state, and a slow frame after a respawn a [hitch] line, whatever this says." +
            " Off: only the start, warnings and errors");
    }

    public static void AddDumpSection(Func<GameCore, IEnumerable<string>> describe) => sections.Add(describe);

    /// <summary>
    /// Watches the frames of the next seconds; a newer event replaces the one watched.
    /// </summary>
    public static void Watch(string what, float seconds = DefaultWatchSeconds)
    {
        watched = what;
        watchedFor = 0f;
        watchLeft = seconds;
    }

    public static void Update()
    {
        if (watchLeft > 0f)
        {
            watchedFor += Time.deltaTime;
            watchLeft -= Time.deltaTime;
            if (Time.deltaTime > HitchSeconds)
                Log.Info($"[hitch] frame {Time.frameCount} took {Time.deltaTime * 1000f:F0} ms, {watchedFor:F1} s after the {watched}");
        }
        if (Input.GetKeyDown(KeyCode.F9)) Dump();
    }

    private static void Dump()
    {
        var core = GameAccess.CoreInLevel();
        if (core == null)
        {
            Log.Info("[dump] no level loaded");
            return;
        }
        Log.Info($"[dump] frame {Time.frameCount} in {core.CurrentSceneName}");
        // Each section on its own, so one that throws is logged and the rest still print.
        foreach (var section in sections)
        {
            try
            {
                foreach (var line in section(core)) Log.Info($"[dump] {line}");
            }
            catch (Exception e)
            {
                // A lambda's method sits in a class nested in the feature's.
                var owner = section.Method.DeclaringType;
                Log.Error($"[dump] {(owner?.DeclaringType ?? owner)?.Name} failed: {e.GetType().Name}: {e.Message}");
            }
        }
    }
}
