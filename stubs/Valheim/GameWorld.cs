// Stands in for the game's own scene set-up: a builder the hosts (example, tests) use to make a plain game world.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class GameWorld
{
    static TMP_FontAsset s_font;

    public static GameObject Item(string prefabName, string displayName, ItemDrop.ItemData.ItemType type, int variants = 1, string description = "")
    {
        var go = new GameObject(prefabName);
        go.SetActive(false);
        var drop = go.AddComponent<ItemDrop>();
        var shared = drop.m_itemData.m_shared;
        string key = "item_" + prefabName.ToLowerInvariant();
        Localization.instance.AddWord(key, displayName);
        Localization.instance.AddWord(key + "_description", description ?? "");
        shared.m_name = "$" + key;
        shared.m_description = "$" + key + "_description";
        shared.m_itemType = type;
        shared.m_variants = variants;
        shared.m_icons = Enumerable.Range(0, Math.Max(1, variants)).Select(i => new Sprite { name = prefabName + "_icon" + i }).ToArray();
        shared.m_maxStackSize = type == ItemDrop.ItemData.ItemType.Material ? 50 : 1;
        drop.m_itemData.m_dropPrefab = go;
        return go;
    }

    public static CraftingStation Station(string prefabName, string displayName, int level = 1)
    {
        var go = new GameObject(prefabName);
        go.SetActive(false);
        var station = go.AddComponent<CraftingStation>();
        string key = "piece_" + prefabName.ToLowerInvariant();
        Localization.instance.AddWord(key, displayName);
        station.m_name = "$" + key;
        station.m_level = level;
        return station;
    }

    public static Recipe Recipe(GameObject item, CraftingStation station, params (GameObject item, int amount)[] resources)
    {
        var recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = "Recipe_" + item.name;
        recipe.m_item = item.GetComponent<ItemDrop>();
        recipe.m_craftingStation = station;
        recipe.m_resources = resources.Select(r => new Piece.Requirement
        {
            m_resItem = r.item.GetComponent<ItemDrop>(), m_amount = r.amount, m_amountPerLevel = r.amount
        }).ToArray();
        return recipe;
    }

    static GameObject Root(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    // A child rect placed from its parent's top-left corner (x right, y down).
    static RectTransform Node(string name, Transform parent, float x, float y, float w, float h, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
        rt.anchoredPosition = new Vector2(x, -y);
        rt.sizeDelta = new Vector2(w, h);
        foreach (var t in components) go.AddComponent(t);
        return rt;
    }

    static RectTransform Fill(string name, Transform parent, params Type[] components)
    {
        var rt = Node(name, parent, 0f, 0f, 0f, 0f, components);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
        return rt;
    }

    static TextMeshProUGUI Text(string name, Transform parent, float x, float y, float w, float h, string text = "")
    {
        var t = Node(name, parent, x, y, w, h).gameObject.AddComponent<TextMeshProUGUI>();
        t.font = s_font;
        t.text = text;
        return t;
    }

    static Image Img(string name, Transform parent, float x, float y, float w, float h) =>
        Node(name, parent, x, y, w, h).gameObject.AddComponent<Image>();

    static Button Btn(string name, Transform parent, float x, float y, float w, float h, string label)
    {
        var rt = Node(name, parent, x, y, w, h, typeof(Image), typeof(Button));
        var text = Text("Text", rt, 0f, 0f, w, h, label);
        text.alignment = TextAlignmentOptions.Center;
        return rt.GetComponent<Button>();
    }

    static Scrollbar Scroll(string name, Transform parent, float x, float y, float w, float h)
    {
        var rt = Node(name, parent, x, y, w, h, typeof(Scrollbar));
        Fill("Sliding Area", rt, typeof(Image));
        return rt.GetComponent<Scrollbar>();
    }

    public static void Build(IEnumerable<GameObject> items, IEnumerable<Recipe> recipes, IEnumerable<CraftingStation> stations)
    {
        var itemList = items?.ToList() ?? new List<GameObject>();
        var stationList = stations?.ToList() ?? new List<CraftingStation>();
        s_font = TMP_Settings.defaultFontAsset;
        if (!s_font)
        {
            s_font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            s_font.name = "DefaultFont";
            TMP_Settings.defaultFontAsset = s_font;
        }
        var loc = Localization.instance;
        loc.AddWord("inventory_craftbutton", "Craft");
        loc.AddWord("inventory_upgradebutton", "Upgrade");

        var objectDB = Root("_ObjectDB", typeof(ObjectDB)).GetComponent<ObjectDB>();
        objectDB.m_items = new List<GameObject>(itemList);
        objectDB.m_recipes = recipes?.ToList() ?? new List<Recipe>();
        var scene = Root("_ZNetScene", typeof(ZNetScene)).GetComponent<ZNetScene>();
        scene.m_prefabs = itemList.Concat(stationList.Where(s => s).Select(s => s.gameObject)).ToList();
        var net = Root("_ZNet", typeof(ZNet)).GetComponent<ZNet>();
        net.m_isServer = true;
        var zone = Root("_ZoneSystem", typeof(ZoneSystem));
        var player = Root("Player", typeof(Player)).GetComponent<Player>();
        player.m_playerID = 1;
        player.m_playerName = "Tester";

        var main = new GameObject("_GameMain", typeof(RectTransform));
        main.SetActive(false);
        var ingame = Fill("IngameGui", Fill("PixelFix", Fill("LoadingGUI", main.transform)));
        var screen = Fill("Inventory_screen", ingame);
        var root = Fill("root", screen);
        var crafting = Node("Crafting", root, 650f, 150f, 620f, 720f);
        crafting.gameObject.SetActive(false);

        var tabs = Node("TabsButtons", crafting, 10f, 10f, 300f, 40f);
        var tabCraft = Btn("Craft", tabs, 0f, 0f, 145f, 40f, "Craft");
        var tabUpgrade = Btn("Upgrade", tabs, 155f, 0f, 145f, 40f, "Upgrade");

        var recipeList = Node("RecipeList", crafting, 10f, 60f, 300f, 400f);
        var viewport = Fill("Recipes", recipeList);
        var listRoot = Node("ListRoot", viewport, 0f, 0f, 300f, 400f);
        var recipeScroll = Scroll("RecipeScroll", recipeList, 300f, 0f, 10f, 400f);

        var desc = Node("Decription", crafting, 330f, 60f, 280f, 560f);
        var name = Text("Name", desc, 80f, 10f, 190f, 30f);
        var icon = Img("Icon", desc, 10f, 10f, 64f, 64f);
        var craftType = Text("CraftType", desc, 80f, 45f, 190f, 25f);
        var description = Text("Description", desc, 10f, 80f, 260f, 300f);
        var reqs = Node("requirements", desc, 10f, 470f, 260f, 80f);
        var slots = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            var slot = Node("res_" + i, reqs, i * 65f, 0f, 60f, 80f);
            Img("res_icon", slot, 14f, 0f, 32f, 32f);
            Text("res_name", slot, 0f, 35f, 60f, 20f);
            Text("res_amount", slot, 0f, 55f, 60f, 20f);
            slots[i] = slot.gameObject;
        }

        var craftButton = Btn("CraftButton", crafting, 370f, 640f, 200f, 50f, "Craft");
        Node("gamepad_hint", craftButton.transform, 0f, 0f, 30f, 30f);
        craftButton.gameObject.AddComponent<UIGamePad>();

        var trophies = Scroll("TrophyListScroll", root, 10f, 150f, 10f, 400f);
        var armor = Text("Armor", root, 100f, 900f, 200f, 30f, "0");
        var grid = Node("ContainerGrid", root, 100f, 150f, 500f, 300f, typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        var tooltip = new GameObject("InventoryTooltip", typeof(RectTransform));
        tooltip.SetActive(false);
        Text("Topic", tooltip.transform, 0f, 0f, 250f, 30f);
        Text("Text", tooltip.transform, 0f, 30f, 250f, 170f);
        var gridElement = new GameObject("InventoryElement", typeof(RectTransform));
        gridElement.SetActive(false);
        gridElement.AddComponent<UITooltip>().m_tooltipPrefab = tooltip;
        grid.m_elementPrefab = gridElement;

        var element = new GameObject("RecipeElement", typeof(RectTransform));
        element.SetActive(false);
        var ert = (RectTransform)element.transform;
        ert.anchorMin = ert.anchorMax = ert.pivot = new Vector2(0f, 1f);
        ert.sizeDelta = new Vector2(290f, 30f);
        element.AddComponent<Image>();
        element.AddComponent<Button>();
        Img("icon", ert, 2f, 1f, 28f, 28f);
        Text("name", ert, 36f, 0f, 220f, 30f);
        Text("QualityLevel", ert, 260f, 0f, 28f, 30f).gameObject.SetActive(false);
        Img("selected", ert, 0f, 0f, 290f, 30f).gameObject.SetActive(false);

        var gui = screen.gameObject.AddComponent<InventoryGui>();
        gui.m_crafting = crafting;
        gui.m_recipeListRoot = listRoot;
        gui.m_recipeListScroll = recipeScroll;
        gui.m_recipeElementPrefab = element;
        gui.m_recipeName = name;
        gui.m_recipeDecription = description;
        gui.m_recipeIcon = icon;
        gui.m_itemCraftType = craftType;
        gui.m_craftButton = craftButton;
        gui.m_armor = armor;
        gui.m_containerGrid = grid;
        gui.m_trophyListScroll = trophies;
        gui.m_tabCraft = tabCraft;
        gui.m_tabUpgrade = tabUpgrade;
        gui.m_recipeRequirementList = slots;

        Fill("Tutorial", ingame);
        var hudRt = Fill("HUD", ingame);
        var hudRoot = Fill("hudroot", hudRt);
        hudRt.gameObject.AddComponent<Hud>().m_rootObject = hudRoot.gameObject;
        Fill("Minimap", ingame, typeof(Minimap));
        Fill("Menu", ingame, typeof(Menu));

        objectDB.gameObject.SetActive(true);
        scene.gameObject.SetActive(true);
        net.gameObject.SetActive(true);
        zone.SetActive(true);
        player.gameObject.SetActive(true);
        main.SetActive(true);
    }

    public static void OpenAt(CraftingStation station)
    {
        Player.m_localPlayer.m_currentStation = station;
        InventoryGui.instance.Show(null);
    }

    public static void Give(string prefabName, int amount) =>
        Player.m_localPlayer.GetInventory().AddItem(prefabName, amount, 1, 0, 0L, "");
}
