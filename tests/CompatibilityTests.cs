/*
 * Checks that the max craft amount label counts items from nearby chests through each supported
 * container mod only when that mod is loaded, enabled, recent enough and in range, and that the
 * Jewelcrafting and Recycle_N_Reclaim hooks follow those mods' own state. Max builds the same
 * world for every case and reads back the label's number. Each assertion is one of three values:
 * the carried Wood alone (2), carried plus the near chest (5), or both chests (105). Static mod
 * fields that a test changes are put back in finally blocks, because static state outlives each
 * test world.
 */
using System;
using System.IO;
using AlnoRa.Compatibility;
using BepInEx;
using TillValhalla.Configurations.Sections;
using UnityEngine;
using Xunit;
using Acb = AlnoRa.Compatibility.WelteraCraftyBoxes.WelteraCraftyBoxes;
using Cfc = CraftFromContainers.BepInExPlugin;
using Ocb = CraftyBoxes.CraftyBoxesPlugin;
using Tv = TillValhalla.TillValhallaPlugin;
using Wcb = WelteraCraftyBoxes.WelteraCraftyBoxesPlugin;
using Jc = Jewelcrafting.GemStones.AddSocketAddingTab;
using Rnr = Recycle_N_Reclaim.GamePatches.UI.StationRecyclingTabHolder;

namespace AlnoRa.Tests;

public class CompatibilityTests
{
    /// <summary>
    /// Same GUID as the stubbed plug-in but one patch version lower (3.1.1 against 3.1.2), and the
    /// tests expect such a plug-in to add no container items. The next two lines do the same for
    /// the other two mods.
    /// </summary>
    [BepInPlugin("samplemodder.CraftFromContainers", "CraftFromContainers", "3.1.1")] public class OldCfc : Cfc { }
    [BepInPlugin("odinplus.qol.OdinsCraftyBoxes", "OdinsCraftyBoxes", "1.0.7")] public class OldOcb : Ocb { }
    [BepInPlugin("examplemodder.TillValhalla", "TillValhalla", "2.4.5")] public class OldTv : Tv { }
    /// <summary>
    /// Carries WelteraCraftyBoxes's GUID and version but is not that mod's plug-in type, so it has
    /// none of its static config.
    /// </summary>
    [BepInPlugin("weltera.WelteraCraftyBoxes", "WelteraCraftyBoxes", "1.0.0")] public class NotWcb : BaseUnityPlugin { }

    /// <summary>
    /// The chest 5 units out, kept so that a setup action can change its inventory after Max has
    /// built the world.
    /// </summary>
    static Container near;

    // 2 Wood carried, 3 in a chest 5 away, 100 in one 50 away; the one recipe needs 1 Wood.
    static int Max(Action setup, params Type[] mods)
    {
        TestWorld.Load(false, mods);
        TestWorld w = TestWorld.Simple(1);
        GameWorld.Build(w.Items.Values, w.Recipes, new[] { w.Workbench });
        near = Chest(5f, 3);
        Chest(50f, 100);
        // The setup runs after the chests exist but before the Wood is given and the GUI opens, so
        // config changes and chest edits are in place for the first count.
        setup?.Invoke();
        GameWorld.Give("Wood", 2);
        GameWorld.OpenAt(w.Workbench);
        Engine.Frame();
        return Label();
    }

    /// <summary>
    /// Takes the text after ": " on the craft button's label, so "Max craft amount: 5" gives 5. A
    /// non-numeric label such as ∞ would make int.Parse throw, so only cases with a finite count
    /// use this.
    /// </summary>
    static int Label() => int.Parse(TestWorld.Text("_GameMain/LoadingGUI/PixelFix/IngameGui/Inventory_screen/root/Crafting/CraftButton/AAAMaxCraftAmountText").Split(": ")[1]);

    /// <summary>
    /// Spawns a chest at (x, 0, 0) holding the given Wood at quality 1, variant 0 and with no
    /// crafter.
    /// </summary>
    static Container Chest(float x, int wood)
    {
        Container c = new GameObject("Chest", typeof(Container)).GetComponent<Container>();
        c.transform.localPosition = new Vector3(x, 0f, 0f);
        c.GetInventory().AddItem("Wood", wood, 1, 0, 0L, "");
        return c;
    }

