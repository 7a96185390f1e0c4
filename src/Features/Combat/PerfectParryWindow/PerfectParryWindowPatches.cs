using HarmonyLib;

namespace NineSolsQoL.Features.Combat.PerfectParryWindow;

/// <summary>
/// PerfectParryWindowFeature's hook into the game: the perfect-parry window.
/// </summary>
[HarmonyPatch]
internal static class PerfectParryWindowPatches
{
    /// <summary>
    /// Lengthens the window; a longer window from the game is kept.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.PerfectParryWindow), MethodType.Getter)]
    [HarmonyPostfix]
    private static void AfterPerfectParryWindow(ref float __result) => __result = PerfectParryWindowFeature.Window(__result);
}
