using HarmonyLib;

namespace NineSolsQoL.Features.Abilities.EarlyAirDash;

/// <summary>
/// EarlyAirDashFeature's hook into the game: the check behind the air dash.
/// </summary>
[HarmonyPatch]
internal static class EarlyAirDashPatches
{
    /// <summary>
    /// Only turns false into true; a true verdict from the game is never changed.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.AirDashUnlocked), MethodType.Getter)]
    [HarmonyPostfix]
    private static void AfterAirDashCheck(ref bool __result)
    {
        if (!__result && EarlyAirDashFeature.Unlock()) __result = true;
    }
}
