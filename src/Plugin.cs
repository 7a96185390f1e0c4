using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using NineSolsQoL.Core;
using NineSolsQoL.Features.Abilities.EarlyAirDash;
using NineSolsQoL.Features.Abilities.FastHeal;
using NineSolsQoL.Features.Combat.ParryFromBehind;
using NineSolsQoL.Features.Combat.PerfectParryWindow;
using NineSolsQoL.Features.Combat.DashInvulnerability;
using NineSolsQoL.Features.Death.NoDeathPenalty;
using NineSolsQoL.Features.Death.RespawnNearDeath;
using NineSolsQoL.Features.Hud.BossHPNumbers;
using NineSolsQoL.Features.Loot.LootMagnet;
using NineSolsQoL.Features.Loot.JinMultipliers;
using NineSolsQoL.Features.Travel.EarlyTeleport;
using NineSolsQoL.Features.Travel.TeleportFromAnyNode;
using UnityEngine;

namespace NineSolsQoL;

/// <summary>
/// The entry point: one Harmony instance per feature, each feature in its own folder under Features.
/// The debug tools (F9 dump) tick from Update.
/// </summary>
[BepInPlugin("zenrator.NineSolsQoL", "Nine Sols QoL", "1.1.2")]
public class Plugin : BaseUnityPlugin
{
    private readonly List<Harmony> harmonies = new();
    private readonly HashSet<string> failed = new(); // features turned off by an exception in their setup
    private bool debugToolsFailed;

    private void Awake()
    {
        // This runs first so that failures in RegisterLifeCycle and in every feature's setup reach
        // the log.
        Log.Init(Logger);
        RegisterLifeCycle();

        // Every feature binds its keys below; the config file is written once at the end, not per key.
        Config.SaveOnConfigSet = false;

        // A feature whose setup throws is off for the session (see Init).
        Init("Debug", NineSolsQoL.Core.DebugTools.Init);
        // Debug goes first because Log.Debug reads its DebugLogging key, and debug lines stay off
        // until that key is bound.
        Init("EarlyAirDash", EarlyAirDashFeature.Init);
        Init("FastHeal", FastHealFeature.Init);
        Init("PerfectParryWindow", PerfectParryWindowFeature.Init);
        Init("ParryFromBehind", ParryFromBehindFeature.Init);
        Init("DashInvulnerability", DashInvulnerabilityFeature.Init);
        Init("RespawnNearDeath", RespawnNearDeathFeature.Init);
        Init("NoDeathPenalty", NoDeathPenaltyFeature.Init);
        Init("BossHPNumbers", BossHPNumbersFeature.Init);
        Init("LootMagnet", LootMagnetFeature.Init);
        Init("JinMultipliers", JinMultipliersFeature.Init);
        Init("TeleportFromAnyNode", TeleportFromAnyNodeFeature.Init);
        Init("EarlyTeleport", EarlyTeleportFeature.Init);

        // One write for all keys. If it fails, the error is logged and the settings apply even so.
        Config.SaveOnConfigSet = true;
        try { Config.Save(); }
        catch (Exception e)
        {
            Log.Warning($"Could not save {Config.ConfigFilePath}, the settings still apply: {e.Message}");
        }

        Log.Info($"{this.Info.Metadata.Name} {this.Info.Metadata.Version} loaded on '{gameObject.name}'");
    }

    // A feature whose setup throws is off for the session and says that: one bad key can't stop the
    // ones after it.
    private void Init(string feature, Action<ConfigFile> init)
    {
        // Any exception, such as one from a Bind, stops only this feature. The name is then
        // recorded so that Start skips its patches.
        try { init(Config); }
        catch (Exception e)
        {
            failed.Add(feature);
            Log.Error($"{feature} is off because its setup failed: {e}");
        }
    }

    private void Start()
    {
        // Feature names here must match the ones passed to Init, because failed is looked up by
        // that string.
        Patch("EarlyAirDash", typeof(EarlyAirDashPatches));
        Patch("FastHeal", typeof(FastHealPatches));

        // A feature that does the same as a loaded mod stays off, so it doesn't act twice.
        Patch("PerfectParryWindow", typeof(PerfectParryWindowPatches), "examplemodder.PerfectParry", "samplemodder.PerfectParry");
        Patch("ParryFromBehind", typeof(ParryFromBehindPatches), "examplemodder.AnyDirectionParry");
        Patch("DashInvulnerability", typeof(DashInvulnerabilityPatches));
        Patch("RespawnNearDeath", typeof(RespawnNearDeathPatches));

        // Both classes are patched together or not at all.
        Patch("NoDeathPenalty", new[] { typeof(NoDeathPenaltyPatches), typeof(NoDeathPenaltyTranspiler) },
            "samplemodder.NoDeathPenalty");

        Patch("LootMagnet", typeof(LootMagnetPatches), "samplemodder.FarawayPickup");

        Patch("JinMultipliers", typeof(JinMultipliersPatches), "JinMultiplier");

        Patch("TeleportFromAnyNode", typeof(TeleportFromAnyNodePatches), "samplemodder.TeleportFromAnyNode", "TeleportFromAnywhere");
        Patch("EarlyTeleport", typeof(EarlyTeleportPatches));

        // BossHPNumbers has no Harmony patches here: it is only switched on or off.
        BossHPNumbersFeature.Active = !failed.Contains("BossHPNumbers")
            && !IsReplaced("BossHPNumbers", "HPNumbers");
    }

