/*
 * Adds extra crafting recipes to the object database so that each alternate style of a multi-style
 * item can be crafted. Each item prefab with more than one variant and a recipe with ingredients
 * gets one clone of that recipe for every extra variant that has its own icon. CreateVariantRecipe
 * builds the clones. They are ordered by the variant number read back from their names, appended
 * after the existing recipes, and the registers are refreshed once.
 */
#pragma warning disable CA2255

using System;
using System.Collections.Generic;
using System.Linq;
using AlnoRa.Utilities;
using HarmonyLib;
using UnityEngine;

namespace AlnoRa;

[HarmonyPatch(typeof(ObjectDB), "Awake")]
internal static class AddVariantsToObjectDBAwakePatch
{
    /// <summary>
    /// Last priority makes this postfix run after the other Awake postfixes, so items and recipes
    /// they add are already in the lists.
    /// </summary>
    [HarmonyPriority(Priority.Last)]
    private static void Postfix(ObjectDB __instance)
    {
        if (__instance.m_items is not { } items || __instance.m_recipes is not { } recipes) return;

        List<Recipe> toAdd = new();

        foreach (GameObject prefab in items)
        {
            ItemDrop? drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
            var shared = drop?.m_itemData?.m_shared;
            if (shared == null) continue;

            var variantCount = shared.m_variants;
            if (variantCount <= 1) continue;
            if (!recipes.Any(r => r && r.m_item == drop && r.m_resources is { Length: > 0 })) continue;

            // The item's first recipe with ingredients is the template for every clone.
            var src = recipes.FirstOrDefault(r => r && r.m_item == drop && r.m_resources is { Length: > 0 });
            if (!src || !src.m_item || !src.m_item.m_itemData.GetIcon() ||
                src.m_item.m_itemData == null ||
                src.m_item.m_itemData.m_shared == null) continue;

            // Variant 0 is covered by the template recipe itself. For example, m_variants = 3 with
            // three icons gives clones for v = 1 and 2, while only two icons gives just v = 1.
            for (int v = 1; v < variantCount; v++)
            {
                if (src.m_item?.m_itemData?.m_shared?.m_icons is { } icons && v < icons.Length &&
                    icons[v])
                {
                    CreateVariantRecipe(src, v, out var vr);
                    toAdd.Add(vr);
                }
            }
        }

        if (toAdd.Count <= 0) return;

        // Orders clones by the value TryGetVariantFromRecipeName reads from each name. List.Sort
        // is not stable, so clones with the same variant number may change their relative order.
        toAdd.Sort((a, b) =>
        {
            Utilities.Utilities.TryGetVariantFromRecipeName(a.name, out var va);
            Utilities.Utilities.TryGetVariantFromRecipeName(b.name, out var vb);
            return va.CompareTo(vb);
        });

        recipes.AddRange(toAdd);
        __instance.UpdateRegisters();
    }

    /// <summary>
    /// Builds a new Recipe named after the template plus _var and the variant, so X with variant 2
    /// becomes X_var2. Item and station references are shared, the requirement array and its
    /// entries are new objects, and fields not copied keep their defaults.
    /// </summary>
    public static void CreateVariantRecipe(Recipe recipe, int variant, out Recipe clone)
    {
        clone = ScriptableObject.CreateInstance<Recipe>();
        clone.name = $"{recipe.name}_var{variant}";

        clone.m_item = recipe.m_item;
        clone.m_craftingStation = recipe.m_craftingStation;
        clone.m_repairStation = recipe.m_repairStation;

        if (recipe.m_resources != null)
        {
            clone.m_resources = new Piece.Requirement[recipe.m_resources.Length];
            for (var i = 0; i < recipe.m_resources.Length; i++)
            {
                var src = recipe.m_resources[i];
                clone.m_resources[i] = new Piece.Requirement
                {
                    m_resItem = src.m_resItem,
                    m_amount = src.m_amount,
                    m_amountPerLevel = src.m_amountPerLevel,
                    m_recover = src.m_recover
                };
            }
        }

        clone.m_amount = recipe.m_amount;
        clone.m_minStationLevel = recipe.m_minStationLevel;
        clone.m_enabled = recipe.m_enabled;
        clone.m_requireOnlyOneIngredient = recipe.m_requireOnlyOneIngredient;
        clone.m_qualityResultAmountMultiplier = recipe.m_qualityResultAmountMultiplier;
        clone.m_listSortWeight = recipe.m_listSortWeight;
    }
}
