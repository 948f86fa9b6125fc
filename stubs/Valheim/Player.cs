// Stands in for the game's own classes (characters and the local player): plain behaviour, written from the callers.
using System.Collections.Generic;
using UnityEngine;

public class Humanoid : MonoBehaviour
{
    public Inventory m_inventory;

    public virtual void Awake()
    {
        if (m_inventory == null) m_inventory = new Inventory("Inventory");
    }

    public Inventory GetInventory() => m_inventory;

    public virtual bool IsPlayer() => false;

    /// <summary>
    /// Here dropping only takes the amount out of the inventory. The game's DropItem also spawns
    /// the dropped item in the world.
    /// </summary>
    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (amount < 1 || inventory == null || item == null || !inventory.ContainsItem(item)) return false;
        return inventory.RemoveItem(item, amount);
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public CraftingStation m_currentStation;
    public bool m_noPlacementCost;
    public long m_playerID = 1;
    public string m_playerName = "Player";

    public override void Awake()
    {
        base.Awake();
        m_localPlayer = this;
        m_inventory.m_onChanged += OnInventoryChanged;
    }

    // The game's own reactions to inventory changes (equipment, weight) are not part of this stand-in.
    public void OnInventoryChanged() { }

    public override bool IsPlayer() => true;
    public bool NoCostCheat() => m_noPlacementCost;
    public long GetPlayerID() => m_playerID;
    public string GetPlayerName() => m_playerName;

    static bool Key(GlobalKeys key) => ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(key);

    /// <summary>
    /// Unlike the game, known recipes are not checked here. Every enabled recipe whose station
    /// matches is listed, or every one under NoCostCheat.
    /// </summary>
    public void GetAvailableRecipes(ref List<Recipe> available)
    {
        if (available == null) available = new List<Recipe>();
        available.Clear();
        if (!ObjectDB.instance) return;
        foreach (Recipe r in ObjectDB.instance.m_recipes)
        {
            if (!r || !r.m_enabled || !r.m_item) continue;
            if (r.m_craftingStation == null || NoCostCheat() || (m_currentStation != null && m_currentStation.m_name == r.m_craftingStation.m_name))
                available.Add(r);
        }
    }

    public bool RequiredCraftingStation(Recipe recipe, int qualityLevel, bool checkLevel)
    {
        if (recipe.m_craftingStation == null) return true;
        if (m_currentStation == null || m_currentStation.m_name != recipe.m_craftingStation.m_name) return false;
        return !checkLevel || m_currentStation.GetLevel() >= recipe.GetRequiredStationLevel(qualityLevel);
    }

    public bool HaveRequirements(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        if (!Key(GlobalKeys.NoWorkbench) && !RequiredCraftingStation(piece, qualityLevel, true)) return false;
        return NoCostCheat() || Key(GlobalKeys.NoCraftCost) || HaveRequirementItems(piece, discover, qualityLevel, amount);
    }

    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        if (piece.m_resources == null) return true;
        foreach (Piece.Requirement req in piece.m_resources)
        {
            if (req == null || !req.m_resItem) continue;
            int need = req.GetAmount(qualityLevel) * amount;
            if (need > 0 && m_inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < need) return false;
        }
        return true;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        if (requirements == null) return;
        foreach (Piece.Requirement req in requirements)
        {
            if (req == null || !req.m_resItem) continue;
            int amount = req.GetAmount(qualityLevel) * multiplier;
            if (amount > 0) m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, amount, itemQuality);
        }
    }
}