    static string Logged(Action act)
    {
        TextWriter old = Console.Out;
        StringWriter log = new();
        Console.SetOut(log);
        // Console.Out is restored in finally, so an assertion that fails inside act does not leave
        // the console redirected.
        try { act(); } finally { Console.SetOut(old); }
        return log.ToString();
    }

    [Fact]
    public void CraftFromContainersAddsItsNearbyContainersWhenEnabledAndRecentEnough()
    {
        // Without a container mod only the 2 carried Wood count. With CraftFromContainers the
        // chest 5 away adds its 3, while the one 50 away stays outside the default range of 10.
        Assert.Equal(2, Max(null));
        Assert.Equal(5, Max(null, typeof(Cfc)));
        Assert.Equal(2, Max(() => Cfc.modEnabled.Value = false, typeof(Cfc)));
        // 3.1.1 is below the stub's 3.1.2, so the label falls back to the carried 2.
        Assert.Equal(2, Max(null, typeof(OldCfc)));
    }

    [Fact]
    public void OdinsCraftyBoxesAddsItsNearbyContainersWhenEnabledAndRecentEnough()
    {
        Assert.Equal(5, Max(null, typeof(Ocb)));
        Assert.Equal(2, Max(() => Ocb.modEnabled.Value = false, typeof(Ocb)));
        Assert.Equal(2, Max(null, typeof(OldOcb)));
    }

    [Fact]
    public void TillValhallaAddsItsChestsInItsRangeWhenCraftFromChestsIsOn()
    {
        Assert.Equal(5, Max(null, typeof(Tv)));
        // A range of 4 leaves the chest at 5 outside, so only the carried Wood counts.
        Assert.Equal(2, Max(() => CraftingStationConfiguration.craftFromChestRange.Value = 4, typeof(Tv)));
        Assert.Equal(2, Max(() => CraftingStationConfiguration.craftFromChests.Value = false, typeof(Tv)));
        Assert.Equal(2, Max(null, typeof(OldTv)));
        // Setting the config entry itself to null is expected to keep vanilla counting and to log
        // an error naming TillValhallaPlugin.CFCEnabled(), rather than letting Max throw.
        string log = Logged(() => Assert.Equal(2, Max(() => CraftingStationConfiguration.craftFromChests = null, typeof(Tv))));
        Assert.Contains("[Error:AlnoRa] TillValhallaPlugin.CFCEnabled() failed to find config entry", log);
    }

    [Fact]
    public void WelteraCraftyBoxesCountsItsContainersUnlessItPrevents()
    {
        try
        {
            // This mod's default range is 20, so only the near chest adds its 3.
            Assert.Equal(5, Max(null, typeof(Wcb)));
            // At a range of 60 both chests count: 2 + 3 + 100 = 105.
            Assert.Equal(105, Max(() => Wcb.mRange.Value = 60f, typeof(Wcb)));
            // AcbExtra and the mod's FrameId are set to marker values. After a recount the label
            // must reach 106 with both markers unchanged.
            Acb.AcbExtra = -7;
            WelteraCraftyBoxes.Util.Functions.Boxes.QueryFrame.FrameId = 42;
            GameWorld.Give("Wood", 1);
            Engine.Frame();
            Assert.Equal((106, -7, 42), (Label(), Acb.AcbExtra, WelteraCraftyBoxes.Util.Functions.Boxes.QueryFrame.FrameId));
            WelteraCraftyBoxes.Util.Functions.MiscFunctions.Prevent = true;
            // While the mod's ShouldPrevent answers true, its containers are left out and the
            // label shows the carried 2.
            Assert.Equal(2, Max(null, typeof(Wcb)));
        }
        finally
        {
            WelteraCraftyBoxes.Util.Functions.MiscFunctions.Prevent = false;
            // Prevent and Acb's state are static, so both are reset here for the tests that
            // follow.
            Acb.Init(null);
        }
    }

    [Fact]
    public void WelteraCraftyBoxesDisablesItselfAfterAFailedQuery()
    {
        try
        {
            // Clearing the near chest's inventory makes the query through the mod fail. The count
            // falls back to the carried 2 and a warning is logged.
            string log = Logged(() => Assert.Equal(2, Max(() => near.m_inventory = null, typeof(Wcb))));
            Assert.Contains("[Warning:AlnoRa] WelteraCraftyBoxes tracker counts disabled: ", log);
            near.m_inventory = new Inventory("Chest");
            near.GetInventory().AddItem("Wood", 3, 1, 0, 0L, "");
            GameWorld.Give("Wood", 1);
            Engine.Frame();
            // The chest is readable again with 3 Wood and one more Wood is carried, yet the label
            // shows only the carried 3. After the failure, the container counts stay off.
            Assert.Equal(3, Label());
            // A plug-in that only shares the GUID and version is expected to give no container
            // counts.
            Assert.Equal(2, Max(null, typeof(NotWcb)));
        }
        finally { Acb.Init(null); }
    }

