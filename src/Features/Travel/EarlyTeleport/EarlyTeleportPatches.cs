using HarmonyLib;

namespace NineSolsQoL.Features.Travel.EarlyTeleport;

/// <summary>
/// EarlyTeleportFeature's hooks into the game: the two conditions behind the teleport's tab and the
/// save panel's Teleport button.
/// </summary>
[HarmonyPatch]
internal static class EarlyTeleportPatches
{
    /// <summary>
    /// Both postfixes only turn false into true; a true verdict from the game is never changed.
    /// </summary>
    [HarmonyPatch(typeof(AbilityActivatedCondition), "isValid", MethodType.Getter)]
    [HarmonyPostfix]
    private static void AfterAbilityCheck(AbilityActivatedCondition __instance, ref bool __result)
    {
        if (!__result && EarlyTeleportFeature.UnlockTab(__instance)) __result = true;
    }

    /// <summary>
    /// This runs for every GameFlagPropertyCondition in the game; UnlockButton narrows it to the
    /// Teleport button.
    /// </summary>
    [HarmonyPatch(typeof(RCGMaker.Core.GameFlagPropertyCondition), "isValid", MethodType.Getter)]
    [HarmonyPostfix]
    private static void AfterFlagCheck(RCGMaker.Core.GameFlagPropertyCondition __instance, ref bool __result)
    {
        if (!__result && EarlyTeleportFeature.UnlockButton(__instance)) __result = true;
    }
}
