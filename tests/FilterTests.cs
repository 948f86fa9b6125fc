/*
 * Exercises recipe list filtering: text search in plain, "!" and "@" forms, the quick-filter
 * button row, the advanced filters overlay with its dropdowns, FilterManager.Classify, and filters
 * on station and stats. Click, Type and Pick drive the UI and run one frame each, so the list
 * refreshes before rows are read. Pick opens the overlay when it is closed and relies on each
 * dropdown sitting right after its header in the column. Search and several filters are checked in
 * both the craft and upgrade tabs.
 */
using System.Linq;
using AlnoRa.Patches.Filtering;
using AlnoRa.RecipeTracking.Favoriting;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace AlnoRa.Tests;

public class FilterTests
{
    private static string Rows() => string.Join(",", TestWorld.RowNames());
    private static string Page => TestWorld.Text("Pagination_Horizontal/Pagination/PageText");
    /// <summary>
    /// List column inside the advanced filters overlay, holding header rows and their dropdowns.
    /// </summary>
    private static Transform Col => GameObject.Find("AAA_AdvancedFiltersOverlay/Viewport/Columns/LeftScroll/LeftViewport/ListCol").transform;
    /// <summary>
    /// Counts only children whose names end in "_Dropdown", so i is the dropdown's group index, not
    /// its sibling index.
    /// </summary>
    private static Transform Dropdown(int i) => Col.Cast<Transform>().Where(t => t.name.EndsWith("_Dropdown")).ElementAt(i);
    private static string OpenDropdowns() => string.Join(",", Col.Cast<Transform>().Where(t => t.name.EndsWith("_Dropdown") && t.gameObject.activeSelf).Select(t => t.name));

    private static void Type(string text)
    {
        GameObject.Find("Pagination_Horizontal/SearchField").GetComponent<TMP_InputField>().text = text;
        Engine.Frame();
    }

