// Stand-in for the plug-in loader's logging: a named source printing tagged lines (small working replacement).
using System;

namespace BepInEx.Logging;

public enum LogLevel { Warning, Info }

/// <summary>Writes "[Level : Source] text" lines to stdout.</summary>
public class ManualLogSource
{
    public string SourceName { get; }

    public ManualLogSource(string sourceName) { SourceName = sourceName; }

    public void Log(LogLevel level, object data) => Console.WriteLine("[" + level + " : " + SourceName + "] " + data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogInfo(object data) => Log(LogLevel.Info, data);
}
