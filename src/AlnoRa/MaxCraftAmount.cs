/*
 * Adds a label to a crafting-panel element that shows how many times the selected recipe can be
 * crafted. Awake clones the element's "Text" child as a styled copy. Update hides the label when
 * the toggle is off or when neither the craft tab nor the upgrade tab is open. It rewrites the
 * text only when the selected recipe or item changes, or when the static InventoryChanged flag,
 * raised by an inventory patch, is set.
 */
using System.Globalization;
using AlnoRa.Patches;
using TMPro;
using UnityEngine;

namespace AlnoRa;

public class MaxCraftAmount : MonoBehaviour
{
  private const string objectName = "AAAMaxCraftAmountText";
  private Recipe _lastRecipe;
  private ItemDrop.ItemData _lastItem;
  private TextMeshProUGUI _maxCraftAmountText;
  public static bool InventoryChanged = false;
  
  private void Awake()
  {
    GameObject parentObject = gameObject;
    Transform textTransform = parentObject.transform.Find("Text");
    if (textTransform == null)
    {
      AlnoRaPlugin.AntiArthriticCraftingLogger.LogWarning($"Could not find 'Text' child object under {parentObject.name}");
      return;
    }

    TextMeshProUGUI textMeshPro = textTransform.GetComponent<TextMeshProUGUI>();
    if (textMeshPro == null)
    {
      AlnoRaPlugin.AntiArthriticCraftingLogger.LogWarning($"Could not find TextMeshProUGUI component on 'Text' child object under {parentObject.name}");
      return;
    }

    // The clone copies the existing text's setup, and with worldPositionStays true it keeps its
    // world placement until it is moved 35 units below the parent anchor.
    GameObject newTextObject = Instantiate(textTransform.gameObject, parentObject.transform, true);
    newTextObject.name = objectName;
    _maxCraftAmountText = newTextObject.GetComponent<TextMeshProUGUI>();
    _maxCraftAmountText.text = string.Empty;
    _maxCraftAmountText.font = textMeshPro.font;
    _maxCraftAmountText.fontSize = 20f;
    _maxCraftAmountText.fontSizeMax = 20f;
    _maxCraftAmountText.fontStyle = textMeshPro.fontStyle;
    _maxCraftAmountText.color = textMeshPro.color;
    _maxCraftAmountText.alignment = TextAlignmentOptions.Center;
    _maxCraftAmountText.rectTransform.sizeDelta = Vector2.zero;
    _maxCraftAmountText.rectTransform.anchoredPosition = new Vector2(0f, -35f);
    _lastRecipe = null;
  }
  void Update()
  {
    if (AlnoRaPlugin.ShowMaxCraftAmountToggle == null || AlnoRaPlugin.ShowMaxCraftAmountToggle.IsOff())
    {
      if (_maxCraftAmountText != null && _maxCraftAmountText.gameObject.activeSelf)
        _maxCraftAmountText.gameObject.SetActive(false);
      return;
    }
    if (_maxCraftAmountText != null && !_maxCraftAmountText.gameObject.activeSelf)
      _maxCraftAmountText.gameObject.SetActive(true);
    
    if (InventoryGui.instance == null) return;
    // Outside both tabs the label is hidden but the last recipe and item are kept, so returning to
    // the same selection does not refresh the text unless the flag is set.
    if (!InventoryGui.instance.InCraftTab() && !InventoryGui.instance.InUpradeTab())
    {
      if (_maxCraftAmountText != null && _maxCraftAmountText.gameObject.activeSelf)
        _maxCraftAmountText.gameObject.SetActive(false);
      return;
    }
    
    Recipe recipe = InventoryGui.instance.m_selectedRecipe.Recipe;
    ItemDrop.ItemData item = InventoryGui.instance.m_selectedRecipe.ItemData;
    if (_lastRecipe != recipe || _lastItem != item || InventoryChanged)
    {
      if (_maxCraftAmountText != null)
      {
        // With the no-cost cheat the count is unlimited, so an infinity sign replaces the number.
        if (Player.m_localPlayer != null && Player.m_localPlayer.NoCostCheat())
          _maxCraftAmountText.text = Localization.instance.Localize("$aaa_maxcraftamount: ∞");
        else
        {
          int maxAmount = AAACraft.GetMaxAmountCached();
          // Invariant culture keeps the digits free of locale formatting, and the key and number
          // are localized together.
          _maxCraftAmountText.text = Localization.instance.Localize("$aaa_maxcraftamount: " + maxAmount.ToString(CultureInfo.InvariantCulture));
        }
      }
      _lastRecipe = recipe;
      _lastItem = item;
      // The flag is cleared after a refresh, so only a later inventory change triggers another
      // recompute.
      InventoryChanged = false;
    }
  }
}