    private void Update()
    {
        // The debug tools stay out if their setup failed or they threw once.
        if (debugToolsFailed || failed.Contains("Debug")) return;
        // The first exception sets debugToolsFailed, so an Update that keeps throwing is logged
        // once rather than every frame.
        try { NineSolsQoL.Core.DebugTools.Update(); }
        catch (Exception e)
        {
            debugToolsFailed = true;
            Log.Error($"The debug tools (F9 dump, [hitch] lines) are off until the game restarts, after an error: {e}");
        }
    }

    /// <summary>
    /// This is called every frame even when BossHPNumbers is off or its setup failed.
    /// </summary>
    private void LateUpdate() => BossHPNumbersFeature.LateUpdate();

    private void OnDestroy()
    {
        BossHPNumbersFeature.Destroy();
        foreach (var harmony in harmonies)
            Unpatch(harmony);
        Log.Info($"{this.Info.Metadata.Name} unloaded");
    }

    /// <summary>
    /// Reverts the patches of one feature; a failure here can't stop the rest of OnDestroy.
    /// </summary>
    private static void Unpatch(Harmony harmony)
    {
        try { harmony.UnpatchSelf(); }
        catch (Exception e) { Log.Error($"Undoing the patches of {harmony.Id} failed: {e}"); }
    }

    /// <summary>
    /// True (and logged) when one of the mods a built-in feature duplicates is loaded, so the feature
    /// stays off instead of acting twice.
    /// </summary>
    private static bool IsReplaced(string feature, params string[] replacedMods)
    {
        // Plugins are looked up by GUID, and the first loaded one is reported. With no
        // replacedMods the result is false.
        var replaced = replacedMods.FirstOrDefault(Chainloader.PluginInfos.ContainsKey);
        if (replaced is null) return false;
        Log.Warning($"{feature} is off because {replaced} is loaded and does the same");
        return true;
    }

    private void Patch(string feature, Type patches, params string[] replacedMods)
        => Patch(feature, new[] { patches }, replacedMods);

    private void Patch(string feature, Type[] patches, params string[] replacedMods)
    {
        // A skipped feature never gets a Harmony instance, so OnDestroy has nothing to undo for
        // it.
        if (failed.Contains(feature) || IsReplaced(feature, replacedMods)) return;

        // There is one ID per feature, for example "zenrator.NineSolsQoL.FastHeal", so UnpatchSelf
        // reverts only that feature's patches.
        var harmony = new Harmony($"{Info.Metadata.GUID}.{feature}");
        // The instance is added before patching, so it is in the list whether or not patching
        // succeeds.
        harmonies.Add(harmony);
        try
        {
            // Each class is processed on its own.
            foreach (var type in patches)
            {
                // A class that patched nothing is an error, the same silent failure as a renamed method.
                var processed = harmony.CreateClassProcessor(type, true).Patch();
                if (processed is null || processed.Count == 0)
                    throw new InvalidOperationException($"{type.Name} patched nothing: no [HarmonyPatch] method declared in it");
            }
        }
        catch (Exception e)
        {
            Log.Error($"{feature} is off because patching the game failed: {e}");
            Unpatch(harmony); // a feature with several classes must not keep the half set that did apply
            return;
        }

        // The interpolated string is built before Log.Debug checks the setting, so
        // GetPatchedMethods is counted even with debug off.
        Log.Debug($"{feature}: {harmony.GetPatchedMethods().Count()} game method(s) patched");
    }

    /// <summary>
    /// Registers this plugin's object and the loader's object with the game's RCGLifeCycle, so they
    /// are not destroyed with the scenes.
    /// </summary>
    private void RegisterLifeCycle()
    {
        // Registration failures are caught inside Keep, so Awake goes on to the feature setup.
        Keep(gameObject);

        var manager = Chainloader.ManagerObject;
        // The loader's object may be this same object; skipping that case avoids registering it
        // twice.
        if (manager != null && manager != gameObject)
            Keep(manager);
    }

    private static void Keep(GameObject target)
    {
        try
        {
            // HideAndDontSave keeps Unity from saving the object with a scene and from unloading
            // it as unused.
            target.hideFlags = HideFlags.DontSave | HideFlags.NotEditable | HideFlags.HideAndDontSave;
            RCGLifeCycle.DontDestroyForever(target);
            Log.Info($"Registered '{target.name}' in RCGLifeCycle");
        }
        // failing the registration shouldn't stop the patches from applying
        catch (Exception e) { Log.Error($"Could not keep '{target.name}' alive: {e}"); }
    }
}
