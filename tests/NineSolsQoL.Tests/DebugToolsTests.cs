/*
 * Checks the debug output. It stays silent by default, and the F9 dump lists every feature with
 * the game's current values. One failing section is logged while the rest still print. A slow
 * frame soon after a respawn is reported as a hitch.
 */
using Xunit;

namespace NineSolsQoL.Tests;

public class DebugToolsTests
{
    [Fact]
    public void DebugLinesStayOffByDefault()
    {
        using var game = new Game();

        Assert.DoesNotContain("game method(s) patched", game.Log);
        Assert.DoesNotContain("[death]", game.Run("die"));
    }

    [Fact]
    public void F9DumpsEveryFeatureWithTheGamesCurrentValues()
    {
        using var game = new Game();

        // The dump reads the values when F9 is pressed: gold is 500 at the start, then 123 with
        // exp 45 after they are set.
        var dump = game.Run("key F9");
        foreach (var line in new[] { "NoDeathPenalty:", "trail in 'Forest'", "walk trigger 'Level/FightEntrance'",
            "BossHPNumbers:", "JinMultipliers:", "LootMagnet:", "EarlyTeleport:", "TeleportFromAnyNode:",
            "EarlyAirDash:", "FastHeal:", "PerfectParryWindow:", "ParryFromBehind:", "DashInvulnerability:" })
            Assert.Contains("[dump] " + line, dump);
        Assert.Contains("gold=500 ", dump);
        game.Core.playerGameData.CurrentGold = 123;
        game.Core.playerGameData.CurrentExp = 45;
        dump = game.Run("key F9");
        Assert.Contains("gold=123 ", dump);
        Assert.Contains(" exp=45 ", dump);
    }

    [Fact]
    public void ASectionThatThrowsIsLoggedAndTheOthersPrint()
    {
        using var game = new Game();
        var panel = game.Core.savePanelUiController;
        // With the save panel gone, both teleport sections throw. The panel is put back right
        // after the dump so that later commands find it.
        game.Core.savePanelUiController = null;

        var dump = game.Run("key F9");
        game.Core.savePanelUiController = panel;

        Assert.Contains("[dump] TeleportFromAnyNodeFeature failed: NullReferenceException", dump);
        Assert.Contains("[dump] EarlyTeleportFeature failed: NullReferenceException", dump);
        Assert.Contains("[dump] NoDeathPenalty:", dump);
        Assert.Contains("[dump] JinMultipliers:", dump);
    }

    [Theory]
    [InlineData("quick revive", 300)]
    [InlineData("boss reload", 900)]
    public void ASlowFrameSoonAfterARespawnIsAHitch(string what, int watched)
    {
        using var game = new Game();
        if (what == "boss reload") game.Run("boss");
        game.Run("die");

        // A normal frame after the death is no hitch, but a 0.3 s frame is. After the watched
        // number of frames (300 for a quick revive, 900 after a boss reload), the same slow frame
        // is no longer reported.
        Assert.DoesNotContain("[hitch]", game.Run("frames 1"));
        Assert.Matches($@"\[hitch\] frame \d+ took 300 ms, [\d.]+ s after the {what}", game.Run("frames 1 0.3"));
        Assert.DoesNotContain("[hitch]", game.Run($"frames {watched}", "frames 1 0.3"));
    }
}
