using HarmonyLib;
using NineSolsQoL.Features.Travel;
using RCGMaker.Core;
using Xunit;
using Object = UnityEngine.Object;

namespace NineSolsQoL.Tests;

public class EarlyTeleportTests
{
    // Yi sits at the Pavilion's Root Node, the teleport not acquired.
    private static Game AtPavilion(bool on = true)
    {
        // A null config keeps the defaults, where this feature is off.
        var game = new Game(on ? new[] { "[EarlyTeleport]", "Enabled = true" } : null);
        game.Run("scene Pavilion", "sit Pavilion");
        return game;
    }

    [Fact]
    public void AtThePavilionTeleportShowsAndTakesYiToForestWithoutTheAbility()
    {
        using var game = AtPavilion();

        var menu = game.Run("menu");
        Assert.Contains("save panel: Teleport shown", menu);
        Assert.Contains("TeleportTab shown", menu);
        Assert.Contains("[Forest] Yi at (5100.0", game.Run("teleport Forest"));
        // Teleporting never grants the ability.
        Assert.False(TeleportMenus.TeleportAbility().IsAcquired);
    }

    [Fact]
    public void OffByDefaultNeitherShows()
    {
        using var game = AtPavilion(false);

        var menu = game.Run("menu");
        Assert.Contains("Teleport hidden", menu);
        Assert.Contains("TeleportTab hidden", menu);
        Assert.Contains("No teleport here", game.Run("teleport Forest"));
    }

    [Fact]
    public void TabHiddenOnceYiStandsUp()
    {
        using var game = AtPavilion();
        // Yi stands, the panel not closed yet.
        AccessTools.Property(typeof(Player), "CurrentStateType").SetValue(game.Yi, PlayerStateType.Idle);

        // The tab must follow Yi's state alone, since the panel stays open.
        Assert.Contains("TeleportTab hidden", game.Run("menu"));
    }

    // The game's verdict stands: inverted conditions, another flag, the ability acquired.
    [Theory]
    [InlineData(0, "TeleportTab shown")]
    [InlineData(1, "Teleport shown")]
    [InlineData(2, "Teleport hidden")]
    [InlineData(3, "Teleport shown")]
    public void ConditionsLeftToTheGame(int change, string expected)
    {
        using var game = AtPavilion();
        var flag = game.Core.savePanelUiController.TeleportButton.GetComponent<GameFlagPropertyCondition>();
        var tab = Object.FindObjectsOfType<AbilityActivatedCondition>(true)[0];
        if (change == 0) tab.FinalResultInverted = true;
        if (change == 1) flag.FinalResultInverted = true;
        // The flag now tracks the air dash instead, so the button hides.
        if (change == 2) flag.FieldBool.flagBase = game.Yi.airDashAbility;
        // With the ability really acquired the game shows the tab by itself.
        if (change == 3) tab.ability.AbilityData.IsAcquired = true;

        // One frame passes so the conditions are evaluated again.
        Assert.Contains(expected, game.Run("frames 1", "menu"));
    }
}
