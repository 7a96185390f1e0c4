/*
 * Checks the numbers drawn on the boss bar. It covers their text, place, size and colour from the
 * config. It checks that they are absent when the section is off or a mod with GUID HPNumbers is
 * installed, and that they hide whenever the bar itself would not show. The tests enter the fight
 * with boss and read the text lines that hud prints.
 */
using UnityEngine;
using Xunit;

namespace NineSolsQoL.Tests;

public class BossHPNumbersTests
{
    [Fact]
    public void FightShowsHPAndInjuryAsConfigured()
    {
        using var game = new Game(new[] { "[BossHPNumbers]", "BossInternalHP = true", "BossHPFontSize = 30", "BossHPColor = FF0000FF" });

        Assert.DoesNotContain("hud: text", game.Run("hud"));
        // There is no text outside the fight. Inside it, the colour FF0000FF, read as RRGGBBAA,
        // prints as (1, 0, 0, 1), and size 30 comes from the config.
        Assert.Contains("'BossHP' \"1000\" at (950.0, 99.0) size 30 colour (1.00, 0.00, 0.00, 1.00)", game.Run("boss", "hud"));
        var hud = game.Run("hit 150", "hud");
        Assert.Contains("'BossHP' \"850\"", hud);
        // A hit of 150 takes the number from 1000 to 850; the injury number sits 80 to the right,
        // at size 19.
        Assert.Contains("'BossInternalHP' \"75\" at (1030.0, 99.0) size 19 colour (0.50, 1.00, 1.00, 1.00)", hud);
    }

    [Theory]
    [InlineData("Enabled = false", null)]
    [InlineData("Enabled = true", "HPNumbers")]
    public void OffOrReplacedShowsNoNumbers(string line, string mod)
    {
        using var game = new Game(new[] { "[BossHPNumbers]", line }, mod is null ? new string[0] : new[] { mod });

        var hud = game.Run("boss", "hud");
        Assert.Contains("boss bar 1000/1000", hud);
        Assert.DoesNotContain("hud: text", hud);
    }

    [Theory]
    [InlineData("dead", false)]
    [InlineData("hud", false)]
    [InlineData("cover", false)]
    [InlineData("faded", true)]
    [InlineData("phase", false)]
    [InlineData("angry", true)]
    public void NumbersOnlyWhileTheGameShowsTheBar(string what, bool shown)
    {
        using var game = new Game();
        game.Run("boss");
        var cover = ApplicationUIGroupManager.Instance.blackCover;
        // Only a cover with alpha 0.01 or an angry loop phase keeps the numbers. A dead boss, a
        // hidden HUD, a cover with alpha 0.02 or a plain phase change hides them.
        switch (what)
        {
            case "dead": game.Run("hit 1000"); break;
            case "hud": UIManager.Instance.playerInGameUIDisplayVote.Result = false; break;
            case "cover" or "faded":
                cover.gameObject.SetActive(true);
                cover.color = new Color(0f, 0f, 0f, what == "cover" ? 0.02f : 0.01f);
                break;
            default:
                game.Core.monsterHpUI.CurrentBossHP.bindingPosture.BindMonster.currentMonsterState =
                    new BossPhaseChangeState { UseLoopAngry = what == "angry" };
                break;
        }
        Assert.Equal(shown, game.Run("frames 1", "hud").Contains("'BossHP'"));
    }
}
