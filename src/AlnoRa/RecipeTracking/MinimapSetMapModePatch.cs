/*
 * Hides the tracker panel while the large map is open. In other map modes, it shows the panel only
 * when at least one recipe is being tracked.
 */
#region

using System.Linq;
using HarmonyLib;

#endregion

namespace AlnoRa.RecipeTracking;

[HarmonyPatch(typeof(Minimap), nameof(Minimap.SetMapMode))]
internal static class MinimapSetMapModePatch
{
    private static void Postfix(Minimap __instance)
    {
        if (HudAwakePatch.RecipeTrackerUI == null) return;

        if (__instance.m_mode == Minimap.MapMode.Large)
            HudAwakePatch.RecipeTrackerUI.gameObject.SetActive(false);
        else
            HudAwakePatch.RecipeTrackerUI.gameObject.SetActive(RecipeTrackerUI.Instance.RecipeUIs.Any());
    }
}
