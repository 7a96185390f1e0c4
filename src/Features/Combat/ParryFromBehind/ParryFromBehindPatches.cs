using HarmonyLib;

namespace NineSolsQoL.Features.Combat.ParryFromBehind;

/// <summary>
/// ParryFromBehindFeature's hook into the game: the check of the side an attack comes from.
/// </summary>
[HarmonyPatch]
internal static class ParryFromBehindPatches
{
    /// <summary>
    /// CanParryFrom is private, so it is named by string. Only turns false into true.
    /// </summary>
    [HarmonyPatch(typeof(Player), "CanParryFrom")]
    [HarmonyPostfix]
    private static void AfterCanParryFrom(ref bool __result)
    {
        if (!__result && ParryFromBehindFeature.Allow()) __result = true;
    }
}
