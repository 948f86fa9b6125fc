/*
 * Rebuilds the crafting panel's recipe list as a scrolling grid. FixRecipeList finds the list,
 * viewport and list root by child path, lays the root out with a fixed-column GridLayoutGroup
 * whose height a ContentSizeFitter follows, and wires a vertical ScrollRect on the viewport to it.
 * Grid dimensions come from static fields filled from plugin settings, and small RectTransform
 * helpers set anchors and offsets.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace AlnoRa.Patches
{
    internal static class RecipeListFixer
    {
        // ---- Grid defaults ----
        internal static Vector2 CellSize = GetInitialCellSize();
        internal static Vector2 Spacing = GetInitialSpacing();
        internal static int Columns = GetInitialColumns();
        
        internal static int RowsPerPage = GetInitialRowsPerPage();
        
        /// <summary>
        /// These initializers run once, when the class is first used. The vanilla-like setting
        /// forces a single 273×40 column with 5-unit spacing and 9 rows per page. Otherwise the
        /// chosen grid preset's tuple supplies items 1 to 4 in field order. A later setting change
        /// applies only if other code reassigns the fields.
        /// </summary>
        static Vector2 GetInitialCellSize()
        {
            if (AlnoRaPlugin.VanillaLike.IsOn()) return new Vector2(273, 40);

            return AlnoRaPlugin.GetGridPreset(AlnoRaPlugin.GridSizeOption.Value)
                .Item1;
        }
        
        static Vector2 GetInitialSpacing()
        {
            if (AlnoRaPlugin.VanillaLike.IsOn()) return new Vector2(5, 5);

            return AlnoRaPlugin.GetGridPreset(AlnoRaPlugin.GridSizeOption.Value)
                .Item2;
        }
        
        static int GetInitialColumns()
        {
            if (AlnoRaPlugin.VanillaLike.IsOn()) return 1;

            return AlnoRaPlugin.GetGridPreset(AlnoRaPlugin.GridSizeOption.Value)
                .Item3;
        }
        
        static int GetInitialRowsPerPage()
        {
            if (AlnoRaPlugin.VanillaLike.IsOn()) return 9;

            return AlnoRaPlugin.GetGridPreset(AlnoRaPlugin.GridSizeOption.Value)
                .Item4;
        }

        public static void FixRecipeList(InventoryGui gui)
        {
            if (!gui || !gui.m_crafting) return;

            var recipeList   = gui.m_crafting.transform.Find("RecipeList") as RectTransform;
            var viewport     = gui.m_crafting.transform.Find("RecipeList/Recipes") as RectTransform;
            var listRoot     = gui.m_crafting.transform.Find("RecipeList/Recipes/ListRoot") as RectTransform;
            var scrollbar    = gui.m_crafting.transform.Find("RecipeList/RecipeScroll")?.GetComponent<Scrollbar>();
            // Every Image under the scrollbar is hidden, so the ScrollRect still drives it but it
            // is not drawn.
            foreach (var img in scrollbar.gameObject.GetComponentsInChildren<Image>()) img.enabled = false;

            if (!recipeList || !viewport || !listRoot) return;

            // Viewport full size of panel
            StretchWithPadding(viewport, left: 0f, right: -30f, bottom: 0f, top: 0f);
            
            // ListRoot TL pivot/anchors
            PinTopLeft(listRoot);

            // Grid on ListRoot (fixed column count, top-left, auto height)
            var grid = listRoot.GetComponent<GridLayoutGroup>() ?? listRoot.gameObject.AddComponent<GridLayoutGroup>();
            // A horizontal start axis with a fixed column count fills rows left to right, and the
            // row count follows from the child count: 20 recipes in 3 columns make 7 rows.
            grid.cellSize        = CellSize;
            grid.spacing         = Spacing;
            grid.startAxis       = GridLayoutGroup.Axis.Horizontal;
            grid.childAlignment  = TextAnchor.UpperLeft;
            grid.constraint      = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = Columns;

            // Size to content height so scrolling is correct
            var listRootFitter = listRoot.GetComponent<ContentSizeFitter>() ?? listRoot.gameObject.AddComponent<ContentSizeFitter>();
            // Preferred vertical size makes the root as tall as the grid. For nine vanilla-like
            // rows that is 9 × 40 + 8 × 5 = 400 plus any padding, which is the height the
            // ScrollRect scrolls over.
            listRootFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            listRootFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            
            var scrollRect = viewport.GetComponent<ScrollRect>() ?? viewport.gameObject.AddComponent<ScrollRect>();
            scrollRect.viewport = viewport;
            scrollRect.content = listRoot;
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.inertia = true;
            scrollRect.elasticity = 0.1f;
            scrollRect.scrollSensitivity = 25;
            scrollRect.verticalScrollbar = scrollbar;
            scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            scrollRect.verticalScrollbarSpacing = 0f;
            
            // --- after building the grid & ContentSizeFitter ---
            LayoutRebuilder.ForceRebuildLayoutImmediate(listRoot);
            // Layout is computed now instead of at the end of the frame, so the position set next
            // uses the new content height.
            LayoutRebuilder.ForceRebuildLayoutImmediate(viewport);

            // Start at the top-left
            scrollRect.normalizedPosition = new Vector2(
                0f,
                1f
            );
        }
        /// <summary>
        /// Content fits when its preferred height is at most the viewport height plus 0.5, so 400.4
        /// against 400 still fits.
        /// </summary>
        private static bool ContentFits(RectTransform viewport, RectTransform content)
        {
            float viewportH = viewport.rect.height;
            float prefH     = LayoutUtility.GetPreferredHeight(content);
            return prefH <= viewportH + 0.5f;
        }
        private static void Stretch(RectTransform rt)
        {
            if (!rt) return;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rt.pivot     = new Vector2(0.5f, 0.5f);
        }

        /// <summary>
        /// Positive values inset from each edge and negative ones extend past it. For example,
        /// right -30 gives offsetMax.x 30, widening the viewport 30 units beyond its parent.
        /// </summary>
        private static void StretchWithPadding(RectTransform rt, float left, float right, float bottom, float top)
        {
            if (!rt) return;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot     = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(+left,  +bottom);
            rt.offsetMax = new Vector2(-right, -top);
        }


        /// <summary>
        /// Top-left anchors and pivot keep the top edge fixed while the fitter changes the height,
        /// so the list grows downward.
        /// </summary>
        private static void PinTopLeft(RectTransform rt)
        {
            if (!rt) return;
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot     = new Vector2(0f, 1f);
        }
    }
}
