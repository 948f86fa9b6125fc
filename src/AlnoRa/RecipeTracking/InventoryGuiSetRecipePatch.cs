/*
 * Each time the crafting GUI selects a recipe, runs the favoriting check. It then rebinds the
 * tracker's add and remove buttons so that a click acts on the selected recipe.
 */
#region

using AlnoRa.RecipeTracking.Favoriting;
using HarmonyLib;
using UnityEngine.UI;

#endregion

namespace AlnoRa.RecipeTracking;

[HarmonyPatch(typeof(InventoryGui), "SetRecipe")]
internal static class InventoryGuiSetRecipePatch
{
    private static void Postfix(InventoryGui __instance, int index)
    {
        FavoriteManager.CheckIfFavoriting(__instance, index);

        if (HudAwakePatch.RecipeTrackerUI == null) return;
        if (ButtonCreator.AddButton == null || ButtonCreator.RemoveButton == null) return;

        Button addButton = ButtonCreator.AddButton.GetComponent<Button>();
        Button removeButton = ButtonCreator.RemoveButton.GetComponent<Button>();
        if (addButton == null || removeButton == null) return;

        // With no recipe selected, the listeners are only cleared, leaving both buttons with no
        // action.
        if (__instance.m_selectedRecipe.Recipe == null)
        {
            addButton.onClick.RemoveAllListeners();
            removeButton.onClick.RemoveAllListeners();
            return;
        }

        // Old listeners are removed first; otherwise every selection would stack another handler,
        // and one click would call AddSelectedRecipe repeatedly.
        addButton.onClick.RemoveAllListeners();
        addButton.onClick.AddListener(() => HudAwakePatch.RecipeTrackerUI.AddSelectedRecipe(__instance.m_selectedRecipe.Recipe));
        removeButton.onClick.RemoveAllListeners();
        removeButton.onClick.AddListener(() => HudAwakePatch.RecipeTrackerUI.RemoveSelectedRecipe(__instance.m_selectedRecipe.Recipe));
    }
}
