/*
 * Exercises the recipe tracker end to end. It builds a panel prefab in code, registers it as the
 * plug-in's tracker asset and opens a crafting station. It then drives the add and remove buttons,
 * map modes, drags and inventory changes. Small helpers reach the single tracked recipe and its
 * requirement lines, so each test can read the rendered text directly. Most tests call OpenTracked
 * first, because the panel, the buttons and RecipeTrackerUI.Instance exist only after the plug-in
 * has loaded with that asset in place.
 */
using System.IO;
using System.Linq;
using AlnoRa.RecipeTracking;
using AlnoRa.RecipeTracking.Favoriting;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace AlnoRa.Tests;

public class TrackerTests
{
    /// <summary>
    /// Every node gets a RectTransform and is parented without keeping world position, as UI
    /// children need.
    /// </summary>
    static GameObject Node(string name, Transform parent)
    {
        GameObject go = new(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    // The panel prefab as the bundle holds it; loads the plug-in, opens at Club (Wood 5, Stone 2), Torch (Resin 1).
    static InventoryGui OpenTracked(params (string, int)[] give)
    {
        TestWorld.Load();
        // The root stays inactive while components are added and fields wired, and is activated
        // only after the bundle is registered.
        GameObject root = new("AAARecipeTrackerUI", typeof(RectTransform));
        root.SetActive(false);
        GameObject panel = Node("RecipeTrackerPanel", root.transform);
        RecipeTrackerUI tracker = panel.AddComponent<RecipeTrackerUI>();
        Transform list = Node("Recipes", panel.transform).transform;
        // The stub is the template the tracker copies for each tracked recipe, so it stays hidden
        // itself.
        GameObject stub = Node("RecipeStub", list);
        stub.SetActive(false);
        RecipeUI ui = stub.AddComponent<RecipeUI>();
        ui.recipeStub = stub;
        ui.recipeStubLayoutGroup = stub.AddComponent<VerticalLayoutGroup>();
        ui.recipeStubHeader = Node("Header", stub.transform);
        ui.recipeStubHeaderLayoutGroup = ui.recipeStubHeader.AddComponent<HorizontalLayoutGroup>();
        ui.recipeStubRecipeImage = Node("Icon", ui.recipeStubHeader.transform).AddComponent<Image>();
        ui.recipeStubNameText = Node("Name", ui.recipeStubHeader.transform).AddComponent<TextMeshProUGUI>();
        ui.recipeReqContainerStub = Node("Requirements", stub.transform);
        ui.recipeReqContainerStubLayoutGroup = ui.recipeReqContainerStub.AddComponent<VerticalLayoutGroup>();
        ui.recipeReqContainerStubCsf = ui.recipeReqContainerStub.AddComponent<ContentSizeFitter>();
        ui.recipeRequirementStub = Node("Requirement", ui.recipeReqContainerStub.transform);
        ui.recipeRequirementStubText = ui.recipeRequirementStub.AddComponent<TextMeshProUGUI>();
        tracker.recipeTemplate = ui;
        tracker.recipeContainer = list;
        AlnoRaPlugin.TrackerAsset = AssetBundle.Create("aaatracker", root);
        root.SetActive(true);
        TestWorld world = new();
        world.Recipe("Club", ItemType.OneHandedWeapon, ("Wood", 5), ("Stone", 2));
        world.Recipe("Torch", ItemType.Utility, ("Resin", 1));
        return world.Open(give);
    }

    static RecipeTrackerUI Panel => RecipeTrackerUI.Instance;
    /// <summary>
    /// Single throws unless exactly one recipe is tracked, so tests that use this helper track only
    /// one recipe.
    /// </summary>
    static RecipeUI Tracked => Panel.RecipeUIs.Single();
    /// <summary>
    /// Index 0 is the first requirement row in recipe order, so for Club it is Wood and index 1 is
    /// Stone.
    /// </summary>
    static string Line(int i) => Tracked.recipeReqContainerStub.GetComponentsInChildren<TextMeshProUGUI>().ElementAt(i).text;
    /// <summary>
    /// Both helpers invoke onClick, the same path a real click takes, so the button wiring is
    /// tested rather than the tracker API.
    /// </summary>
    static void Add() => ButtonCreator.AddButton.GetComponent<Button>().onClick.Invoke();
    static void Remove() => ButtonCreator.RemoveButton.GetComponent<Button>().onClick.Invoke();
    static Inventory Inv => Player.m_localPlayer.GetInventory();
    static ItemDrop.ItemData Wood(int n)
    {
        ItemDrop.ItemData item = ObjectDB.instance.GetItemPrefab("Wood").GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = n;
        return item;
    }

    [Fact]
    public void WithTheBlankBundleTheHudWakesAndItemsArriveWithoutErrors()
    {
        // Standard error is captured to prove nothing logs an error, and it is restored in finally
        // so a failing step cannot leave later tests writing into this buffer.
        TextWriter err = System.Console.Error;
        StringWriter log = new();
        System.Console.SetError(log);
        try
        {
            TestWorld.Load();
            // Clearing the instance covers the hooks that fire before any tracker panel exists.
            RecipeTrackerUI.Instance = null!; // as at a fresh start
            TestWorld.Simple(1).Open(("Wood", 3));
            Inv.AddItem(Wood(2));
            Minimap.instance.SetMapMode(Minimap.MapMode.Large);
            Assert.True(Player.m_localPlayer.DropItem(Inv, Inv.GetAllItems()[0], 1));
        }
        finally { System.Console.SetError(err); }
        Assert.Equal("", log.ToString());
        Assert.NotNull(Hud.instance);
        // Three wood at start, plus two added, minus one dropped, leaves 4.
        Assert.Equal(4, Inv.CountItems("$item_wood"));
    }

    [Fact]
    public void IconButtonsShowWhileHoveredAndAfterSeveralSelectionsAddOnce()
    {
        InventoryGui gui = OpenTracked(("Wood", 3));
        var hover = gui.m_recipeIcon.GetComponent<IPointerEnterHandler>();
        Assert.False(ButtonCreator.AddButton.activeSelf);
        // The hover handler lives on the recipe icon; entering shows both buttons and leaving
        // hides both.
        hover.OnPointerEnter(new PointerEventData(null));
        Assert.True(ButtonCreator.AddButton.activeSelf && ButtonCreator.RemoveButton.activeSelf);
        ((IPointerExitHandler)hover).OnPointerExit(new PointerEventData(null));
        Assert.False(ButtonCreator.AddButton.activeSelf || ButtonCreator.RemoveButton.activeSelf);
        // Clicking every row three times ends with the last row selected, Torch, so Add must act
        // on the final selection only and once.
        for (int i = 0; i < 3; i++)
            foreach (var row in gui.m_availableRecipes.ToList()) row.InterfaceElement.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Torch", gui.m_recipeName.text);
        Add();
        Assert.Equal((1, "Torch"), (Tracked.RecipeMultiplier, Tracked.Recipe.m_item.name));
        gui.m_availableRecipes[0].InterfaceElement.GetComponent<Button>().onClick.Invoke();
        Add();
        Add();
        Remove();
        // Torch is tracked once; Club is then added twice and removed once, so it ends at 1. The
        // order shows the panel keeps insertion order.
        Assert.Equal("Torch1 Club1", string.Join(" ", Panel.RecipeUIs.Select(u => u.Recipe.m_item.name + u.RecipeMultiplier)));
    }

    [Fact]
    public void AddShowsHaveNeedLinesInTheConfiguredLookAndRemoveLowersThenDrops()
    {
        OpenTracked(("Wood", 3), ("Stone", 2));
        // This is changed before Add so the new colour must be read when the lines are built.
        AlnoRaPlugin.RecipeIncompleteRightColor.Value = Color.blue;
        Assert.False(Panel.gameObject.activeInHierarchy);
        Add();
        Assert.True(Panel.gameObject.activeInHierarchy);
        Assert.Equal("<color=#FFD980FF>Club</color>", Tracked.recipeStubNameText.text);
        // Wood is 3 of 5. The incomplete name and have count take their own colours, and the need
        // count takes the blue set above. Stone at 2 of 2 uses the complete colours.
        Assert.Equal("<color=#808080FF>Wood</color> <color=#FF0000FF>(3/</color><color=#0000FFFF>5)</color>", Line(0));
        Assert.Equal("<color=#FFFFFFFF>Stone</color> <color=#00FF00FF>(2/2)</color>", Line(1));
        // The name text is sized within 14 to 20 and each requirement line within 12 to 16.
        Assert.Equal((14f, 20f, 12f, 16f), (Tracked.recipeStubNameText.fontSizeMin, Tracked.recipeStubNameText.fontSizeMax,
            Tracked.recipeReqContainerStub.GetComponentInChildren<TextMeshProUGUI>().fontSizeMin,
            Tracked.recipeReqContainerStub.GetComponentInChildren<TextMeshProUGUI>().fontSizeMax));
        Assert.Same(Tracked.Recipe.m_item.m_itemData.GetIcon(), Tracked.recipeStubRecipeImage.sprite);
        Add();
        Assert.Equal("<color=#FFD980FF>Club x2</color>", Tracked.recipeStubNameText.text);
        // A multiplier of 2 doubles each need (5 to 10 and 2 to 4) while the have counts stay 3
        // and 2.
        Assert.Contains("(3/</color><color=#0000FFFF>10)", Line(0));
        Assert.Contains("(2/</color><color=#0000FFFF>4)", Line(1));
        Remove();
        Assert.Equal("<color=#FFD980FF>Club</color>", Tracked.recipeStubNameText.text);
        Assert.Contains("(2/2)", Line(1));
        // Removing at multiplier 1 drops the recipe entirely, and the panel hides once nothing is
        // tracked.
        Remove();
        Assert.Empty(Panel.RecipeUIs);
        Assert.False(Panel.gameObject.activeInHierarchy);
        Remove(); // untracked: nothing happens
    }

    [Fact]
    public void TheLargeMapHidesThePanelAndOtherModesShowItOnlyWhileTracking()
    {
        OpenTracked();
        Add();
        // The large map hides the panel even while tracking; switching back to the small map shows
        // it again.
        Minimap.instance.SetMapMode(Minimap.MapMode.Large);
        Assert.False(Panel.gameObject.activeInHierarchy);
        Minimap.instance.SetMapMode(Minimap.MapMode.Small);
        Assert.True(Panel.gameObject.activeInHierarchy);
        Remove();
        // After the last recipe is removed, no map mode brings the panel back.
        Minimap.instance.SetMapMode(Minimap.MapMode.None);
        Assert.False(Panel.gameObject.activeInHierarchy);
    }

    [Fact]
    public void PickingUpAddingAndDroppingRefreshTheCounts()
    {
        OpenTracked(("Wood", 3));
        Add();
        GameWorld.Give("Wood", 1);
        Assert.Contains("(4/", Line(0));
        Inv.AddItem(Wood(2));
        // 3 + 1 picked up + 2 added = 6, shown over the need of 5.
        Assert.Contains("(6/5)", Line(0));
        // Adding at an explicit slot also refreshes the count: 6 + 3 = 9.
        Inv.AddItem(Wood(3), 3, 7, 3);
        Assert.Contains("(9/5)", Line(0));
        // Dropping 6 from the first stack leaves 9 - 6 = 3.
        Assert.True(Player.m_localPlayer.DropItem(Inv, Inv.GetAllItems()[0], 6));
        Assert.Contains("(3/", Line(0));
    }

    [Fact]
    public void ThePanelDrags()
    {
        OpenTracked();
        Add();
        var rt = (RectTransform)Panel.transform;
        Vector2 start = rt.anchoredPosition;
        // The drag delta moves the anchored position one to one, so (30, -12) lands exactly there.
        Panel.GetComponent<IDragHandler>().OnDrag(new PointerEventData(null) { delta = new Vector2(30f, -12f) });
        Assert.Equal(start + new Vector2(30f, -12f), rt.anchoredPosition);
    }

    [Fact]
    public void ContainersOtherHumanoidsAndFailedDropsLeaveTheCountsAlone()
    {
        OpenTracked(("Wood", 3));
        Add();
        // RemoveItem alone is not a refresh trigger here, so the panel keeps showing 3.
        Inv.RemoveItem("$item_wood", 1);
        Container chest = new GameObject("Chest").AddComponent<Container>();
        chest.GetInventory().AddItem(Wood(5));
        chest.GetInventory().AddItem(Wood(1), 1, 7, 3);
        // Chest additions through every AddItem form must not touch the player's counts.
        chest.GetInventory().AddItem("Wood", 2, 1, 0, 0L, "");
        Humanoid troll = new GameObject("Troll").AddComponent<Humanoid>();
        troll.GetInventory().AddItem(Wood(2));
        // A drop by another Humanoid succeeds, but it must not refresh the player's tracker.
        Assert.True(troll.DropItem(troll.GetInventory(), troll.GetInventory().GetAllItems()[0], 1));
        // An amount of 0, and an item that is not in the inventory, both make DropItem return
        // false, and neither refresh the counts.
        Assert.False(Player.m_localPlayer.DropItem(Inv, Inv.GetAllItems()[0], 0));
        Assert.False(Player.m_localPlayer.DropItem(Inv, Wood(1), 1));
        Assert.Contains("(3/", Line(0));
        Assert.True(Player.m_localPlayer.DropItem(Inv, Inv.GetAllItems()[0], 1));
        // The successful drop recounts: 3 - 1 removed - 1 dropped = 1.
        Assert.Contains("(1/", Line(0));
    }
}
