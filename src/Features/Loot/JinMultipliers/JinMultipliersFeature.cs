/*
 * Raises the Jin the player earns through three Harmony patches. A prefix on
 * PlayerGamePlayData.AddGold rewrites the amount for coin pickups and Transmute Unto Wealth before
 * the game adds it. A postfix on MerchandiseData.Trade adds a sale's extra Jin on top of what the
 * game has just added, and a postfix on MerchandiseItemButton.UpdateView rewrites a sell row's
 * price text to the same multiplied amount. Each entry point catches and logs its own exceptions,
 * leaving the game's amount or text. Counters of multiplied coins feed the debug dump.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using NineSolsQoL.Core;

namespace NineSolsQoL.Features.Loot.JinMultipliers;

/// <summary>
/// More Jin for the Jin you already earn: every coin you pick up (enemy drops), what you get
/// from the Transmute Unto Wealth talisman skill and what you receive for items you sell.
/// Prices you pay are unchanged. No-op during the boss memory mode.
/// </summary>
internal static class JinMultipliersFeature
{
    /// <summary>
    /// Upper bound of each multiplier setting.
    /// </summary>
    private const int MaxMultiplier = 1000;

    public static ConfigEntry<bool> Enabled = null!;
    public static ConfigEntry<int> MonsterDrops = null!;
    public static ConfigEntry<int> TransmuteUntoWealth = null!;

    public static void Init(ConfigFile config)
    {
        var section = new ConfigSection(config, "JinMultipliers", "--------- Loot and Jin ---------", "Jin multipliers");
        var multiplier = new AcceptableValueRange<int>(1, MaxMultiplier);
        Enabled = section.Bind("Enabled", true, "Multiply the Jin you earn by the multipliers below. Off: the game's amounts." +
                   " Note: the game keeps at most 99,999 Jin whenever you buy or sell, and the excess is lost, so spend it before going above that");
        MonsterDrops = section.Bind("MonsterDrops", 1,
            "Multiplies the Jin of every coin you pick up, dropped by enemies, chests and breakable objects (the game counts them all as enemy drops). Vanilla: 1." +
            " The death bag is never multiplied",
            multiplier);
        TransmuteUntoWealth = section.Bind("TransmuteUntoWealth", 1,
            "Multiplies the 10 Jin that the Transmute Unto Wealth skill gives for each enemy killed by a talisman explosion. Vanilla: 1",
            multiplier, false, "Transmute Unto Wealth");
        Selling = section.Bind("Selling", 1,
            "Multiplies the Jin you receive when you sell an item, such as the money bags at the Pavilion. The shop shows the multiplied amount." +
            " Prices you pay are unchanged. At 99,999 Jin a sale still takes the item but the Jin is lost, as in the game. Vanilla: 1",
            multiplier);
        DebugTools.AddDumpSection(Describe);
    }

    /// <summary>
    /// The Jin amount to add, for <see cref="PlayerGamePlayData.AddGold"/>.
    /// Sources other than coins and Transmute Unto Wealth keep the game's amount.
    /// </summary>
    public static int MultiplyEarning(PlayerGamePlayData data, int amount, GoldSourceTag source)
    {
        try
        {
            // Non-positive amounts pass through unchanged, so negative amounts are never scaled.
            if (!Enabled.Value || amount <= 0 || ApplicationCore.IsInBossMemoryMode) return amount;

            // Default and item tags both count as coin drops; every other tag gets 1, which the
            // next line passes through unchanged.
            int multiplier = source switch
            {
                GoldSourceTag.Default or GoldSourceTag.item => MonsterDrops.Value,
                GoldSourceTag.TransmuteUntoWealth => TransmuteUntoWealth.Value,
                _ => 1,
            };
            if (multiplier <= 1) return amount;

            // Never more than fits under MaxGold, and never less than the game would give.
            var result = Multiply(amount, multiplier, data.CurrentGold);
            // Transmute results are only logged; the coin sources update the counters shown in the
            // dump.
            if (source == GoldSourceTag.TransmuteUntoWealth)
                Log.Debug($"[jin] Transmute Unto Wealth: {amount} x {multiplier} = {result} Jin");
            else
            {
                coinsMultiplied++;
                extraJinFromCoins += result - amount;
            }
            return result;
        }
        catch (Exception e)
        {
            Log.Error($"JinMultipliers failed, adding the game's amount: {e}");
            return amount;
        }
    }

    public static void AfterTrade(MerchandiseData merchandise)
    {
        try
        {
            if (!Enabled.Value) return;
            var outcome = merchandise.OutcomeResult;
            // Only outcomes that add a positive amount to the player's own gold flag are
            // considered.
            if (outcome == null || outcome.ModifyAmount <= 0 || !IsGold(outcome.ModifyFlag)) return;

            // A gold payout that is not an ItemToSell row with an item is logged and left at the
            // game's amount.
            if (merchandise.merchandiseType != MerchandiseData.MerchandiseType.ItemToSell
                || merchandise.mainMaterial == null)
            {
                Log.Debug($"[jin] '{merchandise.name}' paid {outcome.ModifyAmount} Jin but is not a sale " +
                          $"({merchandise.merchandiseType}, item to sell {(merchandise.mainMaterial != null ? merchandise.mainMaterial.name : "none")}): not multiplied");
                return;
            }
            int multiplier = Selling.Value;
            if (multiplier <= 1) return;

            // Trade() already added the game's amount; add only the rest so the two of them make the
            // multiplied amount.
            int amount = SaleAmount(outcome.ModifyAmount);
            // Example: a sale paying 100 at multiplier 3 comes to 300; the game already added 100,
            // so 200 more goes onto the flag.
            outcome.ModifyFlag.CurrentValue += amount - outcome.ModifyAmount;
            Log.Debug($"[jin] sold '{merchandise.name}': {outcome.ModifyAmount} x {multiplier} = {amount} Jin, " +
                      $"gold now {outcome.ModifyFlag.CurrentValue}");
        }
        catch (Exception e)
        {
            Log.Error($"JinMultipliers (selling) failed, the game's amount was added: {e}");
        }
    }

    /// <summary>The price a shop row shows for a Jin sale, with the multiplier applied.</summary>
    public static void AfterShopRowUpdate(MerchandiseItemButton row)
    {
        try
        {
            if (!Enabled.Value || Selling.Value <= 1) return;
            var data = row.bindData;
            // Rows the player cannot sell right now keep the game's price text.
            if (data == null || row.priceText == null || data.mainMaterial == null
                || data.merchandiseType != MerchandiseData.MerchandiseType.ItemToSell || !row.HasEnoughMaterial)
            {
                return;
            }
            var outcome = data.OutcomeResult;
            if (outcome == null || outcome.ModifyAmount <= 0 || !IsGold(outcome.ModifyFlag)) return;
            // Uses the same SaleAmount as AfterTrade, so the row shows what the sale will add.
            row.priceText.text = SaleAmount(outcome.ModifyAmount).ToString();
        }
        catch (Exception e)
        {
            Log.Error($"JinMultipliers shop price failed: {e}");
        }
    }

    /// <summary>
    /// Multiplied as a long so that 1000 times a large amount cannot overflow, then clamped:
    /// 5,000,000 x 1000 = 5,000,000,000 becomes 2,000,000,000.
    /// </summary>
    private static int SaleAmount(int amount) => (int)Math.Min((long)amount * Selling.Value, MaxGold);

    private static long extraJinFromCoins;
    private static int coinsMultiplied;

    /// <summary>Upper bound for a multiplied amount, well inside the range of an int.</summary>
    private const long MaxGold = 2_000_000_000L;

    private static int Multiply(int amount, int multiplier, int gold)
    {
        long room = MaxGold - Math.Max(gold, 0);
        // Room is what is left below MaxGold given the current gold; the result is the smaller of
        // the product and that room, but never below the game's amount. Example: 50 x 10 with
        // 1,999,999,800 gold gives room 200, so 200 is added.
        return (int)Math.Max(amount, Math.Min((long)amount * multiplier, room));
    }

    // Whether the flag is the player's gold.
    private static bool IsGold(ScriptableDataFloat? flag)
    {
        // Compared by reference with the live game's gold field, so a null flag, or any flag while
        // no level is loaded, never counts.
        var core = flag != null ? GameAccess.CoreInLevel() : null;
        var data = core != null ? core.playerGameData : null;
        return data != null && ReferenceEquals(flag, data.goldField);
    }

    private static IEnumerable<string> Describe(GameCore core)
    {
        var data = core.playerGameData;
        var goldFlag = data.goldField;
        var external = goldFlag.ExternalRepository;
        var overflow = external != null
            ? $"'{external.name}' holding {external.CurrentValue}"
            : "none (the excess is lost)";
        return new[]
        {
            $"JinMultipliers: enabled={Enabled.Value} multipliers monster={MonsterDrops.Value} " +
            $"transmute={TransmuteUntoWealth.Value} sell={Selling.Value}",
            $"JinMultipliers: gold={data.CurrentGold} cap={goldFlag.MaxValue} overflowTo={overflow} " +
            $"coinsMultiplied={coinsMultiplied} extraJinFromCoins={extraJinFromCoins}",
        };
    }

    /// <summary>
    /// Bound in Init like the other entries, so every read of it needs Init to have run.
    /// </summary>
    public static ConfigEntry<int> Selling = null!;
}

/// <summary>
/// Harmony hooks for the multipliers.
/// </summary>
[HarmonyPatch]
internal static class JinMultipliersPatches
{
    /// <summary>
    /// The prefix replaces the amount by ref, so the game adds the multiplied value itself.
    /// </summary>
    [HarmonyPatch(typeof(PlayerGamePlayData), nameof(PlayerGamePlayData.AddGold))]
    [HarmonyPrefix]
    private static void BeforeAddGold(PlayerGamePlayData __instance, ref int amount, GoldSourceTag sourceTag)
        => amount = JinMultipliersFeature.MultiplyEarning(__instance, amount, sourceTag);

    /// <summary>
    /// A postfix, so it runs after Trade has applied the outcome; AfterTrade tops up on that basis.
    /// </summary>
    [HarmonyPatch(typeof(MerchandiseData), "Trade")]
    [HarmonyPostfix]
    private static void AfterTrade(MerchandiseData __instance) => JinMultipliersFeature.AfterTrade(__instance);

    /// <summary>
    /// A postfix on the row's redraw, so the game's price text is overwritten each time the row
    /// updates.
    /// </summary>
    [HarmonyPatch(typeof(MerchandiseItemButton), "UpdateView")]
    [HarmonyPostfix]
    private static void AfterShopRowUpdate(MerchandiseItemButton __instance) => JinMultipliersFeature.AfterShopRowUpdate(__instance);
}
