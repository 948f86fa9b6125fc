/*
 * After the game HUD wakes, loads the tracker panel asset, instantiates it hidden under the HUD
 * root and keeps its RecipeTrackerUI component in a static field.
 */
#region

using HarmonyLib;
using UnityEngine;

#endregion

namespace AlnoRa.RecipeTracking;

[HarmonyPatch(typeof(Hud), "Awake")]
internal static class HudAwakePatch
{
    /// <summary>
    /// Stays null when the asset is missing from the bundle, and the other patches return early in
    /// that case.
    /// </summary>
    internal static RecipeTrackerUI RecipeTrackerUI;

    private static void Postfix(Hud __instance)
    {
        GameObject trackerAsset = AlnoRaPlugin.TrackerAsset.LoadAsset<GameObject>("AAARecipeTrackerUI");
        if (trackerAsset == null) return;
        AlnoRaPlugin.RecipeTrackerUIPrefab = Object.Instantiate(trackerAsset);

        Object.DontDestroyOnLoad(AlnoRaPlugin.RecipeTrackerUIPrefab);
        AlnoRaPlugin.RecipeTrackerUIPrefab.SetActive(false);
        // Passing false keeps the panel's own local layout instead of its world position when
        // reparenting.
        AlnoRaPlugin.RecipeTrackerUIPrefab.transform.SetParent(__instance.m_rootObject.transform, false);

        RecipeTrackerUI = Utils.FindChild(AlnoRaPlugin.RecipeTrackerUIPrefab.transform,
            "RecipeTrackerPanel", Utils.IterativeSearchType.DepthFirst).GetComponent<RecipeTrackerUI>();
        Utilities.DragWindowCntrl.ApplyDragWindowCntrl(RecipeTrackerUI.gameObject);
    }
}
