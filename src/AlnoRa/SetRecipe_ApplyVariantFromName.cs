/*
 * After a recipe is selected in the crafting list, resets the description scroll to the top. For
 * recipes whose name carries a variant number, it also selects that variant and tags the title
 * with a 1-based # suffix.
 */
using AlnoRa.Patches;
using AlnoRa.Utilities;
using HarmonyLib;
using TMPro;

namespace AlnoRa;

[HarmonyPatch(typeof(InventoryGui), "SetRecipe")]
internal static class SetRecipe_ApplyVariantFromName
{
    private static void Postfix(InventoryGui __instance, int index, ref bool center)
    {
        if (DescriptionExpander.scrollRect) DescriptionExpander.scrollRect.verticalNormalizedPosition = 1.0f;
        if (index < 0 || index >= __instance.m_availableRecipes.Count) return;

        var pair = __instance.m_availableRecipes[index];
        var recipe = pair.Recipe;
        if (!recipe) return;

        if (!Utilities.Utilities.TryGetVariantFromRecipeName(recipe.name, out var v)) return;

        // Update the selected variant and show (#N)
        __instance.m_selectedVariant = v;

        var recipeName = __instance.m_recipeName;
        if (recipeName)
        {
            var txt = recipeName.text;
            // Strips any earlier suffix so suffixes don't stack: with v = 2, "Cape #2" becomes
            // "Cape" and then "Cape #3".
            var hash = txt.IndexOf(" #", System.StringComparison.Ordinal);
            if (hash >= 0) txt = txt.Substring(0, hash);
            recipeName.text = $"{txt} #{v + 1}";
        }

        center = false; // keep list position when switching variants
    }
}
