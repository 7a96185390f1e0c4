using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using NineSolsQoL.Core;

namespace NineSolsQoL.Features.Abilities.EarlyAirDash;

/// <summary>
/// Early air dash: Yi can air dash before the story gives it. Nothing is written to the save; once
/// the game grants the air dash, its own rules apply.
/// </summary>
internal static class EarlyAirDashFeature
{
    public static ConfigEntry<bool> Enabled = null!;

    public static void Init(ConfigFile config)
    {
        var section = new ConfigSection(config, "EarlyAirDash", "--------- Abilities ---------", "Early air dash");
        // Defaults to off, like EarlyTeleport, because it skips a step of the story.
        Enabled = section.Bind("Enabled", false, "Use the air dash before the story gives it to you. Nothing is unlocked in your save, and once the game gives you the air dash its own rules apply. Off: the game's rule, no air dash until the story unlocks it");
        DebugTools.AddDumpSection(Describe);
    }

    /// <summary>
    /// Player.AirDashUnlocked postfix, asked only when the game said no: true lets Yi air dash.
    /// The ability is never marked acquired; only the check is answered.
    /// </summary>
    public static bool Unlock()
    {
        // No log line on success: the game asks this check often.
        try { return Enabled.Value; }
        catch (Exception e) { Log.Error($"EarlyAirDash failed, the air dash stays as the game decides: {e}"); return false; }
    }

    private static IEnumerable<string> Describe(GameCore core)
    {
        var ability = core.player.airDashAbility;
        return new[] { $"EarlyAirDash: enabled={Enabled.Value} ability '{ability.name}' acquired={ability.IsAcquired}" };
    }
}
