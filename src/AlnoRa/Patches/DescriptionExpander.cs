/*
 * Wraps the crafting panel's recipe description in a scrollable, clipped view the first time
 * InventoryGui.UpdateRecipe runs, and on later runs only changes that view's height. The postfix
 * treats a ContentSizeFitter on the description as its marker. Without one, it adds the fitter and
 * calls RecipeDescTweaks, GenScrollView, GenViewPort, GenScrollRect and GenScrollBar in that
 * order, each using what the previous step built. The static fields keep the built objects so
 * later calls can find the scroll view again.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ScrollRect = UnityEngine.UI.ScrollRect;

namespace AlnoRa.Patches;

public class DescriptionExpander
{
    /// <summary>
    /// Set by GenScrollView and read by the postfix on each later UpdateRecipe to resize the view;
    /// being static, it tracks one view at a time.
    /// </summary>
    private static GameObject scrollViewGameObject;
    private static RectTransform scrollViewGameObjectRt;
    private static GameObject viewport;
    internal static ScrollRect scrollRect;
    private static Scrollbar scrollbar;
    private static ContentSizeFitter contentSizeFitter;

    /// <summary>
    /// Turns the description into scroll content: auto-sized text stretched across the top of its
    /// parent with a top-left pivot, so when its height grows the bottom edge moves down and the
    /// top stays fixed.
    /// </summary>
    internal static void RecipeDescTweaks(ref TMP_Text recipeDesc)
    {
        if (recipeDesc != null)
        {
            recipeDesc.enableAutoSizing = true;

            recipeDesc.rectTransform.anchorMin = new Vector2(0, 1);
            recipeDesc.rectTransform.anchorMax = new Vector2(1, 1);
            recipeDesc.rectTransform.pivot     = new Vector2(0, 1); // TL-referenced

            recipeDesc.textWrappingMode = TextWrappingModes.Normal;

            recipeDesc.rectTransform.anchoredPosition = new Vector2(4, 4);
            
            recipeDesc.raycastTarget = false; // Let clicks pass to the scroll rect
        }
    }
    /// <summary>
    /// Creates the scroll view root under the description's parent; sibling index 0 draws it before
    /// its siblings, so it sits behind them.
    /// </summary>
    internal static GameObject GenScrollView(ref InventoryGui __instance)
    {
        // Root container sized to the panel top-left; use fixed safe values to avoid scaling issues.
        scrollViewGameObject = new GameObject("RecipeExpansionScrollView", typeof(RectTransform), typeof(ScrollRect), typeof(Image));
        scrollViewGameObject.transform.SetParent(__instance.m_recipeDecription.transform.parent, false);
        scrollViewGameObject.transform.SetSiblingIndex(0);

        scrollViewGameObjectRt = scrollViewGameObject.transform as RectTransform;
        if (scrollViewGameObjectRt != null)
        {
            // All anchors to top-left so size/pos are clean local values
            scrollViewGameObjectRt.anchorMin = new Vector2(0, 1);
            scrollViewGameObjectRt.anchorMax = new Vector2(0, 1);
            scrollViewGameObjectRt.pivot     = new Vector2(0, 1);

            // Position inside the panel a bit from the top-left
            scrollViewGameObjectRt.anchoredPosition = new Vector2(11f, -45f);

            // Compact, stable size
            scrollViewGameObjectRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 240f);
            scrollViewGameObjectRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 325f);

            // Set after sizing, so sizeDelta stays 325. With pivot y at 1 the top edge stays put,
            // and an anchorMin.y above anchorMax.y shortens the view by the excess times the
            // parent height. For example, a parent height of 500 gives 325 - 0.21 × 500 = 220.
            scrollViewGameObjectRt.anchorMin = new Vector2(0, 1.21f);
        }
        // The 20% black Image draws a faint backdrop and gives the view a graphic that can receive
        // pointer and scroll events.
        var image = scrollViewGameObject.GetComponent<Image>();
        image.color = new Color(0, 0, 0, 0.2f);
        return scrollViewGameObject;
    }


    /// <summary>
    /// Adds a RectMask2D child that fills the scroll view (full-stretch anchors, zero sizeDelta) to
    /// clip the text, then moves the description under it with its local layout kept; a null
    /// description leaves the viewport empty.
    /// </summary>
    internal static RectTransform GenViewPort(ref GameObject scrollRectGo, ref TMP_Text recipeDesc)
    {
        viewport = new GameObject("RecipeExpansionViewport", typeof(RectTransform), typeof(RectMask2D));
        viewport.transform.SetParent(scrollRectGo.transform, false);

        var vrt = viewport.transform as RectTransform;
        vrt.anchorMin      = new Vector2(0, 0);
        vrt.anchorMax      = new Vector2(1, 1);
        vrt.sizeDelta      = new Vector2(0, 0);
        
        recipeDesc?.transform.SetParent(vrt, false);

        return vrt;
    }
    /// <summary>
    /// Uses the ScrollRect component created in GenScrollView, so it must run after that. Movement
    /// is vertical only and clamped so content can't be dragged past its ends, with a large wheel
    /// step of 800.
    /// </summary>
    internal static ScrollRect GenScrollRect(ref GameObject scrollRectGo, ref TMP_Text recipeDesc, ref RectTransform vrt)
    {
        scrollRect = scrollRectGo.GetComponent<ScrollRect>();
        scrollRect.viewport = vrt;
        scrollRect.content  = recipeDesc?.rectTransform; // the text rect is the content

        scrollRect.horizontal = false;
        scrollRect.vertical   = true;
        scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

        scrollRect.scrollSensitivity = 800;
        scrollRect.inertia           = true;
        scrollRect.movementType      = ScrollRect.MovementType.Clamped;
        scrollRect.onValueChanged.RemoveAllListeners();
        
        return scrollRect;
    }

    internal static void GenScrollBar(ref InventoryGui __instance, ref GameObject scrollRectGo, ref ScrollRect scrollRect)
    {
        // Clones the trophy list's scrollbar under the scroll view, then copies the recipe list
        // scrollbar's anchors, pivot, position and size so it lines up the same way.
        var sb = Object.Instantiate(__instance.m_trophyListScroll, scrollRectGo.transform);
        sb.name = "RecipeExpansionScrollbar";
        var sbRt = sb.transform as RectTransform;
        
        if (sbRt != null)
        {
            var originalSbRt = __instance.m_recipeListScroll.GetComponent<RectTransform>(); 
            
            if (originalSbRt != null)
            {
                sbRt.anchorMin = originalSbRt.anchorMin;
                sbRt.anchorMax = originalSbRt.anchorMax;
                sbRt.pivot = originalSbRt.pivot;
                sbRt.anchoredPosition = originalSbRt.anchoredPosition;
                sbRt.sizeDelta = originalSbRt.sizeDelta;
            }
        }

        sb.size = 0.4f;
        scrollRect.verticalScrollbar = sb;
    }
    /// <summary>
    /// HarmonyAfter places this postfix behind patches from the named Harmony ID, and VeryHigh
    /// priority moves it ahead of postfixes not otherwise ordered.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe))]
    [HarmonyAfter("org.bepinex.plugins.jewelcrafting")]
    [HarmonyPriority(Priority.VeryHigh)]
    public static class InventoryGuiUpdateRecipePatch
    {
        public static void Postfix(InventoryGui __instance)
        {
            var recipeDesc = __instance.m_recipeDecription;
            if (recipeDesc == null) return;
            // Only the setup below adds this fitter, so its presence means the scroll view already
            // exists and the branches below just resize it.
            var fits = recipeDesc.GetComponent<ContentSizeFitter>() != null;

            // Clearing a hidden label's text makes it count as empty in the length checks.
            if (!__instance.m_itemCraftType.gameObject.activeInHierarchy)
            {
                __instance.m_itemCraftType.text = "";
            }
            
            // Once set up, exactly one branch applies and returns. A hidden or empty label gives
            // anchorMin.y 1.05, 1 to 49 characters give 1.15, and 50 or more give 1.25, so a
            // longer label leaves a shorter view. A missing scroll view object just ends the call.
            if (fits && (__instance.m_itemCraftType.text.Length <= 0 || !__instance.m_itemCraftType.gameObject.activeInHierarchy))
            {
                var go = DescriptionExpander.scrollViewGameObject;
                if (go == null) return;
                if (go.TryGetComponent(out RectTransform svr)) svr.anchorMin = new Vector2(0, 1.05f);
                return;
            }
            else if (fits && __instance.m_itemCraftType.text.Length > 0 && __instance.m_itemCraftType.text.Length < 50 && 
                     __instance.m_itemCraftType.gameObject.activeInHierarchy)
            {
                var go = DescriptionExpander.scrollViewGameObject;
                if (go == null) return;
                if (go.TryGetComponent(out RectTransform svr)) svr.anchorMin = new Vector2(0, 1.15f);
                return;
            }
            else if (fits && __instance.m_itemCraftType.text.Length >= 50 && __instance.m_itemCraftType.gameObject.activeInHierarchy)
            {
                var go = DescriptionExpander.scrollViewGameObject;
                if (go == null) return;
                if (go.TryGetComponent(out RectTransform svr)) svr.anchorMin = new Vector2(0, 1.25f);
                return;
            }
            
            // First run only: sizing the text to its preferred height gives the ScrollRect a
            // content height to scroll over.
            recipeDesc.gameObject.AddComponent<ContentSizeFitter>().verticalFit =
                ContentSizeFitter.FitMode.PreferredSize;
            
            // The viewport needs the scroll view, the ScrollRect needs the viewport and text, and
            // the scrollbar needs the ScrollRect.
            DescriptionExpander.RecipeDescTweaks(ref recipeDesc);
            var scrollRectGo = DescriptionExpander.GenScrollView(ref __instance);
            var vrt = DescriptionExpander.GenViewPort(ref scrollRectGo, ref recipeDesc);
            var scrollRect = DescriptionExpander.GenScrollRect(ref scrollRectGo, ref recipeDesc, ref vrt);
            DescriptionExpander.GenScrollBar(ref __instance, ref scrollRectGo, ref scrollRect);
        }
    }
}
