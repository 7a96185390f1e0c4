using System.IO;
using System.Linq;
using HarmonyLib;
using NineSolsQoL.Features.Abilities.FastHeal;
using Xunit;

namespace NineSolsQoL.Tests;

public class PluginStartTests
{
    private static readonly string[] Features =
    {
        "EarlyAirDash", "FastHeal", "PerfectParryWindow", "ParryFromBehind", "DashInvulnerability", "RespawnNearDeath",
        "NoDeathPenalty", "LootMagnet", "JinMultipliers", "TeleportFromAnyNode", "EarlyTeleport",
    };

    private static string[] Owners()
        => Harmony.GetAllPatchedMethods().SelectMany(m => Harmony.GetPatchInfo(m).Owners).Distinct().ToArray();

    [Fact]
    public void StartWritesEveryKeyPatchesEachFeatureUnderItsOwnIdAndQuitUnpatches()
    {
        using var game = new Game(new[] { "[Debug]", "DebugLogging = true", "[JinMultipliers]", "MonsterDrops = 5000" });

        Assert.Contains("Registered 'BepInEx_Manager' in RCGLifeCycle", game.Log);
        Assert.Contains("Nine Sols QoL 1.1.2 loaded", game.Log);
        var config = File.ReadAllText(game.ConfigPath);
        foreach (var section in Features.Append("Debug").Append("BossHPNumbers")) Assert.Contains($"[{section}]", config);
        Assert.Contains("MonsterDrops = 1000", config);
        Assert.Equal(Features.Select(f => $"zenrator.NineSolsQoL.{f}").OrderBy(f => f), Owners().OrderBy(o => o));
        foreach (var feature in Features) Assert.Matches($@"{feature}: \d+ game method\(s\) patched", game.Log);

        Assert.Contains("methods still patched: 0", game.Run("quit"));
        Assert.Contains("Nine Sols QoL unloaded", game.Log);
        Assert.Empty(Owners());
    }

    [Fact]
    public void FeatureDuplicatedByALoadedModStaysOffAndTheOthersPatch()
    {
        using var game = new Game(null, "samplemodder.NoDeathPenalty");

        Assert.Contains("NoDeathPenalty is off because samplemodder.NoDeathPenalty is loaded and does the same", game.Log);
        Assert.DoesNotContain("zenrator.NineSolsQoL.NoDeathPenalty", Owners());
        Assert.Contains("zenrator.NineSolsQoL.RespawnNearDeath", Owners());
    }

    [Fact]
    public void FeatureWhoseSetupThrowsIsOffAlone()
    {
        var breaker = new Harmony("tests.breaker");
        breaker.Patch(AccessTools.Method(typeof(FastHealFeature), nameof(FastHealFeature.Init)),
            prefix: new HarmonyMethod(typeof(PluginStartTests), nameof(Throw)));
        try
        {
            using var game = new Game();

            Assert.Contains("FastHeal is off because its setup failed", game.Log);
            Assert.DoesNotContain("zenrator.NineSolsQoL.FastHeal", Owners());
            Assert.Contains("zenrator.NineSolsQoL.EarlyAirDash", Owners());
        }
        finally
        {
            breaker.UnpatchAll(breaker.Id);
        }
    }

    private static void Throw() => throw new System.InvalidOperationException("broken setup");
}
