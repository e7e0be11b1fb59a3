// Stand-in for BepInEx's log source: each call writes one console line with its level and source.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    public string SourceName { get; }

    public ManualLogSource(string sourceName)
    {
        SourceName = sourceName;
    }

    public void LogInfo(object data) => Log("Info", data);

    public void LogError(object data) => Log("Error", data);

    public void LogDebug(object data) => Log("Debug", data);

    private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
}
