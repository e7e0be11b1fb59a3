using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace repo_espeak;

/// <summary>
/// The host's part, once for all tests, as the example does it: the plugin loaded as the mod loader
/// does and two players joined, with the console captured so that tests can read what is logged.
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
    public static readonly PlayerAvatar local;
    public static readonly PlayerAvatar other;

    static Game()
    {
        Console.SetOut(console);
        Program.LayOutLevel();
        loadLog = Run(() => new GameObject().AddComponent<repo_espeak>());
        local = Program.Join(true);
        other = Program.Join(false);
        MonoBehaviour.RunFrame();
    }

    /// <summary>
    /// A multiplayer level in state Main, every voice chat recording, the local player not disabled
    /// and nothing queued; the players' own voice and the voice for players without the plugin set
    /// apart, with full sentences off.
    /// </summary>
    public static void Reset()
    {
        SemiFunc.multiplayer = true;
        GameDirector.instance.currentState = GameDirector.gameState.Main;
        foreach (PlayerVoiceChat voiceChat in RunManager.instance.voiceChats)
        {
            voiceChat.recordingEnabled = true;
            voiceChat.ttsVoice.GetComponent<playerEspeak>()?.stopSentence();
        }
        local.isDisabled = false;
        repo_espeak.variant.Value = "f2";
        repo_espeak.pitch.Value = 60;
        repo_espeak.speed.Value = 200;
        repo_espeak.default_language.Value = "fr";
        repo_espeak.default_variant.Value = "m3";
        repo_espeak.default_pitch.Value = 30;
        repo_espeak.default_speed.Value = 150;
        repo_espeak.natural_voice.Value = false;
        repo_espeak.blacklist.Value = "...";
    }

    public static List<TTSWord> Words(PlayerAvatar player) => player.voiceChat.ttsVoice.GetComponent<playerEspeak>().words;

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
