/*
 * Refreshes the tracker after the name-based AddItem overload. That overload creates the item
 * itself and returns it, or returns null when nothing was added. With no ItemData passed in, the
 * shared name is read from the returned item, and matching recipes get the player's new count of
 * that name.
 */
#region

using System.Linq;
using AlnoRa.Utilities;
using HarmonyLib;

#endregion

namespace AlnoRa.RecipeTracking;

[HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), [typeof(string), typeof(int), typeof(int), typeof(int), typeof(long), typeof(string), typeof(bool),])]
internal static class InventoryAddItemPatchStringIntIntIntLongStringBool
{
    private static void Postfix(Inventory __instance, string name, int stack, int quality, int variant,
        long crafterID, string crafterName, ref ItemDrop.ItemData __result, bool pickedUp = false)
    {
        if (Player.m_localPlayer == null) return;
        if (__instance.m_inventory != Player.m_localPlayer.GetInventory().m_inventory)
            return;
        // A null return means the add failed, so there is nothing to count.
        if (__result == null) return;
        LoggingExtensions.LogIfBuildDebug(AlnoRaPlugin.AntiArthriticCraftingLogger,
            "Result name is " + __result.m_shared.m_name);
        // C# does not allow ref parameters to be captured by the lambdas below, so the result is
        // copied into a local first.
        ItemDrop.ItemData result = __result;
        if (RecipeTrackerUI.Instance == null) return;
        foreach (RecipeUI recipeUI in RecipeTrackerUI.Instance.RecipeUIs.Where(ui => ui.Recipe.m_resources
                     .Any(r => r.m_resItem.m_itemData.m_shared.m_name == result.m_shared.m_name)))
        {
            recipeUI.Recipe.m_resources.Where(r => r.m_resItem.m_itemData.m_shared.m_name ==
                                                      result
                                                          .m_shared.m_name).ToList().ForEach(r =>
                recipeUI.UpdateRequirement(r,
                    Player.m_localPlayer.GetInventory().CountItems(result.m_shared.m_name), recipeUI));
        }
    }
}
