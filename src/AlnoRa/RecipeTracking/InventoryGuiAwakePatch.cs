/*
 * When the inventory GUI wakes, builds the add and remove tracker buttons, laid out from the
 * recipe icon. A hover handler that receives both buttons is then attached to the icon.
 */
#region

using AlnoRa.RecipeTracking.Favoriting;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace AlnoRa.RecipeTracking;

[HarmonyPatch(typeof(InventoryGui), "Awake")]
internal static class InventoryGuiAwakePatch
{
    private static void Postfix(InventoryGui __instance)
    {
        Transform recipeIconTransform = __instance.m_recipeIcon.transform;
        RectTransform recipeIconRect = recipeIconTransform.GetComponent<RectTransform>();

        // Both button objects come back through out parameters so they can be handed to the hover
        // handler.
        ButtonCreator.CreateButtons(__instance, recipeIconTransform, recipeIconRect,
            out GameObject addPrefab, out GameObject removePrefab);

        ButtonCreator.CreateHoverEventHandler(__instance.m_recipeIcon, addPrefab, removePrefab);
    }
}
