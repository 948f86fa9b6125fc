/*
 * Adds a favourite star to each crafting recipe row and a favourites-only filter for the list. The
 * AddRecipeToList postfix binds the row's FavoriteStar to the recipe key and points its button at
 * Toggle, which flips the state in FavoriteManager and recolours the icon. The UpdateRecipeList
 * prefix narrows the list when favouritesOnly is set.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace AlnoRa.RecipeTracking.Favoriting;

public sealed class FavoriteStar : MonoBehaviour
{
    [SerializeField] private string _key = "";          // stable recipe key
    [SerializeField] private Image _img;                 // the UI icon Image
    
    public void Bind(string key, Image img)
    {
        _key = key; _img = img;
        Refresh();
    }
    public void Refresh()
    {
        // Colours the icon by the key's FavoriteManager state; with no Image bound, nothing
        // happens.
        if (_img) _img.color = FavoriteManager.IsFavoriteKey(_key)
            ? FavoriteManager.favoriteColor
            : FavoriteManager.nonFavoriteColor;
    }

    public void Toggle()
    {
        FavoriteManager.ToggleFavorite(_key, false);
        Refresh();
    }
}

public class FavoritingPatches
{
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList))]
    [HarmonyAfter("kg_SortedCraft")]
    public static class UpdateRecipeListPatch
    {
        /// <summary>
        /// FindAll builds a new list, so the original method sees only favourites while the
        /// caller's list object stays unchanged.
        /// </summary>
        public static void Prefix(ref List<Recipe> recipes)
        {
            if (!FavoriteManager.favoritesOnly || recipes == null) return;
            recipes = recipes.FindAll(FavoriteManager.IsFavorite);
        }
    }
    
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.AddRecipeToList))]
    public static class AddRecipeToList_FavBindPatch
    {
        private static void Postfix(
            InventoryGui __instance,
            Player player,
            Recipe recipe,
            ItemDrop.ItemData item,
            bool canCraft)
        {
            if (AlnoRaPlugin.FavoritingSystem.IsOff()) return;
            if (__instance.m_availableRecipes == null || __instance.m_availableRecipes.Count == 0) return;

            // The element we just added
            var pair = __instance.m_availableRecipes.Last();
            var go = pair.InterfaceElement; // vanilla clone
            if (!go) return;

            // ---- Star + button live inside the ICON slot, named "FavoriteButton"
            var starT = go.transform.Find("icon/FavoriteButton");
            if (!starT) return;

            var img = starT.GetComponent<Image>();
            var btn = starT.GetComponent<Button>();
            var fav = starT.GetComponent<FavoriteStar>();
            if (!img || !btn || !fav) return;

            var key = FavoriteManager.MakeKey(recipe);
            fav.Bind(key, img);

            // A fresh event drops listeners copied from the cloned row or added by earlier binds,
            // so one click toggles once.
            btn.onClick = new Button.ButtonClickedEvent();
            btn.onClick.AddListener(fav.Toggle);
        }
    }
}
