// Stand-in for BepInEx's logging: a ManualLogSource writes BepInEx's console lines to standard output.
using System;

namespace BepInEx.Logging;

[Flags]
public enum LogLevel { Error = 2, Warning = 4, Info = 16 }

public class ManualLogSource(string sourceName)
{
    public string SourceName { get; } = sourceName;

    // Console.Out is read at each call because tests redirect the console.
    public void Log(LogLevel level, object data) => Console.Out.WriteLine($"[{level,-7}:{SourceName,10}] {data}");

    public void LogError(object data) => Log(LogLevel.Error, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogInfo(object data) => Log(LogLevel.Info, data);
}
