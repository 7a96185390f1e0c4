using System.Linq;
using HarmonyLib;
using NineSolsQoL.Features.Travel;
using Xunit;

namespace NineSolsQoL.Tests;

public class TeleportFromAnyNodeTests
{
    // The game with the teleport acquired, so only this feature decides.
    private static Game Start(string on = "true", params string[] mods)
    {
        var game = new Game(new[] { "[TeleportFromAnyNode]", $"Enabled = {on}" }, mods);
        TeleportMenus.TeleportAbility().IsAcquired = true;
        return game;
    }

    [Fact]
    public void AtForestTeleportShowsAndForestBecomesTheLastNode()
    {
        using var game = Start();

        Assert.Contains("save panel: Teleport shown, Pavilion shown", game.Run("sit Forest"));
        Assert.Contains("[Pavilion] Yi at (200.0, 0.0, 0.0) Idle", game.Run("teleport Pavilion"));
        Assert.Equal("Forest", game.Core.allTeleportPoints.LastSavedSavePoint.name);
    }

    [Theory]
    [InlineData("false")]
    [InlineData("true", "TeleportFromAnywhere")]
    public void OffOrDuplicatedNoTeleportAtForest(string on, params string[] mods)
    {
        using var game = Start(on, mods);

        Assert.Contains("Teleport hidden", game.Run("sit Forest"));
    }

    [Fact]
    public void NoTeleportOnceYiStandsUp()
    {
        using var game = Start();
        game.Run("sit Forest");
        // Yi stands, the panel not closed yet.
        AccessTools.Property(typeof(Player), "CurrentStateType").SetValue(game.Yi, PlayerStateType.Idle);

        Assert.Contains("Teleport hidden", game.Run("frames 1", "menu"));
    }

    [Fact]
    public void NoTeleportWhereThePavilionButtonIsLocked()
    {
        using var game = Start();
        var button = game.Core.savePanelUiController.TeleportButton.transform.parent
            .GetComponentsInChildren<UIControlButton>(true).Single(b => b.name == "Pavilion");
        var locked = button.gameObject.AddComponent<AbilityActivatedCondition>();
        locked.ability.AbilityData = game.Yi.airDashAbility;
        button.conditions = button.conditions.Append(locked).ToArray();

        Assert.Contains("Teleport hidden, Pavilion hidden", game.Run("sit Forest"));
    }

    [Fact]
    public void LeavingThePavilionKeepsTheLastNode()
    {
        using var game = Start();
        game.Run("sit Forest", "teleport Pavilion", "sit Pavilion");

        Assert.Contains("last node Forest", game.Run("teleport Forest"));
    }

    [Fact]
    public void NodeMissingFromTheGamesListIsNotStored()
    {
        using var game = Start();
        game.Core.allTeleportPoints.gameFlagDataList.RemoveAll(n => n.name == "Forest");

        var log = game.Run("sit Forest", "teleport Pavilion");
        Assert.Contains("[Warning:Nine Sols QoL] TeleportFromAnyNode: 'Forest' is not in the game's list", log);
        Assert.Contains("last node Pavilion", log);
    }
}
