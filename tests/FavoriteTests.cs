/*
 * Checks recipe favourites in the crafting list: star buttons on each row, their colours, saving
 * across reloads, the favourites-only view toggled by F over the list, and "!" and "@" searches
 * inside that view. Helpers find a row's star by index into m_availableRecipes, send clicks or
 * keys, and run a frame so the panel redraws before the asserts. Each test starts with
 * TestWorld.Load; Load with keepFiles keeps the saved favourites and config, while a plain Load
 * clears them.
 */
using System.IO;
using System.Linq;
using AlnoRa.RecipeTracking.Favoriting;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace AlnoRa.Tests;

public class FavoriteTests
{
    /// <summary>
    /// Favourite button under the row's icon, looked up by row index in m_availableRecipes.
    /// </summary>
    private static Transform Star(int row) => InventoryGui.instance.m_availableRecipes[row].InterfaceElement.transform.Find("icon/FavoriteButton");
    /// <summary>
    /// A star counts as shown only when it is active in the hierarchy and its Image is enabled.
    /// </summary>
    private static bool StarShown(int row) => Star(row).gameObject.activeInHierarchy && Star(row).GetComponent<Image>().enabled;
    private static Color StarColor(int row) => Star(row).GetComponent<Image>().color;
    private static string Rows() => string.Join(",", TestWorld.RowNames());
    private static string Page() => TestWorld.Text("Pagination_Horizontal/Pagination/PageText");

    /// <summary>
    /// Sends a left-button pointer click straight to the Button, then runs a frame so the row's
    /// colour update is applied.
    /// </summary>
    private static void ClickStar(int row)
    {
        Star(row).GetComponent<Button>().OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
        Engine.Frame();
    }

    private static void Search(string text)
    {
        GameObject.Find("Pagination_Horizontal/SearchField").GetComponent<TMP_InputField>().text = text;
        Engine.Frame();
    }

    /// <summary>
    /// Puts the mouse at the centre of the Recipes rect (the midpoint of corners 0 and 2) or at the
    /// origin, then presses F, runs a frame, releases and runs another, so exactly one key press is
    /// seen.
    /// </summary>
    private static void PressFavoriteKey(bool overList)
    {
        var corners = new Vector3[4];
        ((RectTransform)InventoryGui.instance.m_crafting.transform.Find("RecipeList/Recipes")).GetWorldCorners(corners);
        Input.SetMousePosition(overList ? (corners[0] + corners[2]) / 2 : Vector3.zero);
        Input.PressKey(KeyCode.F);
        Engine.Frame();
        Input.ReleaseKey(KeyCode.F);
        Engine.Frame();
    }

    [Fact]
    public void StarClickMarksOrUnmarksColoursTheStarAndTheConfigFolderKeepsItOverARestart()
    {
        TestWorld.Load();
        TestWorld.Simple(3).Open();
        // Row 2 is clicked twice, so it ends unmarked while row 1 stays marked.
        ClickStar(1);
        ClickStar(2);
        ClickStar(2);
        Assert.Equal(FavoriteManager.favoriteColor, StarColor(1));
        Assert.Equal(FavoriteManager.nonFavoriteColor, StarColor(2));

        // With keepFiles the saved favourites survive the reload and the colours return; the plain
        // Load below clears them.
        TestWorld.Load(keepFiles: true);
        TestWorld.Simple(3).Open();
        Assert.Equal(FavoriteManager.favoriteColor, StarColor(1));
        Assert.Equal(FavoriteManager.nonFavoriteColor, StarColor(2));
        Assert.Equal(FavoriteManager.nonFavoriteColor, StarColor(0));

        TestWorld.Load();
        TestWorld.Simple(3).Open();
        Assert.Equal(FavoriteManager.nonFavoriteColor, StarColor(1));
    }

    [Fact]
    public void FavoriteKeyOverTheListShowsOnlyFavouritesFromPageOneAndAgainShowsAll()
    {
        TestWorld.Load();
        TestWorld.Simple(25).Open();
        ClickStar(1);
        // Marks Item04 to Item23 directly, giving 21 favourites together with row 1.
        for (int i = 4; i < 24; i++) FavoriteManager.ToggleFavorite($"Recipe_Item{i:00}", false);
        TestWorld.Click("Pagination_Horizontal/Pagination/PageNext");
        // With the mouse away from the list, F does nothing: the list stays on page 2 holding
        // item20 to item24.
        PressFavoriteKey(overList: false);
        Assert.Equal("Page 2/2", Page());
        Assert.Equal("item20,item21,item22,item23,item24", Rows());

        // Over the list, F shows favourites only and jumps to page 1: 21 favourites give 20 rows
        // here (item01, then item04 to item22) plus a second page. Typing "item2" leaves these
        // rows unchanged.
        PressFavoriteKey(overList: true);
        Assert.Equal("Page 1/2", Page());
        string favourites = "item01," + string.Join(",", Enumerable.Range(4, 19).Select(i => $"item{i:00}"));
        Assert.Equal(favourites, Rows());
        Search("item2");
        Assert.Equal(favourites, Rows());

        // Page 2 holds the 21st favourite, item23; pressing F again shows all recipes from page 1
        // with a full 20 rows.
        Search("");
        TestWorld.Click("Pagination_Horizontal/Pagination/PageNext");
        Assert.Equal("item23", Rows());
        PressFavoriteKey(overList: true);
        Assert.Equal("Page 1/2", Page());
        Assert.Equal(20, TestWorld.RowNames().Count);
    }

