/*
 * Builds two small labelled buttons as hidden children of the recipe icon and keeps them in static
 * fields. CreateHoverEventHandler, given that pair, adds a component to the icon that shows both
 * buttons while the pointer is over it and hides them when the pointer leaves. No click action is
 * attached here.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlnoRa.RecipeTracking.Favoriting;

/// <summary>
/// The add and remove buttons of the recipe tracker, on the corners of the selected recipe's icon.
/// They show only while the pointer is over the icon.
/// </summary>
public static class ButtonCreator
{
    public static GameObject AddButton = null!;
    public static GameObject RemoveButton = null!;

    public static void CreateButtons(InventoryGui gui, Transform recipeIconTransform, RectTransform recipeIconRect,
        out GameObject addPrefab, out GameObject removePrefab)
    {
        // Each button takes a third of the icon's width, on its top-right and bottom-right corners.
        float size = Mathf.Max(12f, recipeIconRect.rect.width / 3f);
        // With a 64-wide icon each button is 64 / 3 ≈ 21.3 units square; with an icon narrower
        // than 36, the 12-unit floor applies.
        addPrefab = CreateButton(gui, recipeIconTransform, "AAA_TrackAdd", "+", Vector2.one, size);
        removePrefab = CreateButton(gui, recipeIconTransform, "AAA_TrackRemove", "-", new Vector2(1f, 0f), size);
        // Each call replaces the static references, so they always point at the last pair built.
        AddButton = addPrefab;
        RemoveButton = removePrefab;
    }

    private static GameObject CreateButton(InventoryGui gui, Transform parent, string name, string label, Vector2 corner, float size)
    {
        GameObject go = new(name, typeof(RectTransform), typeof(Image), typeof(Button));
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        // The anchor and pivot share the same corner, so with no offset the button sits inside the
        // icon, flush against that corner.
        rt.anchorMin = rt.anchorMax = rt.pivot = corner;
        rt.sizeDelta = new Vector2(size, size);
        go.GetComponent<Image>().color = new Color(0.2f, 0.15f, 0.1f, 0.9f);
        TextMeshProUGUI text = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        text.transform.SetParent(rt, false);
        text.rectTransform.anchorMin = Vector2.zero;
        text.rectTransform.anchorMax = Vector2.one;
        text.font = gui.m_recipeName.font;
        text.alignment = TextAlignmentOptions.Center;
        text.raycastTarget = false;
        text.text = label;
        // The button stays hidden until IconHover shows it.
        go.SetActive(false);
        return go;
    }

    public static void CreateHoverEventHandler(Image recipeIcon, GameObject addPrefab, GameObject removePrefab)
    {
        // An existing IconHover is reused, so calling this again swaps in the new buttons instead
        // of adding a second handler.
        IconHover hover = recipeIcon.gameObject.GetComponent<IconHover>() ?? recipeIcon.gameObject.AddComponent<IconHover>();
        hover.buttons = new[] { addPrefab, removePrefab };
    }

    private class IconHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject[] buttons = new GameObject[0];

        public void OnPointerEnter(PointerEventData eventData) => SetShown(true);

        public void OnPointerExit(PointerEventData eventData) => SetShown(false);

        private void SetShown(bool shown)
        {
            // Unity's null check skips buttons that have been destroyed.
            foreach (GameObject button in buttons)
                if (button) button.SetActive(shown);
        }
    }
}
