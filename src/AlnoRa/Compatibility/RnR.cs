/*
 * Tracks whether the Recycle_N_Reclaim recycling tab is open. Init applies a Harmony postfix to
 * that mod's InRecycleTab, which copies each result into InsideTab. InRecycleTab here reports that
 * cached value, but only while the plugin is registered with the chain loader.
 */
using System;
using AlnoRa.Patches;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace AlnoRa.Compatibility;

public class RnR : ModCompat
{
    public static void Init()
    {
        AlnoRaPlugin.harmony.PatchAll(typeof(RnRStationRecyclingTabHolderPatch));
        return;
    }

    public static Type? ClassType()
    {
        return Type.GetType("Recycle_N_Reclaim.GamePatches.UI.StationRecyclingTabHolder, Recycle_N_Reclaim");
    }

    public static bool InRecycleTab()
    {
        if (!IsLoaded()) return false;
        ClassType();
        return RnRStationRecyclingTabHolderPatch.InsideTab;
    }

    public static bool IsLoaded()
    {
        return Chainloader.PluginInfos.TryGetValue("Renberex.Recycle_N_Reclaim", out var info) && info != null;
    }
}

public static class RnRStationRecyclingTabHolderPatch
{
    /// <summary>
    /// Stays false until the patched method has run at least once after Init.
    /// </summary>
    public static bool InsideTab;

    [HarmonyPatch(
        "Recycle_N_Reclaim.GamePatches.UI.StationRecyclingTabHolder, Recycle_N_Reclaim",
        "InRecycleTab")]
    [HarmonyPostfix]
    static void InRecycleTab(ref bool __result)
    {
        InsideTab = __result;
    }
}