    /// <summary>
    /// A fresh RectTransform keeps Unity's centred default anchors and pivot. With a 120 by 40 size
    /// its offsetMin is therefore (-60, -20), which At treats as the unmoved layout.
    /// </summary>
    static RectTransform Child(Transform parent, string name)
    {
        RectTransform r = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        r.SetParent(parent, false);
        r.sizeDelta = new Vector2(120f, 40f);
        return r;
    }

    static void At(RectTransform r, float left, float top, float w, float h)
    {
        Assert.Equal(left, r.offsetMin.x, 3);
        // Top is measured downward, so it is checked against the negated offsetMax.y. For the
        // untouched button, offsetMax.y is 20 and top is -20. All four values are compared to
        // three decimal places.
        Assert.Equal(-top, r.offsetMax.y, 3);
        Assert.Equal(w, r.rect.width, 3);
        Assert.Equal(h, r.rect.height, 3);
    }

    static (RectTransform[], RectTransform) Sockets(params Type[] mods)
    {
        TestWorld.Load(false, mods);
        // Opens the crafting panel and hangs six socket children and one upgrade button under its
        // "Decription" child, returning them for layout checks.
        Transform desc = TestWorld.Simple(1).Open().m_crafting.Find("Decription");
        RectTransform[] s = new RectTransform[6];
        for (int i = 0; i < 6; i++) s[i] = Child(desc, $"Jewelcrafting Socket {i}");
        return (s, Child(desc, "UPGRADE(Clone)(Clone)"));
    }

    [Fact]
    public void JewelcraftingSocketsGoInOneRowAndItsButtonMovesWhileItsTabIsOpen()
    {
        Jc.tabOpen = false;
        var (s, button) = Sockets(typeof(Jewelcrafting.JewelcraftingPlugin));
        Engine.Frame();
        // With the tab closed the sockets are expected in one row: socket i starts at 10 + 30·i
        // (10, 40 … 160), 315 down and 20.8 square. The button keeps its fresh layout.
        for (int i = 0; i < 6; i++) At(s[i], 10f + 30f * i, 315f, 20.8f, 20.8f);
        At(button, -60f, -20f, 120f, 40f);
        // Socket 2 is hidden before the tab opens, yet the next check still expects it in its own
        // slot, so a hidden socket does not close the gap.
        s[2].gameObject.SetActive(false);
        Jc.tabOpen = true;
        Engine.Frame();
        // With the tab open the step becomes 32 and the size 22.4, so socket 5 starts at 170. The
        // button moves to 170 from the left and 445 down.
        for (int i = 0; i < 6; i++) At(s[i], 10f + 32f * i, 315f, 22.4f, 22.4f);
        At(button, 170f, 445f, 120f, 40f);

        (s, button) = Sockets();
        Engine.Frame();
        // Without Jewelcrafting loaded nothing is moved, so even the last socket keeps the fresh
        // 120 by 40 layout.
        At(s[5], -60f, -20f, 120f, 40f);
        At(button, -60f, -20f, 120f, 40f);
        // Jc.tabOpen is static and is put back so later tests start with the tab closed.
        Jc.tabOpen = false;
    }

    [Fact]
    public void RecycleNReclaimTabFollowsThatModsAnswer()
    {
        TestWorld.Load(false, typeof(Recycle_N_Reclaim.Recycle_N_ReclaimPlugin));
        foreach (bool inTab in new[] { false, true })
        {
            Rnr.inRecycleTab = inTab;
            Rnr.InRecycleTab();
            // While Recycle_N_Reclaim is loaded, RnR.InRecycleTab() is expected to report that
            // mod's own flag for both values.
            Assert.Equal(inTab, RnR.InRecycleTab());
        }
        Rnr.inRecycleTab = true;
        TestWorld.Load();
        Rnr.InRecycleTab();
        // After a reload without the mod the answer is false, even though the mod's flag is still
        // true.
        Assert.False(RnR.InRecycleTab());
        Rnr.inRecycleTab = false;
    }
}
