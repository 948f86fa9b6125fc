/*
 * Performs the same tracker refresh as the single-argument AddItem patch, but for the overload
 * taking an amount and grid position. Those extra arguments go unused, and the full inventory
 * count is used instead.
 */
#region

using System.Linq;
using AlnoRa.Utilities;
using HarmonyLib;

#endregion

namespace AlnoRa.RecipeTracking;

[HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), [typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int),])]
internal static class InventoryAddItemPatchDataIntIntInt
{
    private static void Postfix(Inventory __instance, ItemDrop.ItemData item, int amount, int x, int y,
        ref bool __result)
    {
        if (Player.m_localPlayer == null) return;
        if (__instance.m_inventory != Player.m_localPlayer.GetInventory().m_inventory)
            return;
        // A false result means the item was not placed, so the tracker is left unchanged.
        if (!__result) return;
        LoggingExtensions.LogIfBuildDebug(AlnoRaPlugin.AntiArthriticCraftingLogger,
            "Item name is " + item.m_shared.m_name + ".");

        if (RecipeTrackerUI.Instance == null) return;
        foreach (RecipeUI recipeUI in RecipeTrackerUI.Instance.RecipeUIs.Where(ui => ui.Recipe.m_resources
                     .Any(r => r.m_resItem.m_itemData.m_shared.m_name == item.m_shared.m_name)))
        {
            // A recipe that lists the same item in several requirements has each of those entries
            // updated.
            recipeUI.Recipe.m_resources
                .Where(r => r.m_resItem.m_itemData.m_shared.m_name == item.m_shared.m_name).ToList()
                .ForEach(r => recipeUI.UpdateRequirement(r,
                    Player.m_localPlayer.GetInventory().CountItems(item.m_shared.m_name), recipeUI));
        }
    }
}
