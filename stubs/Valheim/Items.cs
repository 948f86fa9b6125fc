// Stands in for the game's own classes (items, inventory): plain behaviour, written from the callers.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public string GetPrefabName(string name)
    {
        if (name == null) return "";
        int i = name.IndexOf('(');
        return (i >= 0 ? name.Substring(0, i) : name).TrimEnd();
    }

    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Legs,
            TwoHandedWeapon, Shoulder, Utility, Tool, AmmoNonEquipable
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType;
            public Sprite[] m_icons = new Sprite[0];
            public int m_variants;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_food, m_foodStamina, m_foodEitr, m_foodRegen;
            public float m_armor, m_armorPerLevel, m_blockPower;
            public HitData.DamageTypes m_damages;
            public float m_weight = 1f;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public GameObject m_dropPrefab;
        public long m_crafterID;
        public string m_crafterName = "";
        public Vector2i m_gridPos = new Vector2i(-1, -1);

        public Sprite GetIcon()
        {
            var icons = m_shared.m_icons;
            if (icons == null || icons.Length == 0) return null;
            return icons[Mathf.Clamp(m_variant, 0, icons.Length - 1)];
        }

        public bool IsWeapon()
        {
            var t = m_shared.m_itemType;
            return t == ItemType.OneHandedWeapon || t == ItemType.TwoHandedWeapon || t == ItemType.Bow;
        }

        public float GetArmor() => m_shared.m_armor + Math.Max(0, m_quality - 1) * m_shared.m_armorPerLevel;

        public string GetTooltip()
        {
            var loc = Localization.instance;
            var sb = new StringBuilder();
            sb.Append(loc.Localize(m_shared.m_name)).Append('\n').Append(loc.Localize(m_shared.m_description));
            sb.Append("\nQuality: ").Append(m_quality).Append("\nWeight: ").Append(m_shared.m_weight * m_stack);
            if (m_shared.m_armor > 0f) sb.Append("\nArmor: ").Append(GetArmor());
            if (m_shared.m_blockPower > 0f) sb.Append("\nBlock: ").Append(m_shared.m_blockPower);
            if (m_shared.m_food > 0f) sb.Append("\nHealth: ").Append(m_shared.m_food);
            if (m_shared.m_foodStamina > 0f) sb.Append("\nStamina: ").Append(m_shared.m_foodStamina);
            if (m_shared.m_foodEitr > 0f) sb.Append("\nEitr: ").Append(m_shared.m_foodEitr);
            return sb.ToString();
        }

        public ItemData Clone() => (ItemData)MemberwiseClone();
    }
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
    }
}

public class Inventory
{
    public string m_name;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;
    public int m_width, m_height;

    public Inventory(string name, int w = 8, int h = 4) { m_name = name; m_width = w; m_height = h; }

    public void Changed() => m_onChanged?.Invoke();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    Vector2i FreeSlot()
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return new Vector2i(-1, -1);
    }

    static bool Same(ItemDrop.ItemData a, ItemDrop.ItemData b) =>
        a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality;

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || item.m_stack < 1) return false;
        int max = Math.Max(1, item.m_shared.m_maxStackSize);
        int room = 0, free = 0;
        foreach (var i in m_inventory) if (i != item && Same(i, item)) room += Math.Max(0, max - i.m_stack);
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) free++;
        if (room + free * max < item.m_stack) return false;
        int left = item.m_stack;
        foreach (var i in m_inventory)
        {
            if (left <= 0) break;
            if (i == item || !Same(i, item) || i.m_stack >= max) continue;
            int n = Math.Min(left, max - i.m_stack);
            i.m_stack += n;
            left -= n;
        }
        bool first = true;
        while (left > 0)
        {
            var add = first ? item : item.Clone();
            first = false;
            add.m_stack = Math.Min(left, max);
            add.m_gridPos = FreeSlot();
            left -= add.m_stack;
            m_inventory.Add(add);
        }
        Changed();
        return true;
    }

    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y)
    {
        if (item == null || amount < 1 || x < 0 || y < 0 || x >= m_width || y >= m_height) return false;
        var at = GetItemAt(x, y);
        if (at != null)
        {
            if (at == item || !Same(at, item) || at.m_stack + amount > at.m_shared.m_maxStackSize) return false;
            at.m_stack += amount;
        }
        else
        {
            var add = item.Clone();
            add.m_stack = amount;
            add.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(add);
        }
        Changed();
        return true;
    }

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false) =>
        AddItem(name, stack, quality, variant, crafterID, crafterName, new Vector2i(-1, -1), pickedUp);

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, Vector2i position, bool pickedUp = false)
    {
        GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(name) : null;
        if (!prefab) return null;
        var drop = prefab.GetComponent<ItemDrop>();
        if (!drop) return null;
        var item = drop.m_itemData.Clone();
        item.m_stack = stack;
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName;
        item.m_dropPrefab = prefab;
        if (position.x >= 0 && position.y >= 0)
            return AddItem(item, stack, position.x, position.y) ? item : null;
        return AddItem(item) ? item : null;
    }

    /// <summary>
    /// matchWorldLevel is ignored in this stub, which counts every stack matching name and quality.
    /// The game also uses it to skip items below the world level.
    /// </summary>
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int n = 0;
        foreach (var i in m_inventory)
            if (i.m_shared.m_name == name && (quality < 0 || i.m_quality == quality)) n += i.m_stack;
        return n;
    }

    /// <summary>
    /// worldLevelBased is likewise ignored here, unlike the game, which uses it to match items by
    /// world level.
    /// </summary>
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        for (int k = 0; k < m_inventory.Count && amount > 0; k++)
        {
            var i = m_inventory[k];
            if (i.m_shared.m_name != name || (itemQuality >= 0 && i.m_quality != itemQuality)) continue;
            int n = Math.Min(amount, i.m_stack);
            i.m_stack -= n;
            amount -= n;
            if (i.m_stack <= 0) m_inventory.RemoveAt(k--);
        }
        Changed();
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (item == null || !m_inventory.Contains(item)) return false;
        if (amount >= item.m_stack) m_inventory.Remove(item);
        else item.m_stack -= amount;
        Changed();
        return true;
    }
}
