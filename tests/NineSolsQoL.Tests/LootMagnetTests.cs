using System;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using NineSolsQoL.Core;
using NineSolsQoL.Features.Loot.LootMagnet;
using UnityEngine;
using Xunit;

namespace NineSolsQoL.Tests;

public class LootMagnetTests
{
    private const string Still = "Neutral at (5150.0, 0.0, 0.0)";
    private static DropItemAccess P => GamePrivates.DropItems!;

    private static DropItem Drop(Game g)
    {
        g.Run("drop 50");
        return UnityEngine.Object.FindObjectsOfType<DropItem>().Last();
    }

    private sealed class Odd : IDropping
    {
        public void PickUp() { }
    }

    [Theory]
    [InlineData("Delay = 0.5", null, 28, Still)]
    [InlineData("Delay = 0.5", null, 50, "Jin 550")]
    [InlineData("Delay = 0", null, 0, "DropMoney Flying")]
    [InlineData("Enabled = false", null, 60, Still)]
    [InlineData("Delay = 0.5", "samplemodder.FarawayPickup", 60, Still)]
    public void DropFliesToYiAfterTheDelay(string key, string mod, int frames, string seen)
    {
        using var g = new Game(new[] { "[LootMagnet]", key }, mod == null ? Array.Empty<string>() : new[] { mod });
        g.Run("drop 50");
        Assert.Contains(seen, g.Run($"frames {frames}"));
    }

    // 0-1: not touch-to-pick / no ground, 2: other effect, 3: before level reset, 4: flight already started
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    public void OtherDropsAreLeftToTheGame(int c)
    {
        using var g = new Game();
        var d = Drop(g);
        if (c == 0) d.IsTouchPlayerToPick = false;
        if (c == 1) d.IsNeedGroundToFlyToPlayer = false;
        if (c == 2) P.Effect(d) = new Odd();
        if (c == 3) P.AfterLevelReset(d) = false;
        if (c == 4) P.FlyTarget(d) = g.Yi.transform;
        Assert.Contains(Still, g.Run("frames 60"));
    }

    [Theory]
    [InlineData(false, false, true)]
    [InlineData(true, false, false)]
    [InlineData(true, true, true)]
    public void DeadYiHoldsFlyingDropsButKeptJin(bool keep, bool arrow, bool held)
    {
        using var g = new Game(new[] { "[NoDeathPenalty]", "Enabled = " + (keep ? "true" : "false") });
        var d = Drop(g);
        if (arrow) P.Effect(d) = new DropArrow();
        g.Run("frames 31");
        g.Yi.ChangeState(PlayerStateType.Dead);
        var at = d.transform.position;
        g.Run("frames 10");
        Assert.Equal(DropItem.States.Flying, d.state);
        Assert.Equal(held, d.transform.position == at);
        if (held) Assert.True(P.Body(d).velocity == Vector2.zero);
    }

    [Fact]
    public void AnErrorTurnsTheMagnetOffOnce()
    {
        using var g = new Game();
        UnityEngine.Object.Destroy(Drop(g).GetComponent<Collider2D>());
        Drop(g);
        try
        {
            Assert.Equal(2, Regex.Matches(g.Run("frames 60"), Regex.Escape(Still)).Count);
            Assert.Single(Regex.Matches(g.Log, "LootMagnet is off until"));
        }
        finally
        {
            AccessTools.Field(typeof(LootMagnetFeature), "failed").SetValue(null, false);
        }
    }
}
