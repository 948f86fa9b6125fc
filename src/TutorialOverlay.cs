/*
 * Darkens the screen except for a rectangular hole over one crafting UI element, with a text panel
 * holding a title, a description, Prev/Next/Skip buttons and a step counter, and walks the player
 * through a fixed list of steps. OnEnable builds the overlay and panel hidden and registers the
 * static instance. StartCraftingTutorial, when the PlayerPrefs flag is unset, or
 * StartCraftingTutorialForced begins at step 0. Each step picks a target through SetTargetForStep
 * and fills localized text, and UpdateHole turns the target's screen rect into a normalized centre
 * and size for the shader, repeated every frame by Update. EndTutorial hides everything and writes
 * the flag.
 */
#pragma warning disable IDE1006
#pragma warning disable CS8618
#pragma warning disable CS8632
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class TutorialOverlay : MonoBehaviour
{
    /// <summary>
    /// Overwritten by SetTargetForStep on every step and read by UpdateHole, so a value set in the
    /// inspector is replaced once a tutorial starts.
    /// </summary>
    public RectTransform targetUIElement; // The element to highlight
    private Image overlayImage; // The image component used to apply the shader
    private Material overlayMaterial; // Material created from the shader

    /// <summary>
    /// Copied into the material's _Color once in OnEnable; changing this field afterwards does not
    /// reach an overlay already built.
    /// </summary>
    public Color overlayColor = new Color(0f, 0f, 0f, 0.95f); // Overlay color (black shows through the hole)

    // Tutorial steps data structure
    [Serializable]
    public class TutorialStep
    {
        public string title;
        public string description;
        public TutorialTargetType targetType;
    }
        
    public enum TutorialTargetType
    {
        CraftingPanel,      // Main crafting panel
        RecipeTrackerIcon,  // The tiny icon over the recipe
        Grid,               // The recipe grid (left side)
        CraftAmountInput,   // Craft amount text field
        CraftAmountMinus,   // Minus button for craft amount
        CraftAmountPlus,    // Plus button for craft amount
        MaxAmountText,      // Text showing max craftable amount
        FilterRow,            // The dynamically created Filter & Sort row
        AdvFilters,           // The vertical advanced filters column
        SearchAndPagination,  // The pagination row at the bottom of the crafting window
    }

    /// <summary>
    /// Steps run in array order, and the counter shows currentStep + 1 out of the array length, so
    /// the six entries show as 1 to 6. Titles and descriptions are localization tokens resolved
    /// each time a step is displayed.
    /// </summary>
    private readonly TutorialStep[] tutorialSteps = new TutorialStep[]
    {
        new TutorialStep
        {
            title = "$aaa_tutorial_welcome",
            description = "$aaa_welcome_message",
            targetType = TutorialTargetType.CraftingPanel
        },
        new TutorialStep
        {
            title = "$aaa_craftinggrid_title",
            description = "$aaa_craftinggrid_message",
            targetType = TutorialTargetType.Grid
        },
        new TutorialStep
        {
            title = "$aaa_searchfilters_title",
            description = "$aaa_searchfilters_message",
            targetType = TutorialTargetType.SearchAndPagination
        },
        new TutorialStep
        {
            title = "$aaa_recipetracker_title",
            description = "$aaa_recipetracker_message",
            targetType = TutorialTargetType.RecipeTrackerIcon
        },
        new TutorialStep
        {
            title = "$aaa_multicrafting_title",
            description = "$aaa_multicrafting_message",
            targetType = TutorialTargetType.CraftAmountInput
        },
        new TutorialStep
        {
            title = "$aaa_multicrafting_title",
            description = "$aaa_multicrafting_message",
            targetType = TutorialTargetType.MaxAmountText
        },
    };
    /// <summary>
    /// Zero-based index into tutorialSteps; reaching the array length in NextStep ends the
    /// tutorial.
    /// </summary>
    private int currentStep = 0;
    /// <summary>
    /// Gates Update, so the hole is recomputed and Escape handled only while a tutorial runs.
    /// </summary>
    internal bool tutorialActive = false;
    private GameObject tutorialTextPanel;

    /// <summary>
    /// PlayerPrefs flag written as 1 by EndTutorial whether the tutorial was finished or skipped;
    /// it persists between sessions until ResetTutorial deletes it.
    /// </summary>
    private static readonly string TutorialKey = "AAA_HasSeenCraftingTutorial";
    /// <summary>
    /// Set by OnEnable; the static start methods do nothing while it is null.
    /// </summary>
    internal static TutorialOverlay instance = null;
    
    /// <summary>
    /// Uses the parent's Canvas, or a new standalone screen-space canvas with sorting order 99999
    /// when the parent has none. It then builds the overlay image and text panel there and hides
    /// both until a tutorial starts.
    /// </summary>
    void OnEnable()
    {
        var canvas = transform.parent.GetComponent<Canvas>();
        if (canvas == null)
        {
            var canvasObj = new GameObject("TutorialOverlayCanvas");
            canvas = canvasObj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvasObj.AddComponent<CanvasScaler>();
            canvasObj.AddComponent<GraphicRaycaster>();
            canvas.sortingOrder = 99999;
        }

        var overlayObj = new GameObject("TutorialOverlayImage");
        overlayObj.transform.SetParent(canvas.transform, false);
        overlayImage = overlayObj.AddComponent<Image>();
        RectTransform rt = overlayObj.GetComponent<RectTransform>();

        // Stretches the overlay over the whole canvas, so everything outside the hole is darkened.
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;

        // A material of its own lets UpdateHole set _HoleRect without touching other users of the
        // shader.
        overlayMaterial = new Material(AlnoRa.AlnoRaPlugin.overlayShader);
        overlayMaterial.SetColor("_Color", overlayColor);

        overlayImage.material = overlayMaterial;
        // With raycasts off, the overlay never blocks clicks, darkened areas included, so the
        // highlighted UI stays usable.
        overlayImage.raycastTarget = false;

        instance = this;

        CreateTutorialTextPanel(canvas.transform);
        
        overlayImage.enabled = false;
        tutorialTextPanel.SetActive(false);
    }

    /// <summary>
    /// Hides the overlay while the inventory screen is closed or while the target rect is 1 pixel
    /// or less in either dimension. Otherwise it sends the rect to the shader packed as centre x,
    /// centre y, width and height.
    /// </summary>
    void UpdateHole()
    {
        if (!InventoryGui.IsVisible())
        {
            overlayImage.enabled = false;
            return;
        }
        
        var topRect = UiFinder.GetWorldRect(targetUIElement);

        bool hasTarget = topRect.width > 1f && topRect.height > 1f;
        overlayImage.enabled = hasTarget;
        if (!hasTarget) return;

        float screenW = Screen.width;
        float screenH = Screen.height;

        // Dividing by the screen size gives 0..1 coordinates. A rect from (480, 270) to (960, 540)
        // on a 1920 by 1080 screen gives min (0.25, 0.25) and max (0.5, 0.5), so centre (0.375,
        // 0.375) and size (0.25, 0.25).
        Vector2 min = new Vector2(topRect.xMin / screenW, topRect.yMin / screenH);
        Vector2 max = new Vector2(topRect.xMax / screenW, topRect.yMax / screenH);

        Vector2 center = (min + max) * 0.5f;
        Vector2 size = max - min;

        // Keeps each packed value within 0..1; for a rect partly off-screen, the centre and size
        // are clamped rather than its edges.
        size.x = Mathf.Clamp01(size.x);  size.y = Mathf.Clamp01(size.y);
        center.x = Mathf.Clamp01(center.x); center.y = Mathf.Clamp01(center.y);

        overlayMaterial.SetVector("_HoleRect", new Vector4(center.x, center.y, size.x, size.y));
    }

    /// <summary>
    /// The vertical layout stacks children in creation order: title, description, button row, step
    /// counter. UpdateTutorialStep finds them by these names, so the names here and there must
    /// match.
    /// </summary>
    void CreateTutorialTextPanel(Transform canvasTransform)
    {
        // Create the text panel
        tutorialTextPanel = new GameObject("TutorialTextPanel", typeof(RectTransform), typeof(Image));
        tutorialTextPanel.transform.SetParent(canvasTransform, false);

        //// Style the panel background
        var bgImage = tutorialTextPanel.GetComponent<Image>();
        bgImage.color = new Color(0.1f, 0.08f, 0.06f, 0.95f); // Dark brown wooden panel background

        // Make sure children don't overlay the panel
        tutorialTextPanel.transform.SetParent(canvasTransform, false);
        // Moving the panel after the overlay image in the same canvas draws it above the
        // darkening.
        tutorialTextPanel.transform.SetAsLastSibling();
        if (!tutorialTextPanel.GetComponent<GraphicRaycaster>())
        {
            tutorialTextPanel.AddComponent<GraphicRaycaster>();
        }

        // Position and size the text panel
        var panelRect = tutorialTextPanel.GetComponent<RectTransform>();
        // Center panel horizontally, position near the bottom of the screen
        panelRect.anchorMin = new Vector2(0.25f, 0.08f);  // Left 25% from left edge, 8% from bottom
        // On a 1920 by 1080 screen these anchors give a panel of 960 by about 259 pixels, centred
        // horizontally.
        panelRect.anchorMax = new Vector2(0.75f, 0.32f);  // Right 25% from right edge, 32% from bottom (less vertical space)
        panelRect.offsetMin = Vector2.zero;
        panelRect.offsetMax = Vector2.zero;

        // Add layout components
        var layoutGroup = tutorialTextPanel.GetComponent<VerticalLayoutGroup>();
        if (!layoutGroup)
        {
            layoutGroup = tutorialTextPanel.AddComponent<VerticalLayoutGroup>();
        }

        layoutGroup.spacing = 8f;
        layoutGroup.padding = new RectOffset(20, 20, 16, 16);
        layoutGroup.childControlWidth = true;
        layoutGroup.childControlHeight = true;
        layoutGroup.childAlignment = TextAnchor.MiddleCenter;

        // Title text
        CreateTutorialText("TitleText", "", 20, FontStyles.Bold, new Color(1.0f, 0.85f, 0.5f)); // Gold title

        // Description text
        CreateTutorialText("DescriptionText", "", 16, FontStyles.Normal, new Color(0.9f, 0.88f, 0.82f)); // Cream description

        // Buttons container with horizontal layout
        var buttonContainer = new GameObject("ButtonContainer", typeof(RectTransform),
            typeof(HorizontalLayoutGroup));
        buttonContainer.transform.SetParent(tutorialTextPanel.transform, false);
        var buttonLayout = buttonContainer.GetComponent<HorizontalLayoutGroup>();
        buttonLayout.spacing = 12f;
        buttonLayout.childAlignment = TextAnchor.MiddleCenter;
        // Since the row does not control child sizes, each button keeps the 90 by 35 size that
        // CreateVanillaButton gives it.
        buttonLayout.childControlWidth = false;
        buttonLayout.childControlHeight = false;
        
        // ------ CUSTOM BTNS ------

        CreateVanillaButton(buttonContainer.transform, "PrevButton", "$aaa_btn_prev", () =>
        {
            PreviousStep();
        });
        CreateVanillaButton(buttonContainer.transform, "NextButton", "$aaa_btn_next", () =>
        {
            NextStep();
        });
        CreateVanillaButton(buttonContainer.transform, "SkipButton", "$aaa_btn_skip", () =>
        {
            EndTutorial(skipped: true);
        });

        // Step counter
        CreateTutorialText("StepCounter", "", 13, FontStyles.Normal, new Color(0.6f, 0.55f, 0.45f)); // Muted counter
    }
    
    /// <summary>
    /// Clones the game's craft button so tutorial buttons share its look, and routes its click to
    /// the given action. When InventoryGui.instance or its craft button is missing, no button is
    /// created and later lookups by name find nothing.
    /// </summary>
    private void CreateVanillaButton(Transform parent, string name, string text, Action onClick)
    {
        var craftButton = InventoryGui.instance?.m_craftButton;
        if (craftButton == null) return;

        var copy = Instantiate(craftButton.gameObject, parent);
        copy.name = name;

        // Remove interactive bits that expect to live in the original layout
        if (copy.TryGetComponent<UIGamePad>(out var gp)) Destroy(gp);

        // Remove layout and sizing behaviours that fight us
        foreach (var lg in copy.GetComponents<LayoutGroup>()) Destroy(lg);
        var csf = copy.GetComponent<ContentSizeFitter>();
        if (csf) Destroy(csf);

        // Hook up click
        var btn = copy.GetComponent<Button>();
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() => onClick?.Invoke());

        // Small sizing nudge; the layout group will manage position
        var rt = copy.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(90, 35);
        
        // Set text AFTER position/sizing blocks
        var tmp = copy.GetComponentInChildren<TMP_Text>();
        if (tmp)
        {
            // Localized once at creation, so the caption keeps the language that was active then.
            tmp.text = Localization.instance.Localize(text);
            
            tmp.fontSize = 14f; // Smaller font to fit
        }
    }


    /// <summary>
    /// The font comes from InventoryGui's armor text when that GUI exists. Otherwise
    /// ResolveSafeFont supplies it, starting in that case from the TMP default font and then any
    /// loaded TMP font asset.
    /// </summary>
    void CreateTutorialText(string name, string text, int fontSize, FontStyles fontStyle, Color color)
    {
        var obj = new GameObject(name, typeof(RectTransform));
        obj.transform.SetParent(tutorialTextPanel.transform, false);

        // Keep scratch objects inactive until styled
        obj.SetActive(false);

        var textComponent = obj.AddComponent<TextMeshProUGUI>();
        textComponent.text = text;

        if (InventoryGui.instance != null)
        {
            textComponent.font = InventoryGui.instance.m_armor.font;
        }
        else
        {
            textComponent.font = ResolveSafeFont() ?? TMP_Settings.defaultFontAsset;
            if (textComponent.font == null)
            {
                AlnoRa.AlnoRaPlugin.AntiArthriticCraftingLogger.LogWarning(
                    "Warning: No TMP font available for tutorial text!");
                textComponent.font = TMP_Settings.defaultFontAsset;
            }
        }

        textComponent.fontSize = fontSize;
        textComponent.fontStyle = fontStyle;
        textComponent.color = color; // Use parameter instead of hardcoded
        textComponent.alignment = TextAlignmentOptions.TopLeft;
        textComponent.raycastTarget = false;
        textComponent.enableWordWrapping = true;

        // Enable so the layout pass measures it
        obj.SetActive(true);
    }

    /// <summary>
    /// Returns the first font found among the inventory armor text, the TMP default font and any
    /// TMP font asset in memory, or null if none exists.
    /// </summary>
    private static TMP_FontAsset? ResolveSafeFont()
    {
        var inv = InventoryGui.instance;
        if (inv != null && inv.m_armor && inv.m_armor.font)
            return inv.m_armor.font;

        if (TMP_Settings.defaultFontAsset) return TMP_Settings.defaultFontAsset;

        // Fallback: first TMP font found in memory
        return Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault();
    }
    
    /// <summary>
    /// Called on every InventoryGui.Show. The flag is written only when the tutorial ends, so
    /// reopening the inventory during an unfinished tutorial starts it again from step 0.
    /// </summary>
    public static void StartCraftingTutorial()
    {
        if (instance == null) return;
        if (PlayerPrefs.GetInt(TutorialKey, 0) == 1) return; // already seen globally
        instance.StartTutorial();
    }

    /// <summary>
    /// Ignores the seen flag, so a finished tutorial can be replayed.
    /// </summary>
    public static void StartCraftingTutorialForced()
    {
        if (instance == null) return;
        instance.StartTutorial();
    }

    private void StartTutorial()
    {
        currentStep = 0;
        tutorialActive = true;
        UpdateTutorialStep();
    }
        
    /// <summary>
    /// Picks the step's target, fills the localized title, description and counter, disables Prev
    /// on the first step, and reveals the overlay and panel.
    /// </summary>
    void UpdateTutorialStep()
    {
        if (currentStep >= tutorialSteps.Length) return;

        var step = tutorialSteps[currentStep];

        // Set target UI element based on step type
        SetTargetForStep(step.targetType);

        // Update text panel content
        var titleText = tutorialTextPanel.transform.Find("TitleText");
        if (titleText != null)
        {
            titleText.GetComponent<TextMeshProUGUI>().text = Localization.instance.Localize(step.title);
        }

        var descriptionText = tutorialTextPanel.transform.Find("DescriptionText");
        if (descriptionText != null)
        {
            descriptionText.GetComponent<TextMeshProUGUI>().text = Localization.instance.Localize(step.description);
        }

        var stepCounter = tutorialTextPanel.transform.Find("StepCounter");
        if (stepCounter != null)
        {
            stepCounter.GetComponent<TextMeshProUGUI>().text =
                string.Format(Localization.instance.Localize("$aaa_stepcounter"), currentStep + 1,
                    tutorialSteps.Length);
        }

        // Update button states
        var buttonContainer = tutorialTextPanel.transform.Find("ButtonContainer");
        if (buttonContainer != null)
        {
            var prevButton = buttonContainer.Find("PrevButton");
            if (prevButton != null)
            {
                prevButton.GetComponent<Button>().interactable = currentStep > 0;
            }
        }

        UpdateHole();
        // Forces the overlay on even if UpdateHole just hid it for a missing target; the next
        // Update call applies the visibility check again.
        overlayImage.enabled = true;
        tutorialTextPanel.SetActive(true);
    }
        
    /// <summary>
    /// Prefers live references such as InventoryGui fields or cached rows, and falls back to named
    /// objects through UiFinder.TryMany. The target stays null when every lookup fails.
    /// </summary>
    void SetTargetForStep(TutorialTargetType targetType)
    {
        RectTransform target = null;

        switch (targetType)
        {
            case TutorialTargetType.CraftingPanel:
                target = UiFinder.TryMany(
                    "_GameMain/LoadingGUI/PixelFix/IngameGui/Inventory_screen/root/Crafting/",
                    "Crafting");
                break;

            // With an InventoryGui instance, its recipe icon is used directly; the scene path is
            // tried only when there is no instance.
            case TutorialTargetType.RecipeTrackerIcon:
                target =  InventoryGui.instance 
                    ? InventoryGui.instance.m_recipeIcon.transform as RectTransform
                    : UiFinder.TryMany("_GameMain/LoadingGUI/PixelFix/IngameGui/Inventory_screen/root/Crafting/Decription/Icon");
                break;

            case TutorialTargetType.AdvFilters:
                if (AlnoRa.RecipeTracking.Favoriting.FavoriteManager._rightFilterRow)
                    target = AlnoRa.RecipeTracking.Favoriting.FavoriteManager._rightFilterRow
                        .GetComponent<RectTransform>();
                if (!target)
                    target = UiFinder.TryMany("AAA_FilterRow");
                break;
            
            case TutorialTargetType.CraftAmountInput:
                target = UiFinder.TryMany("AAA_AmountInput");
                break;

            case TutorialTargetType.CraftAmountMinus:
                target = UiFinder.TryMany("AAA_AmountMinus");
                break;

            case TutorialTargetType.CraftAmountPlus:
                target = UiFinder.TryMany("AAA_AmountPlus");
                break;

            // Falls back to the craft button when the max-amount label is not found.
            case TutorialTargetType.MaxAmountText:
                target = UiFinder.TryMany("AAAMaxCraftAmountText");
                if (!target && InventoryGui.instance && InventoryGui.instance.m_craftButton)
                    target = InventoryGui.instance.m_craftButton.GetComponent<RectTransform>();
                break;

            case TutorialTargetType.Grid:
                target = UiFinder.TryMany(
                    "RecipeList/Recipes",
                    "_GameMain/LoadingGUI/PixelFix/IngameGui/Inventory_screen/root/Crafting/RecipeList/Recipes");
                break;
            
            case TutorialTargetType.FilterRow:
                target = UiFinder.TryMany("AAA_FilterRow");
                break;
            
            case TutorialTargetType.SearchAndPagination:

                if (AlnoRa.Patches.PaginatorPatches.CraftingWindowPaginator)
                    target = AlnoRa.Patches.PaginatorPatches.CraftingWindowPaginator.GetComponent<RectTransform>();
                if (!target)
                    target = UiFinder.TryMany("Pagination_Horizontal(Clone)", "Pagination_Horizontal");
                break;

        }

        targetUIElement = target;
    }
    
    /// <summary>
    /// On the last step, index 5, Next moves to 6, which equals the step count, so the tutorial
    /// ends as finished instead of showing a step.
    /// </summary>
    void NextStep()
    {
        currentStep++;
        if (currentStep >= tutorialSteps.Length)
        {
            EndTutorial(skipped: false);
        }
        else
        {
            UpdateTutorialStep();
        }
    }
        
    void PreviousStep()
    {
        if (currentStep > 0)
        {
            currentStep--;
            UpdateTutorialStep();
        }
    }
        
    /// <summary>
    /// Finishing and skipping take the same path. Both hide the overlay and panel, set the time
    /// scale to 1, and save the seen flag at once with PlayerPrefs.Save.
    /// </summary>
    void EndTutorial(bool skipped)
    {
        tutorialActive = false;
        
        overlayImage.enabled = false;
        tutorialTextPanel.SetActive(false);

        Time.timeScale = 1f;
        PlayerPrefs.SetInt(TutorialKey, 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Escape counts as a skip and records the flag. Otherwise the hole is recomputed every frame
    /// so it follows the target if it moves or resizes.
    /// </summary>
    void Update()
    {
        if (!tutorialActive) return;
        
        // Allow escape key to exit
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            EndTutorial(skipped: true);
            return;
        }
        
        if (currentStep < tutorialSteps.Length)
        {
            UpdateHole();
        }
    }

    /// <summary>
    /// After deletion, GetInt returns its default of 0, so the next inventory opening starts the
    /// tutorial again while an overlay instance exists.
    /// </summary>
    public static void ResetTutorial()
    {
        PlayerPrefs.DeleteKey(TutorialKey);
    }

}
