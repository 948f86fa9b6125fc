using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using AlnoRa.Handlers;
using AlnoRa.RecipeTracking.Favoriting;
using AlnoRa.Utilities;
using AlnoRa.Patches.Filtering;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static HarmonyLib.AccessTools;
using Object = UnityEngine.Object;

namespace AlnoRa.Patches;
public static class PaginatorPatches
{
	internal static GameObject CraftingWindowPaginator = null!;
	internal static int CraftingWindowPage = 1;
	internal static TMP_InputField CraftingWindowInputField = null!;

	// Text display for current/max pages
	internal static TextMeshProUGUI MaxPageText = null!;
	internal static readonly int Visible = Animator.StringToHash("visible");
	
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Awake))]
	[HarmonyAfter("randyknapp.mods.auga")]
	private static class InventoryGuiAwakePatch
	{
		/// <summary>
		/// Runs last, after the listed UI mod, so the paginator is built on top of whatever layout
		/// that mod set up.
		/// </summary>
		[HarmonyPriority(Priority.Last)]
		private static void Postfix(InventoryGui __instance)
		{
			// The Prefix, Postfix, Update and Show patches all return early while
			// CraftingWindowPaginator is unset, so they only act when this config is on. The
			// transpiler is applied either way.
			if (AlnoRaPlugin.Paginator.IsOn())
				Utilities.Utilities.CreatePaginator(__instance);
			
			RecipeListFixer.FixRecipeList(__instance);
			AdvancedFiltersOverlay.Init(__instance);
		}
	}
	[HarmonyPatch(typeof(Menu), nameof(Menu.IsVisible))]
	static class MenuIsVisiblePatch
	{
		static void Postfix(ref bool __result)
		{
			// Treat the menu as visible while the search field has focus
			if (!CraftingWindowPaginator) return;
			// Focus on the search field makes the menu count as visible even when vanilla says
			// otherwise.
			__result = __result || (CraftingWindowInputField != null && CraftingWindowInputField.isFocused);
		}
	}

	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList))]
	internal static class InventoryGui_RemoveVanillaSorting_CodeMatcher 
	{
		// The transpiler replaces the List<RecipeDataPair>.Sort calls inside
		// InventoryGui.UpdateRecipeList with these no-op methods. This skips the
		// vanilla sorting without removing any other lines of the method, so we
		// don't break anything.
		public static void NoopSortNoArgs<T>(List<T> list)
		{
			// intentionally empty
		}
		public static void NoopSortWithComparison<T>(List<T> list, Comparison<T> comparison)
		{
			// intentionally empty
		}
		[HarmonyTranspiler]
		static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator il)
		{
			var code = new List<CodeInstruction>(instructions);

			// This whole rabbit hole is to handle InventoryGui.UpdateRecipeList(),
			// making it so that Aggresive Crafting Sort actually shows the recipes in the
			// order of the recipe list, by disabling some vanilla sorting code.
			var craftTabCheck = AccessTools.Method(typeof(InventoryGui), nameof(InventoryGui.InCraftTab));

			var m_recipeListRoot  = AccessTools.Field(typeof(InventoryGui), "m_recipeListRoot");
			var setSizeWithAnchors = AccessTools.Method(typeof(RectTransform), nameof(RectTransform.SetSizeWithCurrentAnchors));

			// Find "Ldc_I4_0; Stloc*; Br*" (start of the loop), then insert skip
			int startOfLoop = -1; // We will insert the instructions before this

			// Only the first ldc.i4.0 / stloc / br sequence counts. The br check keeps a plain
			// "int x = 0" that is not a loop header from matching.
			for (int i = 0; i + 2 < code.Count; ++i)
			{
				// ldc.i4.0 followed by stloc* are at the start of the loop
				if (
					code[i + 0].opcode == OpCodes.Ldc_I4_0 &&
					(code[i + 1].opcode == OpCodes.Stloc_S ||
					code[i + 1].opcode == OpCodes.Stloc_0 ||
					code[i + 1].opcode == OpCodes.Stloc_1 ||
					code[i + 1].opcode == OpCodes.Stloc_2 ||
					code[i + 1].opcode == OpCodes.Stloc_3)
				   )
				{
					// Only accept it when followed by a br*
					if (code[i + 2].opcode == OpCodes.Br || 
					    code[i + 2].opcode == OpCodes.Br_S)
					{
						// found it
						startOfLoop = i;
						break;
					}
				}
			}

			// Find resize call
			//  ldarg.0 
			//  ldfld     valuetyp UnityEngine.RectTransform InventoryGui::m_recipeListRoot
			//  ldc.i4*() 
			//  h.a()
			//  callvirt  instance void UnityEngine.RectTransform::SetSizeWithCurrentAnchors(valuetyp UnityEngine.RectTransform/Axis,	float32)
			int resizePosition = -1;
			for(int i = 0; i+4 < code.Count; ++i) {
				// Look for 
				// Load InventoryGUI instance
				// Get m_recipeListRoot
				// Load 1 or 0
				// Call something
				// Call RectTransform::SetSizeWithCurrentAnchors

				if (code[i].opcode == OpCodes.Ldarg_0 && 
				    code[i + 1].opcode == OpCodes.Ldfld &&
					Equals(code[i+1].operand, m_recipeListRoot)) {

					// The instruction at i+3 is not checked, so any call producing the float size
					// fits. The loop bound i+4 < Count keeps that lookahead in range.
					if ((code[i + 2].opcode == OpCodes.Ldc_I4_1 || code[i + 2].opcode == OpCodes.Ldc_I4_0) &&
					     (code[i + 4].opcode == OpCodes.Call || code[i + 4].opcode == OpCodes.Callvirt) &&
						 Equals(code[i+4].operand, setSizeWithAnchors)) /* RectTransform::SetSizeWithCurrentAnchors(RectTransform::Axis::Vertical, ...) */ {
						resizePosition = i;
						break;
					}
				}
			}

			// If either pattern is missing, nothing is inserted, but the Sort replacement below
			// still runs.
			if (startOfLoop >= 0 && resizePosition >= 0) {
				// we have the stuff we want
				var skipResizeLabel = il.DefineLabel();
				// Attach the label before InsertRange so it travels with the instruction.
				if (code[resizePosition].labels == null)
					code[resizePosition].labels = new List<Label>();
				code[resizePosition].labels.Add(skipResizeLabel);

				// In the craft tab this jumps past the vanilla loop to the resize call. Outside
				// it, the loop runs as before.
				var instructionsToInsert = new List<CodeInstruction>() {
					new CodeInstruction(OpCodes.Ldarg_0), // gets the instance of InventoryGui
					new CodeInstruction(OpCodes.Call, craftTabCheck), // call InCraftTab
					new CodeInstruction(OpCodes.Brtrue, skipResizeLabel)}; // if true, skip the loop and jump straight to the resizing of the list
				
				// Inserting shifts every later index, so resizePosition is stale after this line.
				// The jump still lands correctly because the label is attached to the instruction
				// object, not to an index.
				code.InsertRange(startOfLoop, instructionsToInsert);
			}


			
			
			// Replace sorting calls on available recipe list
			var recipeListType = AccessTools.Inner(typeof(InventoryGui), "RecipeDataPair");
		   if (recipeListType != null)
		   {
			   var listType = typeof(List<>).MakeGenericType(recipeListType);
			   var comparisonType = typeof(Comparison<>).MakeGenericType(recipeListType);
			   // The exact Sort overloads of List<RecipeDataPair> are resolved so that only sorts
			   // on that list type are swapped. Sorts on any other list in the method keep
			   // matching neither and stay untouched.
			   var listSortNoArgs = AccessTools.Method(listType, "Sort", Type.EmptyTypes);
			   var listSortCompare = AccessTools.Method(listType, "Sort", new[] { comparisonType });
			   var helperNoArgs = AccessTools.Method(typeof(InventoryGui_RemoveVanillaSorting_CodeMatcher), nameof(NoopSortNoArgs)).MakeGenericMethod(recipeListType);
			   var helperCompare = AccessTools.Method(typeof(InventoryGui_RemoveVanillaSorting_CodeMatcher), nameof(NoopSortWithComparison)).MakeGenericMethod(recipeListType);
			   for(int i = 0; i < code.Count; ++i) {
				   var ins = code[i];
				   if (ins.opcode != OpCodes.Callvirt && ins.opcode != OpCodes.Call)
					   continue;
					if (ins.operand is not MethodInfo mi)
						continue;

					if (mi == listSortNoArgs) {
						// Call replaces Callvirt because the helper is static. The list reference
						// already on the stack becomes its first argument, and for the Comparison
						// overload the delegate becomes its second, so the stack stays balanced.
						ins.opcode  = OpCodes.Call;
						ins.operand = helperNoArgs;
					} else if (mi == listSortCompare) {
						ins.opcode = OpCodes.Call;
						ins.operand = helperCompare;
					}
			   }
		   }

			
			return code;
		}
	}
	
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList)), HarmonyWrapSafe]
	[HarmonyAfter("randyknapp.mods.auga")]
	internal static class InventoryGuiUpdateRecipeListPatch
	{
		public static int RecipesCount = 0;

		// minimal craft tab availability check (no station math)
		private static bool CraftTabCanCraft(Recipe r)
		{
			var player = Player.m_localPlayer;
			if (!player) return false;

			// A recipe counts as craftable if the player has the requirements or the world has
			// free crafting. The station itself is not checked.
			bool noCost = ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost);
			return player.HaveRequirements(r, false, 1, 1) || noCost;
		}

		// derive variant number from recipe asset name: ...Recipe_v<N>
		private static int VariantOf(Recipe r) => 
			Utilities.Utilities.TryGetVariantFromRecipeName(r?.name ?? string.Empty, out int var) 
				? var 
				: 0;

		private static void Prefix(InventoryGui __instance, ref List<Recipe> recipes)
		{
			// Without a paginator the recipe list passes through untouched.
			if (!CraftingWindowPaginator || recipes == null) return;
			RectTransform list = __instance.m_recipeListRoot;
			if (list)
				list.offsetMax = Vector2.zero;
			
			// Hide unusable recipes
			if (AlnoRaPlugin.configNoCostLimitRecipesToStation.IsOn())
			{
				Player? player = Player.m_localPlayer;
				if (player && player.m_currentStation)
				{
					// Only while crafting is free does this drop recipes whose station requirement
					// the current station does not meet.
					if (ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost) || player.NoCostCheat())
					{
						// Remove the unusable recipes
						recipes.RemoveAll(recipe =>
							!player.RequiredCraftingStation(recipe, 1, AlnoRaPlugin.configNoCostRespectStationLevel.IsOn()));
					}
				}
			}
			
			
			// Outside the craft tab the list stays whole here, and paging for that tab happens in
			// the Postfix.
			if (!__instance.InCraftTab()) { return; }

			int perPage = Utilities.Utilities.GetPerPage();
			// A per-page setting below 1 would make the page math divide by zero or show nothing,
			// so it falls back to 13.
			if (perPage < 1) { perPage = 13; }

			// Always build the visible set for the current tab using the same sorting/filters.
			// No maxEquip suppression on Craft.
			string s = CraftingWindowInputField != null ? CraftingWindowInputField.text : string.Empty;
			// Taken after the station filter above but before any sorting or search, and passed to
			// the cache with the search text and favorites-only flag.
			int totalCount = recipes.Count;

			// Tab reuse (quick path)
			if (RecipeListPerfCache.TryConsumeReuse(
					s, FavoriteManager.favoritesOnly, totalCount))
			{
				// Use the sorted, filtered list from the previous page-0 run
				var cached = RecipeListPerfCache.CraftSortedFiltered; // List<Recipe> last built
				RecipesCount = cached.Count;

				// Pages round up and never drop below 1. For example, 30 recipes at 13 per page
				// gives ceil(2.31) = 3 pages, and 0 recipes still gives 1.
				int maxCount = Math.Max(1, (int)Math.Ceiling(RecipesCount / (float)perPage));
				CraftingWindowPage = Mathf.Clamp(CraftingWindowPage, 1, maxCount);

				// For example, page 3 at 13 per page skips 26 and takes the remaining 4 of 30.
				int start = (CraftingWindowPage - 1) * perPage;
				recipes = cached.Skip(start).Take(perPage).ToList();
				return; // IMPORTANT: skip the entire expensive tail
			}

			// Build full-tab list again (only when cache misses)
			var builtPairs =
				recipes.Select(r => new
				{
					R = r,
					Can  = CraftTabCanCraft(r),
					Name = Localization.instance.Localize(r.m_item.m_itemData.m_shared.m_name),
					Var  = VariantOf(r)
				}).ToList();

			// Sort: available first, then alpha, then variant
			builtPairs.Sort((a, b) =>
			{
				// cb compared to ca puts craftable (1) before non-craftable (0).
				int ca = (a.Can ? 1 : 0); int cb = (b.Can ? 1 : 0);
				int ctrl = cb.CompareTo(ca);
				if (ctrl != 0) return ctrl;

				// Names compare culture-aware and case-insensitively. Equal names fall back to the
				// variant number, 0 when the recipe name has none.
				int cname = StringComparer.CurrentCultureIgnoreCase.Compare(a.Name, b.Name);
				if (cname != 0) return cname;

				return a.Var.CompareTo(b.Var);
			});

