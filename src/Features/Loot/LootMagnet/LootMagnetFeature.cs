using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using NineSolsQoL.Core;
using NineSolsQoL.Features.Death.NoDeathPenalty;
using UnityEngine;

namespace NineSolsQoL.Features.Loot.LootMagnet;

/// <summary>
/// Loot magnet.
///
/// Starts a drop's flight to Yi as soon as the drop can fly, after the configured delay, instead of
/// waiting for Yi to touch it.
/// </summary>
internal static class LootMagnetFeature
{
    /// <summary>
    /// Counts started flights per drop effect type. It is read only by the debug dump.
    /// </summary>
    private static readonly Dictionary<Type, int> flights = new();
    private static int playerFrame = -1;
    /// <summary>
    /// Once set by the catch below, the magnet stays off for the rest of the session.
    /// </summary>
    private static bool failed;

    public static ConfigEntry<bool> Enabled = null!;
    public static ConfigEntry<float> Delay = null!;

    public static void Init(ConfigFile config)
    {
        var section = new ConfigSection(config, "LootMagnet", "--------- Loot and Jin ---------", "Loot magnet");
        Enabled = section.Bind("Enabled", true, "Jin, health, qi, ammo and arrows dropped anywhere in the room fly to Yi on their own." +
                   " The death bag and key items still have to be picked up by hand. Off: drops only come to Yi when Yi touches them");
        Delay = section.Bind("Delay", 0.5f, "Seconds after a drop appears before it flies to Yi, so you still see it pop out." +
                   " A drop that falls into a pit flies back too. 0: at once",
            new AcceptableValueRange<float>(0f, 3f));
        DebugTools.AddDumpSection(Describe);
    }

    /// <summary>
    /// Called before every DropItem Update.
    /// Returns false to skip the game's Update for this frame.
    /// </summary>
    public static bool BeforeUpdate(DropItem item)
    {
        // Returning true lets the game's own Update run unchanged.
        if (!Enabled.Value || failed) return true;
        try
        {
            switch (item.state)
            {
                case DropItem.States.Flying:
                    // While Yi is dead, keep the flying drop still and skip the game's update.
                    return !HoldWhileDead(item);

                case DropItem.States.AppearDelay:
                case DropItem.States.Neutral:
                    // Only touch-to-pick drops that need ground before flying are started here.
                    // Any other drop keeps the game's behaviour.
                    if (!item.IsTouchPlayerToPick || !item.IsNeedGroundToFlyToPlayer) return true;
                    StartFlight(item);
                    return true;

                default:
                    return true;
            }
        }
        catch (Exception e)
        {
            // One error turns the feature off so the same exception is not logged every frame for
            // every drop.
            failed = true;
            Log.Error($"LootMagnet is off until the game restarts, after an error with '{item.name}': {e}");
            return true;
        }
    }

    private static void StartFlight(DropItem item)
    {
        var game = GamePrivates.DropItems;
        if (game == null) return;
        if (!game.AfterLevelReset(item)) return;
        // A fly target that is already set means this drop's flight has started, so it is not
        // started twice.
        if (game.FlyTarget(item) != null) return;

        var effect = game.Effect(item);
        if (!IsLooseDrop(effect)) return;

        UpdatePlayer();
        var target = playerToFlyTo != null ? playerToFlyTo.CenterAnchor : null;
        if (target == null) return;

        // When the drop has its own ForceFlyToPlayerAfterTime, the counter is not advanced here.
        // With Delay 0.5 at 60 fps the flight starts after about 30 frames.
        if (item.ForceFlyToPlayerAfterTime <= 0f) game.FlyCounter(item) += Time.deltaTime;
        if (game.FlyCounter(item) < Delay.Value) return;

        game.TurnOffSolid(item);
        game.FlyTarget(item) = target;
        // The state is set after the target, so a drop never enters Flying without one.
        item.state = DropItem.States.Flying;
        Count(effect);
    }

    /// <summary>
    /// While Yi is dead, stops a flying drop and skips its update, so it is not picked up.
    /// Not done for Jin when the last death kept its Jin.
    /// </summary>
    private static bool HoldWhileDead(DropItem item)
    {
        UpdatePlayer();
        var game = GamePrivates.DropItems;
        // With no access to the drop's private fields, the game's Update runs.
        if (!playerDead || game == null) return false;
        // Jin drops keep flying when the last death kept its Jin.
        if (NoDeathPenaltyFeature.LastDeathKeepsJin && game.Effect(item) is DropMoney) return false;

        var body = game.Body(item);
        // Zeroed every frame because the drop's own Update is skipped while Yi is dead.
        if (body != null) body.velocity = Vector2.zero;
        return true;
    }

    /// <summary>
    /// Drop effects of any other type are never pulled.
    /// </summary>
    private static bool IsLooseDrop(IDropping effect) => effect is AbstractDropping or DropArrow;

    private static void UpdatePlayer()
    {
        // The player is looked up once per frame and shared by every drop updated in that frame.
        if (playerFrame == Time.frameCount) return;
        playerFrame = Time.frameCount;

        var core = GameAccess.CoreInLevel();
        playerDead = core != null && core.player.CurrentStateType == PlayerStateType.Dead;
        // Null while Yi is dead or the game is not in Gameplay, so no flight starts then.
        playerToFlyTo = core != null && core.currentCoreState == GameCore.GameCoreState.Gameplay && !playerDead
            ? core.player
            : null;
    }

    private static Player? playerToFlyTo;
    private static bool playerDead;

    private static void Count(IDropping effect)
    {
        flights.TryGetValue(effect.GetType(), out var count);
        flights[effect.GetType()] = count + 1;
    }

    private static IEnumerable<string> Describe(GameCore core)
    {
        var shown = flights.Count > 0 ? string.Join(", ", flights.Select(f => $"{f.Key.Name} {f.Value}")) : "none";
        yield return $"LootMagnet: enabled={Enabled.Value} delay={Delay.Value}s failed={failed} flights: {shown}";
        if (GamePrivates.DropItems == null) yield return "LootMagnet: DropItem's private fields are missing";
    }
}

/// <summary>
/// Harmony hook for the loot magnet.
/// </summary>
[HarmonyLib.HarmonyPatch]
internal static class LootMagnetPatches
{
    /// <summary>
    /// A Harmony prefix that returns false skips the original Update.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(DropItem), "Update")]
    [HarmonyLib.HarmonyPrefix]
    private static bool BeforeDropUpdate(DropItem __instance) => LootMagnetFeature.BeforeUpdate(__instance);
}
