/*
 * Harmony patches on the game's inventory GUI that add a paged, searchable and filtered recipe
 * list. The Awake patch builds the paginator UI, and a transpiler stops the vanilla
 * UpdateRecipeList from laying out craft-tab rows and from sorting. The UpdateRecipeList prefix
 * and postfix then sort, filter and slice the recipes to the current page. Static fields hold the
 * shared state: the page number, the search field, the page label and a selection to restore after
 * a crafting-panel refresh. The Update patch turns the scroll wheel over the list into page flips,
 * and the Show patch resets the page and the search text each time the GUI opens.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlnoRa.RecipeTracking.Favoriting;
using TMPro;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx.Bootstrap;
using AlnoRa.Handlers;
using AlnoRa.Patches.Filtering;
using AlnoRa.Utilities;
using Debug = UnityEngine.Debug;

namespace AlnoRa.Patches;

public static class PaginatorPatches
{
    /// <summary>
    /// Selection captured by the UpdateRecipeList patches and put back by the UpdateCraftingPanel
    /// postfix; the UpdateCraftingPanel prefix clears it at the start of each refresh.
    /// </summary>
    private static InventoryGui.RecipeDataPair? _keepSelection = null;

    /// <summary>
    /// Root object of the paginator UI; most patches below return early while it is missing, so it
    /// doubles as the "paginator exists" flag.
    /// </summary>
    internal static GameObject? CraftingWindowPaginator = null!;
    /// <summary>
    /// Current page, 1-based; the UpdateRecipeList patches clamp it into 1..pageCount before every
    /// use.
    /// </summary>
    internal static int CraftingWindowPage = 1;
    /// <summary>
    /// Search box whose text drives the "@", "!" and plain-text filters; while it has focus,
    /// Menu.IsVisible is forced to true.
    /// </summary>
    internal static TMP_InputField? CraftingWindowInputField = null;
    internal static TextMeshProUGUI? MaxPageText = null;
    /// <summary>
    /// Hash of the "visible" animator parameter, computed once so it need not be recomputed for
    /// each use.
    /// </summary>
    internal static readonly int Visible = Animator.StringToHash("visible");

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateCraftingPanel))]
    private static class InventoryGuiUpdateCraftingPanelKeepSelectionPatch
    {
        /// <summary>
        /// Clears any stale kept selection and records two values in the tuple: whether the craft
        /// timer is at or above zero, and the selected variant at the start of the refresh.
        /// </summary>
        private static void Prefix(InventoryGui __instance, out (bool, int) __state)
        {
            _keepSelection = null;
            __state = (__instance.m_craftTimer >= 0.0f, __instance.m_selectedVariant);
        }

        private static void Postfix(InventoryGui __instance, (bool, int) __state)
        {
            // The selection is restored only when the craft timer was non-negative at the start
            // and a patch stored a selection during this refresh; in every other case the game's
            // own choice stands.
            if (!__state.Item1 || !_keepSelection.HasValue) return;
            var selection = _keepSelection.Value;

            var curr = __instance.m_selectedRecipe;
            // If the game already picked the same recipe and item, nothing needs to be undone.
            if (curr.Recipe == selection.Recipe && curr.ItemData == selection.ItemData) return;

            __instance.m_selectedRecipe = selection;
            // The variant is restored as well, since the stored pair carries no variant of its
            // own.
            __instance.m_selectedVariant = __state.Item2;

            // Re-syncs the "selected" highlight child of every row, so that only the row matching
            // the restored selection shows as selected.
            foreach (var pair in __instance.m_availableRecipes)
            {
                pair.InterfaceElement.transform.Find("selected").gameObject
                    .SetActive(pair.Recipe == selection.Recipe && pair.ItemData == selection.ItemData);
            }
        }
    }


    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    [HarmonyAfter("modauthor.mods.auga")]
    private static class InventoryGuiAwakePatch
    {
        /// <summary>
        /// Priority.Last, together with HarmonyAfter, makes this postfix run after the other Awake
        /// postfixes, so the paginator is built on the final layout.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(InventoryGui __instance)
        {
            Utilities.Utilities.CreatePaginator(__instance);
            
            // The paginator is always created and only hidden when the option is off, so the later
            // null checks on CraftingWindowPaginator still pass.
            if (AlnoRaPlugin.Paginator.IsOff())
            {
                if (CraftingWindowPaginator != null)
                {
                    CraftingWindowPaginator.gameObject.SetActive(false);
                }
            }

            RecipeListFixer.FixRecipeList(__instance);
            
            AdvancedFiltersOverlay.Init(__instance);
        }
    }
    
    
    [HarmonyPatch(typeof(Menu), nameof(Menu.IsVisible))]
    private static class MenuIsVisiblePatch
    {
        private static void Postfix(ref bool __result)
        {
            if (CraftingWindowPaginator == null)
                return;

            // The result is only ever widened to true, never forced to false, so callers that
            // check Menu.IsVisible see the menu as open while the player types in the search
            // field.
            __result |= CraftingWindowInputField != null && CraftingWindowInputField.isFocused;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList))]
    internal static class InventoryGui_RemoveVanillaSorting_CodeMatcher
    {
        /// <summary>
        /// Stands in for List&lt;T&gt;.Sort(). As a static method with one parameter, it pops the
        /// list reference the original instance call had pushed, which keeps the IL stack balanced.
        /// </summary>
        public static void NoopSortNoArgs<T>(List<T> list)
        {
        }

        /// <summary>
        /// Stands in for List&lt;T&gt;.Sort(Comparison&lt;T&gt;); it pops both the list and the
        /// comparison the original call had pushed.
        /// </summary>
        public static void NoopSortWithComparison<T>(List<T> list, Comparison<T> comparison)
        {
        }

        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator il)
        {
            var codes = new List<CodeInstruction>(instructions);
            var mInCraftTab = AccessTools.Method(typeof(InventoryGui), "InCraftTab");
            var fRecipeListRoot = AccessTools.Field(typeof(InventoryGui), "m_recipeListRoot");
            var mSetSize = AccessTools.Method(typeof(RectTransform), nameof(RectTransform.SetSizeWithCurrentAnchors));

            // найти цикл
            int loopInitPatternIdx = -1;
            // Looks for the first "ldc.i4.0; stloc; br" sequence, the usual IL shape of a for-loop
            // that starts its counter at zero. Only the opcodes are compared, not which local is
            // stored.
            for (int i = 0; i + 2 < codes.Count; i++)
                if (codes[i].opcode == OpCodes.Ldc_I4_0 &&
                    (codes[i+1].opcode == OpCodes.Stloc_S || codes[i+1].opcode==OpCodes.Stloc_0 || codes[i+1].opcode==OpCodes.Stloc_1 || codes[i+1].opcode==OpCodes.Stloc_2 || codes[i+1].opcode==OpCodes.Stloc_3) &&
                    (codes[i+2].opcode == OpCodes.Br || codes[i+2].opcode == OpCodes.Br_S)) { loopInitPatternIdx = i; break; }
            
            int baseMarkInsertIdx = -1;
            // Looks for "ldarg.0; ldfld m_recipeListRoot; ldc.i4.0/1; <any>; call
            // SetSizeWithCurrentAnchors", the point where the method sizes the recipe list root.
            for (int i = 0; i + 4 < codes.Count; i++)
                if (codes[i].opcode == OpCodes.Ldarg_0 &&
                    codes[i+1].opcode == OpCodes.Ldfld && Equals(codes[i+1].operand, fRecipeListRoot) &&
                    (codes[i+2].opcode == OpCodes.Ldc_I4_1 || codes[i+2].opcode==OpCodes.Ldc_I4_0) &&
                    (codes[i+4].opcode == OpCodes.Call || codes[i+4].opcode == OpCodes.Callvirt) &&
                    Equals(codes[i+4].operand, mSetSize)) { baseMarkInsertIdx = i; break; }

            // The guard is added only when both patterns are found; otherwise the layout code is
            // left untouched and only the sort removal below applies.
            if (loopInitPatternIdx >= 0 && baseMarkInsertIdx >= 0)
            {
                var lblSkip = il.DefineLabel();
                // Makes sure the labels list exists before Add.
                codes[baseMarkInsertIdx].labels ??= new List<Label>();
                // The label goes on the instruction object itself, so it stays attached to it when
                // InsertRange shifts the list.
                codes[baseMarkInsertIdx].labels.Add(lblSkip);
                // Emits "if (InCraftTab()) goto lblSkip" ahead of the loop. In the craft tab this
                // skips everything from the loop up to the SizeWithCurrentAnchors block, leaving
                // row layout to this class's own postfix.
                var guard = new List<CodeInstruction>
                {
                    new(OpCodes.Ldarg_0),
                    new(OpCodes.Call, mInCraftTab),
                    new(OpCodes.Brtrue, lblSkip)
                };
                codes.InsertRange(loopInitPatternIdx, guard);
            }

            // уничтожить сортировку списка recipes: List<RecipeDataPair>.Sort(...)
            var recipePairType = AccessTools.Inner(typeof(InventoryGui), "RecipeDataPair");
            // When the nested RecipeDataPair type cannot be resolved, no Sort call is replaced.
            if (recipePairType != null)
            {
                var listOfPair = typeof(List<>).MakeGenericType(recipePairType);
                var comparisonOfPair = typeof(Comparison<>).MakeGenericType(recipePairType);

                // Both Sort overloads are resolved on the closed List<RecipeDataPair> type, so
                // only sorts of that exact list type are matched below.
                var miSortNoArgs = AccessTools.Method(listOfPair, nameof(List<object>.Sort), Type.EmptyTypes);
                var miSortWithComparison = AccessTools.Method(listOfPair, nameof(List<object>.Sort), new[] { comparisonOfPair });

                var miNoopNoArgs = AccessTools.Method(
                        typeof(PaginatorPatches.InventoryGui_RemoveVanillaSorting_CodeMatcher),
                        nameof(PaginatorPatches.InventoryGui_RemoveVanillaSorting_CodeMatcher.NoopSortNoArgs))
                    .MakeGenericMethod(recipePairType);

                var miNoopWithComparison = AccessTools.Method(
                        typeof(PaginatorPatches.InventoryGui_RemoveVanillaSorting_CodeMatcher),
                        nameof(PaginatorPatches.InventoryGui_RemoveVanillaSorting_CodeMatcher.NoopSortWithComparison))
                    .MakeGenericMethod(recipePairType);

                // Every matching call site is rewritten, whether it was emitted as call or
                // callvirt.
                for (int i = 0; i < codes.Count; i++)
                {
                    var ins = codes[i];
                    if ((ins.opcode == OpCodes.Callvirt || ins.opcode == OpCodes.Call) && ins.operand is MethodInfo calledMethod)
                    {
                        if (calledMethod == miSortNoArgs)
                        {
                            // The opcode becomes call because the replacement is static; callvirt
                            // on a static method would be invalid.
                            ins.opcode = OpCodes.Call;
                            ins.operand = miNoopNoArgs;
                        }
                        else if (calledMethod == miSortWithComparison)
                        {
                            ins.opcode = OpCodes.Call;
                            ins.operand = miNoopWithComparison;
                        }
                    }
                }
            }

            return codes;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList))]
    [HarmonyWrapSafe]
    [HarmonyAfter("modauthor.mods.auga")]
    internal static class InventoryGuiUpdateRecipeListPatch
    {
        /// <summary>
        /// Number of recipes left after all filters and before page slicing. Both the prefix and
        /// the postfix write it, and it is what the page counts are derived from.
        /// </summary>
        public static int RecipesCount = 0;

        private static bool CraftTabCanCraft(Recipe r)
        {
            var player = Player.m_localPlayer;
            if (!player) return false;
            // The NoCraftCost global key counts every recipe as craftable; with no local player,
            // nothing counts as craftable.
            bool noCostKey = ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost);
            return player.HaveRequirements(r, false, 1) || noCostKey;
        }

        /// <summary>
        /// A null recipe or an unparseable name yields variant 0, so such recipes sort before any
        /// numbered variant.
        /// </summary>
        private static int VariantOf(Recipe r) => Utilities.Utilities.TryGetVariantFromRecipeName(r?.name ?? string.Empty, out var v) ? v : 0;

        /// <summary>
        /// Works on the recipe list before the game builds its rows. In the craft tab it replaces
        /// that list with the current page only, so the game creates elements just for the visible
        /// slice.
        /// </summary>
        private static void Prefix(InventoryGui __instance, ref List<Recipe> recipes)
        {
            if (!CraftingWindowPaginator || recipes == null)
                return;

            var rt = __instance.m_recipeListRoot;
            // Resets offsetMax of the list root to zero before the game sizes it.
            if (rt)
                rt.offsetMax = Vector2.zero;

            // Runs before the craft-tab check, so in no-cost mode every tab is limited to recipes
            // the current station can make; the second config value decides whether station level
            // counts.
            if (AlnoRaPlugin.configNoCostLimitRecipesToStation.IsOn())
            {
                var player = Player.m_localPlayer;
                if (player != null && player.m_currentStation != null &&
                    (ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost) || player.NoCostCheat()))
                {
                    recipes.RemoveAll(recipe =>
                        !player.RequiredCraftingStation(recipe, 1,
                            AlnoRaPlugin.configNoCostRespectStationLevel.IsOn()));
                }
            }

            if (!__instance.InCraftTab())
                return;

            // Only a craft-tab selection without ItemData is kept; the UpdateCraftingPanel postfix
            // restores it if the rebuild changes the selection.
            if (__instance.m_selectedRecipe.Recipe && __instance.m_selectedRecipe.ItemData == null)
                _keepSelection = __instance.m_selectedRecipe;

            int perPage = Utilities.Utilities.GetPerPage();
            // A per-page value below 1 falls back to 13, which keeps the division below from going
            // by zero.
            if (perPage < 1) perPage = 13;

            string filter = CraftingWindowInputField != null ? CraftingWindowInputField.text : string.Empty;
            int nativeCount = recipes.Count;

            // When the cache accepts the same filter text, favorites mode and native recipe count,
            // its stored sorted and filtered list is reused, and only the page slice is
            // recomputed.
            if (RecipeListPerfCache.TryConsumeReuse(filter, FavoriteManager.favoritesOnly, nativeCount))
            {
                var reused = RecipeListPerfCache.CraftSortedFiltered;
                RecipesCount = reused.Count;
                // Example: 30 recipes at 13 per page gives ceil(30/13) = 3 pages, and page 3
                // starts at index 26 and takes 4. With 0 recipes, Math.Max keeps pageCount at 1.
                int pageCountReuse = Math.Max(1, (int)Math.Ceiling(RecipesCount / (float)perPage));
                CraftingWindowPage = Mathf.Clamp(CraftingWindowPage, 1, pageCountReuse);
                int startReuse = (CraftingWindowPage - 1) * perPage;
                recipes = reused.Skip(startReuse).Take(perPage).ToList();
                return;
            }

            // Each recipe's craftability, localized name and variant are computed once here, so
            // the sort comparison does not redo the lookups.
            var pairs = recipes
                .Select(r => new
                {
                    R = r,
                    Can = CraftTabCanCraft(r),
                    Name = Localization.instance.Localize(r.m_item.m_itemData.m_shared.m_name),
                    Var = VariantOf(r)
                })
                .ToList();

            // Sort order: craftable recipes first, then by localized name, case-insensitive in the
            // current culture, then by variant number.
            pairs.Sort((a, b) =>
            {
                int c = (b.Can ? 1 : 0).CompareTo(a.Can ? 1 : 0);
                if (c != 0) return c;
                c = StringComparer.CurrentCultureIgnoreCase.Compare(a.Name, b.Name);
                if (c != 0) return c;
                return a.Var.CompareTo(b.Var);
            });

            // The recipes are wrapped in RecipeDataPair so the quick and advanced filters can work
            // on them; afterwards only the Recipe of each survivor is kept.
            var paginatedPairs = pairs.Select(m => new InventoryGui.RecipeDataPair
            {
                Recipe = m.R,
                CanCraft = m.Can
            }).ToList();

            FilterManager.Apply(ref paginatedPairs);
            AdvancedFiltersOverlay.Apply(ref paginatedPairs);
            recipes = paginatedPairs.Select(p => p.Recipe).ToList();

            if (!string.IsNullOrWhiteSpace(filter))
            {
                // "@text" keeps recipes whose drop prefab maps to an assembly whose name contains
                // the text. A bare "@" keeps every recipe that has any mapped assembly, and
                // recipes without a drop prefab are dropped.
                if (filter.StartsWith("@", StringComparison.Ordinal))
                {
                    var modName = filter.Substring(1).ToLowerInvariant();
                    recipes = recipes
                        .Where(x =>
                        {
                            var dropPrefab = x.m_item?.m_itemData?.m_dropPrefab?.name?.ToLowerInvariant();
                            if (dropPrefab == null) return false;
                            var asm = AssetLoadTracker.GetAssemblyForPrefab(dropPrefab);
                            return asm != null && asm.GetName().Name.ToLowerInvariant().Contains(modName);
                        })
                        .ToList();
                }
                else if (filter.StartsWith("!", StringComparison.Ordinal))
                {
                    // "!a b" keeps a recipe when all terms occur in its name, or all terms occur
                    // in its joined requirement names; a bare "!" gives no terms and keeps
                    // everything.
                    var term = filter.Substring(1).ToLowerInvariant();
                    var terms = term.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    recipes = recipes
                        .Where(x =>
                        {
                            var name = Localization.instance.Localize(x.m_item?.m_itemData?.m_shared?.m_name).ToLowerInvariant();
                            var reqs = string.Join(" ",
                                x.m_resources?.Select(rq => Localization.instance.Localize(rq.m_resItem.m_itemData.m_shared.m_name).ToLowerInvariant()) ??
                                Enumerable.Empty<string>());
                            return terms.All(t => name.Contains(t)) || terms.All(t => reqs.Contains(t));
                        })
                        .ToList();
                }
                else
                {
                    // In favorites-only mode any plain search text is ignored and only favorites
                    // are kept.
                    if (FavoriteManager.favoritesOnly)
                        recipes = recipes.Where(FavoriteManager.IsFavorite).ToList();
                    else
                    {
                        var search = filter.ToLowerInvariant();
                        recipes = recipes
                            .Where(x =>
                            {
                                string name = Localization.instance.Localize(x.m_item?.m_itemData?.m_shared?.m_name)
                                    .ToLowerInvariant();
                                // Plain text is matched as a lowercase substring of the localized
                                // name, the prefab name or the localized description.
                                string prefab = x.m_item?.GetPrefabName(x.m_item.gameObject.name).ToLowerInvariant() ?? "";
                                string desc = Localization.instance.Localize(x.m_item?.m_itemData?.m_shared?.m_description)
                                    .ToLowerInvariant();
                                return name.Contains(search) || prefab.Contains(search) || desc.Contains(search);
                            })
                            .ToList();
                    }
                }
            }
            else if (FavoriteManager.favoritesOnly)
            {
                recipes = recipes.Where(FavoriteManager.IsFavorite).ToList();
            }

            RecipesCount = recipes.Count;
            // The full filtered list is stored before slicing; ToList hands the cache its own
            // copy, apart from the list that is sliced next.
            RecipeListPerfCache.Save(filter, FavoriteManager.favoritesOnly, 0, nativeCount, recipes.ToList());

            int pageCount = Math.Max(1, (int)Math.Ceiling(RecipesCount / (float)perPage));
            // Clamping here pulls the page back into range when a filter shrinks the list, e.g.
            // page 4 becomes page 2 when only 2 pages remain.
            CraftingWindowPage = Mathf.Clamp(CraftingWindowPage, 1, pageCount);
            int skip = (CraftingWindowPage - 1) * perPage;
            recipes = recipes.Skip(skip).Take(perPage).ToList();
        }

        /// <summary>
        /// In the craft tab it only restyles the rows the game built for the current page. In other
        /// tabs it sorts, filters and pages the game's pairs itself and rewrites m_availableRecipes
        /// to match.
        /// </summary>
        private static void Postfix(InventoryGui __instance, ref List<Recipe> recipes)
        {
            // Order: craftable first, then localized name, then variant, then item quality
            // ascending; pairs without ItemData count as quality 0.
            int ComparePairs(InventoryGui.RecipeDataPair a, InventoryGui.RecipeDataPair b)
            {
                int can = a.CanCraft ? 1 : 0;
                int canB = b.CanCraft ? 1 : 0;
                if (can != canB) return canB.CompareTo(can);

                string aName = Localization.instance.Localize(a.Recipe?.m_item?.m_itemData?.m_shared?.m_name ?? "");
                string bName = Localization.instance.Localize(b.Recipe?.m_item?.m_itemData?.m_shared?.m_name ?? "");
                int cmp = StringComparer.CurrentCultureIgnoreCase.Compare(aName, bName);
                if (cmp != 0) return cmp;

                int va = VariantOf(a.Recipe);
                int vb = VariantOf(b.Recipe);
                if (va != vb) return va.CompareTo(vb);

                int qualityA = a.ItemData != null ? a.ItemData.m_quality : 0;
                int qualityB = b.ItemData != null ? b.ItemData.m_quality : 0;
                return qualityA.CompareTo(qualityB);
            }

            if (!CraftingWindowPaginator)
                return;

            var recipesListRoot = __instance.m_recipeListRoot;

            if (__instance.InCraftTab())
            {
                // вкладка CRAFT: элементы родителя не перемещаем; только visible/sort/tooltips
                MaxPageText.text = Localization.instance.Localize("$aaa_page " + CraftingWindowPage + "/" +
                                                                  Utilities.Utilities.GetMaxPage());

                // The list is fixed and the layout rebuilt before styling, so the rows are in
                // place for the loop below.
                RecipeListFixer.FixRecipeList(__instance);
                LayoutRebuilder.ForceRebuildLayoutImmediate(recipesListRoot);

                for (int i = 0; i < __instance.m_availableRecipes.Count; i++)
                {
                    var pair = __instance.m_availableRecipes[i];
                    var go = pair.InterfaceElement;
                    if (!go) continue;

                    // The rows are kept under the parent the game gave them; they are only
                    // activated and re-ordered to match m_availableRecipes.
                    var rt = (RectTransform)go.transform;
                    go.SetActive(true);                  // не трогаем parent, только активация
                    rt.SetSiblingIndex(i);               // упорядочим иерархию по факту

                    // кнопка не должна навигацией захваживать
                    if (go.TryGetComponent<Button>(out var btn))
                    {
                        var nav = btn.navigation;
                        // Turning off UI navigation keeps the buttons from taking navigation
                        // focus.
                        nav.mode = Navigation.Mode.None;
                        btn.navigation = nav;
                    }

                    // подсохнуть иконку когда no-cost
                    var iconImage = go.transform.Find("icon").GetComponent<Image>();
                    if (ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost) ||
                        Player.m_localPlayer != null && Player.m_localPlayer.NoCostCheat())
                    {
                        // Only an icon whose color is exactly this value is reset to white, and
                        // only while crafting costs nothing.
                        if (iconImage.color == new Color(1f, 0f, 1f, 0f))
                            iconImage.color = Color.white;
                    }

                    // The tooltip component is added once per row and reused on later refreshes;
                    // its prefab is taken from the container grid element.
                    var comp = go.GetComponent<RecipeHoverTooltip>() ?? go.AddComponent<RecipeHoverTooltip>();
                    comp.m_tooltipPrefab = __instance.m_containerGrid.m_elementPrefab.GetComponent<UITooltip>().m_tooltipPrefab;

                    string craftLabel = Localization.instance.Localize(__instance.m_availableRecipes[i].Recipe.m_item.m_itemData.m_shared.m_name);
                    // Recipes that yield more than one item get an "xN" suffix, and when
                    // VanillaLike is off the QualityLevel text also shows the amount.
                    if (__instance.m_availableRecipes[i].Recipe.m_amount > 1)
                    {
                        craftLabel += " <size=80%>x" + __instance.m_availableRecipes[i].Recipe.m_amount.ToString() + "</size>";
                        if (AlnoRaPlugin.VanillaLike.IsOff())
                        {
                            if (go.transform.Find("QualityLevel") is RectTransform marker)
                            {
                                marker.gameObject.SetActive(true);
                                var tmp = marker.GetComponent<TextMeshProUGUI>();
                                if (!tmp) tmp = marker.gameObject.AddComponent<TextMeshProUGUI>();
                                // Font fallback chain: the armor label, then the craft button's
                                // text, then the TMP default asset, then any loaded font asset.
                                if (!tmp.font) 
                                    tmp.font = InventoryGui.instance?.m_armor?.font 
                                               ?? __instance.m_craftButton?.GetComponentInChildren<TextMeshProUGUI>()?.font
                                               ?? TMP_Settings.defaultFontAsset
                                               ?? Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault();
                                tmp.enableAutoSizing = false;
                                tmp.fontSize = 12f;
                                tmp.alignment = TextAlignmentOptions.Center;
                                tmp.raycastTarget = false;
                                tmp.text = $"x{__instance.m_availableRecipes[i].Recipe.m_amount}";
                                marker.anchoredPosition = new Vector2(-20f, -10f);
                                marker.sizeDelta = new Vector2(30f, 15f);
                            }
                        }
                    }
                    // вариант
                    Utilities.Utilities.TryGetVariantFromRecipeName(__instance.m_availableRecipes[i].Recipe.name, out int variant);
                    // Variant numbers are shown 1-based starting at the second: variant 1 is
                    // labeled "#2", and variant 0 gets no tag.
                    if (variant > 0)
                        craftLabel += $" <size=80%><color=#BBBBBB>#{variant + 1}</color></size>";

                    // важно: не переименовывать assets; только вид
                    comp.m_text = __instance.m_availableRecipes[i].ItemData?.GetTooltip();
                    comp.m_topic = craftLabel;

                    var nameTrans = go.transform.Find("name");
                    if (nameTrans)
                    {
                        nameTrans.GetComponent<TextMeshProUGUI>().text = craftLabel;
                    }
                }

                // видимость строк для текущего пула
                var visible = new HashSet<Transform>();
                // Collects the rows of this page; any other child of the list root, such as a
                // leftover pooled row, is deactivated by the next loop.
                for (int i = 0; i < __instance.m_availableRecipes.Count; i++)
                {
                    var pair = __instance.m_availableRecipes[i];
                    var go = pair.InterfaceElement;
                    if (!go) continue;
                    var rt = (RectTransform)go.transform;
                    go.SetActive(true);
                    rt.SetSiblingIndex(i);
                    visible.Add(rt);
                }
                for (int i = 0; i < recipesListRoot.childCount; i++)
                {
                    var child = recipesListRoot.GetChild(i);
                    if (!visible.Contains(child))
                        child.gameObject.SetActive(false);
                }

                LayoutRebuilder.ForceRebuildLayoutImmediate(recipesListRoot);
                return;
            }

            // не CRAFT — внутренний paginator
            var src = __instance.m_availableRecipes;
            // With nothing to list, the page label shows 1/1 and the rows stay as they are.
            if (src == null || src.Count == 0)
            {
                MaxPageText.text = Localization.instance.Localize("$aaa_page 1/1");
                return;
            }

            // The game's current selection index is looked up before the list is replaced, and the
            // pair is kept if it still matches the selected recipe.
            var selected = src[__instance.GetSelectedRecipeIndex(true)];
            if (selected.Recipe == __instance.m_selectedRecipe.Recipe)
                _keepSelection = selected;

            var pairs = new List<InventoryGui.RecipeDataPair>(src);
            pairs.Sort(ComparePairs);
            
            // Copies each pair with its InterfaceElement, so a row's GameObject stays tied to its
            // recipe through filtering and slicing.
            var all = pairs
                .Select(p => new InventoryGui.RecipeDataPair
                {
                    Recipe = p.Recipe,
                    ItemData = p.ItemData,
                    CanCraft = p.CanCraft,
                    InterfaceElement = p.InterfaceElement
                })
                .ToList();

            // ПЕРВЫМ делом: фильтры квик + адванс
            FilterManager.Apply(ref all);
            AdvancedFiltersOverlay.Apply(ref all);

            // Заменяем исходный список на отфильтрованный, чтобы:
            //  - подсчитать реально видимые
            //  - назначить иерархию только им
            //  - корректно обновить selection-индексы (они берутся из m_availableRecipes)
            pairs = all;
            
            string filter = CraftingWindowInputField != null ? CraftingWindowInputField.text : string.Empty;

            // Same "@", "!", favorites and plain-text rules as the prefix, applied to pairs rather
            // than bare recipes.
            if (!string.IsNullOrWhiteSpace(filter))
            {
                if (filter.StartsWith("@", StringComparison.Ordinal))
                {
                    var modName = filter.Substring(1).ToLowerInvariant();
                    pairs = pairs
                        .Where(x =>
                        {
                            var dropPrefab = x.Recipe?.m_item?.m_itemData?.m_dropPrefab?.name?.ToLowerInvariant();
                            if (dropPrefab == null) return false;
                            var asm = AssetLoadTracker.GetAssemblyForPrefab(dropPrefab);
                            return asm != null && asm.GetName().Name.ToLowerInvariant().Contains(modName);
                        })
                        .ToList();
                }
                else if (filter.StartsWith("!", StringComparison.Ordinal))
                {
                    var term = filter.Substring(1).ToLowerInvariant();
                    var terms = term.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    pairs = pairs
                        .Where(x =>
                        {
                            var name = Localization.instance.Localize(x.Recipe?.m_item?.m_itemData?.m_shared?.m_name).ToLowerInvariant();
                            var reqs = string.Join(" ",
                                x.Recipe?.m_resources?.Select(r => Localization.instance.Localize(r.m_resItem.m_itemData.m_shared.m_name).ToLowerInvariant()) ??
                                Enumerable.Empty<string>());
                            return terms.All(t => name.Contains(t)) || terms.All(t => reqs.Contains(t));
                        })
                        .ToList();
                }
                else
                {
                    if (FavoriteManager.favoritesOnly)
                        pairs = pairs.Where(p => FavoriteManager.IsFavorite(p.Recipe)).ToList();
                    else
                    {
                        var search = filter.ToLowerInvariant();
                        pairs = pairs
                            .Where(x =>
                            {
                                string name = Localization.instance.Localize(x.Recipe?.m_item?.m_itemData?.m_shared?.m_name)
                                    .ToLowerInvariant();
                                string prefab = x.Recipe?.m_item?.GetPrefabName(x.Recipe.m_item.gameObject.name).ToLowerInvariant() ?? "";
                                string desc = Localization.instance.Localize(x.Recipe?.m_item?.m_itemData?.m_shared?.m_description)
                                    .ToLowerInvariant();
                                return name.Contains(search) || prefab.Contains(search) || desc.Contains(search);
                            })
                            .ToList();
                    }
                }
            }
            else if (FavoriteManager.favoritesOnly)
            {
                pairs = pairs.Where(p => FavoriteManager.IsFavorite(p.Recipe)).ToList();
            }

            RecipesCount = pairs.Count;

            int perPage = Utilities.Utilities.GetPerPage();
            if (perPage < 1) perPage = 13;
            int pageCount = Math.Max(1, (int)Math.Ceiling(RecipesCount / (float)perPage));

            // Clamps the page into 1..pageCount, e.g. page 5 with only 3 pages becomes 3.
            if (CraftingWindowPage > pageCount) CraftingWindowPage = pageCount;
            if (CraftingWindowPage < 1) CraftingWindowPage = 1;

            int startIndex = (CraftingWindowPage - 1) * perPage;
            var pageSlice = pairs.Skip(startIndex).Take(perPage).ToList();

            var visibleRoots = new HashSet<GameObject>(pageSlice.Select(p => p.InterfaceElement));

            // Every child whose row is not on this page is deactivated, including rows filtered
            // out above.
            for (int i = recipesListRoot.childCount - 1; i >= 0; i--)
            {
                var child = recipesListRoot.GetChild(i).gameObject;
                if (!visibleRoots.Contains(child))
                    child.SetActive(false);
            }

            // КРИТИЧНО: синхронизируем список, который использует игра для index/selection/enter
            src.Clear();
            // m_availableRecipes is emptied and refilled with the page slice in place, keeping the
            // same list instance that the game reads for selection indices.
            src.AddRange(pageSlice);

            float spacing = __instance.m_recipeListSpace;

            for (int i = 0; i < pageSlice.Count; i++)
            {
                var pair = pageSlice[i];
                var go = pair.InterfaceElement;
                if (!go) continue;

                var rt = (RectTransform)go.transform;
                go.SetActive(true);

                rt.SetSiblingIndex(i);
                // Rows are positioned by hand, one spacing step apart: with a spacing of 30, the
                // row at index 2 sits at y = -60.
                rt.anchoredPosition = new Vector2(0f, i * -spacing);

                string label = Localization.instance.Localize(pair.Recipe.m_item.m_itemData.m_shared.m_name);
                if (Utilities.Utilities.TryGetVariantFromRecipeName(pair.Recipe.name, out var variant) && variant > 0)
                    label += $" <size=75%><color=#BBBBBB>#{variant + 1}</color></size>";

                var nameTr = rt.Find("name");
                if (nameTr)
                {
                    var nameText = nameTr.GetComponent<TextMeshProUGUI>();
                    if (nameText)
                        nameText.text = label;
                }

                var qualityTr = rt.Find("QualityLevel");
                if (qualityTr)
                {
                    if (pair.ItemData != null)
                    {
                        var qText = qualityTr.GetComponent<TMP_Text>();
                        if (qText)
                            qText.text = pair.ItemData.m_quality.ToString();
                    }
                }

                if (rt.TryGetComponent<Button>(out var btn))
                {
                    var nav = btn.navigation;
                    if (nav.mode != Navigation.Mode.None)
                    {
                        nav.mode = Navigation.Mode.None;
                        btn.navigation = nav;
                    }
                }

                var hover = go.GetComponent<RecipeHoverTooltip>() ?? go.AddComponent<RecipeHoverTooltip>();
                hover.m_tooltipPrefab = __instance.m_containerGrid.m_elementPrefab
                    .GetComponent<UITooltip>()
                    .m_tooltipPrefab;
                hover.m_topic = label;
                // The tooltip body is updated only for pairs that carry ItemData; the topic is
                // always set.
                if (pair.ItemData != null)
                    hover.m_text = pair.ItemData.GetTooltip();
            }

            // The list root is never shorter than the base size, e.g. 3 rows of 30 against a base
            // of 400 keeps 400, so a short page does not shrink it.
            float height = Mathf.Max(__instance.m_recipeListBaseSize, pageSlice.Count * spacing);
            recipesListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

            // Unlike the craft tab, the label uses the locally computed pageCount, so it matches
            // the filtered pair count.
            MaxPageText.text = Localization.instance.Localize("$aaa_page " + CraftingWindowPage + "/" + pageCount);
            LayoutRebuilder.ForceRebuildLayoutImmediate(recipesListRoot);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
    [HarmonyAfter("modauthor.mods.auga")]
    private static class InventoryGuiUpdatePatch
    {
        /// <summary>
        /// Unscaled time before which no further page flip by scroll is accepted.
        /// </summary>
        private static float _nextAllowedFlipTime;

        private static void Postfix(InventoryGui __instance)
        {
            if (!CraftingWindowPaginator)
                return;

            if (!InventoryGui.IsVisible())
                return;

            // Scrolling is handled only when the GUI is visible and the mouse is over the recipe
            // list; the null camera argument treats the rect as a screen-space overlay.
            if (InventoryGui.instance.m_crafting.transform.Find("RecipeList/Recipes") is not RectTransform recipesListRoot)
                return;

            if (!RectTransformUtility.RectangleContainsScreenPoint(
                    recipesListRoot,
                    UnityEngine.Input.mousePosition,
                    null))
                return;

            if (!recipesListRoot.gameObject.activeInHierarchy ||
                !__instance.m_recipeListRoot.gameObject.activeInHierarchy)
                return;

            // At most one flip per 0.1 s of unscaled time, so one wheel gesture does not skip
            // several pages, even while game time is scaled.
            if (Time.unscaledTime < _nextAllowedFlipTime)
                return;

            switch (UnityEngine.Input.GetAxis("Mouse ScrollWheel"))
            {
                // Scrolling up clicks the previous-page button and scrolling down the next-page
                // one, so a flip goes through the same handlers as a mouse click.
                case > 0f:
                    CraftingWindowPaginator.transform
                        .Find("Pagination/PagePrevious")
                        .GetComponent<Button>()
                        .onClick.Invoke();
                    _nextAllowedFlipTime = Time.unscaledTime + 0.1f;
                    break;

                case < 0f:
                    CraftingWindowPaginator.transform
                        .Find("Pagination/PageNext")
                        .GetComponent<Button>()
                        .onClick.Invoke();
                    _nextAllowedFlipTime = Time.unscaledTime + 0.1f;
                    break;
            }

            if (AlnoRaPlugin.FavoriteToggle.Value.IsKeyDown())
            {
                FavoriteManager.ToggleFavoritesOnlyMode();
                // Invalidating the cache makes the next UpdateRecipeList rebuild the list instead
                // of reusing one built in the other favorites mode.
                RecipeListPerfCache.Invalidate();
            }
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    [HarmonyAfter("modauthor.mods.auga")]
    private static class InventoryGuiShowPatch
    {
        private static void Prefix()
        {
            if (CraftingWindowPaginator == null)
                return;

            // Each time the GUI opens it starts on page 1 with an empty search; the input field is
            // assumed to exist whenever the paginator does.
            CraftingWindowPage = 1;
            CraftingWindowInputField!.text = "";
        }
    }
}
