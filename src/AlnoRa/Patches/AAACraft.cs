using System;
using System.Collections.Generic;
using System.Linq;
using AlnoRa.Compatibility.CraftFromContainers;
using AlnoRa.Compatibility.OdinsCraftyBoxes;
using AlnoRa.Compatibility.TillValhalla;
using AlnoRa.Compatibility.WelteraCraftyBoxes;
using HarmonyLib;

namespace AlnoRa.Patches;

/// <summary>
/// How many times the selected recipe can be crafted from what is at hand: the player's inventory and
/// the containers a loaded craft-from-containers mod reports.
/// </summary>
public static class AAACraft
{
    public static int GetMaxAmountCached()
    {
        InventoryGui gui = InventoryGui.instance;
        Player player = Player.m_localPlayer;
        if (!gui || !player || !gui.m_selectedRecipe.Recipe) return 0;

        Recipe recipe = gui.m_selectedRecipe.Recipe;
        // An upgrade entry crafts the next quality level; a plain recipe crafts quality 1.
        int quality = gui.m_selectedRecipe.ItemData != null ? gui.m_selectedRecipe.ItemData.m_quality + 1 : 1;
        int max = int.MaxValue;
        foreach (Piece.Requirement requirement in recipe.m_resources)
        {
            if (!requirement.m_resItem) continue;
            int need = requirement.GetAmount(quality);
            if (need <= 0) continue;
            max = Math.Min(max, CountAtHand(player, requirement.m_resItem.m_itemData.m_shared.m_name) / need);
        }
        return max == int.MaxValue ? 0 : max;
    }

    public static int CountAtHand(Player player, string sharedName)
    {
        // WelteraCraftyBoxes counts the inventory and its containers itself; -1 means it cannot,
        // also when it is not loaded.
        int total = WelteraCraftyBoxes.GetTotal(sharedName);
        if (total >= 0) return total;
        return player.GetInventory().CountItems(sharedName) +
               NearbyContainers(player).Where(c => c).Sum(c => c.GetInventory().CountItems(sharedName));
    }

    private static IEnumerable<Container> NearbyContainers(Player player)
    {
        if (CFCPlugin.IsLoaded() && CFCPlugin.ModEnabled()?.Value == true)
            return BepInExPlugin.GetNearbyContainers(player.transform.position) ?? new List<Container>();
        if (CraftyBoxesPlugin.IsLoaded() && CraftyBoxesPlugin.ModEnabled()?.Value == true)
            return CraftyBoxes.GetNearbyContainers(player.transform.position) ?? new List<Container>();
        if (TillValhallaPlugin.IsLoaded() && TillValhallaPlugin.CFCEnabled()?.Value == true)
            return TillValhalla.GetNearbyChests(player.gameObject, TillValhallaPlugin.GetCraftingRange()?.Value ?? 0) ?? new List<Container>();
        return Enumerable.Empty<Container>();
    }

    /// <summary>
    /// The label goes on the craft button the first time the inventory opens, after the UI that
    /// copies the craft button has been built.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    private static class InventoryGuiShowMaxCraftAmountPatch
    {
        private static void Postfix(InventoryGui __instance)
        {
            if (!__instance.m_craftButton.GetComponent<MaxCraftAmount>())
                __instance.m_craftButton.gameObject.AddComponent<MaxCraftAmount>();
        }
    }
}
