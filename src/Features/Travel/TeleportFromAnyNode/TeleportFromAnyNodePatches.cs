using HarmonyLib;

namespace NineSolsQoL.Features.Travel.TeleportFromAnyNode;

/// <summary>
/// TeleportFromAnyNodeFeature's hooks into the game: the condition behind the Teleport button's
/// visibility, and the moment the player leaves the node the teleport is made from.
/// </summary>
[HarmonyPatch]
internal static class TeleportFromAnyNodePatches
{
    /// <summary>
    /// Postfix: a false verdict may turn true at another Root Node.
    /// </summary>
    [HarmonyPatch(typeof(TeleportPointMatchSavePanelCondition), "isValid", MethodType.Getter)]
    [HarmonyPostfix]
    private static void AfterPavilionCheck(TeleportPointMatchSavePanelCondition __instance, ref bool __result)
    {
        // ShowTeleport runs only when the game said false. A true verdict is never turned false,
        // and an error inside ShowTeleport leaves the result false.
        if (!__result && TeleportFromAnyNodeFeature.ShowTeleport(__instance)) __result = true;
    }

    /// <summary>
    /// Prefix on the list's teleport button: the node being left becomes the Last Node.
    /// </summary>
    [HarmonyPatch(typeof(TeleportPointButton), "SubmitImplementation")]
    [HarmonyPrefix]
    private static void BeforeTeleport()
        => TeleportFromAnyNodeFeature.RememberNodeLeft();
}
