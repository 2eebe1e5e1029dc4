// Stand-in for the one HarmonyX call that Lib.Harmony lacks; all else is the real Lib.Harmony.
using System;

namespace HarmonyLib;

public static class HarmonyExtensions
{
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
}
