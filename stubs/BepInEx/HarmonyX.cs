// Stand-in for two HarmonyX members that Lib.Harmony lacks. Lib.Harmony cannot wrap patches in
// try/catch, so [HarmonyWrapSafe] is a marker only; PatchAll(Type) patches that one class.
using System;

namespace HarmonyLib
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class HarmonyWrapSafe : Attribute { }

    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
