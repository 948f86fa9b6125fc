using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace AlnoRa.Patches.ControllerGridNav
{
    // Replaces vanilla's UpdateRecipeGamepadInput with grid-row/column logic.
    // Up/down moves by one row, left/right by one cell. Moving past either end
    // of the list triggers a paginator page flip when one is available.
    [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeGamepadInput")]
    internal static class UpdateRecipeGamepadInput_GridAware
    {
        private enum Direction { Up, Down, Left, Right }

        // Returns false to skip vanilla once a move has been handled here.
        private static bool Prefix(InventoryGui __instance)
        {
            var pairs = __instance.m_availableRecipes;
            // An empty list also returns false, so vanilla is skipped and no input is handled.
            if (pairs == null || pairs.Count == 0) return false;

            // Find the current index by matching the selected recipe. Falls back
            // to the visible "selected" marker if no recipe matches.
            int currentIdx = SafeGetSelectedIndex(__instance);
            int columns = DetectColumns(__instance);
            if (columns <= 0) columns = 1; // single-column rows: list-style

            bool handled = false;

            // Only one direction is taken per frame. When several are held, the priority is Down,
            // Up, Right, Left.
            if (ZInput.GetButtonDown("JoyLStickDown") || ZInput.GetButtonDown("JoyDPadDown"))
                handled = TryMove(__instance, currentIdx + columns, Direction.Down, columns);
            else if (ZInput.GetButtonDown("JoyLStickUp") || ZInput.GetButtonDown("JoyDPadUp"))
                handled = TryMove(__instance, currentIdx - columns, Direction.Up, columns);
            else if (ZInput.GetButtonDown("JoyLStickRight") || ZInput.GetButtonDown("JoyDPadRight"))
                handled = TryMove(__instance, currentIdx + 1, Direction.Right, columns);
            else if (ZInput.GetButtonDown("JoyLStickLeft") || ZInput.GetButtonDown("JoyDPadLeft"))
                handled = TryMove(__instance, currentIdx - 1, Direction.Left, columns);

            // TryMove returns true on every path, so any direction press skips vanilla. With no
            // direction pressed, vanilla runs.
            return !handled; // run vanilla only when we didn't actually move
        }

        /// <summary>
        /// Finds the index of the selected recipe. Falls back to the visible
        /// "selected" marker when no recipe matches.
        /// </summary>
        private static int SafeGetSelectedIndex(InventoryGui gui)
        {
            // Both Recipe and ItemData must match, so pairs that share a recipe but differ in item
            // data stay distinct. If neither pass matches, index 0 is used.
            for (int i = 0; i < gui.m_availableRecipes.Count; i++)
            {
                var q = gui.m_availableRecipes[i];
                if (q.Recipe == gui.m_selectedRecipe.Recipe &&
                    q.ItemData == gui.m_selectedRecipe.ItemData)
                    return i;
            }
            for (int i = 0; i < gui.m_availableRecipes.Count; i++)
            {
                var sel = gui.m_availableRecipes[i].InterfaceElement.transform.Find("selected");
                if (sel && sel.gameObject.activeSelf) return i;
            }
            return 0;
        }

        /// <summary>
        /// A fixed column count wins. Otherwise columns fit the scroll width, for example width
        /// 300, cell 64, spacing 8: cellW is 72, (300 + 4) / 72 = 4.2, so 4. Any missing object
        /// gives 1.
        /// </summary>
        private static int DetectColumns(InventoryGui gui)
        {
            var root = gui.m_crafting.transform.Find("RecipeList/Recipes/ListRoot") as RectTransform;
            if (!root) return 1;
            var glg = root.GetComponent<GridLayoutGroup>();
            if (!glg) return 1;

            if (glg.constraint == GridLayoutGroup.Constraint.FixedColumnCount && glg.constraintCount > 0)
                return glg.constraintCount;

            var scroll = gui.m_crafting.transform.Find("RecipeList/Recipes") as RectTransform;
            if (!scroll) return 1;
            float cellW = glg.cellSize.x + glg.spacing.x;
            // Guards against dividing by a near-zero cell width.
            if (cellW <= 1f) return 1;
            return Mathf.Max(1,
                Mathf.FloorToInt((scroll.rect.width + glg.spacing.x * 0.5f) / cellW));
        }

        /// <summary>
        /// Move to targetIdx if in-range. Otherwise trigger a page flip and
        /// land on the appropriate edge of the new page, or clamp in-bounds
        /// when no flip is possible.
        /// </summary>
        private static bool TryMove(InventoryGui gui, int targetIdx, Direction dir, int columns)
        {
            int count = gui.m_availableRecipes.Count;
            // Prefix ensures count is at least 1, so count - 1 is never negative.
            int clamped = Mathf.Clamp(targetIdx, 0, count - 1);

            if (targetIdx >= 0 && targetIdx < count)
            {
                gui.SetRecipe(clamped, true);
                return true;
            }

            // Out of range → try a page flip in the pressed direction.
            if (PaginatorPatches.CraftingWindowPaginator != null)
            {
                // Down and Right page forward; Up and Left page back.
                string childPath = dir == Direction.Down || dir == Direction.Right
                    ? "Pagination/PageNext"
                    : dir == Direction.Up || dir == Direction.Left
                        ? "Pagination/PagePrevious"
                        : null;

                if (childPath != null)
                {
                    var t = PaginatorPatches.CraftingWindowPaginator.transform.Find(childPath);
                    var b = t ? t.GetComponent<Button>() : null;
                    // Pressed only when visible and interactable. An inactive button means there
                    // is no page that way, and the move falls through to the clamp.
                    if (b && b.isActiveAndEnabled && b.interactable)
                    {
                        b.onClick.Invoke();
                        // The recipe list now holds the new page.
                        int newCount = gui.m_availableRecipes.Count;
                        if (newCount == 0) return true;

                        // SafeMod keeps the column in [0, columns) even for a negative index.
                        int myCol = SafeMod(targetIdx, columns);

                        switch (dir)
                        {
                            case Direction.Down:
                            {
                                // Land on same-column top row of the new page.
                                int land = Mathf.Min(myCol, newCount - 1);
                                gui.SetRecipe(land, true);
                                break;
                            }
                            case Direction.Up:
                            {
                                // Land on same-column bottom row of the new page.
                                int lastRowAll = (newCount - 1) / columns;
                                // Example: 10 items, 4 columns: last row is 2. Column 3 gives 11,
                                // which is limited to 9.
                                int land = Mathf.Min(lastRowAll * columns + myCol, newCount - 1);
                                gui.SetRecipe(land, true);
                                break;
                            }
                            case Direction.Right:
                                // Sideways flips land on the first item going forward and on the
                                // last item going back.
                                gui.SetRecipe(0, true);
                                break;
                            case Direction.Left:
                                gui.SetRecipe(newCount - 1, true);
                                break;
                        }
                        return true;
                    }
                }
            }

            // No paginator, or page flip not available (e.g. single page):
            // clamp in-bounds without paging.
            gui.SetRecipe(clamped, true);
            return true;
        }

        private static int SafeMod(int a, int m)
        {
            // Example: SafeMod(-1, 4) is 3. A zero or negative modulus gives 0.
            if (m <= 0) return 0;
            int r = a % m;
            return r < 0 ? r + m : r;
        }
    }
}
