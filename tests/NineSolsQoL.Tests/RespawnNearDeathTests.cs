using System.Linq;
using HarmonyLib;
using NineSolsQoL.Features.Death.RespawnNearDeath;
using UnityEngine;
using Xunit;

namespace NineSolsQoL.Tests;

public class RespawnNearDeathTests
{
    private static Vector3 At(float x) => new(5000f + x, 0f);

    [Fact]
    public void DeathRevivesOnSafeGroundAndBossDeathReloadsOutsideArena()
    {
        using var game = new Game(new[] { "[Debug]", "DebugLogging = true" });
        game.Run("walk 5100 0", "walk 5300 0");
        game.Yi.transform.position = new Vector3(5450f, -80f); // fell off the ground
        var died = game.Run("die");
        Assert.Contains("Respawning on the last safe ground (5300.0, 0.0, 0.0)", died);
        Assert.Contains("[Forest] Yi at (5300.0, 0.0, 0.0) Idle, health 100/100", died);
        Assert.False(ApplicationUIGroupManager.Instance.blackCover.gameObject.activeSelf);
        Assert.Single(SafeTrail.Points, p => p.x == 0f); // ResetLevel's save kept out

        var level = game.Core.gameLevel;
        game.Run("boss", "hit 300");
        died = game.Run("die");
        Assert.Contains("reloading Forest with the player at (5720.0, 0.0, 0.0) (outside the boss area)", died);
        Assert.Contains("[Forest] Yi at (5720.0, 0.0, 0.0) Idle, health 100/100", died);
        Assert.NotSame(level, game.Core.gameLevel);
        Assert.Equal(1000f, Object.FindObjectsOfType<BossArea>().Single().boss.CurrentHealthValue);
    }

    [Fact]
    public void TrailKeepsSpacingAndCap()
    {
        using var game = new Game();
        var r = game.Yi.SafeGroundRecorder;
        SafeTrail.OnSceneLoaded(game.Core.gameLevel);
        SafeTrail.Record(new SafeGroundRecorder(), At(-100f));
        foreach (var x in new[] { 0f, 10f, 20f, 36f, 51f }) SafeTrail.Record(r, At(x));
        Assert.Equal(new[] { 0f, 20f, 36f }, SafeTrail.Points.Select(p => p.x));

        SafeTrail.OnSceneLoaded(game.Core.gameLevel);
        for (var i = 0; i <= 600; i++) SafeTrail.Record(r, At(20f * i));
        var xs = SafeTrail.Points.Select(p => p.x).ToArray();
        Assert.Equal(500, xs.Length);
        Assert.Equal(new[] { 0f, 4980f, 7020f, 12000f }, new[] { xs[0], xs[249], xs[250], xs[499] });
    }

    // Boss area x 800-1200 from the root, margin 64.
    [Theory]
    [InlineData("", float.NaN, 700f, "outside the boss area", 0f, 700f, 740f)]
    [InlineData("", 500f, 500f, "before the fight entrance", 900f)]
    [InlineData("", 760f, 900f, "where the player entered the scene", 900f)]
    [InlineData("no area", float.NaN, 0f, "where the player entered the scene", 0f, 700f)]
    [InlineData("mid-scene", float.NaN, float.NaN, "no fight entrance", 900f)]
    public void BossRespawnFallsBack(string setup, float entrance, float expected, string how, params float[] trail)
    {
        using var game = new Game();
        SafeTrail.OnSceneLoaded(game.Core.gameLevel);
        if (setup == "mid-scene") AccessTools.Property(typeof(SafeTrail), "Scene").SetValue(null, "");
        if (setup == "no area") Object.FindObjectsOfType<BossArea>()[0].GetComponent<Collider2D>().enabled = false;
        foreach (var x in trail) SafeTrail.Record(game.Yi.SafeGroundRecorder, At(x));
        AccessTools.Field(typeof(ArenaTracker), "entranceScene").SetValue(null, "Forest");
        AccessTools.Field(typeof(ArenaTracker), "entranceRespawn")
            .SetValue(null, float.IsNaN(entrance) ? null : new Vector3(entrance, 0f));

        var point = ArenaTracker.FindBossRespawn(game.Core, out var said);
        Assert.Contains(how, said);
        Assert.Equal(expected, point?.x ?? float.NaN);
    }

    [Theory]
    [InlineData("Enabled = false", "disabled in the config")]
    [InlineData("BossRespawnOutsideArena = false", "boss respawn disabled in the config")]
    [InlineData("debug", "game debug mode")]
    [InlineData("vr", "VR challenge")]
    [InlineData("memory", "memory mode")]
    [InlineData("leaderboard", "leaderboard challenge")]
    [InlineData("state", "game state Init")]
    [InlineData("level", "the level changed since the death")]
    [InlineData("ground", "no safe ground recorded")]
    public void NormalRespawnSaysWhy(string setup, string reason)
    {
        using var game = new Game(new[] { "[RespawnNearDeath]", setup.Contains('=') ? setup : "" });
        var core = game.Core;
        var vr = ScriptableObjectSingleton<VRChallengeConfig>.Instance;
        RCGSetting.DebugSetting.IsDebugMode = setup == "debug";
        vr.IsChallengingVR = setup == "vr";
        core.playerGameData.memoryMode.CurrentValue = setup == "memory";
        core.IsInLeaderboardChallengeMode = setup == "leaderboard";
        if (setup == "state") core.currentCoreState = GameCore.GameCoreState.Init;
        if (setup.StartsWith("Boss")) game.Run("boss");
        if (setup == "ground") game.Yi.SafeGroundRecorder.LastSafeGroundPosition = Vector3.zero;
        if (setup == "level") game.Yi.ChangeState(PlayerStateType.Dead);

        var said = game.Run(setup == "level" ? new[] { "scene Forest", "frames 180" } : new[] { "die" });
        RCGSetting.DebugSetting.IsDebugMode = vr.IsChallengingVR = false;
        Assert.Contains($"Normal respawn: {reason}", said);
        Assert.Contains("[Pavilion] Yi at (200.0, 0.0, 0.0) Idle, health 100/100", said);
    }
}
