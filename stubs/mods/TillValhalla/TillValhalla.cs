// Stand-in for the TillValhalla mod: its plug-in, crafting-station config and chest lookups (no wards here).
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using TillValhalla.Configurations.Sections;
using UnityEngine;

namespace TillValhalla
{
    [BepInPlugin("examplemodder.TillValhalla", "TillValhalla", "2.4.6")]
    public class TillValhallaPlugin : BaseUnityPlugin
    {
        void Awake()
        {
            CraftingStationConfiguration.craftFromChests = Config.Bind("CraftingStation", "craftFromChests", true, "Craft with items from nearby chests");
            CraftingStationConfiguration.craftFromChestRange = Config.Bind("CraftingStation", "craftFromChestRange", 10, "Range of the chests to craft from");
        }
    }

    public static class InventoryAssistant
    {
        /// <summary>
        /// checkWard is ignored in this stub, so chests inside wards are returned too; the mod's
        /// own lookup checks ward access when checkWard is true.
        /// </summary>
        public static List<Container> GetNearbyChests(GameObject target, float range, bool checkWard = true)
            => Object.FindObjectsOfType<Container>().Where(c => Vector3.Distance(c.transform.position, target.transform.position) <= range).ToList();

        public static List<Container> GetNearbyChestsWithItem(GameObject target, float range, ItemDrop.ItemData itemInfo, bool checkWard = true)
            => GetNearbyChests(target, range, checkWard).Where(c => c.GetInventory().CountItems(itemInfo.m_shared.m_name) > 0).ToList();
    }
}

namespace TillValhalla.Configurations.Sections
{
    public static class CraftingStationConfiguration
    {
        public static BepInEx.Configuration.ConfigEntry<bool> craftFromChests;
        public static BepInEx.Configuration.ConfigEntry<int> craftFromChestRange;
    }
}