// Convert to pairs for the normal filter manager pipeline
			var pairsForFilters = builtPairs.Select(m => new InventoryGui.RecipeDataPair
			{
				Recipe    = m.R,
				CanCraft  = m.Can
			}).ToList();

// Run the existing filters
			FilterManager.Apply(ref pairsForFilters);
			AdvancedFiltersOverlay.Apply(ref pairsForFilters); // advanced popup
			
			// Apply the filtered order to the recipes list
			recipes = pairsForFilters.Select(p => p.Recipe).ToList();

string currentSearch = CraftingWindowInputField != null ? CraftingWindowInputField.text : string.Empty;
if (!string.IsNullOrWhiteSpace(currentSearch))
{
    // Search prefixes: "@" matches the assembly of the item's drop prefab, "!" matches name or
    // ingredients, and anything else matches name, prefab name or description. With a plain
    // search, favorites-only replaces the text match instead of combining with it. With "@" or
    // "!", favorites-only is not applied.
    if (currentSearch.StartsWith("@", StringComparison.Ordinal))
    {
        // A bare "@" gives an empty modName, and Contains("") is true, so every recipe whose
        // prefab has a tracked assembly passes.
        string modName = currentSearch.Substring(1).ToLowerInvariant();
        recipes = recipes.Where(x => {
            string? prefab = x.m_item?.m_itemData?.m_dropPrefab?.name?.ToLowerInvariant();
            if (prefab == null) { return false; }
            var asm = AssetLoadTracker.GetAssemblyForPrefab(prefab);
            return asm != null && asm.GetName().Name.ToLowerInvariant().Contains(modName);
        }).ToList();

    }
    else if (currentSearch.StartsWith("!", StringComparison.Ordinal))
    {
        string term = currentSearch.Substring(1).ToLowerInvariant();
        // A bare "!" yields no terms, and All over an empty array is true, so every recipe passes.
        string[] terms = term.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        recipes = recipes.Where(x => 
        {
            string name = Localization.instance.Localize(x.m_item?.m_itemData?.m_shared?.m_name).ToLowerInvariant();
            string reqs = string.Join(" ", x.m_resources?.Select(rq => Localization.instance.Localize(rq.m_resItem.m_itemData.m_shared.m_name).ToLowerInvariant()) ?? Enumerable.Empty<string>());
            // All terms must hit the same field. For example, "!bronze nail" matches if the name
            // holds both words or the joined ingredient names hold both, not one in each.
            return terms.All(t => name.Contains(t)) || terms.All(t => reqs.Contains(t));
        }).ToList();
    }
    else if (FavoriteManager.favoritesOnly)
    {
        recipes = recipes.Where(FavoriteManager.IsFavorite).ToList();
    }
    else
    {
        string search = currentSearch.ToLowerInvariant();
        recipes = recipes.Where(x => {
            string name = Localization.instance.Localize(x.m_item?.m_itemData?.m_shared?.m_name).ToLowerInvariant();
            string prefab = x.m_item?.GetPrefabName(x.m_item.gameObject.name)?.ToLowerInvariant() ?? "";
            string desc = Localization.instance.Localize(x.m_item?.m_itemData?.m_shared?.m_description).ToLowerInvariant();
            return name.Contains(search) || prefab.Contains(search) || desc.Contains(search);
        }).ToList();
    }
}
else if (FavoriteManager.favoritesOnly)
{
    recipes = recipes.Where(FavoriteManager.IsFavorite).ToList();
}

		// Count total *after* search + favorites-only filters, *before* pagination
		RecipesCount = recipes.Count;

		// store cache of recipes, filters and sorting applied, and return
		RecipeListPerfCache.Save(s, FavoriteManager.favoritesOnly, 0, totalCount, recipes.ToList());

