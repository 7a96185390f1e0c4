using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using NineSolsQoL.Core;

namespace NineSolsQoL.Features.Travel.EarlyTeleport;

/// <summary>
/// Early teleport: the teleport's tab and the save panel's Teleport button show before the story
/// gives the teleport ability, while the player sits at a Root Node. Nothing is written to the save;
/// once the game grants the teleport, its own rules apply.
/// </summary>
internal static class EarlyTeleportFeature
{
    public static ConfigEntry<bool> Enabled;

    public static void Init(ConfigFile config)
    {
        var cfg = new ConfigSection(config, "EarlyTeleport", "--------- Travel ---------", "Early teleport");
        // Defaults to off. The ability is never marked acquired; only the visibility checks are
        // changed.
        Enabled = cfg.Bind("Enabled", false, "Use the game's teleport before the story unlocks it: the Teleport button shows at the Pavilion's Root Node, and with Teleport from any node at every Root Node that shows the Pavilion button. You can only go to Root Nodes you have activated. Nothing is unlocked in your save, and once the game gives you the teleport its own rules apply. Off: the game's rule, no teleport until the story unlocks it");
        DebugTools.AddDumpSection(Describe);
    }

    /// <summary>
    /// AbilityActivatedCondition.isValid postfix: shows the teleport's tab while the player sits and
    /// the teleport ability isn't acquired yet.
    /// </summary>
    public static bool UnlockTab(AbilityActivatedCondition condition)
    {
        try
        {
            // Inverted conditions keep the game's verdict, as in TeleportFromAnyNode.
            if (!Enabled.Value || condition.FinalResultInverted) return false;

            var ability = condition.ability.AbilityData;
            // Once IsAcquired is true the game's own verdict stands. Conditions outside the
            // teleport's tab, or while not sitting, are untouched.
            if (ability == null || ability.IsAcquired || !TeleportMenus.PlayerIsSitting()
             || !TeleportMenus.IsOnTeleportTab(condition)) return false;

            Log.Debug($"[early teleport] the Teleport tab may show: '{ability.name}' is not acquired yet");
            return true;
        }
        catch (Exception e) { Log.Error($"EarlyTeleport failed, the Teleport tab stays as the game decides: {e}"); return false; }
    }

    /// <summary>
    /// GameFlagPropertyCondition.isValid postfix: shows the save panel's Teleport button while the tab
    /// menu is available, when its flag is the teleport ability that isn't acquired yet.
    /// </summary>
    public static bool UnlockButton(RCGMaker.Core.GameFlagPropertyCondition condition)
    {
        try
        {
            if (!Enabled.Value || condition.FinalResultInverted) return false;

            var core = GameAccess.CoreInLevel();
            // Only the condition on the Teleport button is affected, and only while the tab menu
            // can open.
            if (core == null || core.savePanelUiController == null || !TeleportMenus.IsOnTeleportButton(condition, core)
             || !TeleportMenus.TabMenuAvailable()) return false;

            var ability = TeleportMenus.TeleportAbility();
            // The flag entry must be present, not inverted, and point at the teleport ability.
            // Other flags on the button keep the game's verdict.
            if (ability == null || ability.IsAcquired || condition.FieldBool is not { IsResultInverted: false } entry
             || entry.flagBase != ability) return false;

            Log.Debug($"[early teleport] the Teleport button may show: '{ability.name}' is not acquired yet");
            return true;
        }
        catch (Exception e) { Log.Error($"EarlyTeleport failed, the Teleport button stays as the game decides: {e}"); return false; }
    }

    /// <summary>
    /// Precondition: core.savePanelUiController is not null, because TeleportButton is read
    /// directly.
    /// </summary>
    private static IEnumerable<string> Describe(GameCore core)
    {
        var ability = TeleportMenus.TeleportAbility();
        var abilityText = ability != null ? $"'{ability.name}' acquired={ability.IsAcquired}" : "not found";
        var button = core.savePanelUiController.TeleportButton;
        var buttonText = button != null
            ? string.Join(", ", button.GetComponentsInChildren<RCGMaker.Core.GameFlagPropertyCondition>(true)
                .Where(c => !c.FinalResultInverted && TeleportMenus.IsOnTeleportButton(c, core))
                .Select(c => $"'{c.name}' {DescribeFlag(c.FieldBool, ability)}"))
            : "no button";
        return new[] { $"EarlyTeleport: enabled={Enabled.Value} ability {abilityText} unlock flag {buttonText}" };
    }

    private static string DescribeFlag(FlagFieldBoolEntry entry, PlayerAbilityData ability)
    {
        if (entry == null) return "none";
        // Typed as UnityEngine.Object so that != null uses Unity's check, which treats destroyed
        // objects as null.
        UnityEngine.Object field = entry.flagBase;
        return $"{(field != null ? $"'{field.name}'" : "none")}.{entry.fieldName}={entry.Value} "
             + $"inverted={entry.IsResultInverted} isTheAbility={field != null && field == ability}";
    }
}
