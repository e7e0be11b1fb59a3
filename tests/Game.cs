using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace repo_espeak;

/// <summary>
/// The host's part, once for all tests: the plugin loaded as the mod loader does, with the console
/// captured so that tests can read what the plugin logs.
/// </summary>
internal static class Game
{
    public static readonly string pluginDir = Path.GetDirectoryName(typeof(repo_espeak).Assembly.Location);
    public static readonly MethodBase[] patchedMethods = [
        AccessTools.Method(typeof(TTSVoice), nameof(TTSVoice.Start)),
        AccessTools.Method(typeof(TTSVoice), nameof(TTSVoice.StartSpeakingWithHighlight)),
        AccessTools.Method(typeof(PlayerAvatar), nameof(PlayerAvatar.Awake)),
        AccessTools.Method(typeof(PlayerAvatar), nameof(PlayerAvatar.ChatMessageSend))];
    private static readonly StringWriter console = new StringWriter();
    public static readonly string loadLog;

    static Game()
    {
        Console.SetOut(console);
        loadLog = Run(() => new GameObject().AddComponent<repo_espeak>());
    }

    /// <summary>
    /// Runs the action and returns what it wrote to the console.
    /// </summary>
    public static string Run(Action action)
    {
        console.GetStringBuilder().Clear();
        action();
        return console.ToString();
    }

    public static int PatchCount() => patchedMethods.Sum(m => Harmony.GetPatchInfo(m)?.Owners.Count ?? 0);
}
