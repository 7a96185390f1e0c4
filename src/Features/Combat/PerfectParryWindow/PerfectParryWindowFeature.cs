using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using NineSolsQoL.Core;

namespace NineSolsQoL.Features.Combat.PerfectParryWindow;

/// <summary>
/// Perfect parry window: a longer time after a parry starts in which it is a perfect parry.
/// </summary>
internal static class PerfectParryWindowFeature
{
    public static ConfigEntry<bool> Enabled = null!;
    public static ConfigEntry<float> Seconds = null!;

    public static void Init(ConfigFile config)
    {
        var section = new ConfigSection(config, "PerfectParryWindow", "--------- Combat ---------", "Perfect parry window");
        Enabled = section.Bind("Enabled", true, "A longer window for a perfect parry, set below. Off: the game's window");
        Seconds = section.Bind("Seconds", 0.2f, "Seconds after a parry starts in which it is a perfect parry. When the game's window is longer, the game's is kept",
            new AcceptableValueRange<float>(0.05f, 0.3f));
        DebugTools.AddDumpSection(Describe);
    }

    /// <summary>
    /// Player.PerfectParryWindow postfix: the longer of the game's window and Seconds, so the
    /// window is never shorter than the game's.
    /// </summary>
    public static float Window(float gameWindow)
    {
        try { return Enabled.Value ? Math.Max(gameWindow, Seconds.Value) : gameWindow; }
        catch (Exception e) { Log.Error($"PerfectParryWindow failed, the parry keeps the game's window: {e}"); return gameWindow; }
    }

    // The window is read through the postfix, so the dump shows the one in use now.
    private static IEnumerable<string> Describe(GameCore core)
        => new[] { $"PerfectParryWindow: enabled={Enabled.Value} seconds={Seconds.Value} window={core.player.PerfectParryWindow}s" };
}
