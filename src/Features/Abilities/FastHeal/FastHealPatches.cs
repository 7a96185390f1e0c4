using HarmonyLib;

namespace NineSolsQoL.Features.Abilities.FastHeal;

/// <summary>
/// FastHealFeature's hook into the game: the time a heal takes.
/// </summary>
[HarmonyPatch]
internal static class FastHealPatches
{
    /// <summary>
    /// Shortens the heal's duration; what the heal restores is untouched.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.HealDuration), MethodType.Getter)]
    [HarmonyPostfix]
    private static void AfterHealDuration(ref float __result) => __result = FastHealFeature.Duration(__result);
}
