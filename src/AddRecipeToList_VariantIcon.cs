/*
 * Gives rows added by InventoryGui.AddRecipeToList the icon and a "#n" name suffix of one item
 * variant. The prefix records the tab and the list length before the original runs and, in the
 * upgrade tab, skips variant-named recipes for existing items. The postfix finds the row that call
 * added and takes the variant from the recipe name in the craft tab or from the item in the
 * upgrade tab. It then swaps the sprite, tags the row with the variant and rewrites the name.
 */
using AlnoRa;
using AlnoRa.Utilities;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;

[HarmonyPatch(typeof(InventoryGui), "AddRecipeToList")]
internal static class AddRecipeToList_VariantIcon
{
    [ThreadStatic] private static int _prevCount;          // record the previous List.Count
    [ThreadStatic] private static bool _wasCraftTab;

    /* ========== PREFIX ========== */
    private static bool Prefix(InventoryGui __instance,
                               Player player,
                               Recipe recipe,
                               ItemDrop.ItemData item,
                               bool canCraft)
    {
        _wasCraftTab = __instance.InCraftTab();
        // The old count is where an appended row would land, and it is zero when the list is
        // missing.
        _prevCount = __instance.m_availableRecipes?.Count ?? 0;

        // Upgrade TAB ➜ skip variant recipes for existing items
        if (!_wasCraftTab && item != null && Utilities.TryGetVariantFromRecipeName(recipe.name, out _))
            return false;
        
        return true;
    }

    /* ========== POSTFIX ========== */
    private static void Postfix(InventoryGui __instance,
                                Player player,
                                Recipe recipe,
                                ItemDrop.ItemData item,
                                bool canCraft)
    {
        var list = __instance.m_availableRecipes;
        if (list == null || list.Count == 0) return;

        // If the prefix skipped the original, nothing was appended, so index equals Count and the
        // postfix ends here.
        int index = _prevCount;                // prefix save: old tail index
        if (index < 0 || index >= list.Count) return;

        var newPair = list[index];

        // vanilla can be inserted at the end of the list
        if (!newPair.Recipe || newPair.Recipe != recipe)
        {
            // Otherwise take the latest row holding this recipe by searching from the end, and
            // stop if there is none.
            bool found = false;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].Recipe == recipe) { newPair = list[i]; index = i; found = true; break; }
            }
            if (!found) return;
        }

        var element = newPair.InterfaceElement;
        if (!element) return;
        
        var iconTr = element.transform.Find("icon");
        if (!iconTr) return;

        var iconUI = iconTr.GetComponent<Image>();
        if (!iconUI) return;

        int variant = 0;
        Sprite[] srcIcons = null;

        if (_wasCraftTab)     // Craft TAB
        {
            if (!Utilities.TryGetVariantFromRecipeName(recipe.name, out variant))
                return;

            srcIcons = recipe.m_item ? recipe.m_item.m_itemData?.m_shared?.m_icons : null;
        }
        else                      // Upgrade TAB ⇒ item is non-null
        {
            if (item == null) return;

            srcIcons = item.m_shared?.m_icons;
            // For example, m_variant 5 with three icons clamps to 2, and with no icon array the
            // upper bound is 0.
            variant  = Mathf.Clamp(item.m_variant, 0,
                                   (srcIcons?.Length ?? 1) - 1);
        }
        if (srcIcons == null || variant < 0 || variant >= srcIcons.Length || srcIcons[variant] == null)
            return;
        
        iconUI.sprite = srcIcons[variant];

        // Reusing an existing tag keeps rows that are rebuilt from stacking components.
        var tag = element.GetComponent<VariantTag>() ?? element.AddComponent<VariantTag>();
        tag.Variant = variant;

        var nameT = element.transform.Find("name");
        if (nameT)
        {
            var tmp = nameT.GetComponent<TextMeshProUGUI>();
            if (tmp)
            {
                string text = tmp.text;
                // Cutting off an earlier " #n" keeps "Sword #2" from becoming "Sword #2 #3". The
                // suffix is one-based, so variant 0 shows #1.
                int hashPos = text.IndexOf(" #", StringComparison.Ordinal);
                if (hashPos >= 0)
                    text = text.Substring(0, hashPos);
                tmp.text = $"{text} #{variant + 1}";
            }
        }
    }
}