    [Fact]
    public void StarsHideOutsideTheCraftTabAndWhenOffAndOffBindsNothing()
    {
        TestWorld.Load();
        TestWorld world = TestWorld.Simple(3);
        // Item02 gets max quality 2 and is in the inventory, so the upgrade tab lists it.
        world.Items["Item02"].GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality = 2;
        InventoryGui gui = world.Open(("Item02", 1));
        Assert.True(StarShown(0));
        AlnoRaPlugin.FavoritingSystem.Value = AlnoRaPlugin.Toggle.Off;
        Engine.Frame();
        Assert.False(StarShown(0));
        AlnoRaPlugin.FavoritingSystem.Value = AlnoRaPlugin.Toggle.On;
        Engine.Frame();
        Assert.True(StarShown(0));
        // Stars are hidden on the upgrade tab and come back on the craft tab.
        gui.m_tabUpgrade.onClick.Invoke();
        Engine.Frame();
        Assert.Equal("item02", Rows());
        Assert.False(StarShown(0));
        gui.m_tabCraft.onClick.Invoke();
        Engine.Frame();
        Assert.True(StarShown(0));

        // Turning the option off in the config file before load hides every star, and invoking a
        // star's onClick then marks nothing.
        File.WriteAllText(TestWorld.ConfigFile, File.ReadAllText(TestWorld.ConfigFile).Replace("FavoritingSystem = On", "FavoritingSystem = Off"));
        TestWorld.Load(keepFiles: true);
        TestWorld.Simple(3).Open();
        Assert.All(Enumerable.Range(0, 3), i => Assert.False(StarShown(i)));
        Star(0).GetComponent<Button>().onClick.Invoke();
        Assert.False(FavoriteManager.IsFavorite(InventoryGui.instance.m_availableRecipes[0].Recipe));
    }

    [Fact]
    public void OneStarClickTogglesOnceWhenAnUpgradeRowIsBoundAgain()
    {
        TestWorld.Load();
        TestWorld world = TestWorld.Simple(0);
        // Cape has two variants with max quality 2. Calling UpdateRecipeList again after the tab
        // switch binds the upgrade row a second time, yet one click must mark exactly one recipe.
        world.Item("Cape", ItemDrop.ItemData.ItemType.Shoulder, variants: 2).GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality = 2;
        world.Recipe("Cape", ItemDrop.ItemData.ItemType.Shoulder, ("Wood", 1));
        InventoryGui gui = world.Open(("Cape", 1));
        gui.m_tabUpgrade.onClick.Invoke();
        gui.UpdateRecipeList(ObjectDB.instance.m_recipes.ToList());
        Assert.Equal("cape", Rows());
        Star(0).GetComponent<Button>().onClick.Invoke();
        Assert.Single(ObjectDB.instance.m_recipes, FavoriteManager.IsFavorite);
    }

    [Fact]
    public void SelectingARecipeBringsItsStarInStepWithTheSavedFavourites()
    {
        TestWorld.Load();
        InventoryGui gui = TestWorld.Simple(3).Open();
        // Marking through ToggleFavorite does not recolour row 2; selecting that row brings its
        // star to the favourite colour.
        FavoriteManager.ToggleFavorite("Recipe_Item02", false);
        Assert.Equal(FavoriteManager.nonFavoriteColor, StarColor(2));
        gui.m_availableRecipes[2].InterfaceElement.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(FavoriteManager.favoriteColor, StarColor(2));
    }

    [Fact]
    public void FavouritesOnlyWithBangOrAtSearchListsTheFavouritesThatMatch()
    {
        TestWorld.Load();
        TestWorld world = TestWorld.Simple(25);
        world.Open();
        // Item03 is loaded through an asset bundle, and "@alnora.tests" must then match only it
        // among the favourites.
        AssetBundle.Create("mod", world.Items["Item03"], world.Items["Item04"]).LoadAsset("Item03", typeof(GameObject));
        foreach (int row in new[] { 1, 3, 12 }) ClickStar(row);
        PressFavoriteKey(overList: true);
        Assert.Equal("item01,item03,item12", Rows());

        // In the favourites view "!" search narrows the list: "!item0" keeps item01 and item03,
        // "!item12" keeps item12, and "@other" keeps none.
        Search("!item0");
        Assert.Equal("item01,item03", Rows());
        Search("!item12");
        Assert.Equal("item12", Rows());
        Search("@alnora.tests");
        Assert.Equal("item03", Rows());
        Search("@other");
        Assert.Equal("", Rows());
    }
}
