/*
 * Checks that the plugin, once loaded, binds its settings, starts the speech client and patches
 * the game under its own ID, and that without its data folder it logs an error and patches
 * nothing.
 */
using System.IO;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace repo_espeak;

public class PluginTests
{
    [Fact]
    public void AwakeBindsSettingsInitializesEspeakAndPatchesTheGame()
    {
        Assert.Contains("v0.2.3 has successfully loaded", Game.loadLog);
        Assert.Equal("en", repo_espeak.language.Value);
        Assert.Equal(22050, Client.sampleRate);
        Assert.All(Game.patchedMethods, m => Assert.Contains(repo_espeak.Instance.Info.Metadata.GUID, Harmony.GetPatchInfo(m).Owners));
    }

    [Fact]
    public void WithoutEspeakDataAwakeLogsTheErrorAndPatchesNothing()
    {
        string data = Path.Combine(Game.pluginDir, "espeak-ng-data");
        int patches = Game.PatchCount();
        // Renamed, not deleted, so the finally block restores it for later tests.
        Directory.Move(data, data + ".away");
        string log;
        try
        {
            log = Game.Run(() => new GameObject().AddComponent<repo_espeak>());
        }
        finally
        {
            Directory.Move(data + ".away", data);
        }
        Assert.Contains("Could not find the folder espeak-ng-data", log);
        Assert.DoesNotContain("successfully loaded", log);
        // Equal counts before and after show no patches were added.
        Assert.Equal(patches, Game.PatchCount());
    }
}
