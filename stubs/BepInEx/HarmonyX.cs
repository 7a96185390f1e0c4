// Stand-in for the two HarmonyX calls that Lib.Harmony 2.4.3 lacks: UnpatchSelf and CreateClassProcessor(Type, bool).
using System;

namespace HarmonyLib;

public static class HarmonyX
{
    // Only this instance's patches: UnpatchAll() with no id would undo every mod's patches.
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);

    // Every patch class here carries a class-level [HarmonyPatch], so allowUnannotatedType changes nothing.
    public static PatchClassProcessor CreateClassProcessor(this Harmony harmony, Type type, bool allowUnannotatedType)
        => harmony.CreateClassProcessor(type);
}
