/*
 * Keeps one global item-type bitmask and uses it to narrow the crafting recipe list. Toggle edits
 * the mask, resets the crafting page to 1 and rebuilds the open crafting panel. Apply drops
 * recipes whose Classify result shares no bit with the mask.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using ItemDataType = ItemDrop.ItemData.ItemType;

namespace AlnoRa.Patches.Filtering
{
    /// <summary>
    /// Owns the active filter mask, applies it to recipe lists, and classifies
    /// individual recipes.
    /// </summary>
    public static class FilterManager
    {
        /// <summary>
        /// All means no filtering; Apply returns at once while the mask equals All.
        /// </summary>
        public static ItemTypeMask ActiveMask = ItemTypeMask.All;

        public static bool IsAllowed(ItemTypeMask mask) => (ActiveMask & mask) != 0;

        /// <summary>
        /// Worked sequence from All: Toggle(Food) gives Food alone, Toggle(Armor) gives Food|Armor,
        /// Toggle(Food) gives Armor, and Toggle(Armor) leaves 0, which becomes All.
        /// </summary>
        public static void Toggle(ItemTypeMask mask)
        {
            // Multi-select: OR the tab bit into the mask.
            if (ActiveMask == ItemTypeMask.All)
            {
                // The first tab picked from All replaces the mask instead of adding to it.
                ActiveMask = mask;
            }
            else if ((ActiveMask & mask) != 0)
            {
                ActiveMask &= ~mask;
                if (ActiveMask == 0) ActiveMask = ItemTypeMask.All; // last unchecked → All
            }
            else
            {
                ActiveMask |= mask;
            }

            PaginatorPatches.CraftingWindowPage = 1;
            if (InventoryGui.instance != null)
                InventoryGui.instance.UpdateCraftingPanel();
        }

        public static void Apply(ref List<InventoryGui.RecipeDataPair> pairs)
        {
            if (ActiveMask == ItemTypeMask.All) return;
            // The ref parameter hands the caller a new filtered list; the original list object is
            // not modified.
            pairs = pairs.Where(p =>
            {
                ItemTypeMask classified = Classify(p.Recipe);
                return (ActiveMask & classified) != 0;
            }).ToList();
        }

        /// <summary>
        /// Checks run in order and the first match wins. A missing item, item data or shared data
        /// gives Undefined, and any item that IsWeapon accepts is classed Weapon even if its type
        /// is Shield or Tool.
        /// </summary>
        public static ItemTypeMask Classify(Recipe r)
        {
            if (r == null || r.m_item == null || r.m_item.m_itemData == null)
                return ItemTypeMask.Undefined;

            var shared = r.m_item.m_itemData.m_shared;
            if (shared == null)
                return ItemTypeMask.Undefined;

            // Food — consumables with any food stat.
            if (shared.m_itemType == ItemDataType.Consumable &&
                (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f || shared.m_foodRegen > 0f))
                return ItemTypeMask.Food;

            // Raw materials
            if (shared.m_itemType == ItemDataType.Material) return ItemTypeMask.Material;
            // Bow
            if (shared.m_itemType == ItemDataType.Bow) return ItemTypeMask.Bow;

            if (shared.m_itemType == ItemDataType.Consumable &&
                (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodRegen > 0f))
                return ItemTypeMask.Food;

            // Armor
            switch (shared.m_itemType)
            {
                case ItemDataType.Helmet:
                case ItemDataType.Shoulder:
                case ItemDataType.Utility:
                case ItemDataType.Legs:
                case ItemDataType.Chest:
                    return ItemTypeMask.Armor;
            }

            // Ammo
            if (shared.m_itemType == ItemDataType.Ammo || shared.m_itemType == ItemDataType.AmmoNonEquipable)
                return ItemTypeMask.Ammo;

            // Weapons
            if (r.m_item.m_itemData.IsWeapon()) return ItemTypeMask.Weapon;

            // Shield
            if (shared.m_itemType == ItemDataType.Shield) return ItemTypeMask.Shield;

            // Tool
            if (shared.m_itemType == ItemDataType.Tool)
                return ItemTypeMask.Tools;

            // Anything matched by none of the checks ends here; Apply keeps such recipes only if
            // the mask shares a bit with Undefined.
            return ItemTypeMask.Undefined;
        }
    }
}
