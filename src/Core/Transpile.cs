using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace NineSolsQoL.Core;

/// <summary>
/// Helpers for transpilers. Each one logs why it gives up, so a game update that moves the code shows in
/// the log instead of failing silently.
/// </summary>
internal static class Transpile
{
    /// <summary>False, and logged, when a member the transpiler needs is missing.</summary>
    public static bool Has(string feature, string what, params MethodInfo?[] members)
    {
        if (members.All(m => m != null)) return true;
        Log.Error($"{feature}: {what} not found");
        return false;
    }

    /// <summary>The index of the one instruction that matches; -1, logged, for none or several.</summary>
    public static int FindOne(List<CodeInstruction> code, Func<List<CodeInstruction>, int, bool> match,
        string feature, string what, string where)
    {
        var found = Enumerable.Range(0, code.Count).Where(i => match(code, i)).ToList();
        if (found.Count == 1) return found[0];
        Log.Error($"{feature}: expected one of the {what} in {where}, found {found.Count}");
        return -1;
    }

    /// <summary>
    /// The instruction calls the static method instead. It stays the same object, so its labels and
    /// exception blocks stay with it.
    /// </summary>
    public static void CallInstead(CodeInstruction instruction, MethodInfo method)
    {
        instruction.opcode = OpCodes.Call;
        instruction.operand = method;
    }
}
