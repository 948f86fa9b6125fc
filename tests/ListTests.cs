/*
 * Checks the paged recipe grid: sorting by craftability and shown name, page buttons, mouse wheel
 * and gamepad navigation, resets on reopen, the upgrade tab, grid settings from config, and reuse
 * of the sorted list. Rows and Sel read recipe names from InventoryGui, and Page reads the pager
 * text. Grid size lives in RecipeListFixer's statics, so tests that change the config or Columns
 * call Regrid afterwards in finally blocks, leaving later tests with the default grid.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using AlnoRa.Patches;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace AlnoRa.Tests;

public class ListTests
{
    const string P = "Pagination_Horizontal/Pagination/";
    static InventoryGui G => InventoryGui.instance;
    static string Page => TestWorld.Text(P + "PageText");
    /// <summary>
    /// Drops the first seven characters of each recipe name, so "Recipe_Item05" gives "Item05"; Sel
    /// is null when no recipe is selected.
    /// </summary>
    static string[] Rows => G.m_availableRecipes.Select(p => p.Recipe.name.Substring(7)).ToArray();
    static string Sel => G.m_selectedRecipe.Recipe?.name.Substring(7);
    /// <summary>
    /// Seq(0, 3) gives "Item00,Item01,Item02".
    /// </summary>
    static string Seq(int from, int n) => string.Join(",", Enumerable.Range(from, n).Select(i => $"Item{i:00}"));

    static void Pad(string button)
    {
        // Presses a ZInput button and runs a frame so the gamepad handling sees it.
        ZInput.PressButton(button);
        Engine.Frame();
    }

    // Re-runs RecipeListFixer's static initialisers (reflection Invoke does not re-run them).
    static void Regrid()
    {
        // The owner type together with skipVisibility set to true lets the dynamic method call the
        // class's type initializer.
        var dm = new DynamicMethod("regrid", null, Type.EmptyTypes, typeof(RecipeListFixer), true);
        var il = dm.GetILGenerator();
        il.Emit(OpCodes.Call, typeof(RecipeListFixer).TypeInitializer);
        il.Emit(OpCodes.Ret);
        dm.Invoke(null, null);
    }

    [Fact]
    public void CraftTabShowsCraftableFirstThenLocalizedNameThenVariant()
    {
        TestWorld.Load();
        var w = TestWorld.Simple(18);
        // Axe has two variants shown as "Mace"; Bow is shown as "anvil" but needs Stone, which the
        // player does not have.
        w.Items["Axe"] = GameWorld.Item("Axe", "Mace", ItemType.OneHandedWeapon, 2);
        w.Recipe("Axe", ItemType.OneHandedWeapon, ("Wood", 1));
        w.Items["Bow"] = GameWorld.Item("Bow", "anvil", ItemType.Bow);
        w.Recipe("Bow", ItemType.Bow, ("Stone", 1));
        w.Open(("Wood", 5));
        Assert.Equal("Page 1/2", Page);
        // Craftable rows come first, sorted by shown name: Item00 to Item17, then Axe and Axe_var1
        // as "Mace". The uncraftable Bow lands on page 2 even though "anvil" would sort first.
        Assert.Equal(Seq(0, 18) + ",Axe,Axe_var1", string.Join(",", Rows));
        TestWorld.Click(P + "PageNext");
        Assert.Equal(new[] { "Bow" }, Rows);
    }

    [Fact]
    public void VanillaSortNoLongerReordersTheList()
    {
        TestWorld.Load();
        var w = TestWorld.Simple(4);
        // Sort weights from 4 down to 1 would reverse the list, but it must stay in name order.
        for (int i = 0; i < 4; i++) w.Recipes[i].m_listSortWeight = 4 - i;
        w.Open(("Wood", 5));
        Assert.Equal(Seq(0, 4), string.Join(",", Rows));
    }

    [Fact]
    public void PageButtonsAndWheelFlipWithinRangeAndReopenResets()
    {
        TestWorld.Load();
        TestWorld.Simple(45).Open(("Wood", 5));
        // 45 recipes make three pages of 20. Previous on page 1 and Next on page 3 stay put, and
        // page 3 holds Item40 to Item44.
        TestWorld.Click(P + "PagePrevious");
        Assert.Equal("Page 1/3", Page);
        for (int i = 0; i < 3; i++) TestWorld.Click(P + "PageNext");
        Assert.Equal("Page 3/3", Page);
        Assert.Equal(Seq(40, 5), string.Join(",", Rows));

        Engine.Frame(1f);
        // The wheel counts only over the list, where scrolling up moves to the previous page. A
        // second move 0.05 seconds later is ignored, while a move down after another 0.1 seconds
        // goes forward.
        Input.SetAxis("Mouse ScrollWheel", 1f);
        Engine.Frame();
        Assert.Equal("Page 3/3", Page);
        var c = new Vector3[4];
        ((RectTransform)G.m_crafting.Find("RecipeList/Recipes")).GetWorldCorners(c);
        Input.SetMousePosition((c[0] + c[2]) * 0.5f);
        Input.SetAxis("Mouse ScrollWheel", 1f);
        Engine.Frame();
        Assert.Equal("Page 2/3", Page);
        Assert.Equal("Item20", Rows[0]);
        Input.SetAxis("Mouse ScrollWheel", 1f);
        Engine.Frame(0.05f);
        Assert.Equal("Page 2/3", Page);
        Engine.Frame(0.1f);
        Input.SetAxis("Mouse ScrollWheel", -1f);
        Engine.Frame();
        Assert.Equal("Page 3/3", Page);

        // Reopening the inventory returns to page 1 and clears the search field.
        G.Hide();
        G.Show(null);
        Assert.Equal("Page 1/3", Page);
        PaginatorPatches.CraftingWindowInputField.text = "item4";
        G.Hide();
        G.Show(null);
        Assert.Equal("", PaginatorPatches.CraftingWindowInputField.text);
        Assert.Equal("Page 1/3", Page);
    }

    [Fact]
    public void RefreshWhileCraftingKeepsTheSelectedRecipe()
    {
        TestWorld.Load();
        TestWorld.Simple(25).Open(("Wood", 5));
        // Selecting row 5 and then flipping the page selects the new page's first row, Item20.
        G.SetRecipe(5, false);
        TestWorld.Click(P + "PageNext");
        Assert.Equal("Item20", Sel);
        TestWorld.Click(P + "PagePrevious");
        G.SetRecipe(5, false);
        // While crafting, a page flip keeps Item05 selected, and after 30 frames one Item05 has
        // been made.
        TestWorld.Click("Crafting/CraftButton");
        TestWorld.Click(P + "PageNext");
        Assert.Equal("Item05", Sel);
        for (int i = 0; i < 30; i++) Engine.Frame();
        Assert.Equal(1, Player.m_localPlayer.GetInventory().CountItems("$item_item05"));
    }

    [Fact]
    public void UpgradeTabPagesUpgradableItemsWithQuality()
    {
        TestWorld.Load();
        var w = TestWorld.Simple(3);
        // Item00 and Item01 can be upgraded to quality 3 and Item02 cannot. The 22 items given
        // alternate between Item00 and Item01, and the last one, an Item01, is set to quality 2.
        foreach (var n in new[] { "Item00", "Item01" }) w.Items[n].GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality = 3;
        w.Open(("Wood", 5), ("Item02", 1));
        for (int i = 0; i < 22; i++) GameWorld.Give($"Item0{i % 2}", 1);
        Player.m_localPlayer.GetInventory().GetAllItems().Last().m_quality = 2;
        TestWorld.Click("Crafting/TabsButtons/Upgrade");
        // 22 upgradable rows fill a page of 20 and a page of 2; page 2 holds two Item01 rows
        // showing qualities 1 and 2.
        Assert.Equal("Page 1/2", Page);
        Assert.Equal(20, Rows.Length);
        TestWorld.Click(P + "PageNext");
        Assert.Equal("Page 2/2", Page);
        Assert.Equal(new[] { "Item01", "Item01" }, Rows);
        var q = G.m_availableRecipes.Select(p => p.InterfaceElement.transform.Find("QualityLevel")).ToArray();
        Assert.All(q, t => Assert.True(t.gameObject.activeSelf));
        Assert.Equal(new[] { "1", "2" }, q.Select(t => t.GetComponent<TMP_Text>().text));
    }

    [Fact]
    public void ConfigSetsGridAndPaginatorOffHidesIt()
    {
        try
        {
            // Each case edits one config line, reloads and regrids. Large gives 82-pixel cells,
            // gap 6 and 3 columns with 12 rows a page; VanillaLike gives 273 by 40 cells, gap 5
            // and one column with 9 rows a page.
            foreach (var (from, to, cell, gap, cols, rows) in new[]
                     { ("GridSizeOption = Medium", "GridSizeOption = Large", new Vector2(82, 82), 6, 3, 4), ("VanillaLike = Off", "VanillaLike = On", new Vector2(273, 40), 5, 1, 9) })
            {
                TestWorld.Load();
                File.WriteAllText(TestWorld.ConfigFile, File.ReadAllText(TestWorld.ConfigFile).Replace(from, to));
                TestWorld.Load(keepFiles: true);
                Regrid();
                TestWorld.Simple(30).Open(("Wood", 5));
                var grid = G.m_recipeListRoot.GetComponent<GridLayoutGroup>();
                Assert.Equal((cell, new Vector2(gap, gap), cols), (grid.cellSize, grid.spacing, grid.constraintCount));
                Assert.Equal(cols * rows, Rows.Length);
            }
            // With Paginator off, the paginator object stays inactive.
            File.WriteAllText(TestWorld.ConfigFile, File.ReadAllText(TestWorld.ConfigFile).Replace("Paginator = On", "Paginator = Off"));
            TestWorld.Load(keepFiles: true);
            TestWorld.Simple(3).Open();
            Assert.False(PaginatorPatches.CraftingWindowPaginator.activeSelf);
        }
        finally
        {
            // Reloading the default config and regridding restore the static grid for later tests.
            TestWorld.Load();
            Regrid();
        }
    }

    [Fact]
    public void GamepadMovesByRowAndCellAndFlipsPages()
    {
        TestWorld.Load();
        TestWorld.Simple(25).Open(("Wood", 5));
        // Down and up move four cells: down from Item01 reaches Item05 and up from it reaches
        // Item01 again. Up from Item01 reaches Item00, where left and up both stay.
        G.SetRecipe(1, false);
        foreach (var (b, page, sel) in new[]
                 {
                     ("JoyDPadDown", 1, 5), ("JoyLStickRight", 1, 6), ("JoyDPadLeft", 1, 5), ("JoyLStickUp", 1, 1), ("JoyDPadUp", 1, 0),
                     ("JoyDPadLeft", 1, 0), ("JoyDPadUp", 1, 0)
                 })
        {
            Pad(b);
            Assert.Equal((page, $"Item{sel:00}"), (PaginatorPatches.CraftingWindowPage, Sel));
        }
        G.SetRecipe(17, false);
        // Down from Item17 reaches Item21 on page 2, and up returns to it. Right past Item19 flips
        // to Item20 and left comes back, then down from Item19 gives Item23.
        foreach (var (b, page, sel) in new[] { ("JoyDPadDown", 2, 21), ("JoyDPadUp", 1, 17), ("JoyDPadRight", 1, 18), ("JoyDPadRight", 1, 19), ("JoyDPadRight", 2, 20), ("JoyDPadLeft", 1, 19), ("JoyDPadDown", 2, 23) })
        {
            Pad(b);
            Assert.Equal((page, $"Item{sel:00}"), (PaginatorPatches.CraftingWindowPage, Sel));
        }
        // There is no row four ahead of Item23, so down stops on the last row, Item24.
        Pad("JoyDPadDown");
        Assert.Equal((2, "Item24"), (PaginatorPatches.CraftingWindowPage, Sel));
    }

    [Fact]
    public void PageIsClampedWhenTheListShrinksAndPerPageBelowOneGives13()
    {
        TestWorld.Load();
        var w = TestWorld.Simple(45);
        w.Open(("Wood", 5));
        TestWorld.Click(P + "PageNext");
        TestWorld.Click(P + "PageNext");
        // Removing 30 of 45 recipes while on page 3 clamps to page 1 of 1 with 15 rows.
        ObjectDB.instance.m_recipes.RemoveRange(10, 30);
        G.UpdateCraftingPanel();
        Assert.Equal("Page 1/1", Page);
        Assert.Equal(15, Rows.Length);
        try
        {
            // Columns set to 0 gives 13 rows per page, so 15 rows need two pages; Regrid restores
            // Columns afterwards.
            RecipeListFixer.Columns = 0;
            G.UpdateCraftingPanel();
            Assert.Equal("Page 1/2", Page);
            Assert.Equal(13, Rows.Length);
        }
        finally { Regrid(); }
    }

    [Fact]
    public void SortedListIsReusedOnlyForOnePageFlip()
    {
        TestWorld.Load();
        var w = TestWorld.Simple(25);
        w.Open(("Wood", 5));
        TestWorld.Click(P + "PageNext");
        // After renaming item00 to "Zzz", flipping back reuses the sorted list, so Item00 stays
        // first. A panel update then re-sorts, which moves Item00 to the end of page 2.
        Localization.instance.AddWord("item_item00", "Zzz");
        TestWorld.Click(P + "PagePrevious");
        Assert.Equal("Item00", Rows[0]);
        G.UpdateCraftingPanel();
        Assert.Equal("Item01", Rows[0]);
        TestWorld.Click(P + "PageNext");
        Assert.Equal("Item21,Item22,Item23,Item24,Item00", string.Join(",", Rows));
        // A recipe added before the second flip shows up first, so the cached list served only one
        // flip.
        ObjectDB.instance.m_recipes.Add(GameWorld.Recipe(GameWorld.Item("Aaa", "Aaa", ItemType.Tool), w.Workbench, (w.Items["Wood"], 1)));
        TestWorld.Click(P + "PagePrevious");
        Assert.Equal("Aaa", Rows[0]);
    }
}
