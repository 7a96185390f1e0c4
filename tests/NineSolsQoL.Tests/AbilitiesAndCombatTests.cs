/*
 * Starts a game with one combat or ability section switched on or off, runs a command and matches
 * the line it prints. Start writes the section header, an Enabled line and one optional setting,
 * and may install one sample mod by its GUID.
 */
using Xunit;

namespace NineSolsQoL.Tests;

public class AbilitiesAndCombatTests
{
    private static Game Start(string section, bool on, string line = "", string mod = null)
        => new(new[] { $"[{section}]", $"Enabled = {on}", line }, mod == null ? new string[0] : new[] { mod });

    [Theory]
    [InlineData(false, "can't air dash")]
    [InlineData(true, "air dashes")]
    public void EarlyAirDashLetsYiDashWithoutUnlocking(bool on, string seen)
    {
        using var game = Start("EarlyAirDash", on);

        // With the option on, Yi can air dash, yet the air dash ability must stay unacquired
        // either way.
        Assert.Contains($"Yi {seen}", game.Run("airdash"));
        Assert.False(game.Yi.airDashAbility.IsAcquired);
    }

    [Theory]
    [InlineData(true, "0.6")]
    [InlineData(false, "1.2")]
    public void FastHealShortensTheHealOnly(bool on, string seconds)
    {
        using var game = Start("FastHeal", on, "Speed = 2");

        // With Speed = 2 the heal takes 1.2 s off and 0.6 s on, and health goes 60 -> 90 both
        // times; the \d matches the time's second decimal.
        Assert.Matches($@"took {seconds}\d s: health 60 -> 90", game.Run("heal"));
    }

    [Theory]
    [InlineData(false, null, "parry")]
    [InlineData(true, null, "perfect parry")]
    [InlineData(true, "samplemodder.PerfectParry", "parry")]
    public void PerfectParryWindowIsLongerUnlessAModDoesIt(bool on, string mod, string seen)
    {
        using var game = Start("PerfectParryWindow", on, "Seconds = 0.2", mod);

        // With Seconds = 0.2, an attack 0.15 s in is perfect only with the option on and no
        // samplemodder.PerfectParry installed; at 0.25 s it is always a plain parry.
        Assert.Contains($"started: {seen}", game.Run("attack front 0.15"));
        Assert.Contains("started: parry", game.Run("attack front 0.25"));
        if (mod != null) Assert.Contains($"PerfectParryWindow is off because {mod} is loaded", game.Log);
    }

    [Theory]
    [InlineData(false, "hit")]
    [InlineData(true, "parry")]
    public void ParryFromBehindCatchesAttacksFromBehind(bool on, string seen)
    {
        using var game = Start("ParryFromBehind", on);

        Assert.Contains($"started: {seen}", game.Run("attack behind 0.25"));
        Assert.Contains("started: parry", game.Run("attack front 0.25"));
    }

    [Theory]
    [InlineData(true, 60)]
    [InlineData(false, 40)]
    public void DashInvulnerabilityOnlyWhileDashing(bool on, int health)
    {
        using var game = Start("DashInvulnerability", on);

        // Yi has 60 health and each attack does 20: the dash hit leaves 60 with the option on and
        // 40 with it off, and the later attack still costs 20.
        Assert.Contains($"dashes: hit, health {health}", game.Run("dashattack"));
        game.Run("attack front 0.5");
        Assert.Equal(health - 20, game.Yi.health);
    }
}
