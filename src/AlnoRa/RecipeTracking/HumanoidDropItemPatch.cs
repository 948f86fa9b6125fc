/*
 * After the local player successfully drops an item, refreshes every tracked recipe that needs an
 * item with the same shared name, using the player's current inventory count of that name.
 */
#region

using System.Linq;
using HarmonyLib;

#endregion

namespace AlnoRa.RecipeTracking;

[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.DropItem))]
internal static class HumanoidDropItemPatch
{
    private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, int amount, ref bool __result)
    {
        if (!__result) return;
        if (Player.m_localPlayer == null) return;
        if (HudAwakePatch.RecipeTrackerUI == null) return;
        // Drops by other humanoids or by remote players are ignored.
        if (!__instance.IsPlayer() || __instance != Player.m_localPlayer) return;

        Utilities.LoggingExtensions.LogIfBuildDebug(AlnoRaPlugin.AntiArthriticCraftingLogger,
            "Player dropped an item");

        foreach (RecipeUI recipeUI in RecipeTrackerUI.Instance.RecipeUIs.Where(ui => ui.Recipe.m_resources
                     .Any(r => r.m_resItem.m_itemData.m_shared.m_name == item.m_shared.m_name)))
        {
            // Because this runs as a postfix, the count is read after the drop and no longer
            // includes the dropped amount.
            recipeUI.Recipe.m_resources
                .Where(r => r.m_resItem.m_itemData.m_shared.m_name == item.m_shared.m_name).ToList()
                .ForEach(r => recipeUI.UpdateRequirement(r,
                    Player.m_localPlayer.GetInventory().CountItems(item.m_shared.m_name), recipeUI));
        }
    }
}
