using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using NineSolsQoL.Core;

namespace NineSolsQoL.Features.Combat.ParryFromBehind;

/// <summary>
/// Parry from behind: a parry also catches an attack that comes from behind Yi.
/// </summary>
internal static class ParryFromBehindFeature
{
    public static ConfigEntry<bool> Enabled = null!;

    /// <summary>
    /// Attacks from behind that this feature let Yi parry. It is read only by the debug dump.
    /// </summary>
    private static int parried;

    public static void Init(ConfigFile config)
    {
        var section = new ConfigSection(config, "ParryFromBehind", "--------- Combat ---------", "Parry from behind");
        Enabled = section.Bind("Enabled", true, "A parry also catches attacks from behind Yi. Off: the game's rule, Yi only parries what comes from the front");
        DebugTools.AddDumpSection(Describe);
    }

    /// <summary>
    /// Player.CanParryFrom postfix, asked only when the game said no: true lets Yi parry the attack.
    /// </summary>
    public static bool Allow()
    {
        try
        {
            if (!Enabled.Value) return false;
            parried++;
            Log.Debug("[parry] an attack from behind Yi may be parried");
            return true;
        }
        catch (Exception e) { Log.Error($"ParryFromBehind failed, the parry keeps the game's rule: {e}"); return false; }
    }

    private static IEnumerable<string> Describe(GameCore core)
        => new[] { $"ParryFromBehind: enabled={Enabled.Value} parriedFromBehind={parried}" };
}
