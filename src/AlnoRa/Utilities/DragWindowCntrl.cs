using UnityEngine;
using UnityEngine.EventSystems;

namespace AlnoRa.Utilities;

/// <summary>
/// Lets the player move a panel by dragging it with the mouse.
/// </summary>
public class DragWindowCntrl : MonoBehaviour, IDragHandler
{
    public static void ApplyDragWindowCntrl(GameObject go)
    {
        if (go && !go.GetComponent<DragWindowCntrl>())
            go.AddComponent<DragWindowCntrl>();
    }

    public void OnDrag(PointerEventData eventData)
    {
        ((RectTransform)transform).anchoredPosition += eventData.delta;
    }
}
