/*
 * Keeps the set of favourite recipe names, which is read from a text file in the config folder and
 * rewritten on every toggle. Each favourite toggle clears the cached recipe list and, when asked,
 * rebuilds the crafting panel; the favourites-only switch resets the page to 1 and then rebuilds
 * the panel. A postfix on InventoryGui.Awake builds the UI: a star on the recipe row prefab, a row
 * of item-type tabs above the list that drive FilterManager, and a button that toggles the
 * advanced filters overlay. The static UI fields are set in that postfix and stay null until it
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlnoRa.Handlers;
using AlnoRa.Patches;
using AlnoRa.Patches.Filtering;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlnoRa.RecipeTracking.Favoriting;

/// <summary>
/// Favourite recipes, kept by recipe name in a file in the config folder, the favourites-only mode,
/// and the UI around them: the star on each recipe row, the quick-filter row and the advanced
/// filters button.
/// </summary>
public static class FavoriteManager
{
    /// <summary>
    /// Not saved, so each session starts with the full list.
    /// </summary>
    public static bool favoritesOnly;
    public static Color favoriteColor = new(1f, 0.82f, 0.2f, 1f);
    public static Color nonFavoriteColor = new(1f, 1f, 1f, 0.3f);

    internal static readonly List<Button> _filterRowButtons = new();
    internal static GameObject _filterRow = null!;
    internal static GameObject _rightFilterRow = null!;
    internal static Button advancedFiltersButton = null!;

    /// <summary>
    /// Keys are recipe names. Because this is a set, repeated lines in the file collapse into one
    /// entry.
    /// </summary>
    private static readonly HashSet<string> Favorites = new();
    /// <summary>
    /// The path is recomputed on each use, giving AlnoRa.AlnoRa.favorites.txt inside
    /// Paths.ConfigPath.
    /// </summary>
    private static string FavoritesFile => Path.Combine(Paths.ConfigPath, AlnoRaPlugin.ModGUID + ".favorites.txt");

    public static void Load()
    {
        // Clearing first makes a reload replace the set instead of adding to it. Lines are not
        // trimmed, so any spaces stay part of the key.
        Favorites.Clear();
        if (File.Exists(FavoritesFile))
            Favorites.UnionWith(File.ReadAllLines(FavoritesFile).Where(line => line.Length > 0));
    }

    /// <summary>
    /// A null or destroyed recipe gives an empty key, which IsFavoriteKey reports as not a
    /// favourite and ToggleFavorite ignores. Recipes that share a name share one favourite state.
    /// </summary>
    public static string MakeKey(Recipe recipe) => recipe ? recipe.name : string.Empty;

    public static bool IsFavorite(Recipe recipe) => IsFavoriteKey(MakeKey(recipe));

    public static bool IsFavoriteKey(string key) => !string.IsNullOrEmpty(key) && Favorites.Contains(key);

    /// <summary>
    /// Saves at once. The cached list is dropped because favourites-only lists depend on the set;
    /// refreshPanel also rebuilds the crafting panel.
    /// </summary>
    public static void ToggleFavorite(string key, bool refreshPanel)
    {
        if (string.IsNullOrEmpty(key)) return;
        // Remove returns false when the key is absent, which turns the same call into an add.
        if (!Favorites.Remove(key)) Favorites.Add(key);
        Directory.CreateDirectory(Paths.ConfigPath);
        // The whole set is rewritten in sorted order, so the file holds one key per line in a
        // fixed order.
        File.WriteAllLines(FavoritesFile, Favorites.OrderBy(k => k));
        RecipeListPerfCache.Invalidate();
        if (refreshPanel && InventoryGui.instance) InventoryGui.instance.UpdateCraftingPanel();
    }

    public static void ToggleFavoritesOnlyMode()
    {
        favoritesOnly = !favoritesOnly;
        // The filtered list can have fewer pages than the one currently shown, so paging starts
        // again at the first page.
        PaginatorPatches.CraftingWindowPage = 1;
        if (InventoryGui.instance) InventoryGui.instance.UpdateCraftingPanel();
    }

    /// <summary>
    /// Brings the selected row's star in line with the saved favourites.
    /// </summary>
    public static void CheckIfFavoriting(InventoryGui gui, int index)
    {
        // A negative or past-the-end index, such as one left over from a longer list, does
        // nothing.
        if (index < 0 || index >= gui.m_availableRecipes.Count) return;
        GameObject row = gui.m_availableRecipes[index].InterfaceElement;
        // Passing true finds the star even when it is inactive.
        FavoriteStar? star = row ? row.GetComponentInChildren<FavoriteStar>(true) : null;
        if (star) star.Refresh();
    }

    /// <summary>
    /// Glow shows the tabs the active mask lets through; with All no tab glows.
    /// </summary>
    private static void RefreshFilterGlows()
    {
        foreach (Transform tab in _filterRow.transform)
        {
            // Each tab is named after its mask, because the postfix passes mask.ToString() to
            // MakeButton, so parsing the name gives the mask back. Any other child added to the
            // row would make Enum.Parse throw.
            ItemTypeMask mask = (ItemTypeMask)Enum.Parse(typeof(ItemTypeMask), tab.name);
            tab.Find("Glow").gameObject.SetActive(FilterManager.ActiveMask != ItemTypeMask.All && FilterManager.IsAllowed(mask));
        }
    }

    private static RectTransform MakeButton(string name, Transform parent, string label, TMP_FontAsset font)
    {
        GameObject go = new(name, typeof(RectTransform), typeof(Image), typeof(Button));
        go.transform.SetParent(parent, false);
        go.GetComponent<Image>().color = new Color(0.25f, 0.2f, 0.15f, 0.9f);
        TextMeshProUGUI text = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        text.transform.SetParent(go.transform, false);
        text.rectTransform.anchorMin = Vector2.zero;
        text.rectTransform.anchorMax = Vector2.one;
        text.rectTransform.offsetMin = text.rectTransform.offsetMax = Vector2.zero;
        text.font = font;
        text.enableAutoSizing = true;
        text.fontSizeMin = 8f;
        text.fontSizeMax = 14f;
        text.alignment = TextAlignmentOptions.Center;
        text.raycastTarget = false;
        text.text = label;
        return (RectTransform)go.transform;
    }

    /// <summary>
    /// A postfix runs after the game's Awake, so the row prefab and the crafting panel it edits
    /// already exist.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    private static class InventoryGuiAwakeFavoritesPatch
    {
        private static void Postfix(InventoryGui __instance)
        {
            TMP_FontAsset font = __instance.m_recipeName.font;

            // The star lives in the row prefab's icon, so every cloned row carries one.
            Transform icon = __instance.m_recipeElementPrefab.transform.Find("icon");
            RectTransform star = MakeButton("FavoriteButton", icon, "★", font);
            star.anchorMin = star.anchorMax = star.pivot = Vector2.one;
            star.sizeDelta = new Vector2(16f, 16f);
            star.anchoredPosition = Vector2.zero;
            star.GetComponent<Image>().color = nonFavoriteColor;
            star.gameObject.AddComponent<FavoriteStar>();
            star.gameObject.AddComponent<FavoriteStarHider>();

            RectTransform recipeList = __instance.m_crafting.transform.Find("RecipeList").AsRect();
            // The row is anchored along the left 80% of the list's top edge with its pivot at the
            // bottom, so the 26-high row sits 2 units above the list. The right row below takes
            // the remaining 20%.
            RectTransform row = new GameObject("AAA_FilterRow", typeof(RectTransform), typeof(HorizontalLayoutGroup)).transform.AsRect();
            row.SetParent(recipeList, false);
            row.anchorMin = new Vector2(0f, 1f);
            row.anchorMax = new Vector2(0.8f, 1f);
            row.pivot = new Vector2(0f, 0f);
            row.sizeDelta = new Vector2(0f, 26f);
            row.anchoredPosition = new Vector2(0f, 2f);
            _filterRow = row.gameObject;
            foreach (ItemTypeMask mask in Enum.GetValues(typeof(ItemTypeMask)))
            {
                // All and Undefined get no tab, so every tab stands for one concrete type.
                if (mask is ItemTypeMask.All or ItemTypeMask.Undefined) continue;
                RectTransform tab = MakeButton(mask.ToString(), row, mask.ToString(), font);
                GameObject glow = new("Glow", typeof(RectTransform), typeof(Image));
                glow.transform.SetParent(tab, false);
                glow.GetComponent<Image>().color = new Color(1f, 0.8f, 0.3f, 0.35f);
                glow.GetComponent<Image>().raycastTarget = false;
                glow.SetActive(false);
                // The foreach variable is new on each pass, so each listener toggles its own tab's
                // mask.
                tab.GetComponent<Button>().onClick.AddListener(() =>
                {
                    FilterManager.Toggle(mask);
                    RefreshFilterGlows();
                });
                tab.gameObject.AddComponent<PointerHandler>();
            }
            RefreshFilterGlows();

            RectTransform right = new GameObject("AAA_RightFilterRow", typeof(RectTransform), typeof(HorizontalLayoutGroup)).transform.AsRect();
            right.SetParent(recipeList, false);
            right.anchorMin = new Vector2(0.8f, 1f);
            right.anchorMax = Vector2.one;
            right.pivot = new Vector2(1f, 0f);
            right.sizeDelta = new Vector2(0f, 26f);
            right.anchoredPosition = new Vector2(0f, 2f);
            _rightFilterRow = right.gameObject;
            // The label is localized once, here. Its key was added by AddEnglishTexts, which runs
            // before PatchAll activates this postfix.
            advancedFiltersButton = MakeButton("AdvancedFiltersButton", right, Localization.instance.Localize("$aaa_advancedfilter"), font).GetComponent<Button>();
            advancedFiltersButton.onClick.AddListener(AdvancedFiltersOverlay.Toggle);
        }
    }
}
