using BepInEx.Logging;
using NineSolsQoL.Core;

namespace NineSolsQoL;

/// <summary>
/// The single place that talks to the log: reuses the ManualLogSource handed to Awake().
/// Debug turns on with the DebugLogging config key.
/// </summary>
internal static class Log
{
    /// <summary>
    /// Null until Init runs; the ?. calls make any logging before that a no-op.
    /// </summary>
    private static ManualLogSource source;

    public static void Init(ManualLogSource logSource)
        => source = logSource;

    public static void Info(object data) => source?.LogInfo(data);
    public static void Warning(object data) => source?.LogWarning(data);
    public static void Error(object data) => source?.LogError(data);

    /// <summary>
    /// False while DebugLogging is unbound, which is the case before the Debug setup runs or after
    /// it failed.
    /// </summary>
    public static bool DebugEnabled => DebugTools.DebugLogging?.Value ?? false;

    public static void Debug(object data)
    {
        if (DebugEnabled) source?.LogInfo(data);
    }
}
