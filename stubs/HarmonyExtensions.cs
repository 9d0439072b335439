// Stand-in for the HarmonyX extension the files call: Harmony.PatchAll(Type), handed on to Lib.Harmony's class processor.
using System;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
