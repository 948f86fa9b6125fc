/*
 * Drives the crafting GUI of a small test world to check three features: the max craft amount
 * label, the batch amount field with its plus and minus buttons, and the right-click on a
 * requirement slot that hands out materials under no-cost play. Most tests start from AxeAndClub,
 * where an Axe needs 3 Wood and 2 Stone and a Club needs 4 Wood. They then compare the label text
 * or the carried counts after frames have run. Expected labels are whole divisions of what is
 * carried by what one craft needs, taking the smallest over all requirements.
 */
using AlnoRa.Patches;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static AlnoRa.AlnoRaPlugin;
using ItemType = ItemDrop.ItemData.ItemType;
using Btn = UnityEngine.EventSystems.PointerEventData.InputButton;

namespace AlnoRa.Tests;

public class CraftAmountTests
{
    /// <summary>
    /// Counts by shared name, built as "$item_" plus the lower-cased item name, so "Wood" reads
    /// "$item_wood".
    /// </summary>
    private static int Count(string item) => Player.m_localPlayer.GetInventory().CountItems("$item_" + item.ToLowerInvariant());
    private static string Label() => TestWorld.Text("AAAMaxCraftAmountText");
    private static bool LabelShown() => GameObject.Find("AAAMaxCraftAmountText") != null;
    private static TMP_InputField Amount() => GameObject.Find("AAA_AmountInput").GetComponent<TMP_InputField>();

    private static void Craft()
    {
        InventoryGui.instance.m_craftButton.OnPointerClick(new PointerEventData(null) { button = Btn.Left });
        // Clicks the craft button as a left pointer click, then runs 30 frames before any count is
        // read.
        for (int i = 0; i < 30; i++) Engine.Frame();
    }

    private static void ClickSlot(int slot, Btn button, bool hover = true)
    {
        var handler = InventoryGui.instance.m_recipeRequirementList[slot].GetComponent<NoCostReqHandler>();
        // Hover is entered or left first, because the tests expect a click to do nothing while the
        // pointer is not over the slot.
        if (hover) handler.OnPointerEnter(new PointerEventData(null));
        else handler.OnPointerExit(new PointerEventData(null));
        handler.OnPointerClick(new PointerEventData(null) { button = button });
    }

    private static void Select(string item)
    {
        InventoryGui gui = InventoryGui.instance;
        // Recipes are found by object name, "Recipe_" plus the item (for example "Recipe_Club"). A
        // frame then runs so the label follows the new selection.
        gui.SetRecipe(gui.m_availableRecipes.FindIndex(p => p.Recipe.name == "Recipe_" + item), false);
        Engine.Frame();
    }

    private static InventoryGui AxeAndClub(params (string, int)[] give)
    {
        TestWorld.Load();
        TestWorld w = TestWorld.Simple(0);
        w.Recipe("Axe", ItemType.OneHandedWeapon, ("Wood", 3), ("Stone", 2));
        w.Recipe("Club", ItemType.OneHandedWeapon, ("Wood", 4));
        return w.Open(give);
    }

    [Fact]
    public void LabelShowsMaxCraftAmountAndFollowsSelectionAndInventory()
    {
        InventoryGui gui = AxeAndClub(("Wood", 20), ("Stone", 5));
        Assert.Equal("Axe", gui.m_recipeName.text);
        // For the Axe, 20 Wood would allow 6 crafts but 5 Stone only 2, so the smaller number, 2,
        // is shown.
        Assert.Equal("Max craft amount: 2", Label());
        Select("Club");
        // For the Club, 20 / 4 = 5.
        Assert.Equal("Max craft amount: 5", Label());
        GameWorld.Give("Wood", 4);
        Engine.Frame();
        // After four more Wood arrive, 24 / 4 = 6, picked up after one frame.
        Assert.Equal("Max craft amount: 6", Label());
        Player.m_localPlayer.m_noPlacementCost = true;
        Select("Axe");
        // Under the no-placement-cost cheat the label shows ∞ instead of a number.
        Assert.Equal("Max craft amount: ∞", Label());
    }

