using UnityEngine;

namespace NineSolsQoL.Core;

/// <summary>
/// Text forms of Unity objects and values for the log and the dump.
/// </summary>
internal static class Extensions
{
    /// <summary>The names from the root down, e.g. "Level/FightEntrance".</summary>
    public static string HierarchyPath(this Transform transform)
        => transform.parent == null ? transform.name : $"{transform.parent.HierarchyPath()}/{transform.name}";

    public static string Describe(this Bounds bounds) => $"from {bounds.min} to {bounds.max}";
}
