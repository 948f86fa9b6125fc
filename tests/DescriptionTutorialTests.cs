/*
 * Drives the crafting panel through TestWorld and Engine frames to check two features: the recipe
 * description wrapped in a scroll view, and the first-visit crafting tutorial. The description
 * tests inspect the hierarchy built on the first update, the anchor chosen from the craft-type
 * text, and the scroll reset when a recipe is selected. The tutorial tests share the PlayerPrefs
 * seen flag, which OpenNewUser deletes before opening, and read state through the Dim, Step and
 * Panel helpers. Most checks run Engine.Frame after an input, because the overlay updates once per
 * frame.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace AlnoRa.Tests;

public class DescriptionTutorialTests
{
    /// <summary>
    /// PlayerPrefs key the tutorial sets to 1 once it is finished, skipped or escaped; deleting it
    /// makes the next inventory open count as a first visit.
    /// </summary>
    const string Seen = "AAA_HasSeenCraftingTutorial";

    /// <summary>
    /// Loads a fresh world with three recipes, clears the seen flag, then opens the inventory
    /// holding five Wood, so the tutorial starts on this open.
    /// </summary>
    static InventoryGui OpenNewUser()
    {
        TestWorld.Load();
        PlayerPrefs.DeleteKey(Seen);
        return TestWorld.Simple(3).Open(("Wood", 5));
    }

    /// <summary>
    /// Full-screen overlay image whose material carries the hole rectangle; its enabled flag is
    /// what the tests read as the dim being shown.
    /// </summary>
    static Image Dim => GameObject.Find("TutorialOverlayImage").GetComponent<Image>();
    static string Step => TestWorld.Text("TutorialTextPanel/StepCounter");
    /// <summary>
    /// True while the tutorial text panel exists in the scene; it is gone once the tour has ended.
    /// </summary>
    static bool Panel => GameObject.Find("TutorialTextPanel") != null;

    /// <summary>
    /// Compares the material's _HoleRect components with a tolerance of 0.001, because the expected
    /// values are screen fractions such as 570/1080.
    /// </summary>
    static void Hole(float x, float y, float w, float h)
    {
        Vector4 v = Dim.material.GetVector("_HoleRect");
        Assert.Equal(new[] { x, y, w, h }, new[] { v.x, v.y, v.z, v.w }, (a, b) => Mathf.Abs(a - b) < 0.001f);
    }

    [Fact]
    public void FirstUpdateWrapsTheDescriptionInAScrollViewOnce()
    {
        TestWorld.Load();
        InventoryGui gui = TestWorld.Simple(3).Open(("Wood", 5));
        Transform desc = gui.m_crafting.Find("Decription");
        // The first update must move the description text under a viewport with a RectMask2D, make
        // it the scroll content, and add a vertical scrollbar sized like the recipe list's scroll
        // bar.
        var view = desc.Find("RecipeExpansionScrollView").GetComponent<ScrollRect>();
        Transform port = view.transform.Find("RecipeExpansionViewport");
        Assert.NotNull(port.GetComponent<RectMask2D>());
        Assert.Same(port, view.viewport);
        Assert.Same(port, gui.m_recipeDecription.transform.parent);
        Assert.Same(gui.m_recipeDecription.rectTransform, view.content);
        Scrollbar bar = view.verticalScrollbar;
        Assert.Equal("RecipeExpansionScrollbar", bar.name);
        Assert.Same(view.transform, bar.transform.parent);
        Assert.NotNull(bar.transform.Find("Sliding Area"));
        Assert.Equal(((RectTransform)gui.m_recipeListScroll.transform).sizeDelta, ((RectTransform)bar.transform).sizeDelta);

        // A frame plus a recipe click run further updates, and each must reuse the existing scroll
        // view, fitter and ScrollRect rather than add a second one.
        Engine.Frame();
        TestWorld.Click("ListRoot/RecipeElement(Clone)");
        Engine.Frame();
        Assert.Single(desc.Cast<Transform>(), t => t.name == "RecipeExpansionScrollView");
        Assert.Single(gui.m_recipeDecription.GetComponents<ContentSizeFitter>());
        Assert.Single(desc.GetComponentsInChildren<ScrollRect>(true));
    }

    [Fact]
    public void LaterUpdatesReanchorTheViewByTheCraftTypeText()
    {
        TestWorld.Load();
        InventoryGui gui = TestWorld.Simple(3).Open(("Wood", 5));
        var view = (RectTransform)gui.m_crafting.Find("Decription/RecipeExpansionScrollView");
        // Each case sets the craft-type text and visibility, runs a frame and checks the view's
        // bottom anchor: hidden or empty gives 1.05, up to 49 characters gives 1.15, and 50
        // characters gives 1.25.
        foreach (var (text, shown, y) in new[]
                 {
                     ("Quality 2", true, 1.15f), ("", true, 1.05f), (new string('x', 49), true, 1.15f),
                     (new string('x', 50), true, 1.25f), (new string('x', 50), false, 1.05f)
                 })
        {
            gui.m_itemCraftType.text = text;
            gui.m_itemCraftType.gameObject.SetActive(shown);
            Engine.Frame();
            Assert.Equal(new Vector2(0f, y), view.anchorMin);
        }
        // After the last, hidden case the update leaves the craft-type text empty, even though 50
        // characters were set.
        Assert.Equal("", gui.m_itemCraftType.text);
    }

    [Fact]
    public void SelectingAnotherRecipeScrollsTheDescriptionToTheTop()
    {
        TestWorld.Load();
        TestWorld world = TestWorld.Simple(1);
        // Cape gets three variants, and var2 is shown as "Cape #3".
        world.Item("Cape", ItemType.Shoulder, 3);
        world.Recipe("Cape", ItemType.Shoulder, ("Wood", 1));
        InventoryGui gui = world.Open(("Wood", 5));
        var view = gui.m_crafting.Find("Decription/RecipeExpansionScrollView").GetComponent<ScrollRect>();
        // Scrolls partway down before each selection; selecting another recipe must reset
        // verticalNormalizedPosition to 1, the top.
        view.verticalNormalizedPosition = 0.3f;
        gui.m_availableRecipes.First(p => p.Recipe.name == "Recipe_Cape_var2").InterfaceElement.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Cape #3", gui.m_recipeName.text);
        Assert.Equal(1f, view.verticalNormalizedPosition);
        view.verticalNormalizedPosition = 0.3f;
        gui.m_availableRecipes.First(p => p.Recipe.name == "Recipe_Item00").InterfaceElement.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1f, view.verticalNormalizedPosition);
    }

    [Fact]
    public void TutorialStartsOnFirstOpenAndWalksItsSteps()
    {
        InventoryGui gui = OpenNewUser();
        // The overlay is created once under a "Tutorial" parent, and a second Hud Awake must not
        // add another.
        var overlay = Assert.Single(Resources.FindObjectsOfTypeAll<TutorialOverlay>());
        Assert.Equal("Tutorial", overlay.transform.parent.name);
        Hud.instance.Awake();
        Assert.Single(Resources.FindObjectsOfTypeAll<TutorialOverlay>());

        Button back = GameObject.Find("ButtonContainer/PrevButton").GetComponent<Button>();
        Assert.Equal("Welcome to the new crafting panel", TestWorld.Text("TutorialTextPanel/TitleText"));
        Assert.StartsWith("This short tour shows", TestWorld.Text("TutorialTextPanel/DescriptionText"));
        Assert.Equal("Step 1 of 6", Step);
        // On step 1 the back button is not interactable, and invoking it anyway stays on step 1.
        Assert.False(back.interactable);
        back.onClick.Invoke();
        Assert.Equal("Step 1 of 6", Step);

        TestWorld.Click("ButtonContainer/NextButton");
        Assert.Equal("Recipe grid", TestWorld.Text("TutorialTextPanel/TitleText"));
        Assert.Equal("Step 2 of 6", Step);
        Assert.True(back.interactable);
        back.onClick.Invoke();
        Assert.Equal("Step 1 of 6", Step);

        // From step 1, six Next clicks pass through steps 2 to 6 and the sixth ends the tour. The
        // frame lets the panel go before checking that the dim is off, the flag is 1 and a reopen
        // does not restart.
        for (int i = 0; i < 6; i++) TestWorld.Click("ButtonContainer/NextButton");
        Engine.Frame();
        Assert.False(Panel);
        Assert.False(Dim.enabled);
        Assert.Equal(1, PlayerPrefs.GetInt(Seen));
        gui.Hide();
        gui.Show(null);
        Engine.Frame();
        Assert.False(Panel);
    }

    [Fact]
    public void HoleFollowsTheTargetAndTheDimHidesWithoutTargetOrInventory()
    {
        InventoryGui gui = OpenNewUser();
        Assert.True(Dim.enabled);
        // With the crafting panel at its starting place, the hole is centred horizontally and
        // measures 620 by 720, written as fractions of 1920 by 1080.
        Hole(0.5f, 570f / 1080f, 620f / 1920f, 720f / 1080f);
        // Moving the panel 192 right and 108 down shifts the hole after a frame: x becomes 0.5 +
        // 192/1920 = 0.6, y becomes (570 − 108)/1080 = 462/1080, and the size is unchanged.
        gui.m_crafting.anchoredPosition += new Vector2(192f, -108f);
        Engine.Frame();
        Hole(0.6f, 462f / 1080f, 620f / 1920f, 720f / 1080f);

        // A panel one pixel wide counts as no target, so the dim switches off; restoring a width
        // of 620 turns it back on.
        gui.m_crafting.sizeDelta = new Vector2(1f, 720f);
        Engine.Frame();
        Assert.False(Dim.enabled);
        gui.m_crafting.sizeDelta = new Vector2(620f, 720f);
        Engine.Frame();
        Assert.True(Dim.enabled);

        // Hiding the inventory hides only the dim while the tutorial panel stays; showing the
        // inventory again restores the dim.
        gui.Hide();
        Engine.Frame();
        Assert.False(Dim.enabled);
        Assert.True(Panel);
        gui.Show(null);
        Engine.Frame();
        Assert.True(Dim.enabled);
    }

    [Fact]
    public void SkipAndEscapeEndItForcedShowsItAndResetClearsTheFlag()
    {
        InventoryGui gui = OpenNewUser();
        TestWorld.Click("ButtonContainer/NextButton");
        // Escape after step 2 ends the tour; two frames run before the checks, and the flag is set
        // just as on finishing.
        Input.PressKey(KeyCode.Escape);
        Engine.Frame();
        Engine.Frame();
        Assert.False(Panel);
        Assert.False(Dim.enabled);
        Assert.Equal(1, PlayerPrefs.GetInt(Seen));
        gui.Hide();
        gui.Show(null);
        Assert.False(Panel);

        // A forced start ignores the seen flag and begins at step 1; Skip then ends it and sets
        // the flag.
        TutorialOverlay.StartCraftingTutorialForced();
        Assert.Equal("Step 1 of 6", Step);
        TestWorld.Click("ButtonContainer/SkipButton");
        Engine.Frame();
        Assert.False(Panel);
        Assert.False(Dim.enabled);
        Assert.Equal(1, PlayerPrefs.GetInt(Seen));

        // ResetTutorial deletes the key, so the next Show counts as a first open and starts step 1
        // again.
        TutorialOverlay.ResetTutorial();
        Assert.False(PlayerPrefs.HasKey(Seen));
        gui.Hide();
        gui.Show(null);
        Assert.Equal("Step 1 of 6", Step);
    }
}
