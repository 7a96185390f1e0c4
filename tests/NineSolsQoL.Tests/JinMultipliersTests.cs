using NineSolsQoL.Features.Loot.JinMultipliers;
using Xunit;

namespace NineSolsQoL.Tests;

public class JinMultipliersTests
{
    /// <summary>
    /// Transmute gets 2 whenever m &gt; 1, so m = 1 turns all three multipliers off.
    /// </summary>
    private static Game Start(bool on = true, int m = 3, params string[] mods) => new(new[]
        { "[JinMultipliers]", $"Enabled = {on}", $"MonsterDrops = {m}", $"TransmuteUntoWealth = {(m > 1 ? 2 : 1)}", $"Selling = {m}" }, mods);

    [Fact]
    public void CoinsTransmuteAndSalesAreMultipliedButNotPurchases()
    {
        using var game = Start();

        // From 500 Jin, walking onto the 10-coin drop and waiting 30 frames collects it as 10 × 3
        // = 30, giving 530.
        Assert.Contains("Jin 530,", game.Run("drop 10", "walk 5150 0", "frames 30"));
        // Transmute pays 10 × 2 = 20: 530 -> 550.
        Assert.Contains("Jin 550,", game.Run("transmute"));
        var shop = game.Run("shop");
        Assert.Contains("Money Bag sells for 300 Jin", shop);
        Assert.Contains("Medicine costs 50 Jin", shop);
        // The bag sells for 100 × 3 = 300: 550 -> 850. Medicine still costs its plain 50: 850 ->
        // 800.
        Assert.Contains("Jin 850,", game.Run("sell Money Bag"));
        Assert.Contains("Jin 800,", game.Run("buy Medicine"));
    }

    [Theory]
    [InlineData(false, 3)]
    [InlineData(true, 1)]
    [InlineData(true, 3, "JinMultiplier")]
    public void OffAtOneOrReplacedGivesTheGamesAmounts(bool on, int m, params string[] mods)
    {
        using var game = Start(on, m, mods);

        game.Run("drop 10", "walk 5150 0", "frames 30", "transmute");
        Assert.Contains("Money Bag sells for 100 Jin", game.Run("shop"));
        // Unmultiplied: 500 + 10 + 10 + 100 = 620.
        Assert.Contains("Jin 620,", game.Run("sell Money Bag"));
    }

    [Theory]
    [InlineData(GoldSourceTag.item, false, 530)]
    [InlineData((GoldSourceTag)3, false, 510)]
    [InlineData(GoldSourceTag.Default, true, 510)]
    public void OnlyCoinAndTransmuteTagsOutsideBossMemory(GoldSourceTag tag, bool memory, int jin)
    {
        using var game = Start();
        ApplicationCore.IsInBossMemoryMode = memory;
        try { game.Core.playerGameData.AddGold(10, tag); }
        finally { ApplicationCore.IsInBossMemoryMode = false; }

        Assert.Equal(jin, game.Core.playerGameData.CurrentGold);
    }

    [Theory]
    [InlineData(1_999_999_872, 128)]
    [InlineData(2_000_000_000, 100)]
    public void MultiplyKeepsUnderMaxGoldButNeverBelowTheGamesAmount(int gold, int added)
    {
        using var game = Start();
        var data = new PlayerGamePlayData();
        // With the field's own cap lifted only the feature's limit acts.
        data.goldField.MaxValue = float.MaxValue;
        data.CurrentGold = gold;

        // 100 × 3 = 300 is cut to 128 so the total stops at 2,000,000,000. Already at that total,
        // the game's 100 is still paid.
        Assert.Equal(added, JinMultipliersFeature.MultiplyEarning(data, 100, GoldSourceTag.Default));
    }

    [Theory]
    [InlineData("sell Money Bag", "empty", "Money Bag sells for 100", 500)]
    [InlineData("sell Money Bag", "no item", "Money Bag sells for 100", 600)]
    [InlineData("buy Medicine", "payout", "Medicine costs 40", 540)]
    [InlineData("sell Money Bag", "cap", "Money Bag sells for 300", 99_999)]
    public void OnlySalesThePlayerCanMakeAreMultipliedAndTheCapStays(string trade, string change, string row, int jin)
    {
        using var game = Start();
        var rows = UnityEngine.Object.FindObjectsOfType<MerchandiseItemButton>(true);
        var bag = rows[0].bindData;
        switch (change)
        {
            // An empty bag cannot be sold, so the 500 Jin stays.
            case "empty": bag.mainMaterial.amount = 0; break;
            // Without an item the sale goes through unmultiplied: 500 + 100 = 600.
            case "no item": bag.mainMaterial = null; break;
            // A purchase row that pays out is not a sale: its 40 is shown and paid as is, 500 ->
            // 540.
            case "payout": rows[1].bindData.OutcomeResult.ModifyAmount = 40; break;
            // 99,950 + 300 stops at the game's cap of 99,999.
            default: game.Core.playerGameData.CurrentGold = 99_950; break;
        }

        Assert.Contains(row + " Jin", game.Run("shop"));
        game.Run(trade);
        Assert.Equal(jin, game.Core.playerGameData.CurrentGold);
    }
}
