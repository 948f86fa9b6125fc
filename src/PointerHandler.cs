/*
 * Each enabled handler adds its Button to the shared FavoriteManager._filterRowButtons collection
 * and removes it when disabled. On a right click, it invokes the click of each registered button
 * whose Glow state differs from its target: on for this button, off for all others.
 */
using System.Collections.Generic;
using AlnoRa.RecipeTracking.Favoriting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class PointerHandler : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
{
    private Button? _button;
    private Graphic _graphic;

    void Awake()
    {
        _button = GetComponent<Button>();
        _graphic = GetComponent<Graphic>() ?? gameObject.AddComponent<Image>();
        _graphic.raycastTarget = true;
        
        // A fully transparent graphic is raised to an alpha of 0.001, which stays invisible on
        // screen.
        if (_graphic.color.a == 0f)
        {
            var c = _graphic.color; c.a = 0.001f;
            _graphic.color = c;
        }
    }
    
    void OnEnable()
    {
        if (_button != null) FavoriteManager._filterRowButtons.Add(_button);
    }
    void OnDisable()
    {
        if (_button != null) FavoriteManager._filterRowButtons.Remove(_button);
    }
    
    public void OnPointerDown(PointerEventData e) { if (e.button == PointerEventData.InputButton.Right) HandleRightClick(e); }
    public void OnPointerClick(PointerEventData e) { if (e.button == PointerEventData.InputButton.Right) HandleRightClick(e); }
    
    private void HandleRightClick(PointerEventData e)
    {
        e.Use();
        foreach (var btn in FavoriteManager._filterRowButtons)
        {
            if (btn == null || !btn.isActiveAndEnabled) continue;
            var glow = btn.transform.Find("Glow");
            if (!glow) continue;
            var isSelected = glow.gameObject.activeSelf;
            var targetIsThis = btn.gameObject == gameObject;
            // An active Glow child counts as selected, so this button is clicked only when
            // unselected and every other button only when selected. For example, with B selected,
            // right-clicking A clicks A and B once each.
            if (targetIsThis ? !isSelected : isSelected)
                btn.onClick.Invoke();
        }
    }
}
