/*
 * Builds and runs an "advanced filters" panel for the crafting recipe list, and applies the chosen
 * filters and sorts to the recipe entries. Init builds the whole UI once from cloned craft
 * buttons. It creates one header row per filter key with a hidden dropdown of options, plus a top
 * bar with reset and confirm buttons. Each filter's chosen option index lives in the shared _sel
 * dictionary, where index 0 means "no filter". Option clicks write to _sel and refresh the
 * crafting panel, and Apply then reads _sel to narrow and reorder the recipe pairs. Reset, run
 * when the inventory UI is destroyed, clears all static state so Init can build again.
 */
using AlnoRa.Handlers;
using AlnoRa.RecipeTracking.Favoriting;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlnoRa.Patches.Filtering;

public static class AdvancedFiltersOverlay
{
    private static RectTransform _overlayRT, _viewportRT, _columnsRT, _listColRT, _sideColRT, _topBarRT;
    /// <summary>
    /// Maps each filter key to the index of its chosen option. BuildDefs sets every key to 0, and
    /// Apply treats any value above 0 as an active filter.
    /// </summary>
    private static readonly Dictionary<string, int> _sel = new();
    /// <summary>
    /// Maps each filter key to its header row label, so RefreshHeaderLabels can rewrite the text
    /// after a reset without searching the hierarchy.
    /// </summary>
    private static readonly Dictionary<string, TMP_Text> _headerLabels = new();
    /// <summary>
    /// Maps a filter key to the (topic, text) pair its header tooltip shows. Keys missing here fall
    /// back to the key and a generic text in AttachHeaderTooltip.
    /// </summary>
    private static readonly Dictionary<string, (string, string)> _headerTips = new()
    {
        ["$aaa_itemtype_button"] = ("$aaa_itemtype_button", "$aaa_itemtype_button_hover"),
        ["$aaa_station_button"] = ("Required Station", "$aaa_station_button_hover"),
        ["$aaa_stationlevel_button"] = ("$aaa_stationlevel_button_required", "$aaa_stationlevel_button_hover"),
        ["$item_armor"] = ("$aaa_armor_button_sort", "$aaa_armor_button_hover"),
        ["$settings_block"] = ("$aaa_blockpower_button_sort", "$aaa_blockpower_button_hover"),
        ["$inventory_damage"] = ("$aaa_damage_button", "$aaa_damage_button_hover"),
        ["$aaa_foodstats_button"] = ("$aaa_foodstats_button", "$aaa_foodstats_button_hover"),
    };
    private static ScrollRect _scroll;
    private static GameObject _recipesGO, _recipeScrollGO;
    private static bool _built;
    private const float TopBarH = 36f;
    private const float Pad = 6f;
    private static (string key, string[] options)[] _defs;
    /// <summary>
    /// True only after Init has finished and while the overlay object itself is active.
    /// </summary>
    public static bool IsOpen => _built && _overlayRT.gameObject.activeSelf;
    /// <summary>
    /// Builds the overlay once. Repeat calls and a null gui do nothing until Reset clears _built.
    /// The Build* calls at the end depend on this order: BuildHeader needs _columnsRT, BuildGroups
    /// needs _listColRT, and BuildHeaderButtons needs the _topBarRT that BuildHeader creates.
    /// </summary>
    public static void Init(InventoryGui gui)
    {
        if (_built || gui == null) return;
        BuildDefs();
        _overlayRT = new GameObject("AAA_AdvancedFiltersOverlay", typeof(RectTransform)).GetComponent<RectTransform>();
        _overlayRT.SetParent(gui.m_crafting.transform, false);
        // A nested Canvas with override sorting and order 2000 draws the overlay above the
        // crafting UI it sits in. It needs its own GraphicRaycaster, added below, for its buttons
        // to receive clicks.
        _overlayRT.gameObject.AddComponent<Canvas>().overrideSorting = true;
        _overlayRT.GetComponent<Canvas>().sortingOrder = 2000;
        _overlayRT.gameObject.AddComponent<GraphicRaycaster>();
        GameObject bg = new("Bg", typeof(RectTransform), typeof(Image));
        RectTransform bgRT = (RectTransform)bg.transform;
        bgRT.SetParent(_overlayRT, false);
        bgRT.anchorMin = Vector2.zero;
        bgRT.anchorMax = Vector2.one;
        bgRT.offsetMin = Vector2.zero;
        bgRT.offsetMax = Vector2.zero;
        Image bgImg = bg.GetComponent<Image>();
        bgImg.color = new Color(0f, 0f, 0f, 0.8f);
        // The 80% black backdrop is a raycast target, so clicks on empty overlay space are caught
        // here and do not reach the recipe list underneath.
        bgImg.raycastTarget = true;
        _viewportRT = new GameObject("Viewport", typeof(RectTransform), typeof(RectMask2D)).transform.AsRect();
        _viewportRT.SetParent(_overlayRT, false);
        _viewportRT.anchorMin = Vector2.zero;
        _viewportRT.anchorMax = Vector2.one;
        _viewportRT.offsetMin = new Vector2(Pad, Pad);
        _viewportRT.offsetMax = new Vector2(-Pad, -Pad);
        GameObject columns = new("Columns", typeof(RectTransform), typeof(HorizontalLayoutGroup));
        _columnsRT = columns.transform.AsRect();
        _columnsRT.SetParent(_viewportRT, false);
        _columnsRT.anchorMin = new Vector2(0f, 0f);
        _columnsRT.anchorMax = new Vector2(1f, 1f);
        _columnsRT.pivot = new Vector2(0.5f, 1f);
        _columnsRT.offsetMin = new Vector2(8f, 8f);
        // The top inset of 8 + 36 + 6 = 50 leaves room for the top bar. BuildHeader later replaces
        // the bottom inset of 8 with 42.
        _columnsRT.offsetMax = new Vector2(-8f, -8f - TopBarH - Pad);
        HorizontalLayoutGroup columnsLayout = columns.GetComponent<HorizontalLayoutGroup>();
        columnsLayout.spacing = 10f;
        columnsLayout.padding = new RectOffset(0, 0, 0, 0);
        columnsLayout.childControlWidth = true;
        columnsLayout.childControlHeight = true;
        columnsLayout.childForceExpandWidth = true;
        columnsLayout.childForceExpandHeight = false;
        GameObject leftScroll = new("LeftScroll", typeof(RectTransform), typeof(ScrollRect));
        RectTransform scrollRoot = (RectTransform)leftScroll.transform;
        scrollRoot.SetParent(_columnsRT, false);
        LayoutElement leLeft = leftScroll.AddComponent<LayoutElement>();
        leLeft.minWidth = 100f;
        leLeft.flexibleWidth = 1f;
        leLeft.flexibleHeight = 1f;
        GameObject viewportGO = new("LeftViewport", typeof(RectTransform), typeof(RectMask2D), typeof(Image));
        RectTransform leftViewportRT = (RectTransform)viewportGO.transform;
        leftViewportRT.SetParent(scrollRoot, false);
        leftViewportRT.anchorMin = Vector2.zero;
        leftViewportRT.anchorMax = Vector2.one;
        leftViewportRT.offsetMin = Vector2.zero;
        leftViewportRT.offsetMax = Vector2.zero;
        Image vImg = viewportGO.GetComponent<Image>();
        // The viewport image is fully transparent but stays a raycast target, so scroll and drag
        // input over empty list space still reaches the ScrollRect.
        vImg.color = new Color(0.1f, 0.1f, 0.1f, 0f);
        vImg.raycastTarget = true;
        GameObject listCol = new("ListCol", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
        _listColRT = (RectTransform)listCol.transform;
        _listColRT.SetParent(leftViewportRT, false);
        // The list column is anchored to the top edge with a top pivot. Its ContentSizeFitter
        // grows it downward to the preferred height of its rows, and that height is what the
        // ScrollRect scrolls.
        _listColRT.anchorMin = new Vector2(0f, 1f);
        _listColRT.anchorMax = new Vector2(1f, 1f);
        _listColRT.pivot = new Vector2(0.5f, 1f);
        _listColRT.offsetMin = _listColRT.offsetMax = Vector2.zero;
        VerticalLayoutGroup vlg = listCol.GetComponent<VerticalLayoutGroup>();
        vlg.spacing = 6f;
        vlg.childControlWidth = true;
        vlg.childControlHeight = true;
        vlg.childForceExpandWidth = true;
        vlg.childForceExpandHeight = false;
        ContentSizeFitter csf = listCol.GetComponent<ContentSizeFitter>();
        csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        ScrollRect srLeft = leftScroll.GetComponent<ScrollRect>();
        srLeft.viewport = leftViewportRT;
        srLeft.content = _listColRT;
        srLeft.horizontal = false;
        srLeft.vertical = true;
        srLeft.movementType = ScrollRect.MovementType.Clamped;
        srLeft.scrollSensitivity = 800f;
        BuildHeader(gui);
        BuildGroups(gui);
        BuildHeaderButtons(gui);
        // Forces layout now so row sizes are correct the first time the overlay is shown.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_columnsRT);
        _overlayRT.gameObject.SetActive(false);
        _built = true;
    }

    ///<summary>Embeds our overlay inside the recipe list</summary>
    private static void SyncToRecipeList()
    {
        var gui = InventoryGui.instance;
        if (!gui) return;
        RectTransform recipes = gui.m_crafting.transform.Find("RecipeList/Recipes") as RectTransform;
        if (!recipes) return;
        _overlayRT.SetParent(recipes, false);
        _overlayRT.anchorMin = Vector2.zero;
        _overlayRT.anchorMax = Vector2.one;
        _overlayRT.pivot = new Vector2(0.5f, 0.5f);
        _overlayRT.offsetMin = _overlayRT.offsetMax = Vector2.zero;
        // Last sibling makes the overlay draw above the other children of the recipes rect.
        _overlayRT.SetAsLastSibling();
    }
    /// <summary>
    /// Defines each filter key and its option labels. Option 0 is always "all"/"any", so a selected
    /// index i &gt; 0 refers to entry i - 1 of the underlying list. It needs ZNetScene and
    /// Localization to exist already, and every selection is reset to 0.
    /// </summary>
    private static void BuildDefs()
    {
        _defs =
        [
            ("$aaa_itemtype_button", new[] { "$radial_all" }.Concat(Enum.GetNames(typeof(ItemDrop.ItemData.ItemType))).ToArray()),
            ("$aaa_station_button", new[] { "$aaa_any_button" }.Concat(ZNetScene.instance.m_prefabs.Where(p => p && p.GetComponent<CraftingStation>()).Select(p => Localization.instance.Localize(p.GetComponent<CraftingStation>().m_name))).ToArray()),
            ("$aaa_stationlevel_button", ["$aaa_any_button", "1-2", "3-4", "5+"]),
            ("$item_armor", ["$aaa_any_button", "$aaa_button_sort_highlow", "$aaa_button_sort_lowhigh"]),
            ("$settings_block", ["$aaa_any_button", "$aaa_button_sort_highlow", "$aaa_button_sort_lowhigh"]),
            ("$inventory_damage", ["$radial_all", "$inventory_blunt", "$inventory_slash", "$inventory_pierce", "$inventory_fire", "$inventory_frost", "$inventory_lightning", "$inventory_poison", "$inventory_spirit"]),
            ("$aaa_foodstats_button", ["$radial_all", "$item_food_health", "$item_food_stamina", "$item_food_eitr"]),
        ];
        foreach (var (key, options) in _defs)
            _sel[key] = 0;
    }
    /// <summary>
    /// Clones the craft button into a full-width row of the given height under parent, or under the
    /// list column when parent is null. It relabels the row with the localized text; big makes the
    /// text bold, and dim lowers the image alpha and the font size range.
    /// </summary>
    private static RectTransform MakeRow(InventoryGui gui, string label, bool big = false, RectTransform parent = null, float height = 34f, bool dim = false)
    {
        GameObject go = UnityEngine.Object.Instantiate(gui.m_craftButton.gameObject);
        go.name = "Row_" + label;
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(parent != null ? parent : _listColRT, false);
        StretchFullWidth(rt, height);

        // The clone's ContentSizeFitters are removed, so the LayoutElement height set by
        // StretchFullWidth decides the row size inside the vertical layout.
        foreach (ContentSizeFitter csf in go.GetComponents<ContentSizeFitter>())
            UnityEngine.Object.DestroyImmediate(csf);

        Image img = go.GetComponent<Image>();
        if (img)
        {
            img.type = Image.Type.Sliced;
            if (dim)
                img.color = new Color(img.color.r, img.color.g, img.color.b, img.color.a * 0.65f);
        }
        TMP_Text t = go.GetComponentInChildren<TMP_Text>(true);
        t.enableAutoSizing = true;
        t.fontSizeMin = dim ? 10 : 12;
        t.fontSizeMax = dim ? 22 : 30;
        t.alignment = TextAlignmentOptions.MidlineLeft;
        t.margin = new Vector4(12f, 4f, 12f, 4f);
        t.overflowMode = TextOverflowModes.Overflow;
        t.text = Localization.instance.Localize(label);
        t.fontStyle = big ? FontStyles.Bold : FontStyles.Normal;
        RectTransform trt = (RectTransform)t.transform;
        trt.anchorMin = Vector2.zero;
        trt.anchorMax = Vector2.one;
        trt.offsetMin = new Vector2(12f, 4f);
        trt.offsetMax = new Vector2(-12f, -4f);
        Button b = go.GetComponent<Button>();
        // Automatic navigation is turned off, so controller or keyboard focus does not move
        // between these rows.
        b.navigation = new Navigation { mode = Navigation.Mode.None };
        return rt;
    }

    /// <summary>
    /// Makes a smaller, dimmed 28-unit row inside a dropdown and wires its click to onClick after
    /// clearing any runtime listeners on the clone.
    /// </summary>
    private static Button MakeOption(InventoryGui gui, RectTransform parent, string text, Action onClick)
    {
        Button b = MakeRow(gui, text, false, parent, 28f, true).GetComponent<Button>();
        b.onClick.RemoveAllListeners();
        b.onClick.AddListener(() => { onClick(); });
        return b;
    }
    /// <summary>
    /// Clones the craft button into a top bar button. Its LayoutElements and its "gamepad_hint"
    /// child are removed, and a fresh LayoutElement gives a fixed 30-unit height with flexible
    /// width, so the top bar buttons share its width equally.
    /// </summary>
    private static Button MakeSideButton(InventoryGui gui, string text, Action onClick)
    {
        GameObject go = UnityEngine.Object.Instantiate(gui.m_craftButton.gameObject);
        go.name = "Side_" + text;
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(_topBarRT, false);

        foreach (LayoutElement le in go.GetComponents<LayoutElement>())
            UnityEngine.Object.DestroyImmediate(le);

        Transform hint = go.transform.Find("gamepad_hint");
        if (hint)
            UnityEngine.Object.DestroyImmediate(hint.gameObject);

        rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(0f, 30f);

        LayoutElement el = go.AddComponent<LayoutElement>();
        el.minHeight = 30f;
        el.preferredHeight = 30f;
        el.flexibleHeight = 0f;
        el.flexibleWidth = 1f;

        Image img = go.GetComponent<Image>();
        if (img) img.type = Image.Type.Sliced;

        TextMeshProUGUI tmp = go.GetComponentInChildren<TextMeshProUGUI>(true);
        // If the clone has no TextMeshProUGUI, a text child is created and given the font of the
        // recipe name label.
        if (!tmp)
        {
            GameObject tg = new("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            tg.transform.SetParent(go.transform, false);
            tmp = tg.GetComponent<TextMeshProUGUI>();
            tmp.font = InventoryGui.instance.m_recipeName.font;
        }
        RectTransform tRT = (RectTransform)tmp.transform;
        tRT.anchorMin = Vector2.zero;
        tRT.anchorMax = Vector2.one;
        tRT.offsetMin = new Vector2(10f, 4f);
        tRT.offsetMax = new Vector2(-10f, -4f);

        tmp.enableAutoSizing = true;
        tmp.fontSizeMin = 12f;
        tmp.fontSizeMax = 22f;
        tmp.overflowMode = TextOverflowModes.Ellipsis;
        tmp.alignment = TextAlignmentOptions.Midline;
        tmp.text = Localization.instance.Localize(text);

        Button b = go.GetComponent<Button>();
        b.onClick.RemoveAllListeners();
        b.onClick.AddListener(() => { onClick(); });
        b.navigation = new Navigation { mode = Navigation.Mode.None };
        return b;
    }
    /// <summary>
    /// Anchors the rect to stretch horizontally and fixes its height. The LayoutElement min and
    /// preferred heights matter because the parent vertical layouts control child height and would
    /// otherwise size the row from its content.
    /// </summary>
    private static void StretchFullWidth(RectTransform rt, float height)
    {
        rt.localScale = Vector3.one;
        rt.anchorMin = new Vector2(0f, 0.5f);
        rt.anchorMax = new Vector2(1f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = new Vector2(0f, height);
        LayoutElement le = rt.GetComponent<LayoutElement>();
        if (!le)
            le = rt.gameObject.AddComponent<LayoutElement>();

        le.minHeight = le.preferredHeight = height;
        le.flexibleWidth = 1f;
    }
    /// <summary>
    /// Creates the top bar strip, TopBarH high and pinned to the viewport's top edge, which
    /// MakeSideButton fills with buttons.
    /// </summary>
    private static void BuildHeader(InventoryGui gui)
    {
        GameObject go = new("TopBar", typeof(RectTransform), typeof(HorizontalLayoutGroup));
        _topBarRT = go.transform.AsRect();
        _topBarRT.SetParent(_viewportRT, false);
        _topBarRT.anchorMin = new Vector2(0f, 1f);
        _topBarRT.anchorMax = new Vector2(1f, 1f);
        _topBarRT.pivot = new Vector2(0.5f, 1f);
        _topBarRT.sizeDelta = new Vector2(0f, TopBarH);

        HorizontalLayoutGroup topBarLayout = go.GetComponent<HorizontalLayoutGroup>();
        topBarLayout.childControlWidth = true;
        topBarLayout.childControlHeight = true;
        topBarLayout.childForceExpandWidth = true;
        topBarLayout.childForceExpandHeight = false;
        topBarLayout.spacing = 6f;
        topBarLayout.padding = new RectOffset(8, 8, 4, 4);

        // Sets the columns' bottom inset to 36 + 6 = 42 and keeps the left inset and the top inset
        // set in Init.
        _columnsRT.offsetMin = new Vector2(_columnsRT.offsetMin.x, TopBarH + Pad);
    }
    /// <summary>
    /// For each filter, adds a header row showing "key: chosen option" and then its hidden dropdown
    /// to the list column. Adding the dropdown right after its header keeps it directly under that
    /// header in the vertical layout.
    /// </summary>
    private static void BuildGroups(InventoryGui gui)
    {
        foreach ((string key, string[] opts) in _defs)
        {
            RectTransform row = MakeRow(gui, string.Empty, big: true);
            Button btn = row.GetComponent<Button>();
            TMP_Text infoTMP = row.GetComponentInChildren<TMP_Text>(true);
            infoTMP.text = Localization.instance.Localize(key + ": <color=#d3d3d3>" + opts[_sel[key]] + "</color>");
            // Kept so RefreshHeaderLabels can update this label later.
            _headerLabels[key] = infoTMP;
            AttachHeaderTooltip(gui, row, key);

            // The "_Dropdown" name suffix is how the header click handler and CloseAllDropdowns
            // find dropdowns among the list column's children.
            GameObject dd = new(key + "_Dropdown", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(Image));
            RectTransform ddRT = (RectTransform)dd.transform;
            ddRT.SetParent(_listColRT, false);
            ddRT.gameObject.SetActive(false);
            ddRT.anchorMin = new Vector2(0f, 0.5f);
            ddRT.anchorMax = new Vector2(1f, 0.5f);
            ddRT.pivot = new Vector2(0.5f, 0.5f);
            ddRT.sizeDelta = new Vector2(0f, 0f);

            ContentSizeFitter csf = dd.GetComponent<ContentSizeFitter>();
            csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            VerticalLayoutGroup ddVLG = dd.GetComponent<VerticalLayoutGroup>();
            ddVLG.spacing = 4f;
            ddVLG.childControlWidth = true;
            ddVLG.childControlHeight = true;
            ddVLG.childForceExpandWidth = true;
            ddVLG.childForceExpandHeight = false;
            ddVLG.padding = new RectOffset(8, 8, 6, 6);

            Image ddImg = dd.GetComponent<Image>();
            ddImg.type = Image.Type.Sliced;
            ddImg.sprite = gui.m_craftButton.GetComponent<Image>()?.sprite;
            ddImg.color = new Color(0f, 0f, 0f, 0.2f);
            // Clicking a header closes every other dropdown and toggles its own. The immediate
            // layout rebuild updates the list column's height, and so the scroll range, in the
            // same frame.
            btn.onClick.AddListener(delegate
            {
                for (int d = 0; d < _listColRT.childCount; d++)
                {
                    Transform child = _listColRT.GetChild(d);
                    if (child.name.EndsWith("_Dropdown") && child.gameObject != dd)
                        child.gameObject.SetActive(false);
                }
                ddRT.gameObject.SetActive(!ddRT.gameObject.activeSelf);
                LayoutRebuilder.ForceRebuildLayoutImmediate(_listColRT);
            });
            for (int i = 0; i < opts.Length; i++)
            {
                // The loop variable is copied because a C# for-loop variable is shared across
                // iterations. Without the copy, every option lambda would read opts.Length.
                int idx = i;
                MakeOption(gui, ddRT, opts[i], () =>
                {
                    // Saving the index, invalidating the recipe cache, going back to page 1 and
                    // updating the crafting panel makes the list re-run Apply with the new
                    // selection from the first page.
                    _sel[key] = idx;
                    row.GetComponentInChildren<TMP_Text>().text = Localization.instance.Localize(key + ": <color=#d3d3d3>" + opts[idx] + "</color>");
                    ddRT.gameObject.SetActive(false);
                    RecipeListPerfCache.Invalidate();
                    PaginatorPatches.CraftingWindowPage = 1;
                    InventoryGui.instance?.UpdateCraftingPanel(false);
                });
            }
        }
    }
    /// <summary>
    /// Adds the two top bar buttons. Reset sets every selection back to 0, closes the dropdowns,
    /// rewrites the labels and refreshes the panel from page 1. Confirm closes the overlay.
    /// </summary>
    private static void BuildHeaderButtons(InventoryGui gui)
    {
        MakeSideButton(gui, "$aaa_reset_button", () =>
        {
            foreach (var (key, _) in _defs)
                _sel[key] = 0;
            CloseAllDropdowns();
            RefreshHeaderLabels();
            PaginatorPatches.CraftingWindowPage = 1;
            InventoryGui.instance.UpdateCraftingPanel(false);
        });

        MakeSideButton(gui, "$aaa_confirm_button", HideAfterConfirm);
    }
    /// <summary>
    /// Hides every "_Dropdown" child of the list column, and does nothing if the column does not
    /// exist.
    /// </summary>
    private static void CloseAllDropdowns()
    {
        if (!_listColRT)
            return;

        for (int i = 0; i < _listColRT.childCount; i++)
        {
            Transform child = _listColRT.GetChild(i);
            if (child.name.EndsWith("_Dropdown"))
                child.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Rewrites each header label from the current selections. Labels that were never built or that
    /// Unity has destroyed are skipped.
    /// </summary>
    private static void RefreshHeaderLabels()
    {
        if (_headerLabels.Count == 0)
            return;

        foreach (var (key, options) in _defs)
        {
            if (_headerLabels.TryGetValue(key, out TMP_Text tmp) && tmp)
                tmp.text = Localization.instance.Localize(key + ": <color=#d3d3d3>" + options[_sel[key]] + "</color>");
        }
    }
    /// <summary>
    /// Opens the overlay over the recipe list. It reparents via SyncToRecipeList and hides the
    /// "ListRoot" object so the recipes are not visible beneath, remembering it in _recipesGO for
    /// Hide. Dropdowns always start closed.
    /// </summary>
    public static void Show()
    {
        if (!_built)
            return;

        SyncToRecipeList();
        _recipesGO = InventoryGui.instance.m_crafting.transform.Find("RecipeList/Recipes")?.Find("ListRoot")?.gameObject;
        if (_recipesGO)
            _recipesGO.SetActive(false);

        CloseAllDropdowns();
        _overlayRT.gameObject.SetActive(true);
        _overlayRT.SetAsLastSibling();
    }
    /// <summary>
    /// Reverses Show: it deactivates the overlay, closes dropdowns and reactivates the remembered
    /// recipe list root, if any.
    /// </summary>
    public static void Hide()
    {
        if (!_built)
            return;

        _overlayRT.gameObject.SetActive(false);
        CloseAllDropdowns();
        if (_recipesGO)
            _recipesGO.SetActive(true);
    }
    /// <summary>
    /// Invokes the click handler of FavoriteManager's advanced filters button instead of calling
    /// Hide directly, so confirm takes the same path as pressing that button.
    /// </summary>
    public static void HideAfterConfirm()
    {
        FavoriteManager.advancedFiltersButton.onClick.Invoke();
    }
    public static void Toggle()
    {
        if (!_built)
            return;

        if (IsOpen)
            Hide();
        else
            Show();
    }
    /// <summary>
    /// Destroys the overlay and clears every static reference and both dictionaries, so IsOpen is
    /// false and the next Init builds again. Exceptions from Destroy are swallowed so the fields
    /// are still cleared. _defs is left as is, and BuildDefs replaces it on the next Init.
    /// </summary>
    public static void Reset()
    {
        try
        {
            if (_overlayRT)
                UnityEngine.Object.Destroy(_overlayRT.gameObject);
        }
        catch { }
        _topBarRT = null;
        _sideColRT = null;
        _listColRT = null;
        _columnsRT = null;
        _viewportRT = null;
        _overlayRT = null;
        _scroll = null;
        _recipeScrollGO = null;
        _recipesGO = null;
        _built = false;
        _sel.Clear();
        _headerLabels.Clear();
    }
    /// <summary>
    /// Postfix on InventoryGui.OnDestroy. The overlay is a child of that GUI, so it goes with it,
    /// and the static fields must not keep pointing at destroyed objects.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "OnDestroy")]
    private static class InventoryGuiOnDestroyPatch
    {
        // The next inventory screen builds its own overlay.
        private static void Postfix() => Reset();
    }

    /// <summary>
    /// Narrows and reorders the recipe pairs in place of the caller's list, and changes nothing if
    /// the overlay is not built or every selection is 0. Filters run in a fixed order: item type,
    /// station, station level, armor, block, damage, then food. Each sort is a stable OrderBy, so a
    /// later sort sets the final order and keeps an earlier sort's order only among ties.
    /// </summary>
    public static void Apply(ref List<InventoryGui.RecipeDataPair> pairs)
    {
        if (!_built)
            return;

        bool anyActive = _sel.Values.Any(v => v > 0);
        if (!anyActive)
            return;

        // Station and station-level filters apply only under the no-cost cheat or the NoWorkbench
        // global key. Otherwise those selections are kept but ignored.
        bool noCost = (Player.m_localPlayer && Player.m_localPlayer.NoCostCheat()) || ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench);
        if (_sel["$aaa_itemtype_button"] > 0)
        {
            ItemDrop.ItemData.ItemType[] types = Enum.GetValues(typeof(ItemDrop.ItemData.ItemType)).Cast<ItemDrop.ItemData.ItemType>().ToArray();
            // For example, selection 1 picks types[0], the first ItemType value, matching the
            // first name after "$radial_all" in BuildDefs.
            ItemDrop.ItemData.ItemType want = types[_sel["$aaa_itemtype_button"] - 1];
            pairs = pairs.Where(p => p.Recipe.m_item.m_itemData.m_shared.m_itemType == want).ToList();
        }
        if (noCost)
        {
            if (_sel["$aaa_station_button"] > 0)
            {
                string[] stationNames = ZNetScene.instance.m_prefabs
                    .Where(x => x && x.GetComponent<CraftingStation>() != null)
                    .Select(x => Localization.instance.Localize(x.GetComponent<CraftingStation>().m_name))
                    .ToArray();

                string want = stationNames[_sel["$aaa_station_button"] - 1];
                pairs = pairs.Where(p =>
                {
                    Recipe r = p.Recipe;
                    string cs = r.m_craftingStation ? Localization.instance.Localize(r.m_craftingStation.m_name) : "";
                    string rs = r.m_repairStation ? Localization.instance.Localize(r.m_repairStation.m_name) : "";
                    // A recipe matches if its crafting station or its repair station has the
                    // chosen localized name. A missing station compares as an empty string.
                    return cs == want || rs == want;
                }).ToList();
            }
            if (_sel["$aaa_stationlevel_button"] > 0)
            {
                int sl = _sel["$aaa_stationlevel_button"];
                pairs = pairs.Where(p =>
                {
                    // Buckets the level returned for argument 1: selection 1 keeps levels of 2 or
                    // below, 2 keeps 3–4, and 3 keeps 5 and above. For example, a level 3 recipe
                    // passes only selection 2.
                    int lvl = p.Recipe.GetRequiredStationLevel(1);
                    return (sl == 1 && lvl <= 2) || (sl == 2 && lvl >= 3 && lvl <= 4) || (sl == 3 && lvl >= 5);
                }).ToList();
            }
        }
        if (_sel["$item_armor"] > 0)
        {
            // Option 1 is "high to low". Multiplying by -1 turns the ascending OrderBy into a
            // descending one: armor 10 and 20 give keys -10 and -20, so 20 comes first. Weapons
            // and items without armor are dropped.
            bool highest = _sel["$item_armor"] == 1;
            pairs = pairs
                .Where(p => !p.Recipe.m_item.m_itemData.IsWeapon()
                            && p.Recipe.m_item.m_itemData.GetArmor() > 0f)
                .OrderBy(p => p.Recipe.m_item.m_itemData.GetArmor() * (highest ? -1 : 1))
                .ToList();
        }
        if (_sel["$settings_block"] > 0)
        {
            // Same scheme as armor, applied to block power. Items with no block power are removed,
            // and this sort overrides the armor order where both are active.
            bool highest = _sel["$settings_block"] == 1;
            pairs = pairs
                .Where(p => p.Recipe.m_item.m_itemData.m_shared.m_blockPower > 0f)
                .OrderBy(p => p.Recipe.m_item.m_itemData.m_shared.m_blockPower * (highest ? -1 : 1))
                .ToList();
        }
        if (_sel["$inventory_damage"] > 0)
        {
            // The field names follow the option order after "$radial_all". For example, selection
            // 3, "$inventory_pierce", maps to fields[2], "m_pierce". Reflection reads that float
            // from the item's DamageTypes value, and only items with a positive value are kept.
            string[] fields = { "m_blunt", "m_slash", "m_pierce", "m_fire", "m_frost", "m_lightning", "m_poison", "m_spirit" };
            string field = fields[_sel["$inventory_damage"] - 1];
            pairs = pairs.Where(p =>
                ((float)typeof(HitData.DamageTypes).GetField(field).GetValue(p.Recipe.m_item.m_itemData.m_shared.m_damages)) > 0f
            ).ToList();
        }
        if (_sel["$aaa_foodstats_button"] > 0)
        {
            // Selections 1–3 pick health, stamina or eitr. Any other index maps to 0. Only
            // consumables with a positive value for the chosen stat are kept, highest first.
            Func<InventoryGui.RecipeDataPair, float> selector = _sel["$aaa_foodstats_button"] switch
            {
                1 => r => r.Recipe.m_item.m_itemData.m_shared.m_food,
                2 => r => r.Recipe.m_item.m_itemData.m_shared.m_foodStamina,
                3 => r => r.Recipe.m_item.m_itemData.m_shared.m_foodEitr,
                _ => _ => 0f,
            };
            pairs = pairs
                .Where(p => p.Recipe.m_item.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && selector(p) > 0f)
                .OrderByDescending(selector)
                .ToList();
        }
    }

    /// <summary>
    /// Gives a header row a hover tooltip. A Button is added if the row has no Selectable, and a
    /// RecipeHoverTooltip is reused or added. The tooltip prefab is borrowed from the container
    /// grid element's UITooltip when one is found; otherwise the tooltip's existing prefab stays.
    /// </summary>
    private static void AttachHeaderTooltip(InventoryGui gui, RectTransform row, string key)
    {
        if (!row) return;
        if (!row.TryGetComponent<Selectable>(out _))
            row.gameObject.AddComponent<Button>();
        RecipeHoverTooltip hover = row.GetComponent<RecipeHoverTooltip>()
                                ?? row.gameObject.AddComponent<RecipeHoverTooltip>();
        GameObject prefab = gui != null ? gui.m_containerGrid?.m_elementPrefab?.GetComponent<UITooltip>()?.m_tooltipPrefab : null;
        if (prefab != null) hover.m_tooltipPrefab = prefab;
        // Known keys use their (topic, text) pair from _headerTips. Other keys show the key itself
        // with the generic advanced filter text.
        if (_headerTips.TryGetValue(key, out (string t, string d) tip))
        {
            hover.m_topic = tip.t;
            hover.m_text = tip.d;
        }
        else
        {
            hover.m_topic = key;
            hover.m_text = "$aaa_advancedfilter";
        }

        hover.m_anchor = row;
        hover.m_fixedPosition = Vector2.zero;
    }
}
