using System;
using System.Text.RegularExpressions;
using AlnoRa.Handlers;
using AlnoRa.Patches;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace AlnoRa.Utilities;

public static class Utilities
{
    /// <summary>
    /// Reads the "_var{n}" suffix that CreateVariantRecipe writes. Names without it give variant 0.
    /// </summary>
    private static readonly Regex VariantSuffix = new(@"_var(\d+)$", RegexOptions.Compiled);

    public static bool TryGetVariantFromRecipeName(string recipeName, out int variant)
    {
        variant = 0;
        Match match = VariantSuffix.Match(recipeName ?? string.Empty);
        return match.Success && int.TryParse(match.Groups[1].Value, out variant);
    }

    /// <summary>
    /// Recipes on one page: the grid's columns times its rows per page.
    /// </summary>
    public static int GetPerPage() => RecipeListFixer.Columns * RecipeListFixer.RowsPerPage;

    /// <summary>
    /// Page count of the last listed recipes; an empty list still has one page.
    /// </summary>
    public static int GetMaxPage()
    {
        int perPage = GetPerPage();
        if (perPage < 1) perPage = 13;
        return Math.Max(1, (int)Math.Ceiling(PaginatorPatches.InventoryGuiUpdateRecipeListPatch.RecipesCount / (float)perPage));
    }

    /// <summary>
    /// Builds the strip under the recipe list from the game's own craft button and recipe name text:
    /// Pagination/PagePrevious, Pagination/PageText, Pagination/PageNext and the search field.
    /// </summary>
    public static void CreatePaginator(InventoryGui gui)
    {
        RectTransform recipeList = gui.m_crafting.transform.Find("RecipeList").AsRect();
        RectTransform root = new GameObject("Pagination_Horizontal", typeof(RectTransform)).transform.AsRect();
        root.SetParent(recipeList, false);
        root.anchorMin = Vector2.zero;
        root.anchorMax = new Vector2(1f, 0f);
        root.pivot = new Vector2(0.5f, 1f);
        root.sizeDelta = new Vector2(0f, 34f);
        root.anchoredPosition = new Vector2(0f, -4f);

        RectTransform pagination = new GameObject("Pagination", typeof(RectTransform), typeof(HorizontalLayoutGroup)).transform.AsRect();
        pagination.SetParent(root, false);
        pagination.anchorMin = Vector2.zero;
        pagination.anchorMax = new Vector2(0.5f, 1f);
        pagination.offsetMin = pagination.offsetMax = Vector2.zero;

        Button previous = CloneCraftButton(gui, pagination, "PagePrevious", "<", () => FlipPage(-1));
        TextMeshProUGUI pageText = Object.Instantiate(gui.m_recipeName, pagination);
        pageText.name = "PageText";
        pageText.alignment = TextAlignmentOptions.Center;
        pageText.text = Localization.instance.Localize("$aaa_page 1/1");
        Button next = CloneCraftButton(gui, pagination, "PageNext", ">", () => FlipPage(1));

        RectTransform search = new GameObject("SearchField", typeof(RectTransform), typeof(Image), typeof(TMP_InputField)).transform.AsRect();
        search.SetParent(root, false);
        search.anchorMin = new Vector2(0.5f, 0f);
        search.anchorMax = Vector2.one;
        search.offsetMin = new Vector2(4f, 2f);
        search.offsetMax = new Vector2(-4f, -2f);
        search.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
        TextMeshProUGUI searchText = Object.Instantiate(gui.m_recipeName, search);
        searchText.name = "Text";
        searchText.text = string.Empty;
        TMP_InputField input = search.GetComponent<TMP_InputField>();
        input.textComponent = searchText;
        // Typing shows the first page of the new matches.
        input.onValueChanged.AddListener(_ =>
        {
            PaginatorPatches.CraftingWindowPage = 1;
            if (InventoryGui.instance) InventoryGui.instance.UpdateCraftingPanel();
        });

        root.gameObject.AddComponent<PageButtonState>().Bind(previous, next);
        PaginatorPatches.CraftingWindowPaginator = root.gameObject;
        PaginatorPatches.MaxPageText = pageText;
        PaginatorPatches.CraftingWindowInputField = input;
    }

    /// <summary>
    /// A copy of the game's craft button with its own label and click, without the gamepad hint.
    /// </summary>
    internal static Button CloneCraftButton(InventoryGui gui, Transform parent, string name, string label, UnityAction onClick)
    {
        GameObject go = Object.Instantiate(gui.m_craftButton.gameObject, parent);
        go.name = name;
        Transform hint = go.transform.Find("gamepad_hint");
        if (hint) Object.Destroy(hint.gameObject);
        go.GetComponentInChildren<TMP_Text>(true).text = label;
        Button button = go.GetComponent<Button>();
        // A fresh event, so nothing the craft button does on click comes along.
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// Moves one page within 1..max. In the craft tab a flip alone lets the list reuse its cache.
    /// </summary>
    private static void FlipPage(int step)
    {
        int page = Mathf.Clamp(PaginatorPatches.CraftingWindowPage + step, 1, GetMaxPage());
        if (page == PaginatorPatches.CraftingWindowPage || !InventoryGui.instance) return;
        PaginatorPatches.CraftingWindowPage = page;
        RecipeListPerfCache.PageFlipOnly = InventoryGui.instance.InCraftTab();
        InventoryGui.instance.UpdateCraftingPanel();
    }

    /// <summary>
    /// A page button can be pressed only while there is a page in its direction.
    /// </summary>
    private class PageButtonState : MonoBehaviour
    {
        private Button _previous, _next;

        public void Bind(Button previous, Button next)
        {
            _previous = previous;
            _next = next;
            Update();
        }

        private void Update()
        {
            if (!_previous || !_next) return;
            _previous.interactable = PaginatorPatches.CraftingWindowPage > 1;
            _next.interactable = PaginatorPatches.CraftingWindowPage < GetMaxPage();
        }
    }
}