    /// <summary>
    /// Calls every IPointerClickHandler on the component with the given button and then runs a
    /// frame, so right clicks can be sent as well as left ones.
    /// </summary>
    private static void Click(Component c, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
    {
        foreach (IPointerClickHandler h in c.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(null) { button = button });
        Engine.Frame();
    }

    /// <summary>
    /// Opens the overlay if needed, clicks the header just before the group's dropdown to open it,
    /// then clicks the option row named "Row_" plus the option.
    /// </summary>
    private static void Pick(int group, string option)
    {
        if (!AdvancedFiltersOverlay.IsOpen) Click(FavoriteManager.advancedFiltersButton);
        Transform dd = Dropdown(group);
        Click(Col.GetChild(dd.GetSiblingIndex() - 1));
        Click(dd.Find("Row_" + option));
    }

    [Fact]
    public void SearchKeepsByNamePrefabDescriptionIngredientsOrModAndPagesFollowInBothTabs()
    {
        TestWorld.Load();
        TestWorld w = TestWorld.Simple(25);
        // AxeBronze is loaded from asset bundle "mod", has the description "A sharp edge" and
        // costs Wood and Stone. With every recipe at max quality 3 and one of each item held, both
        // tabs list 26 rows, which makes two pages of 20.
        GameObject axe = w.Items["AxeBronze"] = GameWorld.Item("AxeBronze", "Bronze axe", ItemType.OneHandedWeapon, 1, "A sharp edge");
        AssetBundle.Create("mod", axe).LoadAsset<GameObject>("AxeBronze");
        w.Recipe("AxeBronze", ItemType.OneHandedWeapon, ("Wood", 1), ("Stone", 1));
        foreach (Recipe r in w.Recipes) r.m_item.m_itemData.m_shared.m_maxQuality = 3;
        InventoryGui gui = w.Open(w.Recipes.Select(r => (r.m_item.name, 1)).Append(("Wood", 99)).Append(("Stone", 9)).ToArray());
        foreach (bool upgrade in new[] { false, true })
        {
            if (upgrade) Click(gui.m_tabUpgrade);
            Assert.Equal(upgrade, gui.InUpradeTab());
            Type("");
            Assert.Equal("Page 1/2", Page);
            Type("item2");
            Assert.Equal("item20,item21,item22,item23,item24", Rows());
            Assert.Equal("Page 1/1", Page);
            // Each of these must find only the axe: its prefab name, a description word, "!" with
            // name words, "!" with both ingredients, and "@tests".
            foreach (string text in new[] { "axebronze", "sharp", "!axe bronze", "!stone wood", "@tests" })
            {
                Type(text);
                Assert.Equal("axebronze", Rows());
            }
            // "!bronze wood" and "@other" must both leave no rows.
            foreach (string text in new[] { "!bronze wood", "@other" })
            {
                Type(text);
                Assert.Equal("", Rows());
            }
        }
    }

    [Fact]
    public void QuickFiltersNarrowAddGlowGoToPageOneRightClickLeavesOneAndLastOffGivesAll()
    {
        TestWorld.Load();
        TestWorld w = TestWorld.Simple(25);
        // Bread (food 5, Consumable) and Helmet both cost Wood, so every row is craftable with the
        // Wood held.
        w.Recipe("Bread", ItemType.Consumable, ("Wood", 1)).m_item.m_itemData.m_shared.m_food = 5;
        w.Recipe("Helmet", ItemType.Helmet, ("Wood", 1));
        w.Open(("Wood", 99));
        Transform row = GameObject.Find("AAA_FilterRow").transform;
        string Glows() => string.Join(",", row.Cast<Transform>().Where(t => t.Find("Glow").gameObject.activeSelf).Select(t => t.name));
        // The quick-filter row holds these eight buttons in this order, none of them glowing at
        // the start.
        Assert.Equal("Weapon,Bow,Ammo,Shield,Armor,Tools,Food,Material", string.Join(",", row.Cast<Transform>().Select(t => t.name)));
        Assert.Equal("", Glows());

        TestWorld.Click("Pagination_Horizontal/Pagination/PageNext");
        Assert.Equal("Page 2/2", Page);
        // Clicking a filter from page 2 returns to page 1 and lights its button; Weapon leaves
        // bread out.
        Click(row.Find("Weapon"));
        Assert.Equal("Page 1/2", Page);
        Assert.Equal("Weapon", Glows());
        Assert.DoesNotContain("bread", Rows());

        // A second left click adds Food, so bread joins the weapon rows and sorts first.
        Click(row.Find("Food"));
        Assert.Equal("Weapon,Food", Glows());
        Assert.StartsWith("bread,item00", Rows());

        // A right click leaves only Armor on, so the mask is Armor alone and only helmet shows.
        Click(row.Find("Armor"), PointerEventData.InputButton.Right);
        Assert.Equal("Armor", Glows());
        Assert.Equal("helmet", Rows());
        Assert.Equal(ItemTypeMask.Armor, FilterManager.ActiveMask);

        // Turning off the last filter clears all glows and sets the mask back to All, which shows
        // two pages again.
        Click(row.Find("Armor"));
        Assert.Equal("", Glows());
        Assert.Equal(ItemTypeMask.All, FilterManager.ActiveMask);
        Assert.Equal("Page 1/2", Page);
    }

    [Fact]
    public void AdvancedFiltersOverlayCoversListOpensOneDropdownFiltersSortsResetsAndConfirms()
    {
        TestWorld.Load();
        TestWorld w = TestWorld.Simple(2);
        // Two helmets with armor 2 and 8 let the armor sort be checked.
        w.Recipe("HelmA", ItemType.Helmet, ("Wood", 1)).m_item.m_itemData.m_shared.m_armor = 2;
        w.Recipe("HelmB", ItemType.Helmet, ("Wood", 1)).m_item.m_itemData.m_shared.m_armor = 8;
        InventoryGui gui = w.Open(("Wood", 9));
        // The button in the right filter row opens the overlay, which shares the recipe list
        // root's parent and hides that root.
        Button button = FavoriteManager._rightFilterRow.GetComponentInChildren<Button>();
        Click(button);
        Transform overlay = GameObject.Find("AAA_AdvancedFiltersOverlay").transform;
        Assert.Same(gui.m_recipeListRoot.parent, overlay.parent);
        Assert.False(gui.m_recipeListRoot.gameObject.activeSelf);

        // Header rows are all named "Row_"; their starting labels are kept to compare after Reset.
        var heads = Col.Cast<Transform>().Where(t => t.name == "Row_").ToList();
        string Labels() => string.Join("|", heads.Select(h => h.GetComponentInChildren<TMP_Text>().text));
        string start = Labels();
        // Opening the armor header closes the item-type dropdown, so at most one dropdown is open,
        // and each one sits right after its header.
        Click(heads[0]);
        Assert.Equal("$aaa_itemtype_button_Dropdown", OpenDropdowns());
        Assert.Equal(heads[0].GetSiblingIndex() + 1, Dropdown(0).GetSiblingIndex());
        Click(heads[3]);
        Assert.Equal("$item_armor_Dropdown", OpenDropdowns());
        Assert.Equal("High to low", Dropdown(3).Find("Row_$aaa_button_sort_highlow").GetComponentInChildren<TMP_Text>().text);
        // The first two children of the top bar are Reset and Confirm.
        Assert.Equal("Reset,Confirm", string.Join(",", overlay.Find("Viewport/TopBar").Cast<Transform>().Take(2).Select(t => t.GetComponentInChildren<TMP_Text>().text)));

        // Picking an option closes its dropdown and writes the choice into the header label.
        Pick(0, "Helmet");
        Assert.Equal("", OpenDropdowns());
        Assert.Contains("Helmet", heads[0].GetComponentInChildren<TMP_Text>().text);
        Assert.Equal("helma,helmb", Rows());
        // High to low by armor puts helmb (8) before helma (2).
        Pick(3, "$aaa_button_sort_highlow");
        Assert.Contains(Localization.instance.Localize("$aaa_button_sort_highlow"), heads[3].GetComponentInChildren<TMP_Text>().text);
        Assert.Equal("helmb,helma", Rows());

        // Reset restores the starting labels and all four rows. Confirm then closes the overlay
        // and shows the list again, and the button reopens it.
        Click(overlay.Find("Viewport/TopBar").GetChild(0));
        Assert.Equal(start, Labels());
        Assert.Equal("helma,helmb,item00,item01", Rows());
        Click(overlay.Find("Viewport/TopBar").GetChild(1));
        Assert.False(AdvancedFiltersOverlay.IsOpen);
        Assert.True(gui.m_recipeListRoot.gameObject.activeSelf);
        Click(button);
        Assert.True(AdvancedFiltersOverlay.IsOpen);
    }

    [Fact]
    public void ClassifyPutsFoodFirstThenFollowsItsOrder()
    {
        TestWorld.Load();
        // A Consumable counts as Food only with foodEitr above 0 (1 here) and stays Undefined with
        // 0. Shoulder and Utility both map to Armor, and None maps to Undefined.
        foreach (var (type, eitr, want) in new[]
                 {
                     (ItemType.Consumable, 1f, ItemTypeMask.Food), (ItemType.Consumable, 0f, ItemTypeMask.Undefined),
                     (ItemType.Material, 0f, ItemTypeMask.Material), (ItemType.Bow, 0f, ItemTypeMask.Bow),
                     (ItemType.Shoulder, 0f, ItemTypeMask.Armor), (ItemType.Utility, 0f, ItemTypeMask.Armor),
                     (ItemType.AmmoNonEquipable, 0f, ItemTypeMask.Ammo), (ItemType.TwoHandedWeapon, 0f, ItemTypeMask.Weapon),
                     (ItemType.Shield, 0f, ItemTypeMask.Shield), (ItemType.Tool, 0f, ItemTypeMask.Tools), (ItemType.None, 0f, ItemTypeMask.Undefined)
                 })
        {
            Recipe r = GameWorld.Recipe(GameWorld.Item("X" + type, "x", type), null);
            r.m_item.m_itemData.m_shared.m_foodEitr = eitr;
            Assert.Equal(want, FilterManager.Classify(r));
        }
        // A null recipe gives Undefined instead of throwing.
        Assert.Equal(ItemTypeMask.Undefined, FilterManager.Classify(null));
    }

    [Fact]
    public void BangWithoutTermsKeepsAllAndAtWithoutKnownAssemblyKeepsNoneInBothTabs()
    {
        TestWorld.Load();
        TestWorld w = TestWorld.Simple(3);
        foreach (Recipe r in w.Recipes) r.m_item.m_itemData.m_shared.m_maxQuality = 2;
        InventoryGui gui = w.Open(("Wood", 9), ("Item00", 1), ("Item01", 1), ("Item02", 1));
        foreach (bool upgrade in new[] { false, true })
        {
            if (upgrade) Click(gui.m_tabUpgrade);
            // "! " with no terms keeps every row, and a bare "@" keeps none with one page, in the
            // craft and upgrade tabs alike.
            Type("! ");
            Assert.Equal("item00,item01,item02", Rows());
            Type("@");
            Assert.Equal("", Rows());
            Assert.Equal("Page 1/1", Page);
        }
    }

    [Fact]
    public void StationFiltersNeedNoCostAndBlockDamageFoodFiltersNarrowAndSort()
    {
        TestWorld.Load();
        // Five recipes are made in this order: ShieldA (block 30), ShieldB (block 10), Soup
        // (stamina 5), Stew (stamina 40) and Sword (slash 5). ShieldA needs station level 5 and
        // Sword has no station.
        TestWorld w = new();
        w.Item("Wood");
        ItemDrop.ItemData.SharedData S(string n, ItemType t) => w.Recipe(n, t, ("Wood", 1)).m_item.m_itemData.m_shared;
        S("ShieldA", ItemType.Shield).m_blockPower = 30;
        S("ShieldB", ItemType.Shield).m_blockPower = 10;
        S("Soup", ItemType.Consumable).m_foodStamina = 5;
        S("Stew", ItemType.Consumable).m_foodStamina = 40;
        S("Sword", ItemType.OneHandedWeapon).m_damages.m_slash = 5;
        w.Recipes[0].m_minStationLevel = 5;
        w.Recipes[4].m_craftingStation = null;
        InventoryGui gui = w.Open(("Wood", 9));
        string all = Rows();

        // Station level "5+" changes nothing until the player has no placement cost; after a panel
        // update only shielda remains.
        Pick(2, "5+");
        Assert.Equal(all, Rows());
        Player.m_localPlayer.m_noPlacementCost = true;
        gui.UpdateCraftingPanel();
        Assert.Equal("shielda", Rows());
        // Workbench leaves four rows and drops the stationless sword. Clearing noPlacementCost
        // brings every row back, even though the filter is still set.
        Pick(2, "$aaa_any_button");
        Pick(1, "Workbench");
        Assert.DoesNotContain("sword", Rows());
        Assert.Equal(4, TestWorld.RowNames().Count);
        Player.m_localPlayer.m_noPlacementCost = false;
        gui.UpdateCraftingPanel();
        Assert.Equal(all, Rows());

        // Sorting by block, low to high, lists only the shields, with shieldb first.
        Pick(4, "$aaa_button_sort_lowhigh");
        Assert.Equal("shieldb,shielda", Rows());
        Pick(4, "$aaa_any_button");
        // Slash keeps the sword alone; stamina lists the foods with stew (40) before soup (5).
        Pick(5, "$inventory_slash");
        Assert.Equal("sword", Rows());
        Pick(5, "$radial_all");
        Pick(6, "$item_food_stamina");
        Assert.Equal("stew,soup", Rows());
    }
}
