// Stands in for the game's own classes (world, data, input, small UI pieces): plain behaviour, written from the callers.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public override string ToString() => $"({x}, {y})";
}

public enum GlobalKeys { NoCraftCost, NoWorkbench }

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public HashSet<GlobalKeys> m_globalKeys = new HashSet<GlobalKeys>();
    public void Awake() => instance = this;
    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
    public void SetGlobalKey(GlobalKeys key) => m_globalKeys.Add(key);
    public void RemoveGlobalKey(GlobalKeys key) => m_globalKeys.Remove(key);
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public bool m_isServer, m_isAdmin;
    public void Awake() => instance = this;
    public bool LocalPlayerIsAdminOrHost() => m_isServer || m_isAdmin;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public void Awake() => instance = this;
    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p && p.name == name);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public Dictionary<string, GameObject> m_itemByName = new Dictionary<string, GameObject>();

    public void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    public void UpdateRegisters()
    {
        m_itemByName.Clear();
        foreach (var go in m_items)
            if (go && go.GetComponent<ItemDrop>()) m_itemByName[go.name] = go;
    }

    public GameObject GetItemPrefab(string name) =>
        name != null && m_itemByName.TryGetValue(name, out var go) && go ? go : null;

    public Recipe GetRecipe(ItemDrop.ItemData item)
    {
        if (item == null) return null;
        foreach (var r in m_recipes)
            if (r && r.m_item && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name) return r;
        return null;
    }
}

public class Localization
{
    static Localization s_instance;
    static readonly Regex Word = new Regex(@"\$[A-Za-z0-9_]+");
    public static Localization instance => s_instance ??= new Localization();
    public Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public string Localize(string text) =>
        text == null ? "" : Word.Replace(text, m => m_translations.TryGetValue(m.Value.Substring(1), out var v) ? v : m.Value);

    public void AddWord(string key, string value) => m_translations[key] = value;
}

public static class ZInput
{
    static readonly HashSet<string> s_pressed = new HashSet<string>();
    /// <summary>
    /// Input here is fed by code rather than read from devices: GetButtonDown is true only for
    /// names passed to PressButton since the last frame end, when the static constructor's
    /// FrameEnded hook clears them all. The game's ZInput reports real key and gamepad bindings
    /// instead.
    /// </summary>
    static ZInput() => Engine.FrameEnded += ClearButtons;
    public static bool GetButtonDown(string name) => s_pressed.Contains(name);
    public static void PressButton(string name) => s_pressed.Add(name);
    public static void ClearButtons() => s_pressed.Clear();
}

public static class Utils
{
    public enum IterativeSearchType { DepthFirst, BreadthFirst }

    public static Transform FindChild(Transform aParent, string aName, IterativeSearchType searchType = IterativeSearchType.BreadthFirst)
    {
        if (!aParent) return null;
        if (searchType == IterativeSearchType.DepthFirst)
        {
            for (int i = 0; i < aParent.childCount; i++)
            {
                var c = aParent.GetChild(i);
                if (c.name == aName) return c;
                var f = FindChild(c, aName, searchType);
                if (f) return f;
            }
            return null;
        }
        var queue = new Queue<Transform>();
        queue.Enqueue(aParent);
        while (queue.Count > 0)
        {
            var t = queue.Dequeue();
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i);
                if (c.name == aName) return c;
                queue.Enqueue(c);
            }
        }
        return null;
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;
    public void Awake() => instance = this;
}

public class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }
    public static Minimap instance;
    public MapMode m_mode = MapMode.Small;
    public void Awake() => instance = this;
    public void SetMapMode(MapMode mode) => m_mode = mode;
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public bool m_visible;
    public void Awake() => instance = this;
    public static bool IsVisible() => instance && instance.m_visible;
}

public class UITooltip : MonoBehaviour
{
    public GameObject m_tooltipPrefab;
    public string m_topic = "";
    public string m_text = "";
    public RectTransform m_anchor;
    public Vector2 m_fixedPosition;
    public void Set(string topic, string text) { m_topic = topic; m_text = text; }
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
}

public class UIGamePad : MonoBehaviour { }

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public int m_level = 1;
    public int GetLevel() => m_level;
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
    public bool m_requireOnlyOneIngredient;
    public float m_qualityResultAmountMultiplier = 1f;
    public int m_listSortWeight;
    public int GetRequiredStationLevel(int quality) => Math.Max(1, m_minStationLevel) + quality - 1;
}

public class Container : MonoBehaviour
{
    public string m_name = "Chest";
    public Inventory m_inventory;
    public void Awake() { if (m_inventory == null) m_inventory = new Inventory(m_name); }
    public Inventory GetInventory() => m_inventory;
}
