/*
 * Checks the variant recipes the plug-in derives from items with more than one icon. Extra recipes
 * are added at ObjectDB wake, one for each further icon. The craft tab shows and crafts the chosen
 * variant, and the upgrade tab lists only the base recipe, showing each owned item's own icon.
 * Capes builds the shared world: a Cape with three icons and a two-wood recipe. Further items are
 * added per test before Open.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace AlnoRa.Tests;

public class VariantTests
{
    static TestWorld Capes(int maxQuality = 1)
    {
        TestWorld.Load();
        var w = new TestWorld();
        w.Item("Wood");
        // The three icons should yield _var1 and _var2 beside the base recipe. maxQuality is
        // raised only where upgrades are tested.
        w.Item("Cape", ItemType.Shoulder, 3).GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality = maxQuality;
        w.Recipe("Cape", ItemType.Shoulder, ("Wood", 2));
        return w;
    }

    static InventoryGui.RecipeDataPair Row(string recipe) => InventoryGui.instance.m_availableRecipes.Single(p => p.Recipe.name == recipe);
    static string Icon(GameObject row) => row.transform.Find("icon").GetComponent<Image>().sprite.name;
    static string Name(GameObject row) => row.transform.Find("name").GetComponent<TMP_Text>().text;
    /// <summary>
    /// Reads everything from the first _var recipe to the end, so it relies on added recipes
    /// following all original ones.
    /// </summary>
    static string[] Added() => ObjectDB.instance.m_recipes.Skip(ObjectDB.instance.m_recipes.FindIndex(r => r.name.Contains("_var"))).Select(r => r.name).ToArray();

    [Fact]
    public void ObjectDbAwakeAddsOneRecipePerFurtherVariantWithItsOwnRequirements()
    {
        var w = Capes();
        w.Recipe("Single", ItemType.Helmet, ("Wood", 1));
        // Single and Plain show that items without extra icons gain no variant recipes.
        w.Item("Plain", ItemType.Helmet, 2).GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new Sprite[0];
        w.Recipe("Plain", ItemType.Helmet, ("Wood", 1));
        w.Open();
        Assert.Equal(new[] { "Recipe_Cape_var1", "Recipe_Cape_var2" }, Added());
        Recipe src = Row("Recipe_Cape").Recipe, v2 = Row("Recipe_Cape_var2").Recipe;
        // Each variant gets its own requirement objects with the same item and amount, while the
        // crafted item prefab stays shared.
        Assert.NotSame(src.m_resources[0], v2.m_resources[0]);
        Assert.Equal((src.m_resources[0].m_resItem, 2), (v2.m_resources[0].m_resItem, v2.m_resources[0].m_amount));
        Assert.Same(src.m_item, v2.m_item);
    }

    [Fact]
    public void MissingVariantIconOrIngredientsAddNoRecipeAndEveryVar1ComesBeforeAnyVar2()
    {
        var w = Capes();
        w.Item("Helm", ItemType.Helmet, 2);
        w.Recipe("Helm", ItemType.Helmet, ("Wood", 1));
        // A null second icon skips only _var1 for Gap. Helm adds only _var1, and Free, with no
        // ingredients, adds nothing.
        w.Item("Gap", ItemType.Helmet, 3).GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[1] = null;
        w.Recipe("Gap", ItemType.Helmet, ("Wood", 1));
        w.Item("Free", ItemType.Helmet, 2);
        w.Recipe("Free", ItemType.Helmet);
        w.Open();
        string[] added = Added();
        Assert.Equal(new[] { "Recipe_Cape_var1", "Recipe_Cape_var2", "Recipe_Gap_var2", "Recipe_Helm_var1" }, added.OrderBy(n => n));
        // Both _var1 recipes, Cape and Helm, must come first, before any _var2.
        Assert.True(added.TakeWhile(n => n.EndsWith("_var1")).Count() == 2, string.Join(",", added));
    }

    [Fact]
    public void CraftTabVariantRowShowsItsIconSelectsItsVariantAndCraftsIt()
    {
        var gui = Capes().Open(("Wood", 10));
        GameObject row = Row("Recipe_Cape_var2").InterfaceElement;
        Assert.Equal("Cape_icon2", Icon(row));
        // The row name ends with the variant index plus one, so variant 2 shows #3.
        Assert.EndsWith("#3</color></size>", Name(row));
        row.GetComponent<Button>().onClick.Invoke();
        // One frame runs so the selection takes effect before it is read.
        Engine.Frame();
        Assert.Equal(2, gui.m_selectedVariant);
        Assert.Equal("Cape #3", gui.m_recipeName.text);
        Assert.Equal("Cape_icon2", gui.m_recipeIcon.sprite.name);
        TestWorld.Click("Crafting/CraftButton");
        // Several frames give the craft time to finish before the inventory is checked.
        for (int i = 0; i < 30; i++) Engine.Frame();
        Assert.Equal(2, Player.m_localPlayer.GetInventory().GetAllItems().Single(i => i.m_shared.m_name == "$item_cape").m_variant);
        Assert.Equal("Cape #3", gui.m_recipeName.text);
    }

    [Fact]
    public void UpgradeTabListsNoVariantRecipesAndShowsEachItemsOwnVariantIcon()
    {
        var gui = Capes(3).Open();
        // Variant 7 is beyond the three icons and is expected to show the last one, Cape_icon2.
        foreach (int v in new[] { 1, 2, 7 })
            Player.m_localPlayer.GetInventory().AddItem("Cape", 1, 1, v, 1, "Tester");
        TestWorld.Click("Crafting/TabsButtons/Upgrade");
        Assert.All(gui.m_availableRecipes, p => Assert.Equal("Recipe_Cape", p.Recipe.name));
        Assert.Equal(new[] { "1 Cape_icon1", "2 Cape_icon2", "7 Cape_icon2" },
            gui.m_availableRecipes.Select(p => p.ItemData.m_variant + " " + Icon(p.InterfaceElement)).OrderBy(s => s));
    }

    [Fact]
    public void RerunningTheRowPostfixDoesNotStackTheVariantNumber()
    {
        var gui = Capes().Open();
        var row = Row("Recipe_Cape_var1");
        // The private static Postfix is invoked twice with the same arguments, to mimic the row
        // being rebuilt.
        MethodInfo postfix = typeof(AddRecipeToList_VariantIcon).GetMethod("Postfix", BindingFlags.NonPublic | BindingFlags.Static);
        object[] args = { gui, Player.m_localPlayer, row.Recipe, null, true };
        postfix.Invoke(null, args);
        string once = Name(row.InterfaceElement);
        postfix.Invoke(null, args);
        Assert.EndsWith(" #2", once);
        Assert.Equal(once, Name(row.InterfaceElement));
        // Only one VariantTag exists after two runs, and the name still carries a single #2.
        Assert.Equal(1, row.InterfaceElement.GetComponents<VariantTag>().Single().Variant);
    }
}