    [Fact]
    public void LabelHidesWhenOffOrOutsideTheTabsAndIsNotRebuiltEveryFrame()
    {
        InventoryGui gui = AxeAndClub(("Wood", 20), ("Stone", 5));
        GameObject.Find("AAAMaxCraftAmountText").GetComponent<TMP_Text>().text = "x";
        Engine.Frame();
        // The overwritten "x" survives a frame, so the label is not rebuilt every frame while
        // nothing changes.
        Assert.Equal("x", Label());
        // An interactable craft tab is expected to hide the label. Making the tab non-interactable
        // again brings the label back.
        gui.m_tabCraft.interactable = true;
        Engine.Frame();
        Assert.False(LabelShown());
        gui.m_tabCraft.interactable = false;
        Engine.Frame();
        Assert.True(LabelShown());
        // Turning ShowMaxCraftAmountToggle off removes the label outright.
        ShowMaxCraftAmountToggle.Value = Toggle.Off;
        Engine.Frame();
        Assert.False(LabelShown());
    }

    [Fact]
    public void LabelCountsTheRequirementOfTheSelectedQualityLevel()
    {
        TestWorld.Load();
        TestWorld w = TestWorld.Simple(0);
        // Quality 1 needs 3 Wood. With the game's per-level amount of 5, an upgrade to quality q
        // needs 5·(q−1) Wood, and the Axe can reach quality 4.
        w.Recipe("Axe", ItemType.OneHandedWeapon, ("Wood", 3)).m_resources[0].m_amountPerLevel = 5;
        w.Items["Axe"].GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality = 4;
        InventoryGui gui = w.Open(("Wood", 20), ("Axe", 1), ("Axe", 1));
        // Crafting tab: 20 / 3 = 6.
        Assert.Equal("Max craft amount: 6", Label());
        // Index 2 is the second Axe given. It is raised to quality 3, so the upgrade tab lists two
        // Axes.
        Player.m_localPlayer.GetInventory().m_inventory[2].m_quality = 3;
        gui.OnTabUpgradePressed();
        Engine.Frame();
        Assert.Equal(2, gui.m_availableRecipes.Count);
        int q3 = gui.m_availableRecipes.FindIndex(p => p.ItemData.m_quality == 3);
        // 1 - q3 picks the other of the two entries, the quality 1 Axe. Its upgrade to quality 2
        // needs 5 Wood, and 20 / 5 = 4.
        gui.SetRecipe(1 - q3, false);
        Engine.Frame();
        Assert.Equal("Max craft amount: 4", Label());
        gui.SetRecipe(q3, false);
        Engine.Frame();
        // The quality 3 Axe upgrades to quality 4 for 15 Wood, and 20 / 15 = 1.
        Assert.Equal("Max craft amount: 1", Label());
    }

    [Fact]
    public void BatchCraftMakesNAtOnceWithNTimesTheMaterialsElseNothing()
    {
        InventoryGui gui = AxeAndClub(("Wood", 20), ("Stone", 5));
        Select("Club");
        TestWorld.Click("AAA_AmountPlus");
        TestWorld.Click("AAA_AmountPlus");
        TestWorld.Click("AAA_AmountPlus");
        TestWorld.Click("AAA_AmountMinus");
        // Starting from 1, three pluses give 4 and one minus gives 3.
        Assert.Equal("3", Amount().text);
        Craft();
        // Three Clubs at once use 3 × 4 = 12 Wood, leaving 20 − 12 = 8, which then allows 8 / 4 =
        // 2.
        Assert.Equal((3, 8), (Count("Club"), Count("Wood")));
        Assert.Equal("Max craft amount: 2", Label());
        // A second batch of 3 needs 12 Wood with only 8 carried, so nothing is crafted, not even
        // the 2 that would fit.
        Craft();
        Assert.Equal((3, 8), (Count("Club"), Count("Wood")));
        // Invoking onClick directly instead of clicking is also expected to craft nothing here.
        gui.m_craftButton.onClick.Invoke();
        for (int i = 0; i < 30; i++) Engine.Frame();
        Assert.Equal((3, 8), (Count("Club"), Count("Wood")));
    }

    [Fact]
    public void AmountBelowOneEmptyOrNotANumberCountsAsOne()
    {
        AxeAndClub(("Wood", 20));
        Select("Club");
        // Minus at 1 stays at 1.
        TestWorld.Click("AAA_AmountMinus");
        Assert.Equal("1", Amount().text);
        // Empty, non-numeric, zero and negative text all make GetCurrentCraftAmount return 1.
        foreach (string text in new[] { "", "abc", "0", "-4" })
        {
            Amount().text = text;
            Assert.Equal(1, HaveRequirementItemsTranspiler.GetCurrentCraftAmount());
        }
        Amount().text = "";
        Craft();
        // An empty field crafts one Club: 20 − 4 = 16 Wood left.
        Assert.Equal((1, 16), (Count("Club"), Count("Wood")));
        Amount().text = "abc";
        // Ending an edit with text that is not a number writes 1 back into the field.
        Amount().onEndEdit.Invoke("abc");
        Assert.Equal("1", Amount().text);
        Amount().text = "x";
        // Plus on text that is not a number counts from 1, giving 2.
        TestWorld.Click("AAA_AmountPlus");
        Assert.Equal("2", Amount().text);
    }