// Page math
int maxPage = Math.Max(1, (int)Math.Ceiling(RecipesCount / (float)perPage));
CraftingWindowPage = UnityEngine.Mathf.Clamp(CraftingWindowPage, 1, maxPage);

// Slice the visible list by page
int skip = (CraftingWindowPage - 1) * perPage;
recipes = recipes.Skip(skip).Take(perPage).ToList();

		}
		
		private static void Postfix(InventoryGui __instance, ref List<Recipe> recipes)
		{
			// Same order as the Prefix, plus quality as a final key. A missing ItemData counts as
			// quality 0.
			int ComparePairs(InventoryGui.RecipeDataPair a, InventoryGui.RecipeDataPair b)
			{
				int canA = a.CanCraft ? 1 : 0;
				int canB = b.CanCraft ? 1 : 0;
				if (canA != canB) return canB.CompareTo(canA);

				string nameA = Localization.instance.Localize(a.Recipe?.m_item?.m_itemData?.m_shared?.m_name ?? "");
				string nameB = Localization.instance.Localize(b.Recipe?.m_item?.m_itemData?.m_shared?.m_name ?? "");
				int byName = StringComparer.CurrentCultureIgnoreCase.Compare(nameA, nameB);
				if (byName != 0) return byName;

				int variantA = VariantOf(a.Recipe);
				int variantB = VariantOf(b.Recipe);
				if (variantA != variantB) return variantA.CompareTo(variantB);

				int qualityA = a.ItemData != null ? a.ItemData.m_quality : 0;
				int qualityB = b.ItemData != null ? b.ItemData.m_quality : 0;
				return qualityA.CompareTo(qualityB);
			}

			if (!CraftingWindowPaginator) return;

			RectTransform list = __instance.m_recipeListRoot;

			// keep your custom pagination/layout
			if (__instance.InCraftTab()) {
				// In the craft tab the Prefix has already sliced the list, so m_availableRecipes
				// holds only the current page.
				MaxPageText.text = Localization.instance.Localize($"$aaa_page {CraftingWindowPage}/{Utilities.Utilities.GetMaxPage()}");

				// Fix the layout impact of RecipeList/Recipes and traverse the tree to update the layout groups recursively
				RecipeListFixer.FixRecipeList(__instance); // Do this before we enable the recipe elements; otherwise it's visible that the layout is incorrect on the initial rendering
				LayoutRebuilder.ForceRebuildLayoutImmediate(list); // propagate the fixed layouts to child elements
				
				// Do anything possible to prevent controller focus on the recipe list' view elements - or the "Vertical Layout Group" will complain
				for (int i = 0; i < __instance.m_availableRecipes.Count; ++i) {
					InventoryGui.RecipeDataPair recipeDataPair = __instance.m_availableRecipes[i];
					GameObject recipeElement = recipeDataPair.InterfaceElement;
					if (!recipeElement) continue;

					RectTransform recipeElementTransform = (RectTransform)recipeElement.transform;
					// Every element on the page is activated and reordered to match the list order
					// before the layout rebuild.
					recipeElement.SetActive(true); // We must enable it to change its sibling index
					recipeElementTransform.SetSiblingIndex(i);

					if (recipeElementTransform.TryGetComponent(out Button button)) {
						Navigation navigation = button.navigation;
						navigation.mode = Navigation.Mode.None;
						button.navigation = navigation;
					}
					
					// Adjust the icon color such that NoCost displays it
					Image icon = recipeElement.transform.Find("icon").GetComponent<Image>();
					if (ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost) ||
					    Player.m_localPlayer != null &&
					    Player.m_localPlayer.NoCostCheat()) {
						// Only this exact colour is replaced; any other icon tint is left as is.
						if (icon.color == new Color(1,0,1,0)) { // If it's magenta and transparent
							icon.color = Color.white;
						}
					}


					// Tooltips
					// Ensure each recipe-view has a hover tooltip that mirrors Vanilla's item grid tooltip.
					// - Uses the hovered recipe's Item to generate ItemDrop.ItemData.GetTooltip()
					// - Uses the recipe's Item name as the tooltip topic
					var hoverTip = recipeElement.GetComponent<RecipeHoverTooltip>() ?? recipeElement.AddComponent<RecipeHoverTooltip>();
					
					// Give the RecipeGrid elements the same tooltip as the InventoryGrid elements
					hoverTip.m_tooltipPrefab = __instance.m_containerGrid.m_elementPrefab.GetComponent<UITooltip>().m_tooltipPrefab;

					string recipeName = Localization.instance.Localize(recipeDataPair.Recipe.m_item.m_itemData.m_shared.m_name);
					// Display how many items the recipe creates
					if (recipeDataPair.Recipe.m_amount > 1) {
						recipeName += $" <size=80%>x{recipeDataPair.Recipe.m_amount}</size>";
						
						if (AlnoRaPlugin.VanillaLike.IsOff()) {
							if (recipeElement.transform.Find("QualityLevel") is RectTransform qualityRT) {
								qualityRT.gameObject.SetActive(true);
								var txt = qualityRT.GetComponent<TextMeshProUGUI>();
								if (!txt) txt = qualityRT.gameObject.AddComponent<TextMeshProUGUI>();
								
								
								if (!txt.font) {
									txt.font = InventoryGui.instance?.m_armor?.font
									                ?? __instance.m_craftButton?.GetComponentInChildren<TextMeshProUGUI>()?.font
									                ?? TMP_Settings.defaultFontAsset
									                ?? Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault();
								}

								// keep what we set on the clone
								txt.enableAutoSizing = false;
								txt.fontSize = 12;
								txt.alignment = TextAlignmentOptions.Center;
								// disable raycasts on the TMP so TMP doesn't steal input
								txt.raycastTarget = false;

								txt.text = $"x{recipeDataPair.Recipe.m_amount}";

								qualityRT.anchoredPosition = new Vector2(-20, -10); // optional
								qualityRT.sizeDelta = new Vector2(30, 15);      // optional

							}
						}
					}

					// for tooltip, always show the variant number after the name
					Utilities.Utilities.TryGetVariantFromRecipeName(recipeDataPair.Recipe.name, out int variantNumber);
					// A variant of 0 adds no suffix to the name.
					if (variantNumber > 0)
						recipeName += $" <size=80%><color=#BBBBBB>#{variantNumber}</color></size>";


					// names should be the recipe item, NOT the recipe name. 
					// e.g. 'Workbench', not 'Recipe_Workbench'
					hoverTip.m_text = recipeDataPair.ItemData?.GetTooltip();
					hoverTip.m_topic = recipeName;

					var nameText = recipeElement.transform.Find("name");
					if (nameText) {
						nameText.GetComponent<TextMeshProUGUI>().text = recipeName;
					}
				}

				// Hide all recipe elements that are active, but NOT in the filtered list
				var shownSet = new HashSet<Transform>();
				// Collect the page's elements so every other child of the list can be hidden
				// below.
				for (int i = 0; i < __instance.m_availableRecipes.Count; ++i) {
					InventoryGui.RecipeDataPair rp = __instance.m_availableRecipes[i];
					var go = rp.InterfaceElement;
					if (!go) continue;
					var rt = (RectTransform)go.transform;
					rt.gameObject.SetActive(true);
					rt.SetSiblingIndex(i);
					shownSet.Add(rt);
				}

				// anything still under the content that isn't in the visible set → disable it
				for (int i = 0; i < list.childCount; ++i) {
					var child = list.GetChild(i);
					if (!shownSet.Contains(child))
						child.gameObject.SetActive(false);
				}

				// keep your custom paginator; the layout group will drive positions
				LayoutRebuilder.ForceRebuildLayoutImmediate(list);
				return;
			}
			else {
				// Non-craft tabs were not sliced in the Prefix, so sorting, filtering, search and
				// paging all happen here on the full list.
				var availableRecipes = __instance.m_availableRecipes;
				if (availableRecipes == null || availableRecipes.Count == 0)
				{
					MaxPageText.text = Localization.instance.Localize("$aaa_page 1/1");
					return; // nothing to paginate
				}

				// Sort: available first, then name, then variant, then quality
				var availableRecipes2 = new List<InventoryGui.RecipeDataPair>(availableRecipes);
				availableRecipes2.Sort(ComparePairs);

				// Clone to avoid piping side-effects from filters on the original list
				var working = availableRecipes2
					.Select(p => new InventoryGui.RecipeDataPair
					{
						Recipe           = p.Recipe,
						ItemData         = p.ItemData,
						CanCraft          = p.CanCraft,
						InterfaceElement = p.InterfaceElement
					})
					.ToList();

// Run through the modular manager (handles search + qualities + support filters + chain)
				FilterManager.Apply(ref working);
				AdvancedFiltersOverlay.Apply(ref working);
				availableRecipes2 = working;

// Update the Available List and create a Sliced List
				string currentSearch = CraftingWindowInputField != null ? CraftingWindowInputField.text : string.Empty;
				
				// @ModName search
				if (!string.IsNullOrWhiteSpace(currentSearch))
				{
					if (currentSearch.StartsWith("@", StringComparison.Ordinal))
					{
						string modName = currentSearch.Substring(1).ToLowerInvariant();
						availableRecipes2 = availableRecipes2.Where(x =>
						{
							string? prefab = x.Recipe?.m_item?.m_itemData?.m_dropPrefab?.name?.ToLowerInvariant();
							if (prefab == null)
							{
								return false;
							}

							var asm = AssetLoadTracker.GetAssemblyForPrefab(prefab);
							return asm != null && asm.GetName().Name.ToLowerInvariant().Contains(modName);
						}).ToList();
					}
					else if (currentSearch.StartsWith("!", StringComparison.Ordinal))
					{
						string term = currentSearch.Substring(1).ToLowerInvariant();
						string[] terms = term.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						availableRecipes2 = availableRecipes2.Where(x =>
						{
							string name = Localization.instance.Localize(x.Recipe?.m_item?.m_itemData?.m_shared?.m_name)
								.ToLowerInvariant();
							string reqs = string.Join(" ",
								x.Recipe?.m_resources?.Select(rq =>
									Localization.instance.Localize(rq.m_resItem.m_itemData.m_shared.m_name)
										.ToLowerInvariant()) ?? Enumerable.Empty<string>());
							return terms.All(t => name.Contains(t)) || terms.All(t => reqs.Contains(t));
						}).ToList();
					}
					else if (FavoriteManager.favoritesOnly)
					{
						availableRecipes2 = availableRecipes2.Where(p => FavoriteManager.IsFavorite(p.Recipe)).ToList();
					}
					else
					{
						// Default Search
						string search = currentSearch.ToLowerInvariant();
						availableRecipes2 = availableRecipes2.Where(x =>
						{
							string name = Localization.instance
								.Localize(x.Recipe?.m_item?.m_itemData?.m_shared?.m_name).ToLowerInvariant();
							string prefab = x.Recipe?.m_item?.GetPrefabName(x.Recipe.m_item.gameObject.name)
								.ToLowerInvariant() ?? "";
							string desc = Localization.instance.Localize(x.Recipe?.m_item?.m_itemData?.m_shared
								?.m_description).ToLowerInvariant();

							return name.Contains(search) || prefab.Contains(search) || desc.Contains(search);
						}).ToList();
					}
				}
				else if (FavoriteManager.favoritesOnly)
				{
					availableRecipes2 = availableRecipes2.Where(p => FavoriteManager.IsFavorite(p.Recipe)).ToList();
				}


				// Count total *after* favorites-only and search filters, but *before* pagination
				// This drives navigation/arrow visibility.
				RecipesCount = availableRecipes2.Count;
				
				// Get how many recipes to display per page
				int perPage = Utilities.Utilities.GetPerPage();
				if (perPage < 1) { perPage = 13; }
				// Ensure current page is valid
				int maxCount = Math.Max(1, (int)Math.Ceiling(RecipesCount / (float)perPage));
				// The page is clamped to the range 1..maxCount, since filters may have shrunk the
				// list since the last flip.
				if (CraftingWindowPage > maxCount) { CraftingWindowPage = maxCount; }
				if (CraftingWindowPage < 1) { CraftingWindowPage = 1; }
				// Slice the visible data for the current page
				int skip = (CraftingWindowPage - 1) * perPage;
				var pageSlice = availableRecipes2.Skip(skip).Take(perPage).ToList();

				// Prepare a set of the elements we mean to show
				var pageElements = new HashSet<GameObject>(
					pageSlice.Select(p => p.InterfaceElement)
				);
// HIDE every child that is not on the current page
				for (int i = list.childCount - 1; i >= 0; i--)
				{
					var child = list.GetChild(i).gameObject;
					if (!pageElements.Contains(child))
						child.SetActive(false);
				}

				// Update the vanilla list ONLY to the visible page so nothing later reads beyond this page
				availableRecipes.Clear();
				availableRecipes.AddRange(pageSlice);

// POSITION only visible elements; anchored to TOP-LEFT (Vanilla-like)
				float ystride = __instance.m_recipeListSpace;
				for (int i = 0; i < pageSlice.Count; ++i)
				{
					InventoryGui.RecipeDataPair rp = pageSlice[i];
					var obj = rp.InterfaceElement;
					if (!obj) continue;

					var rt = (RectTransform)obj.transform;
					obj.SetActive(true);
					rt.SetSiblingIndex(i);

					// Top-left slot: (0, -i*ystride)
					rt.anchoredPosition = new Vector2(0f, i * -ystride);

					// Names and quality tweaks
					string recipeName = Localization.instance.Localize(rp.Recipe.m_item.m_itemData.m_shared.m_name);
					if (Utilities.Utilities.TryGetVariantFromRecipeName(rp.Recipe.name, out var variantNumber2) && variantNumber2 > 0)
						recipeName += $" <size=75%><color=#BBBBBB>#{variantNumber2}</color></size>";

					var nameText = rt.Find("name");
					if (nameText) {
						var tmp = nameText.GetComponent<TextMeshProUGUI>();
						if (tmp) tmp.text = recipeName;
					}

					var qualityText = rt.Find("QualityLevel");
					// Quality is only written when the pair carries item data.
					if (qualityText && rp.ItemData != null) {
						var tmp = qualityText.GetComponent<TMPro.TMP_Text>();
						if (tmp) tmp.text = rp.ItemData.m_quality.ToString();
					}

					// Disable controller navigation
					if (rt.TryGetComponent<Button>(out var btn)) {
						var nav = btn.navigation;
						if (nav.mode != Navigation.Mode.None) {
							nav.mode = Navigation.Mode.None;
							btn.navigation = nav;
						}
					}

					// Tooltip parity with inventory grid
					var hoverTip = obj.GetComponent<RecipeHoverTooltip>() ?? obj.AddComponent<RecipeHoverTooltip>();
					hoverTip.m_tooltipPrefab = __instance.m_containerGrid.m_elementPrefab.GetComponent<UITooltip>().m_tooltipPrefab;
					hoverTip.m_topic = recipeName;
					if (rp.ItemData != null) hoverTip.m_text = rp.ItemData.GetTooltip();
				}

// Content height: single column, no horizontal scrolling
				float newHeight = Mathf.Max(__instance.m_recipeListBaseSize, pageSlice.Count * ystride);
				list.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);

				MaxPageText.text = Localization.instance.Localize($"$aaa_page {CraftingWindowPage}/{maxCount}");
				LayoutRebuilder.ForceRebuildLayoutImmediate(list);

			}
		}
	}
	
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
	[HarmonyAfter("randyknapp.mods.auga")]
	private static class InventoryGuiUpdatePatch
	{

		private static float _nextAllowedFlipTime;

		private static void Postfix(InventoryGui __instance)
		{
			if (!CraftingWindowPaginator) { return; }

			// Paging by wheel only reacts while the cursor is over the recipe list rect.
			RectTransform worldRT = InventoryGui.instance.m_crafting.transform.Find("RecipeList/Recipes") as RectTransform;
			if (!worldRT) return;

			// Is the mouse within the bounds of the rect?
			if (!RectTransformUtility.RectangleContainsScreenPoint(worldRT, Input.mousePosition, null))
				return;

			// Only react when actually visible
			if (!worldRT.gameObject.activeInHierarchy ||
			    !__instance.m_recipeListRoot.gameObject.activeInHierarchy)
				return;

			// Throttle rapid page flips
			if (Time.unscaledTime < _nextAllowedFlipTime) return;
			float scroll = Input.GetAxis("Mouse ScrollWheel");
			// Scrolling up goes to the previous page and scrolling down goes to the next, through
			// the same buttons a click would use.
			if (scroll > 0f)
			{
				// Set before the click so the flag is already visible to whatever runs from the
				// button handler.
				RecipeListPerfCache.PageFlipOnly = true;
				CraftingWindowPaginator.transform.Find("Pagination/PagePrevious").GetComponent<Button>().onClick.Invoke();

				// Uses unscaled time, so the throttle still advances when the time scale is 0. It
				// allows at most one flip per 0.1 s.
				_nextAllowedFlipTime = Time.unscaledTime + 0.1f;
			}
			else if (scroll < 0f)
			{
				RecipeListPerfCache.PageFlipOnly = true;
				CraftingWindowPaginator.transform.Find("Pagination/PageNext").GetComponent<Button>().onClick.Invoke();
				_nextAllowedFlipTime = Time.unscaledTime + 0.1f;
			}
			
			// Handle pressing the 'FavoriteToggle' key
			if(AlnoRaPlugin.FavoriteToggle.Value.IsKeyDown()) {
				FavoriteManager.ToggleFavoritesOnlyMode();
				// The cache must not be reused after the favorites-only set changes.
				RecipeListPerfCache.Invalidate();	// favorites-only toggle changes the base set
			}
		}
	}
	
	// Reset CraftingPage on show
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
	[HarmonyAfter("randyknapp.mods.auga")]
	private static class InventoryGuiShowPatch
	{
		static void Prefix() {

			// Reset the crafting window whenever the InventoryGui is shown
			if (!CraftingWindowPaginator) { return; }

			// Every open starts on page 1 with an empty search, which also makes the cached search
			// text stale.
			CraftingWindowPage = 1;
			CraftingWindowInputField.text = "";
			
		}
	}
}
