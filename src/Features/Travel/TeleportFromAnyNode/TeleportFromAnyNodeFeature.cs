using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using NineSolsQoL.Core;

namespace NineSolsQoL.Features.Travel.TeleportFromAnyNode;

/// <summary>
/// Teleport from any node: at a Root Node other than the Pavilion's, the Teleport button and the
/// teleport's tab show where the Pavilion button is valid, and the node the player leaves becomes
/// the Last Node.
/// </summary>
internal static class TeleportFromAnyNodeFeature
{
    public static ConfigEntry<bool> Enabled;

    public static void Init(ConfigFile config)
    {
        var cfg = new ConfigSection(config, "TeleportFromAnyNode", "--------- Travel ---------", "Teleport from any node");
        // This feature defaults to on, unlike EarlyTeleport.
        Enabled = cfg.Bind("Enabled", true, "Teleport from every Root Node that shows the Pavilion button, not just from the Pavilion's: its Teleport button opens the list of Root Nodes. The node you leave becomes the Last Node, as when you go to the Pavilion. Needs the game's teleport, which the story unlocks later on (or Early teleport). Off: the game's rule, teleport only from the Pavilion's Root Node");
        // Describe adds this feature's line to the F9 dump.
        DebugTools.AddDumpSection(Describe);
    }

    /// <summary>
    /// TeleportPointMatchSavePanelCondition.isValid postfix: shows the Teleport at any Root Node
    /// where the Pavilion button is valid.
    /// </summary>
    public static bool ShowTeleport(TeleportPointMatchSavePanelCondition condition)
    {
        try
        {
            // Inverted conditions are left to the game; only plain ones are forced true.
            if (!Enabled.Value || condition.FinalResultInverted) return false;
            var core = GameAccess.CoreInLevel();
            if (core == null) return false;
            var teleports = core.allTeleportPoints;
            // Only the condition bound to the Pavilion's node (AGSavePoint) is affected;
            // conditions for other points keep the game's verdict.
            if (core.savePanelUiController == null || teleports == null
             || condition.bindedTeleportPointData != teleports.AGSavePoint) return false;

            // the player must sit at a Root Node other than the Pavilion's
            var node = TeleportMenus.SittingNode(core);
            // At the Pavilion's node the game's own check already applies, so nothing is forced
            // there.
            if (node == null || node == teleports.AGSavePoint) return false;

            // the panel's Teleport button needs the tab menu; any other condition must sit under the
            // teleport's tab
            var onTeleportButton = TeleportMenus.IsOnTeleportButton(condition, core);
            if (onTeleportButton ? !TeleportMenus.TabMenuAvailable() : !TeleportMenus.IsOnTeleportTab(condition)) return false;

            // The Teleport shows only where the Pavilion button is valid, so this feature adds no
            // destinations of its own.
            if (!TeleportMenus.PavilionButtonValid(core)) return false;

            Log.Debug($"[teleport] the {(onTeleportButton ? "Teleport button" : "Teleport tab")} may show at '{node.name}' (its Pavilion button is shown)");
            return true;
        }
        catch (Exception e) { Log.Error($"TeleportFromAnyNode failed, the Teleport stays as the game decides: {e}"); return false; }
    }

    /// <summary>
    /// TeleportPointButton.SubmitImplementation prefix: stores the Root Node being left as the Last
    /// Node.
    /// </summary>
    public static void RememberNodeLeft()
    {
        try
        {
            if (!Enabled.Value) return;
            var core = GameAccess.CoreInLevel();
            if (core == null) return;
            var teleports = core.allTeleportPoints;
            // SittingNode reads savePanelUiController without checking it, hence the null check
            // first.
            var node = core.savePanelUiController != null ? TeleportMenus.SittingNode(core) : null;
            if (node == null || teleports == null || node == teleports.AGSavePoint) return; // not sitting at another Root Node

            // only a node with a save id that the game's list holds is stored
            if (string.IsNullOrEmpty(node.FinalSaveID) || !teleports.gameFlagDataList.Contains(node))
            {
                Log.Warning($"TeleportFromAnyNode: '{node.name}' is not in the game's list of Root Nodes, so it does not become the Last Node");
                return;
            }
            // Reached only for a node with a save id that the game's list holds.
            teleports.SetLastSaveItem(node);
            Log.Debug($"[teleport] '{node.name}' is the Last Node now");
        }
        catch (Exception e) { Log.Error($"TeleportFromAnyNode could not store the Last Node: {e}"); }
    }

    /// <summary>
    /// Precondition: core.savePanelUiController is not null, because TeleportButton is read
    /// directly.
    /// </summary>
    private static IEnumerable<string> Describe(GameCore core)
    {
        var node = TeleportMenus.SittingNode(core);
        var button = core.savePanelUiController.TeleportButton;
        var lastNode = core.allTeleportPoints != null ? core.allTeleportPoints.LastSavedSavePoint : null;
        return new[]
        {
            $"TeleportFromAnyNode: enabled={Enabled.Value} sitting at {(node != null ? $"'{node.name}'" : "no Root Node")} "
            + $"pavilion button valid={(node != null ? TeleportMenus.PavilionButtonValid(core).ToString() : "-")} "
            + $"teleport button shown={button != null && button.gameObject.activeInHierarchy} "
            + $"last node={(lastNode != null ? $"'{lastNode.name}'" : "none")}",
        };
    }
}
