// Stand-in for HarmonyX, the mod loader's build of Harmony: only its additions that the plugin calls,
// handed on to Lib.Harmony, which does all patching.
using System;

namespace HarmonyLib;

public static class HarmonyXExtensions
{
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();

    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
