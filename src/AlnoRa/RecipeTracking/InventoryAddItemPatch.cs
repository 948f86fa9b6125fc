/*
 * Refreshes tracked recipe requirements whenever the ItemData overload of Inventory.AddItem
 * succeeds on the local player's inventory. Each tracked recipe with a resource sharing the added
 * item's name has those requirement lines rewritten with the player's new total of that name.
 */
#region

using System.Linq;
using AlnoRa.Utilities;
using HarmonyLib;

#endregion

namespace AlnoRa.RecipeTracking;

[HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), [typeof(ItemDrop.ItemData)])]
internal static class InventoryAddItemPatch
{
    private static void Postfix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
    {
        if (Player.m_localPlayer == null) return;
        // Comparing the underlying item lists limits this patch to the local player's own
        // inventory, so containers and other inventories are skipped.
        if (__instance.m_inventory != Player.m_localPlayer.GetInventory().m_inventory)
            return;
        if (!__result) return;
        LoggingExtensions.LogIfBuildDebug(AlnoRaPlugin.AntiArthriticCraftingLogger,
            "Item name is " + item.m_shared.m_name + ".");
        LoggingExtensions.LogIfBuildDebug(AlnoRaPlugin.AntiArthriticCraftingLogger,
            "Adding " + item.m_shared.m_name + " to tracker");
        if (RecipeTrackerUI.Instance == null) return;
        // Matching is by shared name, so every stack of that item counts toward the total, not
        // only the one just added.
        foreach (RecipeUI recipeUI in RecipeTrackerUI.Instance.RecipeUIs.Where(ui => ui.Recipe.m_resources
                     .Any(r => r.m_resItem.m_itemData.m_shared.m_name == item.m_shared.m_name)))
        {
            recipeUI.Recipe.m_resources
                .Where(r => r.m_resItem.m_itemData.m_shared.m_name == item.m_shared.m_name).ToList()
                .ForEach(r => recipeUI.UpdateRequirement(r,
                    Player.m_localPlayer.GetInventory().CountItems(item.m_shared.m_name), recipeUI));
        }
    }
}