    [Fact]
    public void NoCraftCostHostRightClickGetsTheMaterialForTheBatch()
    {
        AxeAndClub(("Wood", 1));
        ZoneSystem.instance.SetGlobalKey(GlobalKeys.NoCraftCost);
        Select("Club");
        Amount().text = "3";
        ClickSlot(0, Btn.Right);
        // With NoCraftCost set, a right-click on the Wood slot hands over the batch's need, 3 × 4
        // = 12, on top of the 1 carried, giving 13.
        Assert.Equal(13, Count("Wood"));
    }

    [Fact]
    public void RightClickGivesOnlyAnAdminOrHostUnderNoCostAndNeedsTheRightButtonOverTheSlot()
    {
        AxeAndClub();
        Select("Club");
        // A right-click without any no-cost setting gives nothing.
        ClickSlot(0, Btn.Right);
        Assert.Equal(0, Count("Wood"));
        Player.m_localPlayer.m_noPlacementCost = true;
        ClickSlot(0, Btn.Left);
        ClickSlot(0, Btn.Middle);
        // Under the cheat, left and middle clicks and a right-click without hover still give
        // nothing.
        ClickSlot(0, Btn.Right, hover: false);
        Assert.Equal(0, Count("Wood"));
        // Once the player is neither server nor admin, the right-click gives nothing.
        ZNet.instance.m_isServer = false;
        ClickSlot(0, Btn.Right);
        Assert.Equal(0, Count("Wood"));
        ZNet.instance.m_isAdmin = true;
        ClickSlot(0, Btn.Right);
        // As admin the right-click gives one batch of the Club's need, 4 Wood.
        Assert.Equal(4, Count("Wood"));
        // Slot 3 lies past the Club's single requirement, and the count stays at 4.
        ClickSlot(3, Btn.Right);
        Assert.Equal(4, Count("Wood"));
    }

    [Fact]
    public void NoCostListKeepsOnlyRecipesTheStationCanMake()
    {
        TestWorld.Load();
        TestWorld w = TestWorld.Simple(0);
        w.Recipe("Axe", ItemType.OneHandedWeapon, ("Wood", 1));
        // The Sword needs station level 2, and the Ingot is made at a forge rather than at the
        // workbench.
        w.Recipe("Sword", ItemType.OneHandedWeapon, ("Wood", 1)).m_minStationLevel = 2;
        w.Recipes.Add(GameWorld.Recipe(w.Item("Ingot"), GameWorld.Station("forge", "Forge"), (w.Items["Wood"], 1)));
        InventoryGui gui = w.Open();
        configNoCostLimitRecipesToStation.Value = Toggle.On;
        configNoCostRespectStationLevel.Value = Toggle.On;
        gui.UpdateCraftingPanel();
        // Without the cheat, the stub's GetAvailableRecipes already keeps only workbench recipes
        // and ignores station level, so both workbench items show.
        Assert.Equal(new[] { "axe", "sword" }, TestWorld.RowNames());
        Player.m_localPlayer.m_noPlacementCost = true;
        gui.UpdateCraftingPanel();
        // Under the cheat the stub lists every enabled recipe. With both toggles on only the Axe
        // is left, since the Sword's level 2 is not met and the Ingot belongs to the forge.
        Assert.Equal(new[] { "axe" }, TestWorld.RowNames());
        configNoCostRespectStationLevel.Value = Toggle.Off;
        gui.UpdateCraftingPanel();
        Assert.Equal(new[] { "axe", "sword" }, TestWorld.RowNames());
        configNoCostLimitRecipesToStation.Value = Toggle.Off;
        gui.UpdateCraftingPanel();
        // Dropping the level check brings back the Sword, and dropping the station limit also
        // shows the forge's Ingot. Row names come lower-cased and in name order.
        Assert.Equal(new[] { "axe", "ingot", "sword" }, TestWorld.RowNames());
    }
}
