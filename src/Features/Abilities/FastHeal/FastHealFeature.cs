using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using NineSolsQoL.Core;

namespace NineSolsQoL.Features.Abilities.FastHeal;

/// <summary>
/// Fast heal: a heal takes less time, by the configured speed. It heals the same amount.
/// </summary>
internal static class FastHealFeature
{
    public static ConfigEntry<bool> Enabled = null!;
    public static ConfigEntry<float> Speed = null!;

    public static void Init(ConfigFile config)
    {
        var section = new ConfigSection(config, "FastHeal", "--------- Abilities ---------", "Fast heal");
        Enabled = section.Bind("Enabled", true, "Healing takes less time, by the speed below, and heals the same amount. Off: the game's heal time");
        Speed = section.Bind("Speed", 1.5f, "How much faster a heal is: 2 takes half the game's time. 1: the game's time",
            new AcceptableValueRange<float>(1f, 5f));
        DebugTools.AddDumpSection(Describe);
    }

    /// <summary>
    /// Player.HealDuration postfix: the game's duration divided by Speed. Only the time changes;
    /// the amount healed stays the game's.
    /// </summary>
    public static float Duration(float gameDuration)
    {
        try
        {
            return Enabled.Value ? gameDuration / Speed.Value : gameDuration;
        }
        catch (Exception e) { Log.Error($"FastHeal failed, the heal takes the game's time: {e}"); return gameDuration; }
    }

    // HealDuration is read through the postfix, so the dump shows the time a heal takes now.
    private static IEnumerable<string> Describe(GameCore core)
        => new[] { $"FastHeal: enabled={Enabled.Value} speed={Speed.Value} healDuration={core.player.HealDuration}s" };
}
