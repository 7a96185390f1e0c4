using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using HarmonyLib;
using NineSolsQoL.Core;

namespace NineSolsQoL.Features.Death.NoDeathPenalty {
    internal static class NoDeathPenaltyFeature {
        public static ConfigEntry<bool> Enabled = null!;

        /// <summary>Whether the transpiler found both assignments and patched them.</summary>
        public static bool Patched;
        /// <summary>Whether the current death kept Jin and experience.</summary>
        private static bool keepAtPenalty;
        /// <summary>
        /// True from AfterBagStored until the next death resets it; the penalty replacements read
        /// it.
        /// </summary>
        public static bool LastDeathKeepsJin => keepAtPenalty;

        public static void Init(ConfigFile config) {
            var section = new ConfigSection(config, "NoDeathPenalty", "--------- Death ---------", "No death penalty");
            Enabled = section.Bind("Enabled", true,
                "Keep your Jin and experience when you die. The death bag still appears as usual " +
                "(or is carried by the enemy that killed you), but empty: you can still pick it up, " +
                "for the skills that react to that. Off: the game's penalty, where the Jin and experience " +
                "you carry go into the death bag, and dying again before you pick it up loses them");
            DebugTools.AddDumpSection(Describe);
        }

        /// <summary>CanStoreDeadRecord: is there a new dead record to store, as opposed to keeping the old one.</summary>
        public static bool WillStoreBag(PlayerDeadRecord record) {
            try {
                // On a read failure this returns false, so the bag is then left as stored while
                // the carried amounts are still kept.
                return record.CanStoreDeadRecord.IsValid;
            } catch (System.Exception ex) {
                Log.Error($"NoDeathPenalty could not read CanStoreDeadRecord: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Runs after the game stored the death bag. When the feature is on, a newly stored
        /// bag is emptied, and the later death penalty keeps what the player carries.
        /// </summary>
        public static void AfterBagStored(PlayerDeadRecord record, bool bagStored) {
            // Reset first, so a disabled feature, a failed patch or an exception leaves the game's
            // normal zeroing in place.
            keepAtPenalty = false;
            try {
                if (!Enabled.Value || !Patched) {
                    Log.Debug($"[death] the game's penalty applies (NoDeathPenalty enabled={Enabled.Value} " +
                        $"patched={Patched})");
                    return;
                }
                keepAtPenalty = true;
                // Only a bag stored by this death is emptied. An older bag that was kept is not
                // touched.
                if (bagStored) {
                    record.ContainMoney.CurrentValue = 0;
                    record.ContainEXP.CurrentValue = 0;
                }
                Log.Debug("[death] Jin and experience will be kept: " +
                    (bagStored ? "the death bag is empty" : "the game stored no new death bag"));
            } catch (System.Exception ex) {
                Log.Error($"NoDeathPenalty failed at death: {ex}");
            }
        }

        /// <summary>Replacement for the Jin zeroing in the death penalty.</summary>
        public static void SetGoldAtPenalty(PlayerGamePlayData data, int value) {
            // When keeping, the assignment is dropped entirely and the gold stays at its current
            // value.
            if (!keepAtPenalty) data.CurrentGold = value;
        }

        /// <summary>Replacement for the experience zeroing in the death penalty.</summary>
        public static void SetExpAtPenalty(PlayerGamePlayData data, int value) {
            if (!keepAtPenalty) {
                data.CurrentExp = value;
                return;
            }
            // Logged only here, so each penalty produces a single log line.
            Log.Debug($"[death] the death penalty kept {data.CurrentGold} Jin and {data.CurrentExp} experience");
        }

        /// <summary>What is known about the last death, for the debug dump.</summary>
        private static IEnumerable<string> Describe(GameCore core) {
            yield return $"NoDeathPenalty: enabled={Enabled.Value} patched={Patched} lastDeathKeeps={keepAtPenalty} " +
                $"penaltyPending={core.player.IsNeedDeathPenalty} exp={core.playerGameData.CurrentExp} " +
                $"bagExp={core.deadRecord.ContainEXP.CurrentValue}";
        }
    }

    /// <summary>
    /// After a death the game moves the player's Jin and experience into the death bag
    /// (StorePlayerDataBeforeDead), and PlayerDeathPenalty sets the carried ones to 0.
    ///
    /// The bag store is patched here; the zeroings by a transpiler, because they sit in a
    /// compiler-generated async method where a regular patch cannot reach.
    /// </summary>
    [HarmonyPatch]
    internal static class NoDeathPenaltyPatches {

        /// <summary>Remembers whether a new death bag will be stored, before the game resets that flag.</summary>
        [HarmonyPatch(typeof(PlayerDeadRecord), nameof(PlayerDeadRecord.StorePlayerDataBeforeDead))]
        [HarmonyPrefix]
        private static void BeforeStoreBag(PlayerDeadRecord __instance, out bool __state) {
            // Harmony passes __state from this prefix to the postfix of the same call.
            __state = NoDeathPenaltyFeature.WillStoreBag(__instance);
        }

        [HarmonyPatch(typeof(PlayerDeadRecord), nameof(PlayerDeadRecord.StorePlayerDataBeforeDead))]
        [HarmonyPostfix]
        private static void AfterStoreBag(PlayerDeadRecord __instance, bool __state) {
            NoDeathPenaltyFeature.AfterBagStored(__instance, __state);
        }
    }

    /// <summary>Replaces Jin and experience being set to 0 by the death penalty, while keeping it.</summary>
    [HarmonyPatch]
    internal static class NoDeathPenaltyTranspiler {
        /// <summary>
        /// The async method PlayerDeathPenalty is compiled into; found by reading the
        /// compiler attribute instead of hard-coding the generated class name.
        /// </summary>
        [HarmonyTargetMethod]
        private static MethodBase PenaltyBody() {
            // The AsyncStateMachineAttribute names the generated type; its MoveNext holds the body
            // of PlayerDeathPenalty.
            return AccessTools.Method(typeof(PlayerGamePlayData), nameof(PlayerGamePlayData.PlayerDeathPenalty))
                ?.GetCustomAttribute<AsyncStateMachineAttribute>()?.StateMachineType is { } state
                    ? AccessTools.Method(state, nameof(IAsyncStateMachine.MoveNext))
                    : null;
        }

        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> KeepJinAndExperience(IEnumerable<CodeInstruction> instructions) {
            // Stays false unless both replacements below succeed, so AfterBagStored then falls
            // back to the game's penalty.
            NoDeathPenaltyFeature.Patched = false;

            var code = instructions.ToList();
            var setGold = AccessTools.PropertySetter(typeof(PlayerGamePlayData), nameof(PlayerGamePlayData.CurrentGold));
            var setExp = AccessTools.PropertySetter(typeof(PlayerGamePlayData), nameof(PlayerGamePlayData.CurrentExp));
            var keepGold = AccessTools.Method(typeof(NoDeathPenaltyFeature), nameof(NoDeathPenaltyFeature.SetGoldAtPenalty));
            var keepExp = AccessTools.Method(typeof(NoDeathPenaltyFeature), nameof(NoDeathPenaltyFeature.SetExpAtPenalty));
            // If any member is missing, the body is returned unchanged.
            if (!Transpile.Has("NoDeathPenalty is off", "PlayerGamePlayData.CurrentGold or CurrentExp",
                    setGold, setExp, keepGold, keepExp)) return code;

            var goldAt = Transpile.FindOne(code,
                (list, i) => i > 0 && list[i - 1].LoadsConstant(0) && list[i].Calls(setGold),
                "NoDeathPenalty is off", "zeroings of Jin", "PlayerDeathPenalty");
            var expAt = Transpile.FindOne(code,
                (list, i) => i > 0 && list[i - 1].LoadsConstant(0) && list[i].Calls(setExp),
                "NoDeathPenalty is off", "zeroings of experience", "PlayerDeathPenalty");
            if (goldAt < 0 || expAt < 0) return code; // logged already

            // The instance and the 0 are already on the stack as the setter's arguments, so the
            // static replacement with (data, value) takes them unchanged.
            Transpile.CallInstead(code[goldAt], keepGold);
            Transpile.CallInstead(code[expAt], keepExp);
            NoDeathPenaltyFeature.Patched = true;
            return code;
        }
    }
}
